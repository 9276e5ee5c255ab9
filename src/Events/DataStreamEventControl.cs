/*
 * Delivers filled buffers from a native data stream, either on request through GetFilledBuffer or
 * from a background worker that polls the stream and raises NewBufferEvent. RegisterNewBufferEvent
 * switches EventMode. Entering EVENT_HANDLER starts a BackgroundWorker and spins until it reports
 * that it has started. Leaving that mode goes through backgroundWorker1_DoStop, which requests
 * cancellation, spins until the loop ends and drops every handler. Native buffer handles are
 * mapped back to Buffer objects through mDataStream.BufferList, so mDataStream must be set before
 * buffers are fetched.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.ComponentModel;

using ELSARO.Events;
using ELSARO.Exceptions;

namespace ELSARO.Events
{
    public class DataStreamEventControl : EventControl
    {
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_DataStream_GetFilledBuffer(IntPtr pStream, ref IntPtr phBuffer, UInt64 iTimeout);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_DataStream_CancelGetFilledBuffer(IntPtr pStream);

        /*
        * The NewBufferEvent event handler.
        */
        public delegate void NewBufferEventHandler(object sender, NewBufferEventArgs e);
        /// <summary>
        /// Handlers run on the background worker thread, not on the caller's thread; when none is
        /// attached, the worker requeues each buffer itself.
        /// </summary>
        public event NewBufferEventHandler NewBufferEvent;

        //background event worker
        global::System.ComponentModel.BackgroundWorker backgroundWorker1 = null;

        /// <summary>
        /// Supplies the BufferList used to turn native buffer handles into Buffer objects;
        /// GetFilledBuffer dereferences it whenever a handle comes back.
        /// </summary>
        internal DataStream mDataStream = null;

        public void RegisterNewBufferEvent(EventMode eventMode)
        {

            // Enum.IsDefined rejects values cast from integers outside the three named modes (0 to
            // 2).
            if (Enum.IsDefined(typeof(EventMode), eventMode) == false) ThrowBGAPI2Exception.start(Result.INVALID_PARAMETER, "The input EventMode is out of range.", MethodInfo.GetCurrentMethod().ToString());

            if (mIsOpen == false) ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "The event interface is not initialized. Possibly the object is not opened", MethodInfo.GetCurrentMethod().ToString());

            // Requesting the current mode again does nothing, so a second EVENT_HANDLER request
            // does not start a second worker.
            if (EventMode != eventMode)
            {

                // The worker is stopped before switching away, and DoStop also clears
                // NewBufferEvent, so handlers must be added again after such a switch.
                if (EventMode == EventMode.EVENT_HANDLER && eventMode != EventMode.EVENT_HANDLER)
                {
                    backgroundWorker1_DoStop();
                }

                if (eventMode == EventMode.EVENT_HANDLER)
                {
                    // Reset before starting so that the wait below sees this worker's start, not
                    // an earlier one.
                    bWasStarted = false;
                    backgroundWorker1 = new global::System.ComponentModel.BackgroundWorker();
                    backgroundWorker1.WorkerSupportsCancellation = true;
                    backgroundWorker1.DoWork += new DoWorkEventHandler(backgroundWorker1_DoWork);
                    backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);
                    backgroundWorker1.RunWorkerAsync();

                    // Yields the time slice until DoWork sets bWasStarted, so the method returns
                    // only once the worker is running.
                    while (bWasStarted == false)
                    {
                        Thread.Sleep(0);
                    }
                }

                EventMode = eventMode;

            }
        }

        public void UnregisterNewBufferEvent()
        {
            if (mIsOpen == false) ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "The event interface is not initialized. Possibly the object is not opened", MethodInfo.GetCurrentMethod().ToString());

            if (EventMode == EventMode.EVENT_HANDLER)
            {
                backgroundWorker1_DoStop();
            }

            EventMode = EventMode.UNREGISTERED;
        }

        public void CancelGetFilledBuffer()
        {
            int iRetVal = 0;

            // Calls the native cancel function for this stream handle; any nonzero result becomes
            // an exception carrying the library's last error text.
            iRetVal = DataStreamEventControl.ELSARO_DataStream_CancelGetFilledBuffer(mBgapiBaseObj);

            if (iRetVal != 0)
                ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());

        }

        public Buffer GetFilledBuffer(ulong iTimeout)
        {
            // Starts at zero so that a call that returns no handle leads to the null return below.
            IntPtr pHandle = new IntPtr(0);

            int iRetVal = DataStreamEventControl.ELSARO_DataStream_GetFilledBuffer(mBgapiBaseObj, ref pHandle, iTimeout);

            // TIMEOUT is treated as no buffer within the timeout rather than as an error; pHandle
            // stays zero and null is returned.
            if ((iRetVal != 0) && (iRetVal != Result.TIMEOUT))
                ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());

            if (pHandle == IntPtr.Zero) return null;

            // The native handle is mapped back to its managed Buffer by a linear search over the
            // stream's buffer list; a handle not found there raises ERROR.
            foreach (KeyValuePair<string, Buffer> entry in mDataStream.BufferList)
            {
                if (entry.Value.getInternalPtr() == pHandle)
                {
                    return entry.Value;
                }
            }
            ThrowBGAPI2Exception.start(Result.ERROR, "No object found, that matches the given index.", MethodInfo.GetCurrentMethod().ToString());
            return null;

        }

        /*
        * This method registers a EventHandler function that is going to be called once a new Buffer is filled.
        */
        public void RegisterNewBufferEventHandler(DataStreamEventControl.NewBufferEventHandler pEventHandler)
        {
            if (pEventHandler == null) ThrowBGAPI2Exception.start(Result.INVALID_PARAMETER, "Invalid EventHandler argument passed", MethodInfo.GetCurrentMethod().ToString());
            // Delegates accumulate, so adding the same handler twice makes it run twice for each
            // buffer.
            NewBufferEvent += pEventHandler;
        }

        internal void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Also clears the flag when DoWork ends through an exception other than IException,
            // which skips its own reset, so DoStop's wait can finish.
            bIsWorking = false;
        }

        internal void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            bIsWorking = true;
            // bIsWorking is set before bWasStarted, so by the time registration returns, DoStop
            // will wait for this loop.
            bWasStarted = true;

            Buffer pBuffer = null;
            do
            {
                // Any IException from fetching, from a handler or from requeueing is swallowed so
                // the loop keeps running; other exception types end the worker.
                try
                {
                    // The short timeout keeps the loop returning to check CancellationPending; a
                    // timeout yields null and the loop simply repeats.
                    pBuffer = GetFilledBuffer(100);

                    if (pBuffer != null)
                    {

                        if (NewBufferEvent != null)
                        {
                            // Runs synchronously, so the next buffer is not fetched until every
                            // handler returns; requeueing the buffer is then left to the handlers.
                            NewBufferEvent(this, new NewBufferEventArgs(pBuffer));
                        }
                        else
                        {
                            pBuffer.QueueBuffer();
                        }
                    }
                }
                catch (IException)
                {
                }

            } while (!backgroundWorker1.CancellationPending);
            // Marks the result as cancelled for RunWorkerCompleted.
            e.Cancel = true;
            this.bIsWorking = false;
        }

        internal void backgroundWorker1_DoStop()
        {
            if (backgroundWorker1 != null)
            {
                backgroundWorker1.CancelAsync();
                // The loop notices the cancel request only between iterations, so this wait can
                // last one fetch timeout plus any handler's running time.
                while (bIsWorking == true)
                {
                    Thread.Sleep(0);
                }
                backgroundWorker1.DoWork -= new DoWorkEventHandler(backgroundWorker1_DoWork);
                backgroundWorker1.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);
                backgroundWorker1 = null;
            }

            // Runs even when no worker existed, so every subscribed handler is always dropped.
            NewBufferEvent = null;

        }

        protected virtual void RaiseNewBufferEvent()
        {
            // Passes a null buffer, so handlers reached through this path must tolerate e carrying
            // no Buffer.
            if (NewBufferEvent != null)
                NewBufferEvent(this, new NewBufferEventArgs(null));
        }

        public DataStreamEventControl()
        {

        }
    }
}
