using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;


namespace ELSARO
{
    /// <summary>
    /// Class that manages the underlying buffer object.
    /// </summary>
    public class BufferList : IEnumerable
    {
        /// <summary>
        /// Buffer List
        /// </summary>
        private Dictionary<string, Buffer> mBufferList = new Dictionary<string, Buffer>();
        internal DataStream mpDataStream = null;

        [DllImport("elsaro_genicam.dll")]
        static extern int ELSARO_DataStream_GetNumDelivered
        (IntPtr pStream, ref UInt64 pNumDelivered);
        [DllImport("elsaro_genicam.dll")]
        static extern int ELSARO_DataStream_GetNumUnderrun
        (IntPtr pStream, ref UInt64 pNumUnderrun);
        [DllImport("elsaro_genicam.dll")]
        static extern int ELSARO_DataStream_GetNumAnnounced
        (IntPtr pStream, ref UInt64 pNumAnnounced);
        [DllImport("elsaro_genicam.dll")]
        static extern int ELSARO_DataStream_GetNumQueued
        (IntPtr pStream, ref UInt64 pNumQueued);
        [DllImport("elsaro_genicam.dll")]
        static extern int ELSARO_DataStream_GetNumAwaitDelivery
        (IntPtr pStream, ref UInt64 pNumAwaitDelivery);
        [DllImport("elsaro_genicam.dll")]
        static extern int ELSARO_DataStream_GetNumStarted
        (IntPtr pStream, ref UInt64 pNumStarted);
        [DllImport("elsaro_genicam.dll")]
        static extern int ELSARO_DataStream_FlushInputToOutputQueue
        (IntPtr pStream);
        [DllImport("elsaro_genicam.dll")]
        static extern int ELSARO_DataStream_FlushAllToInputQueue
        (IntPtr pStream);
        [DllImport("elsaro_genicam.dll")]
        static extern int ELSARO_DataStream_FlushUnqueuedToInputQueue
        (IntPtr pStream);
        [DllImport("elsaro_genicam.dll")]
        static extern int ELSARO_DataStream_DiscardOutputBuffers
        (IntPtr pStream);
        [DllImport("elsaro_genicam.dll")]
        static extern int ELSARO_DataStream_DiscardAllBuffers
        (IntPtr pStream);
        [DllImport("elsaro_genicam.dll")]
        static extern int ELSARO_DataStream_RevokeBuffer
        (IntPtr pStream, IntPtr phBuffer, ref IntPtr ppPrivate);

        /// <summary>
        /// Returns the IEnumerator for the buffer list.
        /// </summary>
        /// <returns>IEnumerator</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // The enumerator walks the dictionary itself, so adding or revoking a buffer during
            // enumeration invalidates it.
            return new BufferListEnumeration(mBufferList);
        }

        /// <summary>
        /// Returns the number records in the buffer list.
        /// </summary>
        /// <returns>Number of records</returns>
        public Int32 Count
        {
            get { return mBufferList.Count; }
        }

        /// <summary>
        /// Returns a collection of keys
        /// </summary>
        public Dictionary<string, Buffer>.KeyCollection Keys
        {
            get { return mBufferList.Keys; }
        }

        /// <summary>
        /// Returns a collection of buffer objects
        /// </summary>
        public Dictionary<string, Buffer>.ValueCollection Values
        {
            get { return mBufferList.Values; }
        }

        /// <summary>
        /// Returns a specific buffer object
        /// </summary>
        /// <returns>Returns the buffer. If the buffer can not be found an exception is thrown.</returns>
        public KeyValuePair<string, Buffer> find(string id)
        {
            // Starts as the default pair (null key, null value); a missing id returns this pair
            // rather than throwing, despite the summary.
            KeyValuePair<string, Buffer> buffer = new KeyValuePair<string, Buffer>();
            // TryGetValue throws ArgumentNullException only for a null id, which is turned into an
            // InvalidParameterException here.
            try
            {
                Buffer tmp = null;
                if (mBufferList.TryGetValue(id, out tmp))
                {
                    buffer = new KeyValuePair<string, Buffer>(id, tmp);
                }
            }
            catch (global::System.ArgumentNullException)
            {
                ThrowBGAPI2Exception.start(ELSARO.Result.INVALID_PARAMETER, "Null value was passed", "BufferList.find");
            }

            return buffer;
        }

        /// <summary>
        /// Removes from the input pool including all buffers in the internal queues 
        /// of the DataStream objects and puts them in the output pool.
        /// </summary>
        public void FlushInputToOutputQueue()
        {
            int ret = 0;

            // Every native call below follows one pattern: a non-zero result is mapped to a typed
            // exception carrying the native library's last error text. mpDataStream must be set
            // before any of them, or a NullReferenceException is thrown instead.
            if ((ret = ELSARO_DataStream_FlushInputToOutputQueue(mpDataStream.getInternalPtr())) != ELSARO.Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(ret, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());
            }
        }

