/*
 * Writes an exception's full text as a Trace error, prefixed with sortable local time, then
 * flushes the listeners so it is written at once.
 */
using System;
using System.Diagnostics;

namespace GalteTec.Client.Cytebex.ERegistration.Common.CustomException
{
    public class ExceptionHandler
    {
        public static void ProcessException(Exception ex)
        {
            Trace.TraceError(DateTime.Now.ToString("s") + " " + ex.ToString());
            Trace.Flush();
        }
    }
}
