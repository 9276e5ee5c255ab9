using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;

using System.Runtime.InteropServices;
using System.Reflection;


namespace ELSARO
{
    /// <summary>
    /// Class that allows image manipulation.
    /// </summary>
    public sealed class ImageProcessor
    {
        /// <summary>
        /// Node maps are fetched lazily on first access and then kept for the object's life.
        /// </summary>
        NodeMap mNodeTree = null;
        /// <summary>
        /// Returns the node tree.
        /// </summary>
        public NodeMap NodeTree
        {
            get { if (mNodeTree == null) { mNodeTree = this.GetNodeTree(); } return mNodeTree; }
        }

        NodeMap mNodeList = null;
        /// <summary>
        /// Returns the node list.
        /// </summary>
        public NodeMap NodeList
        {
            get { if (mNodeList == null) { mNodeList = this.GetNodeList(); } return mNodeList; }
        }

        // Link to the image processor object
        //
        private IntPtr mpImageProcessor = new IntPtr(0);
        /// <summary>
        /// Guards Dispose so the native handle is released only once.
        /// </summary>
        bool isDisposed = false;

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_CreateImageProcessor
            (ref IntPtr pImgProc);
        [DllImport("elsaro_genicam.dll")]
        static extern int ELSARO_ReleaseImageProcessor
            (IntPtr pImgProc);
        [DllImport("elsaro_genicam.dll")]
        static extern int ELSARO_ImageProcessor_GetVersion
            (IntPtr pImgProc, StringBuilder pVersion, ref UInt64 piSize);
        
        [DllImport("elsaro_genicam.dll")]
        static extern int ELSARO_ImageProcessor_CreateEmptyImage
            (IntPtr pImgProc, ref IntPtr ppImage);
        [DllImport("elsaro_genicam.dll")]
        static extern int ELSARO_ImageProcessor_CreateImage
            (IntPtr pImgProc, UInt32 width, UInt32 height, StringBuilder pixelformat, IntPtr pBuffer, UInt64 uBufferSize, ref IntPtr ppImage);
        [DllImport("elsaro_genicam.dll")]
        static extern int ELSARO_ImageProcessor_GetNodeTree
            (IntPtr pImgProc, ref IntPtr ppNodeMap);
        [DllImport("elsaro_genicam.dll")]
        static extern int ELSARO_ImageProcessor_GetNodeList
            (IntPtr pImgProc, ref IntPtr ppNodeMap);
        [DllImport("elsaro_genicam.dll")]
        static extern int ELSARO_ImageProcessor_CreateTransformedImage
            (IntPtr pImgProc, IntPtr pImage, StringBuilder pixelformat, ref IntPtr ppImage);
        [DllImport("elsaro_genicam.dll")]
        static extern int ELSARO_ImageProcessor_TransformImageToBuffer
            (IntPtr img_proc, IntPtr image, StringBuilder pixel_format, IntPtr buffer, UInt64 buffer_size);

        /// <summary>
        /// Image processing class.
        /// </summary>
        public ImageProcessor()
        {
            // Assigned only after a successful create, so a failed constructor never leaves a
            // handle in mpImageProcessor.
            IntPtr pImgProc = new IntPtr(0);
            int ret = 0;

            if ((ret = ELSARO_CreateImageProcessor(ref pImgProc)) != ELSARO.Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(ret, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());
            } 
           
            mpImageProcessor = pImgProc;
        }

