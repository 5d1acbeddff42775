/*
 * Records a handled exception as a Trace warning of its full ToString text, for whatever trace
 * listeners are attached.
 */
using System;
using System.Diagnostics;

namespace Brironix.ERPAnalyser.Core
{
    public static class TelemetryService
    {
        public static void TrackHandledException(Exception ex)
        {
            Trace.TraceWarning(ex.ToString());
        }
    }
}
