using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

namespace ELSARO
{
   /// <summary>
   /// This class implements the List of all detected systems
   /// </summary>
    public sealed class SystemList : IEnumerable
    {
        /// <summary>
        /// Volatile so that the double-checked lock in Instance never sees a half-built list from
        /// another thread.
        /// </summary>
        private static volatile SystemList instance;
        private static object sync = new object();

        /// <summary>
        /// Holds the producer path that was in effect before CreateInstanceFromPath changed it.
        /// ReleaseInstance restores it, an empty one too; null means none is saved.
        /// </summary>
        private static string sEnv = null;
        /// <summary>
        /// When empty, Refresh scans the default locations; otherwise it scans only this folder.
        /// </summary>
        private static string producer_path_ = string.Empty;

        private Dictionary<string, ELSARO.System> mSystemList;

        /*
         * Interface to the software BGAPI2GENICAM
         */

        /// <summary>This function gets the enviroment setting as a pointer to a char</summary>
        /// <param name="producerpath">Path to the producer files</param>
        /// <param name="puSize">The size of the path.</param>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_GetEnv(StringBuilder producerpath, ref ulong puSize);

        /// <summary>This function sets the enviroment setting</summary>
        /// <param name="producerpath">The producer path to be set.</param>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_SetEnv(StringBuilder producerpath);

        /// <summary>Refreshes the list of available producer by scanning directories...</summary>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_UpdateSystemList();


        /// <summary>Refreshes the list of available producer by scanning directories given by string</summary>
        /// <param name="path">The path to the directory where the producers are stored.</param>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_UpdateSystemListFromPath(StringBuilder path);


        /// <summary>ELSARO_GetNumSystems returns the number of systems connected to the hardware. Remark : returns 0 if there is no interface.
        /// <param name="num">The number of systems.</param>
        /// </summary>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_GetNumSystems(ref uint num);


        /// <summary>ELSARO_GetSystem returns the system handle by index.
        /// <param name="index">The index.</param>
        /// <param name="psystem">The psystem.</param>
        /// </summary>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_GetSystem(uint index, ref global::System.IntPtr psystem);


        /// <summary>ELSARO_System_GetID returns the system id by handle.
        /// <param name="pSystem">The system pointer.</param>
        /// <param name="pId">The pointer to the identifier.</param>
        /// <param name="piSize">The size of the identifier.</param>
        /// </summary>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_System_GetID(global::System.IntPtr pSystem, StringBuilder pId, ref ulong piSize);


        /// <summary>ELSARO_ReleaseSystem This function releases all handles connected to this system and then the system handle itself.</summary>
        /// <param name="psystem">The psystem.</param>
        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_ReleaseSystem(global::System.IntPtr psystem);

        /// <summary>
        /// The list of producers...
        /// </summary>
        /// <remarks>Preffered way of searching the list.</remarks>
        /// <param name="id">The identifier.</param>
        /// <returns>KeyValuePair if found, empty otherwise.</returns>
        public KeyValuePair<string, System> find(string id)
        {
            KeyValuePair<string, System> kvp = new KeyValuePair<string, System>();
            try
            {
                System value = null;
                // TryGetValue throws ArgumentNullException for a null id. That exception is caught
                // below and turned into INVALID_PARAMETER.
                if (mSystemList.TryGetValue(id, out value))
                {
                    kvp = new KeyValuePair<string, System>(id, value);
                }
            }
            catch (global::System.ArgumentNullException )
            {
                
                ThrowBGAPI2Exception.start(Result.INVALID_PARAMETER, "Null value was passed", "SystemList.find");
            }
            
            // When the id is absent, this returns a default pair with a null key and a null value,
            // and does not throw.
            return (kvp);
        }

        /// <summary>
        /// Gets SystemId
        /// </summary>
        /// <param name="SystemId">Producer id string to look for</param>
        /// <returns> Producer on success</returns>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">if no Producer with that id string found...</exception>
        public ELSARO.System this[string SystemId]
        {
            get
            {
                // An unknown id throws KeyNotFoundException; use find when no throw is wanted.
                return mSystemList[SystemId];
            }
        }

