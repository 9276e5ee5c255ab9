/*
 * Holds constants shared by the wrappers: the native library name and the Result codes that native
 * calls return.
 */
namespace ELSARO
{
    class common
    {
        //the unmanaged DLL name
        internal const string DllName = "elsaro_genicam.dll";

        private common() { }
    }

    /// <summary>
    /// SUCCESS is 0 and every failure code is negative. Wrappers compare only against SUCCESS, and
    /// ThrowBGAPI2Exception.start uses the other values to choose the exception type.
    /// </summary>
    class Result
    {
        public const int SUCCESS             =    0;
        public const int ERROR               = -1001;
        public const int NOT_INITIALIZED     = -1002;
        public const int NOT_IMPLEMENTED     = -1003;
        public const int RESOURCE_IN_USE     = -1004;
        public const int ACCESS_DENIED       = -1005;
        public const int INVALID_HANDLE      = -1006;
        public const int NO_DATA             = -1008;
        public const int INVALID_PARAMETER   = -1009;
        public const int TIMEOUT             = -1011;
        public const int ABORT               = -1012;
        public const int INVALID_BUFFER      = -1013;
        public const int NOT_AVAILABLE       = -1014;
        public const int OBJECT_INVALID      = -1098;
        public const int LOWLEVEL_ERROR      = -1099;
    }

}