        /// <summary>
        /// Puts all buffers from the input pool that have or have not been added to the acquisition engine 
        /// with ELSARO_DataStream_QueueBuffer() and all buffers belonging to the InputQueue and 
        /// OutputQueue of the DataStream into the input pool.
        /// </summary>
        public void FlushAllToInputQueue()
        {
            int ret = 0;

            if ((ret = ELSARO_DataStream_FlushAllToInputQueue(mpDataStream.getInternalPtr())) != ELSARO.Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(ret, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());
            }
        }

        /// <summary>
        /// Puts all buffers that have not been added to the acquisition engine with ELSARO_DataStream_QueueBuffer() 
        /// into the input pool.
        /// </summary>
        public void FlushUnqueuedToInputQueue()
        {
            int ret = 0;

            if ((ret = ELSARO_DataStream_FlushUnqueuedToInputQueue(mpDataStream.getInternalPtr())) != ELSARO.Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(ret, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());
            }
        }

        /// <summary>
        /// Discards all buffers in the OutputQueue of a DataStream.
        /// </summary>
        public void DiscardOutputBuffers()
        {
            int ret = 0;

            if ((ret = ELSARO_DataStream_DiscardOutputBuffers(mpDataStream.getInternalPtr())) != ELSARO.Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(ret, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());
            }
        }

        /// <summary>
        /// Discards all buffers from all queues of a DataStream.
        /// </summary>
        public void DiscardAllBuffers()
        {
            int ret = 0;

            if ((ret = ELSARO_DataStream_DiscardAllBuffers(mpDataStream.getInternalPtr())) != ELSARO.Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(ret, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());
            }
        }

        /// <summary>
        /// Removes all buffers in the list
        /// </summary>
        public void RemoveAll()
        {
            // A fresh enumerator is taken on each pass because RevokeBuffer removes from the
            // dictionary, which would invalidate a running enumerator.
            while (mBufferList.Count > 0)
            {
                Dictionary<string, Buffer>.Enumerator enumerator = mBufferList.GetEnumerator();
                // If a native revoke fails, RevokeBuffer throws before removing the entry, so the
                // loop ends by exception rather than spinning on the same buffer.
                if (enumerator.MoveNext())
                {
                    this.RevokeBuffer(enumerator.Current.Value);
                }
            }
        }

        /// <summary>
        /// Removes a single buffer from the list.
        /// </summary>
        /// <param name="buffer">Buffer that should be removed.</param>
        /// <returns>Returns the user data of the buffer</returns>
        public object RevokeBuffer(Buffer buffer)
        {
            IntPtr ppPrivate = new IntPtr(0);
            int ret = 0;
            IntPtr bufferPtr = new IntPtr(0);
            // A null buffer is passed to the native side as a zero handle so the native library
            // reports the error; on success the managed code below would still dereference it.
            if (buffer != null) bufferPtr = buffer.getInternalPtr();

            // The native buffer is revoked first; the managed entry is dropped only after that
            // succeeds, so a failed revoke leaves the list unchanged.
            if ((ret = ELSARO_DataStream_RevokeBuffer(mpDataStream.getInternalPtr(), bufferPtr, ref ppPrivate)) != ELSARO.Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(ret, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());
            }

            // The Id is read after the native revoke, so it must stay valid on the managed object
            // once the handle is revoked.
            string bufferID = buffer.Id;
            if (mBufferList.ContainsKey(bufferID))
            {
                mBufferList.Remove(bufferID);
            }

            // ppPrivate is received but not used; the user data comes from the managed object
            // instead.
            return buffer.UserObject;
        }

        /// <summary>
        /// Add a buffer to the list
        /// </summary>
        /// <param name="buffer">Buffer that should be added.</param>
        public void Add(Buffer buffer)
        {
            // The data stream must be attached before announcing, since the announce works through
            // it.
            buffer.mpDataStream = mpDataStream;
            // An empty id is passed, so the id is the one the announce assigns; the key is read
            // from buffer.Id only after announcing for that reason.
            buffer.AnnounceBuffer("");
            // Dictionary.Add throws on a duplicate Id, leaving the buffer already announced but
            // not listed.
            mBufferList.Add(buffer.Id, buffer);
        }

        /// <summary>
        /// Add a buffer to the list 
        /// </summary>
        /// <param name="id">ID that should be used to add the buffer, if empty a random ID will be generated.</param>
        /// <param name="buffer">Buffer that should be added.</param>
        public void Add(string id, Buffer buffer)
        {
            buffer.mpDataStream = mpDataStream;
            // The key comes from buffer.Id after announcing, not from id, because an empty id gets
            // a generated one.
            buffer.AnnounceBuffer(id);
            mBufferList.Add(buffer.Id, buffer);
        }

