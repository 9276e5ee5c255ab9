/*
 * Wraps a native system handle from elsaro_genicam.dll. A public constructor loads one from a file
 * path; an internal constructor wraps a handle and id supplied by the caller. Open and Close
 * switch the native system's state. Close first closes each open Interface in the owned
 * InterfaceList and then empties the list. Node maps are fetched lazily and cached until Close.
 * Vendor, model, version, transport layer, file, path and display names are read from the library
 * on each access, using a length query followed by a fill. The native handle is released only by
 * Dispose with true, which the finalizer calls. After that, every internal getter finds the handle
 * zeroed and reports NOT_INITIALIZED.
 */
namespace ELSARO
{
	using global::System;
	using global::System.Text;
	using global::System.Runtime.InteropServices;
	using global::System.Collections;
	using global::System.Collections.Generic;
	using ELSARO.Events;

	/// <summary>
	/// Wrapper class for the System in the bgapi. 
	/// </summary>
	public class System : EventControl
    {
		/// <summary>
		/// Read from the native system by both constructors; for a system loaded from a file path
		/// it is the file name.
		/// </summary>
		private String mSystemId;															//!< The GenTL Spec provides a unique systemid.
        /// <summary>
        /// True when the object was built by the public file-path constructor, false when it was
        /// built by the internal constructor.
        /// </summary>
        internal bool mAddedByUser;




		//######################################################//
		private		 InterfaceList								myInterfaceList		= new InterfaceList();
		/// <summary>
		/// Cached node maps, filled on first access by the NodeTree and NodeList properties and set
		/// back to null by Close.
		/// </summary>
		private		 NodeMap									mNodeTree			= null,		//!< The nodetree of this system.
																mNodeList			= null;		//!< The nodelist of this system.
		/// <summary>
		/// Each native function returns an int status compared against Result.SUCCESS; the string
		/// getters accept a null buffer so that only the needed length is written back.
		/// </summary>
		[DllImport("elsaro_genicam.dll")]							private static extern int	ELSARO_System_GetNodeTree				(IntPtr pSystem, ref IntPtr ppNodeMap);//!<Get Nodemap/tree from the system
		/// <summary>
		/// Writes the new handle through the ref argument; ELSARO_ReleaseSystem is its counterpart
		/// and is called only from Dispose.
		/// </summary>
		[DllImport("elsaro_genicam.dll")]							private static extern int	ELSARO_LoadSystemFromPath				(StringBuilder filepath, ref IntPtr psystem);   //!<Constructor. Loads the system object from the given file
		[DllImport("elsaro_genicam.dll")]							private static extern int	ELSARO_ReleaseSystem					(IntPtr psystem);//!<Destructor. Release the system object
		[DllImport("elsaro_genicam.dll")]							private static extern int	ELSARO_System_GetNodeList				(IntPtr pSystem, ref IntPtr ppNodeMap);//!<Get Nodemap/list from the system
		[DllImport("elsaro_genicam.dll")]							private static extern int	ELSARO_System_Open						(IntPtr pSystem);//!<Open a system
		[DllImport("elsaro_genicam.dll")]							private static extern int	ELSARO_System_Close						(IntPtr pSystem);//!<Close a system
		[DllImport("elsaro_genicam.dll")]							private static extern int	ELSARO_System_GetID						(IntPtr pSystem, StringBuilder pId, ref ulong	piSize);//!<Get the id of a system
		[DllImport("elsaro_genicam.dll")]							private static extern int	ELSARO_System_GetVendor					(IntPtr pSystem, StringBuilder pVendor, 		ref ulong	piSize);//!<Get the vendor of a system
		[DllImport("elsaro_genicam.dll")]							private static extern int	ELSARO_System_GetModel					(IntPtr pSystem, StringBuilder pModel, 		ref ulong	piSize);//!<Get the model of a system
		[DllImport("elsaro_genicam.dll")]							private static extern int	ELSARO_System_GetVersion				(IntPtr pSystem, StringBuilder pVersion, 		ref ulong	piSize);//!<Get the version of a system
		[DllImport("elsaro_genicam.dll")]							private static extern int	ELSARO_System_GetTLType					(IntPtr pSystem, StringBuilder pTLType, 		ref ulong	piSize);//!<Get the TLType of a system
		[DllImport("elsaro_genicam.dll")]							private static extern int	ELSARO_System_GetFileName				(IntPtr pSystem, StringBuilder pName, 		ref ulong	piSize);//!<Get the filename of a system
		[DllImport("elsaro_genicam.dll")]							private static extern int	ELSARO_System_GetPathName				(IntPtr pSystem, StringBuilder pPathName, 	ref ulong	piSize);//!<Get the pathname of a system
		[DllImport("elsaro_genicam.dll")]							private static extern int	ELSARO_System_GetDisplayName			(IntPtr pSystem, StringBuilder pDisplayName, 	ref ulong	piSize);//!<Get the displayname of a system
		[DllImport("elsaro_genicam.dll")]							private static extern int	ELSARO_System_GetNumInterfaces			(IntPtr pSystem, ref uint	piNumIfaces);//!<Get the number of interfaces of a system 
		/// <summary>
		/// Takes a timeout and reports through pbChanged whether the native interface list changed.
		/// </summary>
		[DllImport("elsaro_genicam.dll")]							private static extern int	ELSARO_System_UpdateInterfaceList		(IntPtr pSystem, ref Boolean pbChanged, ulong	iTimeout);//!<Update the interfacelist of a system
		//########################################################//

