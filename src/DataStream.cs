/*
 * Wraps one native data-stream handle from elsaro_genicam.dll and forwards opening, closing,
 * acquisition control and node queries to P/Invoke functions. Every native call returns an int
 * status, and anything other than Result.SUCCESS is turned into an exception through
 * ThrowBGAPI2Exception.start, along with the library's last error text. Open marks the stream
 * open. Close tears down in order: it stops acquisition, unregisters the new-buffer event, empties
 * the buffer list, closes the native stream and drops the cached node maps. NodeTree and NodeList
 * are fetched once and cached until Close, while the other properties query the native side on
 * every read.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ELSARO
{
    /// <summary>
    /// Keeps the native handle in mpDataStream and mirrors it into the inherited mBgapiBaseObj, so
    /// both refer to the same native stream.
    /// </summary>
    public class DataStream : Events.DataStreamEventControl
    {
        /// <summary>
        /// Starts in POLLING event mode and closed, and hands the buffer list a back-reference to
        /// this stream.
        /// </summary>
        internal DataStream(string streamid, Device pDevice, global::System.IntPtr pDataStream)
            :base() 
        {
            EventMode = Events.EventMode.POLLING;
            mDataStreamId = streamid;
            mDevice = pDevice;
            mpDataStream = pDataStream;
            mBgapiBaseObj = mpDataStream;
            myBufferList.mpDataStream = this;
            mIsOpen = false;
        }

        /// <summary>
        /// Sets only the handle, so Id, ToString and Parent return null and the buffer list gets no
        /// back-reference to this stream.
        /// </summary>
        internal DataStream(global::System.IntPtr pDataStream)
            :base() 
        {
            EventMode = Events.EventMode.POLLING;
            mpDataStream = pDataStream;
            mBgapiBaseObj = mpDataStream;
            mIsOpen = false;
        }
        /// <summary>
        /// Goes through Dispose(false), which clears the handle and the disposed flag without
        /// calling Close.
        /// </summary>
        ~DataStream()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            // The isDisposed guard makes a second Dispose call a no-op, so Close runs at most once
            // from here.
            if (!isDisposed)
            {
                // The bitwise & evaluates both sides, so Close runs only for a live, open handle
                // when isDisposing is true. The finalizer passes false, so Close never runs on the
                // finalizer thread.
                if ((mpDataStream != global::System.IntPtr.Zero && mIsOpen) & isDisposing)
                {
                    // Errors from Close are swallowed so that disposal always reaches the lines
                    // below and marks the object disposed.
                    try
                    {
                        Close();
                    }
                    catch
                    {
                    }
                }

                // Zeroing the handle makes GetNode, GetNodeTree and GetNodeList fail with
                // NOT_INITIALIZED rather than pass a released handle to the native library.
                mpDataStream = global::System.IntPtr.Zero;
                isDisposed = true;
            }
        }

        internal global::System.IntPtr getInternalPtr() { return mpDataStream; }

        /// <summary>
        /// Asks the native side for the node by name and wraps the returned pointer in a new Node
        /// on every call; unlike NodeTree and NodeList, nothing is cached.
        /// </summary>
        internal Node GetNode(string name)
        {
            global::System.IntPtr pNewNode = new global::System.IntPtr(0);
            int retVal = 0;
            if (mpDataStream == global::System.IntPtr.Zero)
            {
                // NOT_INITIALIZED is the code reported when the native handle is zero, for example
                // after disposal.
                ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Node '" + name + "' is not available, because the node interface is not initialized. Possibly the object is not opened", global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
            // The name is passed as a StringBuilder, and pNewNode starts at zero and is filled
            // through the ref parameter.
            retVal = ELSARO_DataStream_GetNode(mpDataStream, new StringBuilder(name), ref pNewNode);
            if (retVal != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(retVal, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
            return new Node(pNewNode);
        }

        /// <summary>
        /// Same pattern as GetNode: it reports NOT_INITIALIZED for a zero handle, throws on a
        /// native failure, and otherwise wraps the returned map pointer.
        /// </summary>
        internal NodeMap GetNodeTree()
        {
            global::System.IntPtr pNewNodeMap = new global::System.IntPtr(0);
            int retVal = 0;
            if (mpDataStream == global::System.IntPtr.Zero)
            {
                ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Nodetree is not available, because the node interface is not initialized. Possibly the object is not opened", global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
            retVal = ELSARO_DataStream_GetNodeTree(mpDataStream, ref pNewNodeMap);
            if (retVal != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(retVal, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
            return new NodeMap(pNewNodeMap);
        }

        /// <summary>
        /// Same pattern as GetNodeTree, but calls the native node-list function.
        /// </summary>
        internal NodeMap GetNodeList()
        {
            global::System.IntPtr pNewNodeMap = new global::System.IntPtr(0);
            int retVal = 0;
            if (mpDataStream == global::System.IntPtr.Zero)
            {
                ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Nodelist is not available, because the node interface is not initialized. Possibly the object is not opened", global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
            retVal = ELSARO_DataStream_GetNodeList(mpDataStream, ref pNewNodeMap);
            if (retVal != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(retVal, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
            return new NodeMap(pNewNodeMap);
        }

        /// <summary>
        /// Each import returns an int status checked against Result.SUCCESS; output values come
        /// back through ref parameters.
        /// </summary>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_DataStream_Open(global::System.IntPtr pDataStream);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_DataStream_Close(global::System.IntPtr pDataStream);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_DataStream_GetNode(global::System.IntPtr pStream, StringBuilder name, ref global::System.IntPtr ppCurNode);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_DataStream_GetNodeTree(global::System.IntPtr pStream, ref global::System.IntPtr ppNodeMap);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_DataStream_GetNodeList(global::System.IntPtr pStream, ref global::System.IntPtr ppNodeMap);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_DataStream_RegisterFeatureChangedEvent(global::System.IntPtr pStream, ref global::System.IntPtr pphEvent);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_DataStream_UnregisterFeatureChangedEvent(global::System.IntPtr pStream);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_DataStream_GetPayloadSize(global::System.IntPtr pStream, ref ulong pPayloadsize);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_DataStream_GetIsGrabbing(global::System.IntPtr pStream, ref bool pIsGrabbing);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_DataStream_GetDefinesPayloadSize(global::System.IntPtr pStream, ref bool pDefinesPayloadSize);

        /// <summary>
        /// Called twice by GetTLType: first with a null buffer to learn the length, then with a
        /// buffer of that capacity.
        /// </summary>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_DataStream_GetTLType(global::System.IntPtr pStream, StringBuilder pTLType, ref ulong piStringLength);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_DataStream_StartAcquisition(global::System.IntPtr pStream, UInt64 iNumToAcquire);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_DataStream_StartAcquisitionContinuous(global::System.IntPtr pStream);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_DataStream_StopAcquisition(global::System.IntPtr pStream);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_DataStream_AbortAcquisition(global::System.IntPtr pStream);

        /// <summary>
        /// If the native open fails, the exception is thrown before mIsOpen is set, so IsOpen stays
        /// false and Dispose will not try to close.
        /// </summary>
        public void Open()
        {
            int hr = 0;
            if ((hr = ELSARO_DataStream_Open(mpDataStream)) != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(hr, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
            // Records this instance in the inherited mDataStream field before marking the stream
            // open.
            mDataStream = this;

            mIsOpen = true;
        }

        /// <summary>
        /// The steps run in order so that buffers are released only after acquisition is stopped
        /// and event delivery is unregistered, and the native stream is closed last.
        /// </summary>
        public void Close()
        {
            try
            {
                // be sure that there are no incoming images pending
                StopAcquisition();
            }
            catch (ELSARO.Exceptions.IException)
            {
                // no stream acqisition running 
                // this is no error, executing the 
                // close propecedure
            }


            try
            {
                // This relies on the enum's ordering: only event modes ordered after POLLING have
                // a new-buffer event to unregister, so polling streams skip the call.
                if ((Events.EventMode.POLLING < EventMode))
                {
                    UnregisterNewBufferEvent();
                }
            }
            catch (ELSARO.Exceptions.IException)
            {
                // no newbuffer event registered 
                // this is no error, executin the 
                // close propecedure
            }

            // Discarding and then removing happens only when the list holds buffers; with zero
            // buffers both calls are skipped.
            if (myBufferList.Count > 0)
            {
                myBufferList.DiscardAllBuffers();
                myBufferList.RemoveAll();
            }
            int hr = 0;
            // If the native close fails, the exception leaves mIsOpen true and the cached node
            // maps in place.
            if ((hr = ELSARO_DataStream_Close(mpDataStream)) != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(hr, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
            mIsOpen = false;

            // Clearing the caches makes the next NodeTree or NodeList read fetch fresh maps from
            // the native side.
            mNodeList = null;
            mNodeTree = null;
        }

        /// <summary>
        /// Asks the native side to acquire iNumToAcquire buffers, unlike the parameterless
        /// overload, which starts continuous acquisition.
        /// </summary>
        public void StartAcquisition(UInt64 iNumToAcquire)
        {
            int hr = 0;
            if ((hr = ELSARO_DataStream_StartAcquisition(mpDataStream, iNumToAcquire)) != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(hr, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
        }

        public void StartAcquisition()
        {
            int hr = 0;
            if ((hr = ELSARO_DataStream_StartAcquisitionContinuous(mpDataStream)) != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(hr, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
        }

        /// <summary>
        /// Close calls this first and treats any IException from it as "nothing running", so a
        /// failure here does not block closing.
        /// </summary>
        public void StopAcquisition()
        {
            int hr = 0;
            if ((hr = ELSARO_DataStream_StopAcquisition(mpDataStream)) != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(hr, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
        }

        /// <summary>
        /// Uses a separate native abort function from StopAcquisition; like the other wrappers, it
        /// throws on any non-SUCCESS status.
        /// </summary>
        public void AbortAcquisition()
        {
            int hr = 0;
            if ((hr = ELSARO_DataStream_AbortAcquisition(mpDataStream)) != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(hr, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
        }

        /// <summary>
        /// Queried on every read of PayloadSize and never cached, so the value follows the current
        /// native state.
        /// </summary>
        internal ulong GetPayloadSize()
        {
            ulong LSize = 0;
            int hr = 0;
            if ((hr = ELSARO_DataStream_GetPayloadSize(mpDataStream, ref LSize)) != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(hr, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
            return LSize;
        }

        /// <summary>
        /// Backs IsGrabbing, querying the native side on each read.
        /// </summary>
        internal bool GetIsGrabbing()
        {
            bool lFlag = false;
            int hr = 0;
            if ((hr = ELSARO_DataStream_GetIsGrabbing(mpDataStream, ref lFlag)) != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(hr, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
            return lFlag;
        }

        /// <summary>
        /// Backs IsDefinedPayloadSize, querying the native side on each read.
        /// </summary>
        internal bool GetDefinesPayloadSize()
        {
            bool lFlag = false;
            int hr = 0;
            if ((hr = ELSARO_DataStream_GetDefinesPayloadSize(mpDataStream, ref lFlag)) != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(hr, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
            return lFlag;
        }

        /// <summary>
        /// Uses a two-step length query. For example, if the first call reports lSize 12, the
        /// second call gets a StringBuilder with capacity 12 to fill.
        /// </summary>
        internal string GetTLType()
        {
            ulong lSize = 0;
            int hr = 0;
            // Getting required memory size.
            if ((hr = ELSARO_DataStream_GetTLType(mpDataStream, null, ref lSize)) != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(hr, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
            // lSize is a ulong and is narrowed to int here to set the StringBuilder's capacity.
            StringBuilder pTLType = new StringBuilder((int)lSize);
            if ((hr = ELSARO_DataStream_GetTLType(mpDataStream, pTLType, ref lSize)) != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(hr, Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
            return pTLType.ToString();
        }

        /// <summary>
        /// Returns the id given to the first constructor, or null for a stream built only from a
        /// handle.
        /// </summary>
        public override string ToString()
        {
            return mDataStreamId;
        }

        // properties:
        // i.e. get function
        public BufferList BufferList { get { return myBufferList; } }
        /// <summary>
        /// Loaded on first read and reused until Close clears it; a failed load throws and leaves
        /// the cache null, so the next read tries again.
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
        /// Cached the same way as NodeTree, using the native node-list call.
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
        public string Id { get { return mDataStreamId; } }
        /// <summary>
        /// These properties call the native library on each access and can throw when the query
        /// fails, for example when the handle has been zeroed by disposal.
        /// </summary>
        public ulong PayloadSize { get { return GetPayloadSize(); } }
        public bool IsGrabbing { get { return GetIsGrabbing(); } }
        public string TLType { get { return GetTLType(); } }
        public bool IsDefinedPayloadSize { get { return GetDefinesPayloadSize(); } }
        /// <summary>
        /// Reflects only this wrapper's flag, which Open sets and a successful Close clears; the
        /// native state is not queried.
        /// </summary>
        public bool IsOpen { get { return mIsOpen; } }
        public Device Parent { get { return mDevice; } }

        /// <summary>
        /// Created together with the stream and owned by it; Close empties it but keeps the same
        /// instance.
        /// </summary>
        BufferList myBufferList = new BufferList();
        /// <summary>
        /// Lazy caches for NodeTree and NodeList, reset to null by Close.
        /// </summary>
        NodeMap mNodeTree = null;
        NodeMap mNodeList = null;
        /// <summary>
        /// Set by Dispose so that a later Dispose or the finalizer does nothing.
        /// </summary>
        bool isDisposed = false;

        string mDataStreamId;
        Device mDevice;
        /// <summary>
        /// Zero means no native stream; the node getters check for zero and report NOT_INITIALIZED.
        /// </summary>
        internal global::System.IntPtr mpDataStream = new global::System.IntPtr(0);
    }
}
