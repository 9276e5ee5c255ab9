using System;
using System.Text;

using System.Runtime.InteropServices;
using System.Reflection;


namespace ELSARO
{
    /// <summary>
    /// Process-wide access to the native last-error text; it is lazily created without a lock like
    /// Trace.
    /// </summary>
    class Global
    {
        //static
        private static Global me;

        /// <summary>
        /// Returns the last error code and associated error message.
        /// </summary>
        /// <param name="piErrorCode">Reference to an integer that receives the error code.</param>
        /// <param name="sErrText">Pointer to a string that receives the last error message</param>
        /// <param name="piSize">Size of the string in bytes that should be returned. 
        /// If there are more bytes available they are not returned.</param>
        /// <returns>Returns 0 if no error, otherwise an error code.</returns>
        [DllImport("elsaro_genicam.dll")]
        static extern int ELSARO_GetLastError(ref int piErrorCode, StringBuilder sErrText, ref UInt64 piSize);

        private Global() { }

        public static Global getInstance()
        {
            if (me == null)
            {
                me = new Global();
            }
            return me;
        }

        /// <summary>
        /// Returns a fixed message on failure instead of throwing, so it can be used where throwing
        /// is not wanted.
        /// </summary>
        internal string GetLastError(ref int errorcode)
        {
            UInt64 size = 0;
            int ret = 0;


            //
            // first call to get size of string 
            //
            if ((ret = ELSARO_GetLastError(ref errorcode, null, ref size)) != ELSARO.Result.SUCCESS)
            {
                // The first call with a null buffer only fills in the required size.
                return "Error in " + MethodInfo.GetCurrentMethod().ToString();
            }

            //
            // second call to get the error message
            //
            StringBuilder sb = new StringBuilder((int)size);
            if ((ret = ELSARO_GetLastError(ref errorcode, sb, ref size)) != ELSARO.Result.SUCCESS)
            {
                // size is cast to int; a size above Int32.MaxValue would overflow the capacity.
                return "Error in " + MethodInfo.GetCurrentMethod().ToString();
            }

            return sb.ToString();
        }

        internal String GetLastError()
        {
            int iErrorCode = 0;
            UInt64 size = 0;
            int ret = 0;
            // 
            // first call to get size of string 
            //
            if ((ret = ELSARO_GetLastError(ref iErrorCode, null, ref size)) != ELSARO.Result.SUCCESS)
            {
                // A fixed text instead of another GetLastError call, which would recurse.
                ThrowBGAPI2Exception.start(ret, "Error in " + MethodInfo.GetCurrentMethod().ToString(), MethodInfo.GetCurrentMethod().ToString());
            }
            
            //
            // second call to get the error message
            //
            StringBuilder sb = new StringBuilder((int)size);

            if ((ret = ELSARO_GetLastError(ref iErrorCode, sb, ref size)) != ELSARO.Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(ret, "Error in " + MethodInfo.GetCurrentMethod().ToString(), MethodInfo.GetCurrentMethod().ToString());
            }

            return sb.ToString();
        }
    }
}