		//! Provide the nodemap.
		public NodeMap NodeTree { get { if (mNodeTree == null) mNodeTree = GetNodeTree(); return mNodeTree; } }
		/// <summary>
		/// Fetched once and kept until Close, like NodeTree above; the string properties below
		/// instead query the library on every read.
		/// </summary>
		public NodeMap NodeList { get { if (mNodeList == null) mNodeList = GetNodeList(); return mNodeList; } }
		//! Provide the systemId
		public String Id { get { return mSystemId; } }
		//! Provide the vendor name
		public	String Vendor { get { return GetVendor(); } }
		//! Provide the model name
		public	String Model { get { return GetModel(); } }
		//! Provide the version information.
		public	String Version { get { return GetVersion(); } }
		//! Provide the transport layer name.
		public	String TLType { get { return GetTLType(); } }
		//! Provide the filename
		public	String FileName { get { return GetFileName(); } }
		//! Provide the pathname 
		public	String PathName { get { return GetPathName(); } }
		//! Provide the displayname
		public	String DisplayName { get { return GetDisplayName(); } }
		/// <summary>
		/// The same list object for the lifetime of this System; Close empties it but never
		/// replaces it.
		/// </summary>
		public InterfaceList Interfaces { get { return myInterfaceList; } }
		/// <summary>
		/// Set by Open after a successful native call and cleared by Close.
		/// </summary>
		public bool IsOpen { get { return mIsOpen; } }

		/// <summary>
		/// Zero after Dispose; every internal getter checks for zero before calling the library.
		/// </summary>
		internal IntPtr mpSystem = new IntPtr(0);														//!< Pointer to the internally stored system object
        private bool isDisposed = false;																//!< Indicates whether this obj was disposed.

