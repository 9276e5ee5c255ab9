/*
 * Wraps one native image handle from elsaro_genicam.dll and exposes its size, pixel format, pixel
 * buffer and node maps through calls into that library. Every member that reaches the native side
 * checks the int status it returns, and any nonzero status goes to ThrowBGAPI2Exception.start with
 * Global's last error text and the calling method's signature. Size, format and buffer are fetched
 * anew on each read, while the two node maps are built on first access and then kept. Release
 * frees the native image at most once, and the finalizer calls it for images the caller never
 * released.
 */
using ELSARO;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ELSARO
{
    public class Image
    {
        /// <summary>
        /// Instances are built only inside the library from a handle it already holds; the
        /// constructor makes no native call and does not check the pointer.
        /// </summary>
        internal Image(IntPtr pImage)
        {
            mpImage = pImage;
        }


        /// <summary>
        /// Gives other wrappers in the library the raw handle, for example Polarizer.Get, which
        /// passes it as the target image of its native call.
        /// </summary>
        internal IntPtr getInternalPtr()
        {
            return mpImage;
        }


        #region " imports "

        /// <summary>
        /// Each import returns an int status where 0 means success; the wrappers below treat any
        /// other value as an error code.
        /// </summary>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Image_Release(IntPtr pImage);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Image_Init(IntPtr pImage, UInt32 width, UInt32 height, StringBuilder pixelformat, IntPtr pBuffer, UInt64 uBufferSize);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Image_InitFromBuffer(IntPtr pImage, IntPtr pBuffer);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Image_Scale(IntPtr img_src, IntPtr img_dst, double scaling_factor_x, double scaling_factor_y);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Image_GetWidth(IntPtr pImage, ref UInt32 piWidth);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Image_GetHeight(IntPtr pImage, ref UInt32 piHeight);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Image_GetLength(IntPtr pImage, ref UInt64 pLength);

        /// <summary>
        /// Called twice by GetPixelformat: once with a null StringBuilder so only piSize is filled,
        /// then with a buffer of that capacity.
        /// </summary>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Image_GetPixelformat(IntPtr pImage, StringBuilder pPixelformat, ref UInt64 piSize);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Image_GetBuffer(IntPtr pImage, ref IntPtr ppBuffer);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Image_GetNodeTree(IntPtr pImage, ref IntPtr ppNodeMap);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Image_GetNodeList(IntPtr pImage, ref IntPtr ppNodeMap);

        #endregion

        /// <summary>
        /// Locks on the instance and checks mbReleased, so a second call, from the caller or from
        /// the finalizer, skips the native release.
        /// </summary>
        public void Release()
        {
            lock (this)
            {
                if( !mbReleased)
                {
                    // The flag is set before the native call, so even when the release reports an
                    // error the native release is not attempted again on a later call.
                    mbReleased = true;

                    int nBGAPIError = 0;
                    if ((nBGAPIError = ELSARO_Image_Release(mpImage)) != 0)
                    {
                        ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
                    }
                }
            }
        }

        /// <summary>
        /// The pixel format string is wrapped in a StringBuilder for marshaling; width, height,
        /// buffer pointer and buffer size go to the native init unchanged.
        /// </summary>
        public void Init(UInt32 width, UInt32 height, String pixelformat, IntPtr pBuffer, UInt64 uBufferSize)
        {
            StringBuilder t_pixelformat = new StringBuilder(pixelformat);

            int nBGAPIError = 0;
            if ((nBGAPIError = ELSARO_Image_Init(mpImage, width, height, t_pixelformat, pBuffer, uBufferSize)) != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
        }

        /// <summary>
        /// Passes the Buffer's mpBuffer handle together with this image's handle to the native init
        /// in a single call.
        /// </summary>
        public void Init(Buffer buffer)
        {
            int nBGAPIError = ELSARO_Image_InitFromBuffer(mpImage, buffer.mpBuffer);
            if (nBGAPIError != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
        }


        /// <summary>
        /// This image is the source and img_dst the target; both handles and the two factors are
        /// passed unchanged, so the destination must be an Image wrapper the caller already holds.
        /// </summary>
        public void Scale(Image img_dst, double scaling_factor_x, double scaling_factor_y)
        {
            int nBGAPIError = ELSARO_Image_Scale(mpImage, img_dst.mpImage, scaling_factor_x, scaling_factor_y);
            if (nBGAPIError != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
        }

        /// <summary>
        /// Width, Height, Length, PixelFormat and Buffer cache nothing; each read is a fresh native
        /// call, so reading Width twice calls ELSARO_Image_GetWidth twice and either read can fail.
        /// </summary>
        public UInt32 Width
        {
            get { return GetWidth(); }
        }

        public UInt32 Height
        {
            get { return GetHeight(); }
        }

        public UInt64 Length
        {
            get { return GetLength(); }
        }

        public String PixelFormat
        {
            get { return GetPixelformat(); }
        }

        /// <summary>
        /// Returns the pointer as the native side reports it; no data is copied into managed memory
        /// here.
        /// </summary>
        public IntPtr Buffer
        {
            get { return GetBuffer(); }
        }

        // member variables
        private NodeMap mNodeTree = null;
        /// <summary>
        /// Caches for NodeTree and NodeList; each stays null until its property is first read, then
        /// holds the NodeMap built from the native call.
        /// </summary>
        private NodeMap mNodeList = null;

        /// <summary>
        /// The NodeMap is built on the first read only and later reads return the same instance
        /// without a native call; if GetNodeTree does not return, the cache stays null and the next
        /// read tries again.
        /// </summary>
        public NodeMap NodeTree
        {
            get
            {
                if (mNodeTree == null)
                {
                    mNodeTree = GetNodeTree();
                }

                return mNodeTree;
            }
        }

        /// <summary>
        /// Same lazy pattern as NodeTree, backed by mNodeList and GetNodeList.
        /// </summary>
        public NodeMap NodeList
        {
            get
            {
                if (mNodeList == null)
                {
                    mNodeList = GetNodeList();
                }

                return mNodeList;
            }
        }

        /// <summary>
        /// The native image handle; every native call in the class passes it, and Scale also reads
        /// it from the destination image. The constructor replaces the zero initializer.
        /// </summary>
        private IntPtr mpImage = new IntPtr(0);
        /// <summary>
        /// Set once by Release and never cleared, so the native release runs at most once per
        /// instance.
        /// </summary>
        private bool mbReleased = false;

        /// <summary>
        /// The finalizer runs Release, so an image the caller never releases is still freed. A
        /// failed release is swallowed, because an exception that leaves a finalizer ends the process.
        /// </summary>
        ~Image()
        {
            lock (this)
            {
                try
                {
                    Release();
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// GetWidth, GetHeight and GetLength share one pattern: a zero-initialized local is filled
        /// through a ref argument and returned after the status check.
        /// </summary>
        internal UInt32 GetWidth()
        {
            UInt32 value = 0;

            int nBGAPIError = 0;
            if ((nBGAPIError = ELSARO_Image_GetWidth(mpImage, ref value)) != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }

            return value;
        }

        internal UInt32 GetHeight()
        {
            UInt32 value = 0;

            int nBGAPIError = 0;
            if ((nBGAPIError = ELSARO_Image_GetHeight(mpImage, ref value)) != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }

            return value;
        }

        internal UInt64 GetLength()
        {
            UInt64 value = 0;

            int nBGAPIError = 0;
            if ((nBGAPIError = ELSARO_Image_GetLength(mpImage, ref value)) != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }

            return value;
        }


        internal String GetPixelformat()
        {
            // The first call passes null and receives the needed size in size; the second passes a
            // StringBuilder with that capacity and receives the text.
            UInt64 size = 0;
            int nBGAPIError = 0;
            if ((nBGAPIError = ELSARO_Image_GetPixelformat(mpImage, null, ref size)) != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }

            // The size is cast to int because StringBuilder capacity is an int.
            StringBuilder t_value = new StringBuilder((int)size);

            if ((nBGAPIError = ELSARO_Image_GetPixelformat(mpImage, t_value, ref size)) != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }

            return t_value.ToString();
        }


        internal IntPtr GetBuffer()
        {
            IntPtr value = new IntPtr(0);
            int nBGAPIError = 0;
            if ((nBGAPIError = ELSARO_Image_GetBuffer(mpImage, ref value)) != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }

            return value;
        }

        internal NodeMap GetNodeTree()
        {
            IntPtr node_map = new IntPtr(0);
            int nBGAPIError = 0;

            // The NOT_INITIALIZED code and message are raised locally, without a native call, when
            // no native image handle is held.
            if (mpImage == IntPtr.Zero)
            {
                ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Nodetree is not available, because the node interface is not initialized.",
                global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }


            if ((nBGAPIError = ELSARO_Image_GetNodeTree(mpImage, ref node_map)) != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }

            // The returned NodeMap wraps the native pointer; when reached through NodeTree this
            // runs once per image.
            return new NodeMap(node_map);
        }

        internal NodeMap GetNodeList()
        {
            IntPtr node_map = new IntPtr(0);
            int nBGAPIError = 0;


            // Same handle check as in GetNodeTree, with a Nodelist message.
            if (mpImage == IntPtr.Zero)
            {
                ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Nodelist is not available, because the node interface is not initialized",
                global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }




            if ((nBGAPIError = ELSARO_Image_GetNodeList(mpImage, ref node_map)) != 0)
            {
                ThrowBGAPI2Exception.start(nBGAPIError, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }

            return new NodeMap(node_map);

        }


    }
}