        /// <summary>
        /// Returns the number of buffers inside the input pool of a data stream that have been filled.
        /// </summary>
        public UInt64 DeliveredCount
        {
            // Each counter property makes a native call on every read; values are live, not
            // cached, and can change between two reads.
            get { return GetNumDelivered(); }
        }

        /// <summary>
        /// Returns the number of missing buffers when the acquisition engine could not provide an 
        /// announced buffer in the moment it is expected.
        /// </summary>
        public UInt64 UnderrunCount
        {
            get { return GetNumUnderrun(); }
        }

        /// <summary>
        /// Returns the number of buffers that have been announced to a data stream.
        /// </summary>
        public UInt64 AnnouncedCount
        {
            get { return GetNumAnnounced(); }
        }

        /// <summary>
        /// Returns the number of buffers inside the InputQueue of a data stream.
        /// </summary>
        public UInt64 QueuedCount
        {
            get { return GetNumQueued(); }
        }

        /// <summary>
        /// Returns the number of buffers already enqueued in the data stream, 
        /// that are awaiting the acquisition engine to enqueue them.
        /// </summary>
        public UInt64 AwaitDeliveryCount
        {
            get { return GetNumAwaitDelivery(); }
        }

        /// <summary>
        /// Returns number of started acquisition engines of a data stream
        /// </summary>
        public UInt64 StartedCount
        {
            get { return GetNumStarted(); }
        }

        /// <summary>
        /// Returns the number of buffers inside the input pool of a data stream that have been filled.
        /// </summary>
        /// <returns>Number of buffers</returns>  
        internal UInt64 GetNumDelivered()
        {
            // Starts at zero; on failure the exception is thrown before this value is returned.
            UInt64 numDelivered = 0;
            int ret = 0;

            if ((ret = ELSARO_DataStream_GetNumDelivered(mpDataStream.getInternalPtr(), ref numDelivered)) != ELSARO.Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(ret, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());
            }

            return numDelivered;
        }

        /// <summary>
        /// Returns the number of missing buffers when the acquisition engine could not provide an 
        /// announced buffer in the moment it is expected. 
        /// </summary>
        /// <returns>Number of buffers</returns>  
        internal UInt64 GetNumUnderrun()
        {
            UInt64 numUnderrun = 0;
            int ret = 0;

            if ((ret = ELSARO_DataStream_GetNumUnderrun(mpDataStream.getInternalPtr(), ref numUnderrun)) != ELSARO.Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(ret, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());
            }

            return numUnderrun;
        }

        /// <summary>
        /// Returns the number of buffers that have been announced to a data stream.
        /// </summary>
        /// <returns>Number of buffers</returns> 
        internal UInt64 GetNumAnnounced()
        {
            UInt64 numAnnounced = 0;
            int ret = 0;

            if ((ret = ELSARO_DataStream_GetNumAnnounced(mpDataStream.getInternalPtr(), ref numAnnounced)) != ELSARO.Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(ret, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());
            }

            return numAnnounced;
        }

        /// <summary>
        /// Returns the number of buffers inside the InputQueue of a data stream.
        /// </summary>
        /// <returns>Number of buffers</returns> 
        internal UInt64 GetNumQueued()
        {
            UInt64 numQueued = 0;
            int ret = 0;

            if ((ret = ELSARO_DataStream_GetNumQueued(mpDataStream.getInternalPtr(), ref numQueued)) != ELSARO.Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(ret, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());
            }

            return numQueued;
        }

        /// <summary>
        /// Returns the number of buffers already enqueued in the data stream, that are awaiting 
        /// the acquisition engine to enqueue them.
        /// </summary>
        /// <returns>Number of buffers</returns> 
        internal UInt64 GetNumAwaitDelivery()
        {
            UInt64 numAwaitDelivery = 0;
            int ret = 0;

            if ((ret = ELSARO_DataStream_GetNumAwaitDelivery(mpDataStream.getInternalPtr(), ref numAwaitDelivery)) != ELSARO.Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(ret, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());
            }

            return numAwaitDelivery;
        }

        /// <summary>
        /// Returns number of started acquisition engines of a data stream.
        /// </summary>
        /// <returns>Number of buffers</returns> 
        internal UInt64 GetNumStarted()
        {
            UInt64 numStarted = 0;
            int ret = 0;

            if ((ret = ELSARO_DataStream_GetNumStarted(mpDataStream.getInternalPtr(), ref numStarted)) != ELSARO.Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(ret, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());
            }

            return numStarted;
        }
    }
}
