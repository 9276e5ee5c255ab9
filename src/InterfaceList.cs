using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

namespace ELSARO
{
   /// <summary>
   /// This class implements the List of all detected tl interfaces
   /// </summary>
   public class InterfaceList : IEnumerable
    {
       /// <summary>This function updates the list of interfaces connected to the system. The value doesn't get changed if the function call failed.</summary>
       /// <param name="pSystem">The system handle.</param>
       /// <param name="pbChanged">information if something is changed.</param>
       /// <param name="iTimeout">The timeout to set.</param>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_System_UpdateInterfaceList(global::System.IntPtr pSystem, ref bool pbChanged, ulong iTimeout);

        /// <summary>ELSARO_System_GetNumInterfaces returns the number of interfaces connected to the system. Remark : returns 0 if there is no interface
        /// <param name="pSystem">The system handle.</param>
        /// <param name="piNumIfaces">The number of interfaces</param>
        /// </summary>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_System_GetNumInterfaces(global::System.IntPtr pSystem, ref uint piNumIfaces);


        /// <summary>ELSARO_System_GetInterface returns the interface handle on index.</summary>
        /// <param name="pSystem">The pointer to a ELSARO_system.</param>
        /// <param name="iIndex">The index of the searched interface.</param>
        /// <param name="pphIface">A pointer to an ELSARO_interface pointer (an empty interface_handle).</param>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_System_GetInterface(global::System.IntPtr pSystem, uint iIndex, ref global::System.IntPtr pphIface);

        /// <summary>This function returns a pointer to char containing the interface ID (calls ELSARO_Interface_GetID) identified via the interface Handle.</summary>
        /// <param name="pInterface">The p interface.</param>
        /// <param name="sIfaceID">The s iface ID.</param>
        /// <param name="piStringLength">Length of the p i string.</param>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Interface_GetID(global::System.IntPtr pInterface, StringBuilder sIfaceID, ref ulong piStringLength);


        /*
        * Generic list...
        * Default key = string, default value = based on above classes...
        * -> Initialized empty...
        */
       private Dictionary<string, ELSARO.Interface> mInterfaceList = new Dictionary<string,Interface>();

       internal ELSARO.System mpSystem = null;

       /// <summary>
       /// Gets InterfaceId
       /// </summary>
       /// <param name="InterfaceId">Interface id string to look for</param>
       /// <returns> Interface on success</returns>
       /// <exception cref="System.Collections.Generic.KeyNotFoundException">if no interface with that id string found...</exception>
       public ELSARO.Interface this[string InterfaceId]
       {
           get
           {
               return mInterfaceList[InterfaceId];
           }
       }

       public Dictionary<string, ELSARO.Interface>.KeyCollection Keys
       {
           get
           {
               return mInterfaceList.Keys;
           }
       }

       public Dictionary<string, ELSARO.Interface>.ValueCollection Values
       {
           get
           {
               return mInterfaceList.Values;
           }
       }
               
               
       /// <summary>ELSARO_System_UpdateInterfaceList
        /// This function updates the list of interfaces connected to the system.
        /// </summary>
        /// <param name="iTimeout">The timeout.</param>
        public void Refresh(ulong iTimeout)
        {
            List<global::System.IntPtr> pHandleList = new List<global::System.IntPtr>(); //Holds all found/valid iface handles..

            bool pbChanged = false;
            int iReturn = 0;

            // mpSystem must be set by the owner before Refresh; a null mpSystem throws
            // NullReferenceException.
            if ((iReturn = ELSARO_System_UpdateInterfaceList(mpSystem.getInternalPtr(), ref pbChanged, iTimeout)) != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
            }

            uint iNumIfaces = 0;
            if ((iReturn = ELSARO_System_GetNumInterfaces(mpSystem.getInternalPtr(), ref iNumIfaces)) != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
            }

            for (uint i = 0; i < iNumIfaces; i++)
            {
                global::System.IntPtr pIface = new global::System.IntPtr(0);
                if ((iReturn = ELSARO_System_GetInterface(mpSystem.getInternalPtr(), i, ref pIface)) != Result.SUCCESS)
                {
                    ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
                }

                pHandleList.Add(pIface);
            }

            foreach (var pInterface in pHandleList)
            {
                ulong iSize = 0;
                if ((iReturn = ELSARO_Interface_GetID(pInterface, null, ref iSize)) != Result.SUCCESS)
                {
                    ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
                }

                StringBuilder sId = new StringBuilder((int)iSize);
                if ((iReturn = ELSARO_Interface_GetID(pInterface, sId, ref iSize)) != Result.SUCCESS)
                {
                    ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
                }

                string sInterfaceId = sId.ToString();
                // An interface that is already known keeps its object, so references held by
                // callers stay valid across refreshes; only its handle is updated.
                if (!mInterfaceList.ContainsKey(sInterfaceId))
                {
                    ELSARO.Interface pInf = new ELSARO.Interface(sInterfaceId, mpSystem, pInterface);
                    mInterfaceList[sInterfaceId] = pInf;
                }
                else{

                     mInterfaceList[sInterfaceId].mpInterface = pInterface;
                }

            }


            //Cleanup
            List<string> kList = new List<string>(); //List to delete...

            foreach (var kp in mInterfaceList)
            {
                // Membership is tested by handle, not id, so an entry whose handle changed is kept
                // only because it was updated just above.
                if (!pHandleList.Contains(kp.Value.getInternalPtr()))
                {
                    kList.Add(kp.Key);
                }
            }

            foreach (var s in kList)
            {
                mInterfaceList.Remove(s);
            }

        }

       /// <summary>Detects if a key (identifier) is in the interface list.</summary>
       /// <param name="id">The identifier to find.</param>
       /// <returns>Key value pair.</returns>
       public KeyValuePair<string, ELSARO.Interface> find(string id)
       {
           KeyValuePair<string, ELSARO.Interface> kvp = new KeyValuePair<string, ELSARO.Interface>();
           try
           {
               ELSARO.Interface value = null;
               // A null id makes TryGetValue throw; that becomes INVALID_PARAMETER. A missing id
               // yields a default pair with null key and value.
               if (mInterfaceList.TryGetValue(id, out value))
               {
                   kvp = new KeyValuePair<string, ELSARO.Interface>(id, value);
               }
           }
           catch (global::System.ArgumentNullException )
           {
               ThrowBGAPI2Exception.start(Result.INVALID_PARAMETER, "Null value was passed", "InterfaceList.find");
           }
           return (kvp);
       }

       IEnumerator IEnumerable.GetEnumerator()
       {
           return new InterfaceListEnumeration(mInterfaceList);
       }

       /// <summary>Count number of elements in list</summary>
       public int Count
       {
           get
           {
               return mInterfaceList.Count;
           }
       }

       /// <summary>This method removes all entries in the interface list.</summary>
       public void Clear()
       {
           // Unlike SystemList.Clear, entries are closed but not disposed.
           foreach (var intf in mInterfaceList)
           {
               if (intf.Value.IsOpen)
               {
                   intf.Value.Close();
               }
           }

           mInterfaceList.Clear();
       }
    }
}