        public Dictionary<string, System>.KeyCollection Keys
        {
            get
            {
                return mSystemList.Keys;
            }
        }

        public Dictionary<string, System>.ValueCollection Values
        {
            get
            {
                return mSystemList.Values;
            }
        }

        private SystemList()
        {
            mSystemList = new Dictionary<string, System>();
        }

        global::System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Holds the number of producer in the list.
        /// </summary>
        /// <returns>Returns the number of producer in the list</returns>
        public int Count
        {
            get
            {
                return mSystemList.Count;
            }
        }

        internal SystemListEnumeration GetEnumerator()
        {
            return new SystemListEnumeration(mSystemList);
        }

        /// <summary>
        /// This method removes all entries in the producer list.
        /// </summary>
        public void Clear()
        {
            // Every entry is disposed, and open ones are closed first. Clear therefore invalidates
            // any System that a caller still holds.
            foreach (var sys in mSystemList)
            {
                if(sys.Value.IsOpen)
                {
                    sys.Value.Close();
                }
                sys.Value.Dispose(true);
                
            }

            // This leaves the singleton alive but empty; a Refresh call fills it again.
            mSystemList.Clear();
        }
        /// <summary>
        /// The global instance of this class...
        /// </summary>
        /// <return>The Instance to hold producer list on success, null if not..</return>
        public static SystemList Instance
        {
            get
            {
                // For thread-safety -> http://msdn.microsoft.com/en-us/library/bb985579.aspx
                if (instance == null)
                {
                    lock (sync)
                    {
                        // The second check is needed because another thread may have created the
                        // list while this one waited on the lock.
                        if (instance == null)
                            instance = new SystemList();
                    }
                }
                return (instance);
            }
        }

        /// <summary>
        /// Creates the instance from path.
        /// </summary>
        /// <param name="producerpath">The Path to the producers...</param>
        /// <returns>A list to the producers within the  given path</returns>
        public static SystemList CreateInstanceFromPath(string producerpath)
        {
            lock (sync)
            {
                // The previous path is saved only while none is saved. A second call would otherwise
                // save this wrapper's own path as the one to restore; ReleaseInstance clears it.
                if (sEnv == null)
                {
                    sEnv = SystemList.getEnviromentPath();
                }

                SystemList.setEnviromentPath(producerpath);

                producer_path_ = producerpath;
            }
            // If the instance already existed, the same object comes back with its old entries;
            // the new path takes effect at the next Refresh.
            return (SystemList.Instance);
        }

        /// <summary>
        /// Releases the instance.
        /// </summary>
        public static void ReleaseInstance()
        {
            lock (sync)
            {
                if (instance != null)
                {
                    // The instance is not set to null. A later Instance call returns this same
                    // emptied list.
                    instance.Clear();

                    if (sEnv != null)
                    {
                        SystemList.setEnviromentPath(sEnv);
                        sEnv = null;
                    }
                    producer_path_ = "";
                }
            }
        }
        /// <summary>
        /// Retrieves the environment path as a string
        /// </summary>
        /// <returns>Environment path as string</returns>
        internal static string getEnviromentPath()
        {
            int iReturn = 0;
            ulong iSize = 0;
            
            // First call with a null buffer only reports the needed size in iSize; the second call
            // fills the buffer.
            iReturn = ELSARO_GetEnv(null, ref iSize);
            
            if ((iReturn != Result.SUCCESS))
            {
                ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
            }

            StringBuilder sEnv = new StringBuilder((int)iSize);
            
            iReturn = ELSARO_GetEnv(sEnv, ref iSize);
            
            if ((iReturn != Result.SUCCESS))
            {

                ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
            }

            return (sEnv.ToString());
        }

        /// <summary>
        /// Sets the environment path.
        /// </summary>
        /// <param name="env">The environment path as string</param>
        internal static void setEnviromentPath(string env)
        {
            int iReturn = 0;
            StringBuilder sEnv = new StringBuilder(env);
            if ((iReturn = ELSARO_SetEnv(sEnv)) != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
            }
        }

