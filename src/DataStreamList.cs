using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

namespace ELSARO
{
    /// <summary>
    /// This class implements the List of all detected tl datastream
    /// </summary>
    public class DataStreamList : IEnumerable
    {
        /// <summary>
        /// This function returns the number of datastreams connected to the device. If zero is returned the device has no datastream.
        /// </summary>
        /// <param name="pDevice">The pointer to the device.</param>
        /// <param name="piNumDataStreams">Returns the number of available datastreams.</param>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Device_GetNumDataStreams(global::System.IntPtr pDevice, ref uint piNumDataStreams);


        /// <summary>
        /// This function returns a handle to a datastream of the device identified via the device handle.
        /// </summary>
        /// <param name="pDevice">The pointer to the device.</param>
        /// <param name="iIndex">The index or position of the wanted datastream. Index 0 corresponds to position 1.</param>
        /// <param name="pphDatastream">The returned handle of datastream if existing.</param>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Device_GetDataStream(global::System.IntPtr pDevice, uint iIndex, ref global::System.IntPtr pphDatastream);

        /// <summary>
        /// This function returns the ID of the current datastream. The id is returned as a string that has to be copied. 
        /// </summary>
        /// <param name="pStream">The pointer to the datastream.</param>
        /// <param name="sIDeviceID">An ID should be returned by this function.</param>
        /// <param name="piStringLength">Length of the p i string.</param>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_DataStream_GetID(global::System.IntPtr pStream, StringBuilder sDataStreamID, ref ulong piStringLength);

        /*
        * Generic list...
        * Default key = string, default value = based on above classes...
        * -> Initialized empty...
        */
        private Dictionary<string, ELSARO.DataStream> mDatastreamList = new Dictionary<string, ELSARO.DataStream>();

        internal ELSARO.Device mpDevice = null;

        /// <summary>
        /// Gets DataStreamId
        /// </summary>
        /// <param name="DataStreamId">DataStream id string to look for</param>
        /// <returns> DataStream on success</returns>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">if no datastream with that id string found...</exception>
        public ELSARO.DataStream this[string DataStreamId]
        {
            get
            {
                return mDatastreamList[DataStreamId];
            }
        }

        public Dictionary<string, ELSARO.DataStream>.KeyCollection Keys
        {
            get
            {
                return mDatastreamList.Keys;
            }
        }

        public Dictionary<string, ELSARO.DataStream>.ValueCollection Values
        {
            get
            {
                return mDatastreamList.Values;
            }
        }

        /// <summary>
        /// This function publhes number of available datastreams in the device, and the IDs of the datastream.
        /// </summary>
        public void Refresh()
        {
            List<global::System.IntPtr> pHandleList = new List<global::System.IntPtr>(); //Holds all found/valid datastream handles..

            int iReturn = 0;

            uint iNumDataStreams = 0;
            // There is no native update call, unlike the other lists; the count is read directly
            // from the device, so mpDevice must be set.
            if ((iReturn = ELSARO_Device_GetNumDataStreams(mpDevice.getInternalPtr(), ref iNumDataStreams)) != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
            }

            for (uint i = 0; i < iNumDataStreams; i++)
            {
                global::System.IntPtr pDataStream = new global::System.IntPtr(0);
                if ((iReturn = ELSARO_Device_GetDataStream(mpDevice.getInternalPtr(), i, ref pDataStream)) != Result.SUCCESS)
                {
                    ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
                }

                pHandleList.Add(pDataStream);
            }

            foreach (var pStream in pHandleList)
            {
                ulong iSize = 0;
                if ((iReturn = ELSARO_DataStream_GetID(pStream, null, ref iSize)) != Result.SUCCESS)
                {
                    ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
                }

                StringBuilder sId = new StringBuilder((int)iSize);
                if ((iReturn = ELSARO_DataStream_GetID(pStream, sId, ref iSize)) != Result.SUCCESS)
                {
                    ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
                }

                string sDataStreamId = sId.ToString();
                // A datastream that is already known keeps its object and gets the fresh handle; a
                // new id creates a wrapper tied to mpDevice.
                if (!mDatastreamList.ContainsKey(sDataStreamId))
                {
                    ELSARO.DataStream pIStrm = new ELSARO.DataStream(sDataStreamId, mpDevice, pStream);
                    mDatastreamList[sDataStreamId] = pIStrm;
                }
                else
                {
                    mDatastreamList[sDataStreamId].mpDataStream = pStream;
                }

            }

            //Cleanup
            List<string> kList = new List<string>(); //List to delete...

            foreach (var kp in mDatastreamList)
            {
                // Streams not among this pass's handles are removed after the loop, because the
                // dictionary cannot be changed while it is being enumerated.
                if (!pHandleList.Contains(kp.Value.getInternalPtr()))
                {
                    kList.Add(kp.Key);
                }
            }

            foreach (var s in kList)
            {
                mDatastreamList.Remove(s);
            }
        }
        /// <summary>
        /// Detects if a datastream handle is in the datastream list.
        /// </summary>
        /// <param name="id">The identifier of the datastream to find.</param>
        /// <returns></returns>
        public KeyValuePair<string, ELSARO.DataStream> find(string id)
        {
            KeyValuePair<string, ELSARO.DataStream> kvp = new KeyValuePair<string, ELSARO.DataStream>();
            try
            {
                ELSARO.DataStream value = null;
                // A null id raises ArgumentNullException here, which is rethrown as
                // INVALID_PARAMETER. A miss returns a default pair.
                if (mDatastreamList.TryGetValue(id, out value))
                {
                    kvp = new KeyValuePair<string, ELSARO.DataStream>(id, value);
                }
            }
            catch (global::System.ArgumentNullException )
            {
                ThrowBGAPI2Exception.start(Result.INVALID_PARAMETER, "Null value was passed", "DataStreamList.find");
            }

            return (kvp);
        }


        IEnumerator IEnumerable.GetEnumerator()
        {
            return new DatastreamListEnumeration(mDatastreamList);
        }

        /// <summary>
        /// Count number of elements in list
        /// </summary>
        /// <returns>Returns the number of datastreams in the list</returns>
        public int Count
        {
            get
            {
                return mDatastreamList.Count;
            }
        }
        /// <summary>
        /// This method removes all entries in the datastream list
        /// </summary>
        public void Clear()
        {
            // Open streams are closed first; the entries themselves are not disposed.
            foreach (var ds in mDatastreamList)
            {
                if (ds.Value.IsOpen)
                {
                    ds.Value.Close();
                }

            }

            mDatastreamList.Clear();
        }
    }

}