		#region Ctors/Dtor
		/// <summary>
		/// Constructor. Loads the system object from the given file.
		/// </summary>
		/// <param name="filepath">The path of the system file.</param>
		public System(String filepath)
		{
			// Receives the handle written by the native loader; it is stored in mpSystem only
			// after the load reports SUCCESS.
			IntPtr pSystem = new IntPtr(0);	
			int iRetVal;
			if((iRetVal = ELSARO_LoadSystemFromPath(new StringBuilder(filepath), ref pSystem)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			this.mpSystem = pSystem;
            this.mAddedByUser = true;

			// Same two-step call as SystemList.Add: the id's length first, then the id.
			ulong iIdSize = 0;
			if((iRetVal = ELSARO_System_GetID(pSystem, null, ref iIdSize)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			StringBuilder pId = new StringBuilder((int)iIdSize);
			if((iRetVal = ELSARO_System_GetID(pSystem, pId, ref iIdSize)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			// The id is copied into a managed string once, so Id later returns it without another
			// native call.
			this.mSystemId = pId.ToString();

			// Back-reference that lets the interface list reach its owning system.
			this.myInterfaceList.mpSystem = this;
			// mBgapiBaseObj is not declared in this class; it receives the same handle as
			// mpSystem.
			mBgapiBaseObj = mpSystem;
			// A freshly loaded system starts closed; Open has to be called before it is used.
			this.mIsOpen = false;
		
		}


		/// <summary>
		/// Destructor to clean up the object.
		/// </summary>
        ~System() 
		{
            // Runs Dispose with true, so the native release takes place on the finalizer thread.
            // Any exception from it, including a reported release failure, is discarded, since an
            // exception escaping a finalizer would terminate the process.
            try
            {
                Dispose(true);
            }
            catch (Exception)
            { }
        }
		#endregion


		/// <summary>
		/// Opens the system.
		/// </summary>
		public void							Open()
		{
			int iRetVal;
			// mIsOpen becomes true only when the native open reports SUCCESS.
			if((iRetVal = ELSARO_System_Open(mpSystem)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}

			this.mIsOpen = true;
		}


		/// <summary>
		/// Closes the system.
		/// </summary>
		public void							Close()
		{
			// Each interface reporting IsOpen is closed before the system, and Interface.Close in
			// turn closes its open devices. Shutdown therefore runs devices, then interfaces, then
			// the system.
			foreach(KeyValuePair<String, Interface> pair in this.myInterfaceList)
			{
				if(pair.Value.IsOpen)
					pair.Value.Close();

			}
			// Emptied whether or not its interfaces were open, so Interfaces is empty after Close.
			this.myInterfaceList.Clear();

			int iRetVal;
			// The handle is passed to the library without the zero check the getters perform.
			if((iRetVal = ELSARO_System_Close(mpSystem)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}

			this.mIsOpen = false;
            // Dropping the caches makes NodeTree and NodeList fetch fresh maps after the next
            // Open.
            this.mNodeList = null;
            this.mNodeTree = null;
		}
	

		/// <summary>
		/// Provide the display name.
		/// </summary>
		/// <returns> The display name.</returns>
		public			override		String ToString()		{ return GetDisplayName(); }

		/// <summary>
		/// Wraps an existing handle with an id given by the caller; unlike the public constructor
		/// it makes no native call and marks the object as not added by the user.
		/// </summary>
		internal System(String systemid, IntPtr pSystem)
		{
			this.mSystemId		= systemid;
			this.mpSystem		= pSystem;
            this.mAddedByUser   = false;

			// Same back-reference as in the public constructor, so the interface list can reach
			// this system.
			this.myInterfaceList.mpSystem = this;
			mBgapiBaseObj = mpSystem;
            
		}



		/// <summary>
		/// Dispose the object and clean the internal pointers if possible.
		/// </summary>
		/// <param name="isDisposing">Indicates if the Dispose() method was called by the process garbage collector.</param>
		internal virtual void				Dispose(bool isDisposing)
		{
			// The native release runs only when isDisposing is true and the handle is non-zero.
			// When the release succeeds, is skipped, or returns NOT_INITIALIZED, the handle is
			// zeroed and isDisposed set. A later call then does nothing.
			if(!isDisposed)
			{
				//# free any managed resources.
				//# The only managed object in this class is the nodemap which is also garbage collected.
				if ((mpSystem != IntPtr.Zero) && isDisposing)
				{
					
					int iRetVal;
					if((iRetVal = ELSARO_ReleaseSystem(mpSystem)) != Result.SUCCESS)
					{
						// A NOT_INITIALIZED result from the release is not reported; every other
						// non-SUCCESS code is.
						if(iRetVal != Result.NOT_INITIALIZED)
							ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
					}
				}

				isDisposed = true;
				mpSystem = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Gives internal callers the raw handle, which is zero after Dispose.
		/// </summary>
		internal IntPtr						getInternalPtr() { return mpSystem; }

		/// <summary>
		/// Each call asks the library for the tree and wraps it in a new NodeMap; only the NodeTree
		/// property caches the result.
		/// </summary>
		internal NodeMap					GetNodeTree()
		{
			IntPtr pNodeTree = new IntPtr(0);	
			int iRetVal;
			if(this.mpSystem == IntPtr.Zero)
			{
				ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Nodetree is not available, because the node interface is not initialized. Possibly the object is not opened", global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			if((iRetVal = ELSARO_System_GetNodeTree(mpSystem, ref pNodeTree)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			return new NodeMap(pNodeTree);
		}

		/// <summary>
		/// Same as GetNodeTree but for the node list; the NodeList property is what keeps the
		/// result.
		/// </summary>
		internal NodeMap					GetNodeList()
		{
			IntPtr pNodeList = new IntPtr(0);	
			int iRetVal;
			if(this.mpSystem == IntPtr.Zero)
			{
				ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Nodelist is not available, because the node interface is not initialized. Possibly the object is not opened", global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			if((iRetVal = ELSARO_System_GetNodeList(mpSystem, ref pNodeList)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			return new NodeMap(pNodeList);
		}
		/// <summary>
		/// Two native calls: the first, with a null buffer, only writes the needed length into
		/// iStringSize, and the second fills a StringBuilder of that capacity.
		/// </summary>
		internal String						GetVendor()
		{
			ulong iStringSize	= 0;
			int iRetVal;
			//# Getting the vendor name for the system.
            if (this.mpSystem == IntPtr.Zero)
            {
                ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Nodetree is not available, because the node interface is not initialized. Possibly the object is not opened", global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
			if((iRetVal = ELSARO_System_GetVendor(mpSystem, null, ref iStringSize)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			// The length is cast to int, so a reported length of 20 becomes a buffer of capacity
			// 20; it has to fit in an int.
			StringBuilder pVendor = new StringBuilder((int)iStringSize);
			if((iRetVal = ELSARO_System_GetVendor(mpSystem, pVendor, ref iStringSize)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			return pVendor.ToString();
		}
		/// <summary>
		/// Same zero-handle check and length-then-fill sequence as GetVendor, for the model name.
		/// </summary>
		internal String						GetModel()
		{
			ulong iStringSize	= 0;
			int iRetVal;
			//# Getting the Model name for the system.
            if (this.mpSystem == IntPtr.Zero)
            {
                ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Nodetree is not available, because the node interface is not initialized. Possibly the object is not opened", global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
			if((iRetVal = ELSARO_System_GetModel(mpSystem, null, ref iStringSize)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			StringBuilder pModel = new StringBuilder((int)iStringSize);
			if((iRetVal = ELSARO_System_GetModel(mpSystem, pModel, ref iStringSize)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			return pModel.ToString();
		}
		/// <summary>
		/// Same sequence as GetVendor, for the version string.
		/// </summary>
		internal String						GetVersion()
		{
			ulong iStringSize	= 0;
			int iRetVal;
			//# Getting the Version name for the system.
            if (this.mpSystem == IntPtr.Zero)
            {
                ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Nodetree is not available, because the node interface is not initialized. Possibly the object is not opened", global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
			if((iRetVal = ELSARO_System_GetVersion(mpSystem, null, ref iStringSize)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			StringBuilder pVersion = new StringBuilder((int)iStringSize);
			if((iRetVal = ELSARO_System_GetVersion(mpSystem, pVersion, ref iStringSize)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			return pVersion.ToString();
		}
		/// <summary>
		/// Same sequence as GetVendor, for the transport layer type.
		/// </summary>
		internal String						GetTLType()
		{
			ulong iStringSize	= 0;
			int iRetVal;
			//Getting the TLType for the system.
            if (this.mpSystem == IntPtr.Zero)
            {
                ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Nodetree is not available, because the node interface is not initialized. Possibly the object is not opened", global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
			if((iRetVal = ELSARO_System_GetTLType(mpSystem, null, ref iStringSize)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			StringBuilder pTLType = new StringBuilder((int)iStringSize);
			if((iRetVal = ELSARO_System_GetTLType(mpSystem, pTLType, ref iStringSize)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			return pTLType.ToString();
		}
		/// <summary>
		/// Same sequence as GetVendor, for the file name the library reports for this system.
		/// </summary>
		internal String						GetFileName()
		{
			ulong iStringSize	= 0;
			int iRetVal;
			//Getting the FileName for the system.
            if (this.mpSystem == IntPtr.Zero)
            {
                ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Nodetree is not available, because the node interface is not initialized. Possibly the object is not opened", global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
			if((iRetVal = ELSARO_System_GetFileName(mpSystem, null, ref iStringSize)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			StringBuilder pName = new StringBuilder((int)iStringSize);
			if((iRetVal = ELSARO_System_GetFileName(mpSystem, pName, ref iStringSize)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			return pName.ToString();
		}
		/// <summary>
		/// Same sequence as GetVendor, for the path name the library reports for this system.
		/// </summary>
		internal String						GetPathName()
		{
			ulong iStringSize	= 0;
			int iRetVal;
			//Getting the PathName for the system.
            if (this.mpSystem == IntPtr.Zero)
            {
                ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Nodetree is not available, because the node interface is not initialized. Possibly the object is not opened", global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
			if((iRetVal = ELSARO_System_GetPathName(mpSystem, null, ref iStringSize)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			StringBuilder pPathName = new StringBuilder((int)iStringSize);
			if((iRetVal = ELSARO_System_GetPathName(mpSystem, pPathName, ref iStringSize)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			return pPathName.ToString();
		}
		/// <summary>
		/// Also backs ToString and the DisplayName property, so each of those costs two native
		/// calls and reports NOT_INITIALIZED after Dispose.
		/// </summary>
		internal String						GetDisplayName()
		{
			ulong iStringSize	= 0;
			int iRetVal;
			//Getting the DisplayName for the system.
            if (this.mpSystem == IntPtr.Zero)
            {
                ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Nodetree is not available, because the node interface is not initialized. Possibly the object is not opened", global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
			if((iRetVal = ELSARO_System_GetDisplayName(mpSystem, null, ref iStringSize)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			StringBuilder pDisplayName = new StringBuilder((int)iStringSize);
			if((iRetVal = ELSARO_System_GetDisplayName(mpSystem, pDisplayName, ref iStringSize)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			return pDisplayName.ToString();
		}
		/// <summary>
		/// Returns the count reported by the library; InterfaceList is neither read nor changed
		/// here.
		/// </summary>
		internal uint						GetNumInterfaces()
		{
			uint iNumIfaces = 0;
			int iRetVal;
			//Getting the NumInterfaces for the system.
            if (this.mpSystem == IntPtr.Zero)
            {
                ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Nodetree is not available, because the node interface is not initialized. Possibly the object is not opened", global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
			if((iRetVal = ELSARO_System_GetNumInterfaces(mpSystem, ref iNumIfaces)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}

			return iNumIfaces;
		}
		/// <summary>
		/// Passes iTimeout to the library unchanged and returns the changed flag it writes back;
		/// the managed InterfaceList is not updated here.
		/// </summary>
		internal bool						UpdateInterfaceList( ulong iTimeout)
		{
			Boolean pbChanged = false;
			int iRetVal;
			//Update the interfacelist for the system.
            if (this.mpSystem == IntPtr.Zero)
            {
                ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Nodetree is not available, because the node interface is not initialized. Possibly the object is not opened", global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
            }
			if((iRetVal = ELSARO_System_UpdateInterfaceList(mpSystem, ref pbChanged, iTimeout)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			return pbChanged;
		}

    }
}
