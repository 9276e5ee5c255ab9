/*
 * Wraps a native polarization processor from elsaro_genicam.dll. The constructor creates the
 * native object, and instance methods pass its handle along with a Device handle for calibration
 * data, a Buffer as input, format choices and a thread limit; Get then writes the chosen format
 * into an Image the caller supplies. IsPolarized, GetFormatString and IsFormatAvailable are static
 * and need no native object. Every nonzero native status is handed to ThrowBGAPI2Exception.start,
 * and the native object is released only in the finalizer.
 */
using ELSARO;
using System;
using System.Runtime.InteropServices;
using System.Text;


namespace ELSARO
{
    public class Polarizer
    {

        /// <summary>
        /// Values fall into four blocks of twelve in the same order: the plain formats from 0, then
        /// _R at 256, _G at 512 and _B at 768, so each value is block base plus position; for
        /// example DOLP_G is 512 + 1 = 513 and UNPOL_B is 768 + 11 = 779.
        /// </summary>
        public enum Formats {

            AOP,
            DOLP,
            ADOLP,
            Intensity,
            Pol0Deg,
            Pol45Deg,
            Pol90Deg,
            Pol135Deg,
            ReflectionMin,
            ReflectionMax,
            POL,
            UNPOL,

            AOP_R = 256,
            DOLP_R,
            ADOLP_R,
            Intensity_R,
            Pol0Deg_R,
            Pol45Deg_R,
            Pol90Deg_R,
            Pol135Deg_R,
            ReflectionMin_R,
            ReflectionMax_R,
            POL_R,
            UNPOL_R,

            AOP_G = 512,
            DOLP_G,
            ADOLP_G,
            Intensity_G,
            Pol0Deg_G,
            Pol45Deg_G,
            Pol90Deg_G,
            Pol135Deg_G,
            ReflectionMin_G,
            ReflectionMax_G,
            POL_G,
            UNPOL_G,

            AOP_B = 768,
            DOLP_B,
            ADOLP_B,
            Intensity_B,
            Pol0Deg_B,
            Pol45Deg_B,
            Pol90Deg_B,
            Pol135Deg_B,
            ReflectionMin_B,
            ReflectionMax_B,
            POL_B,
            UNPOL_B
        }

        /// <summary>
        /// Native handle from ELSARO_Polarizer_Create; passed to every instance import and released
        /// by the finalizer.
        /// </summary>
        private IntPtr mpPolarizer;


        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Polarizer_Create(ref IntPtr pPolarizer);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Polarizer_Release(IntPtr pPolarizer);

        /// <summary>
        /// Takes a device handle, not a polarizer handle, and reports two flags through ref
        /// arguments.
        /// </summary>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Polarizer_IsPolarized(IntPtr pDevice, ref bool is_polarized, ref bool is_color);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Polarizer_Initialize(IntPtr pPolarizer, IntPtr pBuffer);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Polarizer_ReadCalibrationData(IntPtr pPolarizer, IntPtr pDevice);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Polarizer_EnableInterpolation(IntPtr pPolarizer, bool interpolate);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Polarizer_EnableSingleFormat(IntPtr pPolarizer, int format);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Polarizer_Enable(IntPtr pPolarizer, int format, bool enable);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Polarizer_Get(IntPtr pPolarizer, int format, IntPtr pImage);

        /// <summary>
        /// Called twice by GetFormatString: first with a null StringBuilder to learn the size, then
        /// with a buffer of that capacity.
        /// </summary>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Polarizer_GetFormatString(int format, StringBuilder pString, ref UInt64 piSize);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Polarizer_IsFormatAvailable(int format, bool color, ref bool pIsAvailable);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Polarizer_SetMaxThreads(IntPtr pPolarizer, UInt32 number);