        /// <summary>
        /// Refreshes list of the detected producers.
        /// </summary>
        public void Refresh()
        {
            List<global::System.IntPtr> pHandleList = new List<global::System.IntPtr>(); //Holds all handles from detected producers...
            int iReturn = 0;

            // An empty producer_path_ means no folder was given, so the default producer search is
            // used.
            if (producer_path_.Length == 0)
            {
                if ((iReturn = ELSARO_UpdateSystemList()) != Result.SUCCESS)
                {
                    ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
                }
            }
            else
            {
                StringBuilder lpath = new StringBuilder(producer_path_);
                if ((iReturn = ELSARO_UpdateSystemListFromPath(lpath)) != Result.SUCCESS)
                {
                    ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
                }
            }

            uint iNumSystems = 0;
            if ((iReturn = ELSARO_GetNumSystems(ref iNumSystems)) != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
            }

            for (uint i = 0; i < iNumSystems; i++)
            {
                global::System.IntPtr pSys = new global::System.IntPtr(0);
                if ((iReturn = ELSARO_GetSystem(i, ref pSys)) != Result.SUCCESS)
                {

                    // RESOURCE_IN_USE is tolerated here, so pSys may still be zero when it is added
                    // to the handle list below.
                    if (iReturn != Result.RESOURCE_IN_USE)
                    {//busy is ok...
                        ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
                    }

                }
                pHandleList.Add(pSys);
            }

            foreach (var pSystem in pHandleList)
            {
                ulong iSize = 0;
                if ((iReturn = ELSARO_System_GetID(pSystem, null, ref iSize)) != Result.SUCCESS)
                {
                    ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
                }

                // Same two-step pattern: query the id length first, then fetch the id into a
                // buffer of that capacity.
                StringBuilder sId = new StringBuilder((int)iSize);
                if ((iReturn = ELSARO_System_GetID(pSystem, sId, ref iSize)) != Result.SUCCESS)
                {
                    ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
                }

                string sSystemId = sId.ToString();
                // The id is the key. A system found again keeps its wrapper object and only gets
                // the new native handle.
                if (!mSystemList.ContainsKey(sSystemId))
                {
                    ELSARO.System pSys = new ELSARO.System(sSystemId, pSystem);
                    mSystemList[sSystemId] = pSys;
                }
                else
                {
                    mSystemList[sSystemId].mpSystem = pSystem;
                }
            }

            List<string> kList = new List<string>(); //List to delete...

            foreach (var kp in mSystemList)
            {
                // Entries whose handle was not reported in this pass are dropped, unless the caller
                // added them with Add; those stay until Clear. Their keys are collected first,
                // because removing while iterating the dictionary would throw.
                if (!pHandleList.Contains(kp.Value.getInternalPtr()) && !addedByUser(kp.Value))
                {
                    kList.Add(kp.Key);
                }
            }

            foreach (var s in kList)
            {
                // Removed entries are neither closed nor disposed here, unlike in Clear.
                mSystemList.Remove(s);
            }
        }

        /// <summary>
        /// This functions adds device handle to the BGAPI2GENICAM.
        /// </summary>
        /// <param name="system">A system object with generic has been not detected by the BGAPI2GENICAM.</param>
        public void Add(ELSARO.System system)
        {
            int iReturn = 0;
            ulong iSize = 0;
            if ((iReturn = ELSARO_System_GetID(system.getInternalPtr(), null, ref iSize)) != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString()); 
            }

            StringBuilder sId = new StringBuilder((int)iSize);

            if ((iReturn = ELSARO_System_GetID(system.getInternalPtr(), sId, ref iSize)) != Result.SUCCESS)
            {
                ThrowBGAPI2Exception.start(iReturn, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString()); 
            }

            string sSystemId = sId.ToString();

            // The id is read from the native side, so an existing entry with the same id is
            // replaced without closing it.
            mSystemList[sSystemId] = system;

        }
        /// <summary>
        /// Detects if a system has been added by the user by calling InterfaceList.add or SystemList.add
        /// </summary>
        /// <param name="obj">A system object to look for.</param>
        /// <returns>true if added  by Interfacelist.add or SystemList.add, false if system has been not detected by the BGAPI2GENICAM.</returns>
        private bool addedByUser(ELSARO.System obj)
        {
            return obj.mAddedByUser;
        }

    }
}                               