        ~ImageProcessor()
        {
            // Passes true from the finalizer, so the native handle is released even without an
            // explicit Dispose; a failed release is swallowed, because an exception that leaves a
            // finalizer ends the process.
            try
            {
                Dispose(true);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Returns the current version of the ImageProcessor.
        /// </summary>
        /// <returns></returns>
        public String GetVersion()
        {
            UInt64 iSize = 0;
            int ret = 0;

            // Two-step query: first a null buffer returns the needed size, then a buffer of that
            // capacity receives the text.
            if ((ret = ELSARO_ImageProcessor_GetVersion(mpImageProcessor, null, ref iSize)) != ELSARO.Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(ret, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());
            }

            StringBuilder sb = new StringBuilder((int)iSize);
            if ((ret = ELSARO_ImageProcessor_GetVersion(mpImageProcessor, sb, ref iSize)) != ELSARO.Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(ret, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Creates an image object without parameters that can be used as a target for an image transformation.
        /// </summary>
        /// <returns> Returns the created image ojbect</returns>
        public ELSARO.Image CreateImage()
        {
            IntPtr pImage = new IntPtr(0);
            int ret = ELSARO_ImageProcessor_CreateEmptyImage(mpImageProcessor, ref pImage);

            if (ret != ELSARO.Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(ret, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());
            }

            return new Image(pImage);
        }

        /// <summary>
        /// Creates an image object with given parameters. Can be used as a source for a transformation input.
        /// </summary>
        /// <param name="width">Width of the image.</param>
        /// <param name="height">Height of the image.</param>
        /// <param name="pixelformat">Pixelformat of the image.</param>
        /// <param name="pBuffer">Pointer to the buffer.</param>
        /// <param name="uBufferSize">The buffer size.</param>
        /// <returns>Returns the created image object.</returns>
        public ELSARO.Image CreateImage(UInt32 width, UInt32 height, String pixelformat, IntPtr pBuffer, UInt64 uBufferSize)
        {
            IntPtr pImage = new IntPtr(0);
            StringBuilder sPixelformat = new StringBuilder(pixelformat);
            int ret = 0;

            if ((ret = ELSARO_ImageProcessor_CreateImage(mpImageProcessor, width, height, sPixelformat, pBuffer, uBufferSize, ref pImage)) != ELSARO.Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(ret, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());
            }

            return new Image(pImage);
        }

        /// <summary>
        /// Creates an image object with empty parameters but the desired pixel format.
        /// The created image is being processed by the transformation algorithm to deliver the result.
        /// </summary>
        /// <param name="imageSource">Image object to transform.</param>
        /// <param name="dstPixelformat">Desired pixel format of the transformed image.</param>
        /// <returns>Returns the transformed image.</returns>
        public ELSARO.Image CreateTransformedImage(Image imageSource, String dstPixelformat)
        {
            IntPtr pImage = new IntPtr(0);
            StringBuilder sPixelformat = new StringBuilder(dstPixelformat);
            int ret = 0;

            if ((ret = ELSARO_ImageProcessor_CreateTransformedImage(
                mpImageProcessor, 
                imageSource.getInternalPtr(),
                sPixelformat, 
                ref pImage)) != ELSARO.Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(ret, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());
            }

            return new Image(pImage);
        }

        /// <summary>
        /// Creates a bitmap from an image.
        /// </summary>
        /// <param name="image">Image object to transform.</param>
        /// <param name="bColoredBitmap">True if create a color bitmap, false for a greyscale bitmap.</param>
        /// <returns>Returns the created bitmap.</returns>
        public Bitmap CreateBitmap(Image image, Boolean bColoredBitmap)
        {
            Bitmap bitmap = null;
            try
            {
                // Width and Height are cast to int; the bitmap is 24-bit RGB for colour or 8-bit
                // indexed for greyscale.
                bitmap = new Bitmap((int)image.Width, (int)image.Height, bColoredBitmap ? PixelFormat.Format24bppRgb : PixelFormat.Format8bppIndexed);

                if (!bColoredBitmap)
                {
                    // Create greyscale color table if greyscale bitmap is to be produced.
                    ColorPalette monoPalette = bitmap.Palette;
                    // An indexed bitmap gets a default palette; it is rewritten only if it has at
                    // least 256 entries, mapping index n to grey (n, n, n).
                    if (!(monoPalette.Entries.GetLength(0) < 256))
                    {
                        int alpha = 255;
                        for (int idx = 0; idx < 256; idx++)
                        {
                            monoPalette.Entries[idx] = Color.FromArgb(alpha, idx, idx, idx);
                        }
                        // The palette is a copy, so it must be assigned back for the change to
                        // take effect.
                        bitmap.Palette = monoPalette;
                    }
                }

                // The native transform writes into the locked pixels; UnlockBits in finally runs
                // even if the transform throws.
                BitmapData bmpData = bitmap.LockBits(
                    new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                    ImageLockMode.WriteOnly,
                    bitmap.PixelFormat);
                try
                {
                    // Output format must match the bitmap layout: BGR8 is the byte order of
                    // Format24bppRgb, Mono8 of Format8bppIndexed. The size is Stride * Height, for
                    // example 1024 * 768 = 786432 bytes for a 1024x768 mono image whose stride is
                    // already a multiple of 4.
                    int ret = ELSARO_ImageProcessor_TransformImageToBuffer(mpImageProcessor, image.getInternalPtr(),
                        new StringBuilder(bColoredBitmap ? "BGR8" : "Mono8"), bmpData.Scan0, (UInt64)(bmpData.Stride * bmpData.Height));

                    if (ret != ELSARO.Result.SUCCESS)
                    {
                        ThrowBGAPI2Exception.start(ret, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());
                    }
                }
                finally
                {
                    bitmap.UnlockBits(bmpData);
                }

                return bitmap;
            }
            catch (Exception)
            {
                // Any failure, including the typed exception from the transform, is replaced here
                // by a generic ErrorException, so the original code is lost. The bitmap, if made, is
                // disposed so its memory is not held until garbage collection.
                if (bitmap != null)
                    bitmap.Dispose();
                ThrowBGAPI2Exception.start(ELSARO.Result.ERROR, "Could not create bitmap.", MethodInfo.GetCurrentMethod().ToString());
                // Never reached because start always throws; only there to satisfy the compiler.
                return null;
            }
       }

        /// <summary>
        /// Returns the pointer to the unmanaged interface.
        /// </summary>
        /// <returns>
        /// The pointer to the unmanaged interface.
        /// </returns>
        internal IntPtr getInternalPtr()
        {
            return this.mpImageProcessor;
        }

        /// releases handle
        public void Dispose(Boolean isDisposing)
        {
            if (!isDisposed)
            {
                if (isDisposing)
                {
                    int ret = 0;

                    if ((ret = ELSARO_ReleaseImageProcessor(this.mpImageProcessor)) != ELSARO.Result.SUCCESS)
                    {
                        // NOT_INITIALIZED is ignored so disposal succeeds when the native library
                        // has already shut down.
                        if(ret != ELSARO.Result.NOT_INITIALIZED)
                        {
                            ThrowBGAPI2Exception.start(ret, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());
                        }
                    }
                }

                // Set even when isDisposing is false, in which case the native handle is not
                // released.
                isDisposed = true;
            }
        }

        /// <summary>
        /// Get the node tree from the image processor.
        /// </summary>
        /// <returns>Node map object that describes the features and functions of the API.</returns>
        internal NodeMap GetNodeTree()
        {
            IntPtr pNodeMap = new IntPtr(0);
            Int32 ret = 0;

            // A zero handle is reported as NOT_INITIALIZED before any native call.
            if (this.mpImageProcessor == IntPtr.Zero)
            {
                ThrowBGAPI2Exception.start(ELSARO.Result.NOT_INITIALIZED, "Nodetree is not available, because the node interface is not initialized.", MethodInfo.GetCurrentMethod().ToString());
            }
            if ((ret = ELSARO_ImageProcessor_GetNodeTree(this.mpImageProcessor, ref pNodeMap)) != ELSARO.Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(ret, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());
            }

            return new NodeMap(pNodeMap);
        }

        /// <summary>
        /// Get the node list from the image processor.
        /// </summary>
        /// <returns>Node map object that describes the features and functions of the API.</returns>
        internal NodeMap GetNodeList()
        {
            IntPtr pNodeMap = new IntPtr(0);
            Int32 ret = 0;

            if (this.mpImageProcessor == IntPtr.Zero)
            {
                ThrowBGAPI2Exception.start(ELSARO.Result.NOT_INITIALIZED, "Nodelist is not available, because the node interface is not initialized", MethodInfo.GetCurrentMethod().ToString());
            }
            if ((ret = ELSARO_ImageProcessor_GetNodeList(mpImageProcessor, ref pNodeMap)) != ELSARO.Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(ret, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());
            }

            return new NodeMap(pNodeMap);
        }
    }
}