        public Polarizer()
        {
            IntPtr pPolarizer = new IntPtr(0);
            // Create fills the local through ref; it is copied into mpPolarizer after the status
            // is checked.
            int nBGAPIError = ELSARO_Polarizer_Create(ref pPolarizer);
            if (nBGAPIError != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
            mpPolarizer = pPolarizer;
        }

        /// <summary>
        /// Native release happens here, not in Dispose, so the handle lives until garbage
        /// collection. A failed release is swallowed, because an exception that leaves a
        /// finalizer ends the process.
        /// </summary>
        ~Polarizer()
        {
            // The native release runs before Dispose(true), and only the status handling sits
            // inside the try, so Dispose(true) runs whatever the status.
            int nBGAPIError = ELSARO_Polarizer_Release(mpPolarizer);
            try
            {
                if (nBGAPIError != 0)
                {
                    ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
                }
            }
            catch (Exception)
            { }

            Dispose(true);
        }

        /// <summary>
        /// Static, so only the device is needed. is_color is written from a local after the call,
        /// replacing the caller's value; the return value is the polarized flag.
        /// </summary>
        public static bool IsPolarized(Device device, ref bool is_color)
        {
            bool is_polarized = false;
            bool t_is_color = false;
            int nBGAPIError = ELSARO_Polarizer_IsPolarized(device.getInternalPtr(), ref is_polarized, ref t_is_color);
            if (nBGAPIError != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
            is_color = t_is_color;

            return is_polarized;
        }

        /// <summary>
        /// Passes the Buffer's handle from getInternalPtr to the native object; the class keeps no
        /// reference to the Buffer itself.
        /// </summary>
        public void Initialize(Buffer buffer)
        {
            int nBGAPIError = ELSARO_Polarizer_Initialize(mpPolarizer, buffer.getInternalPtr());
            if (nBGAPIError != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
        }

        /// <summary>
        /// Passes the device handle together with the polarizer handle to the native calibration
        /// call.
        /// </summary>
        public void ReadCalibrationData(Device device)
        {
            int nBGAPIError = ELSARO_Polarizer_ReadCalibrationData(mpPolarizer, device.getInternalPtr());
            if (nBGAPIError != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
        }

        public void EnableInterpolation(bool interpolate)
        {
            int nBGAPIError = ELSARO_Polarizer_EnableInterpolation(mpPolarizer, interpolate);
            if (nBGAPIError != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
        }

        /// <summary>
        /// Converts the enum to its int value before the call, so AOP_R goes over as 256; Enable
        /// below does the same and adds an on or off flag.
        /// </summary>
        public void EnableSingleFormat(Formats format)
        {
            int nBGAPIError = ELSARO_Polarizer_EnableSingleFormat(mpPolarizer, Convert.ToInt32(format));
            if (nBGAPIError != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
        }


        public void Enable(Formats format, bool enable)
        {
            int nBGAPIError = ELSARO_Polarizer_Enable(mpPolarizer, Convert.ToInt32(format), enable);
            if (nBGAPIError != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
        }
        /// <summary>
        /// The Image comes from the caller and its handle is passed as the target of the native
        /// call.
        /// </summary>
        public void Get(Formats format, Image image)
        {
            int nBGAPIError = ELSARO_Polarizer_Get(mpPolarizer, Convert.ToInt32(format), image.getInternalPtr());
            if (nBGAPIError != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
        }

        /// <summary>
        /// Makes the same native call with the same arguments as Get.
        /// </summary>
        public void GetByPredefinedImage(Formats format, Image image)
        {
            int nBGAPIError = ELSARO_Polarizer_Get(mpPolarizer, Convert.ToInt32(format), image.getInternalPtr());
            if (nBGAPIError != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
        }


        /// <summary>
        /// Static; the first call with null fills pSize, the second fills a StringBuilder of that
        /// capacity, with the size cast to int for the capacity.
        /// </summary>
        public static String GetFormatString(Formats format)
        {
            UInt64 pSize = 0;
            int nBGAPIError = ELSARO_Polarizer_GetFormatString(Convert.ToInt32(format), null, ref pSize);
            if (nBGAPIError != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }

            StringBuilder t_pString = new StringBuilder((int)pSize);
            nBGAPIError = ELSARO_Polarizer_GetFormatString(Convert.ToInt32(format), t_pString, ref pSize);
            if (nBGAPIError != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }

            return t_pString.ToString();
        }


        /// <summary>
        /// Static; format and color flag go to the native check unchanged, and the answer comes
        /// back through is_available, which stays false unless the native side sets it.
        /// </summary>
        public static bool IsFormatAvailable(Formats format, bool color)
        {
            bool is_available = false;
            int nBGAPIError = ELSARO_Polarizer_IsFormatAvailable(Convert.ToInt32(format), color, ref is_available);
            if (nBGAPIError != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }

            return is_available;
        }


        /// <summary>
        /// Passes the limit to the native object unchanged.
        /// </summary>
        public void SetMaxThreads(UInt32 number)
        {
            int nBGAPIError = ELSARO_Polarizer_SetMaxThreads(mpPolarizer, number);
            if (nBGAPIError != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
        }



        #region IDisposable Member

        /// <summary>
        /// Read and set only by Dispose.
        /// </summary>
        private bool isDisposed = false;


        /// <summary>
        /// Only sets isDisposed: the isDisposing branch has no statements, and the flag is set on
        /// every call, first or repeat. The finalizer calls it after the native release.
        /// </summary>
        public void Dispose(bool isDisposing)
        {
            if (!isDisposed) // only dispose once!
            {
                if (isDisposing)
                {
                }
            }
            isDisposed = true;
        }

        #endregion

    }
}
