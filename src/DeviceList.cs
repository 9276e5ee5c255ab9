using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

namespace ELSARO
{
    /// <summary>
    /// This class implements the List of all detected tl devices
    /// </summary>
    public class DeviceList : IEnumerable
    {
        /// <summary>
        /// This function updates the list of devices connected and accessible by the interface. No device will be created if iInterface not currently open.
        /// </summary>
        /// <param name="pInterface">A pointer to a supported interface.</param>
        /// <param name="pbChanged">BOOL which represents if the function updates a list or not. The value hasn't changed if the function fails.</param>
        /// <param name="iTimeout">A timeout to wait for messages to come from the devices.</param>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Interface_UpdateDeviceList(global::System.IntPtr pInterface, ref bool pbChanged, ulong iTimeout);

        /// <summary>This function returns the number of devices already recognized by the interface. ELSARO_Interface_UpdateDeviceList should be called first...</summary>
        /// <param name="pInterface">A interfacehandle connected to the system.</param>
        /// <param name="piNumDevices">Returns the number of devices.</param>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Interface_GetNumDevices(global::System.IntPtr pInterface, ref uint piNumDevices);


        /// <summary>This function returns a handle to device.</summary>
        /// <param name="pInterface">A interfacehandle connected to the system.</param>
        /// <param name="iIndex">The index or position of the wanted device. Index 0 corresponds to the position 1.</param>
        /// <param name="pphDevice">A pointer to a returned handle of device. Needs to be freed...</param>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Interface_GetDevice(global::System.IntPtr pInterface, uint iIndex, ref global::System.IntPtr pphDevice);

        /// <summary>This function returns a pointer to char containing the devices ID (calls ELSARO_Device_GetID) identified via the device Handle.</summary>
        /// <param name="pDevice">The pdevice.</param>
        /// <param name="sIDeviceID">The s device identifier.</param>
        /// <param name="piStringLength">Length of the pi string.</param>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Device_GetID(global::System.IntPtr pDevice, StringBuilder sIDeviceID, ref ulong piStringLength);
        /*
        * Generic list...
        * Default key = string, default value = based on above classes...
        * -> Initialized empty...
        */
        private Dictionary<string, ELSARO.Device> mDeviceList = new Dictionary<string, ELSARO.Device>();

        internal ELSARO.Interface mpInterface = null;

        /// <summary>
        /// Gets DeviceId
        /// </summary>
        /// <param name="DeviceId">Device id string to look for</param>
        /// <returns> Device on success</returns>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">if no device with that id string found...</exception>
        public ELSARO.Device this[string DeviceId]
        {
            get
            {
                return mDeviceList[DeviceId];
            }
        }

        public Dictionary<string, ELSARO.Device>.KeyCollection Keys
        {
            get
            {
                return mDeviceList.Keys;
            }
        }

        public Dictionary<string, ELSARO.Device>.ValueCollection Values
        {
            get
            {
                return mDeviceList.Values;
            }
        }


        /// <summary>
        /// This function updates the list of devices connected and accessible by the interface. No device will be created if iInterface not currently open.
        /// </summary>
        /// <param name="iTimeout">A timeout to wait for messages to come from the devices.</param>
        public void Refresh(ulong iTimeout)
        {
            List<global::System.IntPtr> pHandleList = new List<global::System.IntPtr>(); //Holds all found/valid device handles...

            bool pbChanged = false;
            int iReturn = 0;

            // mpInterface must be assigned before Refresh. The native side creates no devices
            // unless that interface is open.
            if ((iReturn = ELSARO_Interface_UpdateDeviceList(mpInterface.getInternalPtr(), ref pbChanged, iTimeout)) != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
            }


            uint iNumDevices = 0;
            if ((iReturn = ELSARO_Interface_GetNumDevices(mpInterface.getInternalPtr(), ref iNumDevices)) != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
            }

            for (uint i = 0; i < iNumDevices; i++)
            {
                global::System.IntPtr pDevice = new global::System.IntPtr(0);
                if ((iReturn = ELSARO_Interface_GetDevice(mpInterface.getInternalPtr(), i, ref pDevice)) != Result.SUCCESS)
                {
                    ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
                }

                pHandleList.Add(pDevice);
            }

            foreach (var pdev in pHandleList)
            {
                ulong iSize = 0;
                if ((iReturn = ELSARO_Device_GetID(pdev, null, ref iSize)) != Result.SUCCESS)
                {
                    ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
                }

                StringBuilder sId = new StringBuilder((int)iSize);
                if ((iReturn = ELSARO_Device_GetID(pdev, sId, ref iSize)) != Result.SUCCESS)
                {
                    ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
                }

                string sDeviceId = sId.ToString();
                // A device that is already known keeps its object; only its native handle is
                // replaced, so callers' references remain usable.
                if (!mDeviceList.ContainsKey(sDeviceId))
                {
                    ELSARO.Device dev = new ELSARO.Device(sDeviceId, mpInterface, pdev);
                    mDeviceList[sDeviceId] = dev;
                }
                else
                {
                    mDeviceList[sDeviceId].mpDevice = pdev;
                }

            }

            //Cleanup
            List<string> kList = new List<string>(); //List to delete...

            foreach (var kp in mDeviceList)
            {
                // Devices that no longer report a handle are collected first, then removed outside
                // the loop, because a Dictionary cannot change while it is enumerated.
                if (!pHandleList.Contains(kp.Value.getInternalPtr()))
                {
                    kList.Add(kp.Key);
                }
            }

            foreach (var s in kList)
            {
                mDeviceList.Remove(s);
            }
        }
        /// <summary>
        /// Detects if a device handle is in the device list.
        /// </summary>
        /// <param name="id">The identifier of the device to find.</param>
        /// <returns></returns>
        public KeyValuePair<string, ELSARO.Device> find(string id)
        {
            KeyValuePair<string, ELSARO.Device> kvp = new KeyValuePair<string, ELSARO.Device>();
            try
            {
                ELSARO.Device value = null;
                // A null id throws inside TryGetValue and is reported as INVALID_PARAMETER; an
                // unknown id gives a default pair with a null value.
                if (mDeviceList.TryGetValue(id, out value))
                {
                    kvp = new KeyValuePair<string, ELSARO.Device>(id, value);
                }
            }
            catch (global::System.ArgumentNullException )
            {
                ThrowBGAPI2Exception.start(Result.INVALID_PARAMETER, "Null value was passed", "DeviceList.find");
            }

            return (kvp);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new DeviceListEnumeration(mDeviceList);
        }

        /// <summary>
        /// Count number of elements in list
        /// </summary>
        /// <returns>Returns the number of devices in the list</returns>
        public int Count
        {
            get
            {
                return mDeviceList.Count;
            }
        }

        /// <summary>
        /// This method removes all entries in the device list.
        /// </summary>
        public void Clear()
        {
            // Open devices are closed before the entries are dropped; they are not disposed.
            foreach (var dev in mDeviceList)
            {
                if (dev.Value.IsOpen)
                {
                    dev.Value.Close();
                }

            }

            mDeviceList.Clear();
        }
    }
}
