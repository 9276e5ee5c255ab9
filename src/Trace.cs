using System.Runtime.InteropServices;
using System.Text;

namespace ELSARO
{
    /// <summary>
    /// Tracing class.
    /// </summary>
    public class Trace
    {
        //static
        private static Trace me;

        /// <summary>
        /// These imports use the default marshalling: bool is passed as a 4-byte Win32 BOOL and the
        /// call convention is the platform default.
        /// </summary>
        [DllImport("elsaro_genicam.dll")]
        static extern void ELSARO_TraceEnable(bool benable);
        [DllImport("elsaro_genicam.dll")]
        static extern bool ELSARO_TraceIsEnabled();
        [DllImport("elsaro_genicam.dll")]
        static extern void ELSARO_TraceActivateOutputToFile(bool bactive, StringBuilder tracefilename);
        [DllImport("elsaro_genicam.dll")]
        static extern void ELSARO_TraceActivateOutputToDebugger(bool bactive);
        [DllImport("elsaro_genicam.dll")]
        static extern void ELSARO_TraceActivateMaskError(bool bactive);
        [DllImport("elsaro_genicam.dll")]
        static extern void ELSARO_TraceActivateMaskWarning(bool bactive);
        [DllImport("elsaro_genicam.dll")]
        static extern void ELSARO_TraceActivateMaskInformation(bool bactive);
        [DllImport("elsaro_genicam.dll")]
        static extern void ELSARO_TraceActivateOutputOptionTimestamp(bool bactive);
        [DllImport("elsaro_genicam.dll")]
        static extern void ELSARO_TraceActivateOutputOptionTimestampDiff(bool bactive);
        [DllImport("elsaro_genicam.dll")]
        static extern void ELSARO_TraceActivateOutputOptionThreadID(bool bactive);
        [DllImport("elsaro_genicam.dll")]
        static extern void ELSARO_TraceActivateOutputOptionPrefix(bool bactive);

        /// <summary>
        /// Enables or disables the trace system.
        /// </summary>
        /// <param name="benable">Enables/disables the trace system.</param>
        public void Enable(bool benable)
        {
            // These methods forward straight to the native library and return no status, so
            // failures are not reported.
            ELSARO_TraceEnable(benable);
        }

        /// <summary>
        /// Returns true if trace system is enabled, false if it's disabled.
        /// </summary>
        public bool IsEnabled
        {
            get { return ELSARO_TraceIsEnabled(); }
        }

        /// <summary>
        /// Activates or deactivates the output of the trace messages to
        /// the given file (independent of Debug or Release build).
        /// </summary>
        /// <param name="bactive">Activates/deactivates the output of the trace messages to the given file (independent of Debug or Release build)</param>
        /// <param name="tracefilename">Name of the trace file.</param>
        public void ActivateOutputToFile(bool bactive, string tracefilename)
        {
            // The file name is copied into a StringBuilder, passed as a writable ANSI buffer of
            // the same capacity; a null name gives an empty builder rather than null.
            ELSARO_TraceActivateOutputToFile(bactive, new StringBuilder(tracefilename));
        }

        /// <summary>
        /// Activates or deactivates the output of the trace messages to
        /// the output window of the debugger or any other trace output listener.
        /// </summary>
        /// <param name="bactive">Activates/deactivates the output of the trace messages to the output window of the debugger or any other trace output listener.</param>
        public void ActivateOutputToDebugger(bool bactive)
        {
            ELSARO_TraceActivateOutputToDebugger(bactive);
        }

        /// <summary>
        /// Activates or deactivates the selection of error trace output only.
        /// </summary>
        /// <param name="bactive">Activates/deactivates the selection of error trace output only.</param>
        public void ActivateMaskError(bool bactive)
        {
            ELSARO_TraceActivateMaskError(bactive);
        }

        /// <summary>
        /// Activates or deactivates the selection of warning trace output only.
        /// </summary>
        /// <param name="bactive">Activates/deactivates the selection of warning trace output only.</param>
        public void ActivateMaskWarning(bool bactive)
        {
            ELSARO_TraceActivateMaskWarning(bactive);
        }

        /// <summary>
        /// Activates or deactivates the selection of information trace output only. 
        /// </summary>
        /// <param name="bactive">Activates/deactivates the selection of information trace output only.</param> 
        public void ActivateMaskInformation(bool bactive)
        {
            ELSARO_TraceActivateMaskInformation(bactive);
        }

        /// <summary>
        /// Activates or deactivates the output of a time stamp as prefix for the timestamp: 
        /// local system time (HH:MM:SS).
        /// </summary>
        /// <param name="bactive">Activates/deactivates the output of a time stamp as prefix for the time stamp</param>
        public void ActivateOutputOptionTimestamp(bool bactive)
        {
            ELSARO_TraceActivateOutputOptionTimestamp(bactive);
        }

        /// <summary>
        /// Activates or deactivates the output of a time stamp (milliseconds).
        /// </summary>
        /// <param name="bactive">Activates/deactivates the output of a time stamp (milliseconds)</param>
        public void ActivateOutputOptionTimestampDiff(bool bactive)
        {
            ELSARO_TraceActivateOutputOptionTimestampDiff(bactive);
        }

        /// <summary>
        /// Activates or deactivates the output of the ThreadId. 
        /// </summary>
        /// <param name="bactive">Activates/deactivates the output of the ThreadID.</param>
        public void ActivateOutputOptionThreadId(bool bactive)
        {
            ELSARO_TraceActivateOutputOptionThreadID(bactive);
        }

        /// <summary>
        /// Activates or deactivates the output of the filename and line number.
        /// </summary>
        /// <param name="bactive">Activates or deactivates the output of the filename and line number</param>
        public void ActivateOutputOptionPrefix(bool bactive)
        {
            ELSARO_TraceActivateOutputOptionPrefix(bactive);
        }

        /// <summary>
        /// Private so the only instance comes from Instance; all state lives in the native library.
        /// </summary>
        private Trace() { }

        /// <summary>
        /// Returns the singleton instance of the trace system
        /// </summary>
        public static Trace Instance
        {
            get
            {
                // Lazy creation without a lock; two threads may each create an instance, which is
                // harmless since it holds no state.
                if (me == null)
                {
                    me = new Trace();
                }
                return me;
            }
        }
    }
}
