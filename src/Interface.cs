/*
 * Wraps a native interface handle from elsaro_genicam.dll and exposes its open state, device list,
 * node maps and descriptive strings. Each operation passes mpInterface to a native entry point.
 * Any non-SUCCESS code goes to ThrowBGAPI2Exception.start, together with the library's last error
 * text and the calling method's signature. Instances are built internally around a handle the
 * caller already holds. Open must succeed before IsOpen reports true. Close tears down in order:
 * open devices first, then any PnP event registration, then the native interface. Node maps are
 * fetched lazily and cached until Close, while the display name and transport layer type are read
 * again from the library on every access.
 */
namespace ELSARO
{
	using global::System;
	using global::System.Text;
	using global::System.Runtime.InteropServices;
	using global::System.Collections;
	using global::System.Collections.Generic;
	using ELSARO.Exceptions;
	using ELSARO.Events;


	/// <summary>
	/// Wrapper class for the Interface in the bgapi. 
	/// </summary>
	public class Interface : InterfaceEventControl
	{
		/// <summary>
		/// Identifier handed in by the constructor and returned unchanged by Id; it is never read
		/// back from the library.
		/// </summary>
		private String				mInterfaceId;
		/// <summary>
		/// Owning system, returned by Parent.
		/// </summary>
		private System				mSystem;
		/// <summary>
		/// Each native entry point returns an int status compared against Result.SUCCESS; the
		/// string getters accept a null buffer so that only the required length is written back.
		/// </summary>
		[DllImport("elsaro_genicam.dll")]		private static extern int	ELSARO_Interface_Open						(IntPtr pInterface);
		[DllImport("elsaro_genicam.dll")]		private static extern int	ELSARO_Interface_Close						(IntPtr pInterface);
		[DllImport("elsaro_genicam.dll")]		private static extern int	ELSARO_Interface_GetNode					(IntPtr pInterface, StringBuilder name, ref IntPtr ppCurNode);
		[DllImport("elsaro_genicam.dll")]		private static extern int	ELSARO_Interface_GetNodeTree				(IntPtr pInterface, ref IntPtr ppNodeMap);
		[DllImport("elsaro_genicam.dll")]		private static extern int	ELSARO_Interface_GetNodeList				(IntPtr pInterface, ref IntPtr ppNodeMap);
		[DllImport("elsaro_genicam.dll")]		private static extern int	ELSARO_Interface_GetDisplayName				(IntPtr pInterface, StringBuilder pDisplayName, ref ulong piStringLength);
		[DllImport("elsaro_genicam.dll")]		private static extern int	ELSARO_Interface_GetTLType					(IntPtr pInterface, StringBuilder pTLType, ref ulong piStringLength);
		[DllImport("elsaro_genicam.dll")]		private static extern int	ELSARO_Interface_GetNumDevices				(IntPtr pInterface, ref uint piNumDevices);
		[DllImport("elsaro_genicam.dll")]		private static extern int	ELSARO_Interface_UpdateDeviceList			(IntPtr pInterface, ref Boolean pbChanged, ulong iTimeout);
		[DllImport("elsaro_genicam.dll")]		private static extern int	ELSARO_Interface_CreateDevice				(IntPtr pInterface, StringBuilder sDeviceID, ref IntPtr ppDevice);
		[DllImport("elsaro_genicam.dll")]		private static extern int	ELSARO_System_GetInterface					(IntPtr pSystem, uint iIndex, ref IntPtr pphIface);//!<Get an interface of a system
		/// <summary>
		/// The finalizer passes false, so Close, which touches the device objects, never runs on the
		/// finalizer thread.
		/// </summary>
		~Interface() {Dispose(false);}
		/// <summary>
		/// mIsOpen becomes true only after the native open reports SUCCESS.
		/// </summary>
		public void							Open()
		{	
			int iRetVal;
			if((iRetVal = ELSARO_Interface_Open(mpInterface)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			this.mIsOpen = true;
		}
		public void							Close()
		{
			// Devices are shut down before the interface itself, and Close is called only on those
			// reporting IsOpen, so devices that were never opened are left alone.
			foreach(KeyValuePair<String, Device> pair in this.myDeviceList)
			{
				if(pair.Value.IsOpen)
					pair.Value.Close();
			}	
			// Every Device wrapper is dropped, open or not, so Devices is empty after Close.
			this.myDeviceList.Clear();

            // A failure to unregister is swallowed so the native close below still runs; only
            // IException is caught, other exception types still propagate.
            try
            {
                // Any mode ordered after UNREGISTERED counts as registered.
                if (this.EventMode > ELSARO.Events.EventMode.UNREGISTERED)
                {
                    UnregisterPnPEvent();
                }
            }
            catch(ELSARO.Exceptions.IException)
            { }

			int iRetVal;
			// Unlike the unregistration step, a failed native close is reported rather than
			// swallowed.
			if((iRetVal = ELSARO_Interface_Close(mpInterface)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			this.mIsOpen = false;
            // Dropping the cached maps makes NodeTree and NodeList fetch fresh maps from the
            // library after the interface is opened again.
            this.mNodeList = null;
            this.mNodeTree = null;

		}
		/// <summary>
		/// Goes through GetDisplayName, so every call makes two native calls; nothing is cached.
		/// </summary>
		public override		String			ToString()						{ return GetDisplayName();}
		public		 DeviceList			Devices							{ get { return myDeviceList;} }
		/// <summary>
		/// Fetched on first access and kept until Close sets the field back to null; NodeList below
		/// works the same way.
		/// </summary>
		public		 NodeMap			NodeTree						{ get { if (mNodeTree == null) mNodeTree = GetNodeTree(); return mNodeTree; } }
		public		 NodeMap			NodeList						{ get { if (mNodeList == null) mNodeList = GetNodeList(); return mNodeList; } }
		public		 String				Id								{ get { return mInterfaceId;} }
		/// <summary>
		/// Not cached, unlike the node maps: each read queries the library again.
		/// </summary>
		public		 String				DisplayName						{ get { return GetDisplayName(); } }
		public		 String				TLType							{ get { return GetTLType(); } }
		public		 bool				IsOpen							{ get { return mIsOpen;} }
		public		 System			Parent								{ get { return this.mSystem; } }
		/// <summary>
		/// Owned collection of Device wrappers; the constructor gives it a back-reference through
		/// its mpInterface field.
		/// </summary>
		private		 DeviceList			myDeviceList					= new DeviceList();
		private		 NodeMap			mNodeTree						= null,	//!< The nodemaptree of this interface
																		mNodeList						= null;	//!< The nodelist of this interface
		/// <summary>
		/// Lets the body of Dispose run at most once.
		/// </summary>
		private		 bool				isDisposed						= false;

		//! Pointer to the internally stored interface object
		internal	IntPtr					mpInterface						= new IntPtr(0);
		/// <summary>
		/// Wraps a handle obtained by the caller; it makes no native call and leaves the interface
		/// closed.
		/// </summary>
		internal Interface(String interfaceid, System pSystem, IntPtr pInterface) 
		{
			// Starting in UNREGISTERED makes Close skip PnP unregistration until a registration
			// has moved the mode past that value.
			EventMode = ELSARO.Events.EventMode.UNREGISTERED;
			this.mInterfaceId	= interfaceid;
			this.mSystem = pSystem;
			this.mpInterface	= pInterface;
			// mBgapiBaseObj is not declared in this class; it receives the same native handle as
			// mpInterface.
			mBgapiBaseObj = this.mpInterface;
			this.myDeviceList.mpInterface = this;
			this.mIsOpen = false;
		}

		/// <summary>
		/// Closes only when called with true, with a non-zero handle and an open interface, and
		/// discards any exception from Close. The handle is zeroed whenever the body runs.
		/// Afterwards GetNode, GetNodeTree and GetNodeList report NOT_INITIALIZED instead of
		/// calling the library.
		/// </summary>
		protected virtual void				Dispose(bool isDisposing)
		{
			if (!isDisposed)
			{
			    if ((this.mpInterface != IntPtr.Zero) && this.mIsOpen && isDisposing)
			    {
					   try
					   {
						   Close();
					   }
					   catch 
					   { 
					   }
			    }
				this.mpInterface = IntPtr.Zero;
				isDisposed = true;
			}
		}
		internal IntPtr						getInternalPtr()				{ return mpInterface; }
		/// <summary>
		/// Each lookup returns a new Node wrapper around the pointer the library writes back;
		/// results are not cached.
		/// </summary>
		internal Node						GetNode(String name)			
		{
			IntPtr pNode = new IntPtr(0);	
			int iRetVal;
			// Checked before the native call so a zeroed handle produces a NOT_INITIALIZED report
			// naming the requested node.
			if(mpInterface == IntPtr.Zero)
			{
				ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Node '" + name + "' is not available, because the node interface is not initialized. Possibly the object is not opened.", global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			if((iRetVal = ELSARO_Interface_GetNode(mpInterface, new StringBuilder(name), ref pNode)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			return new Node(pNode);
		}
		/// <summary>
		/// Called by the NodeTree property, which caches the result; calling it directly creates a
		/// new NodeMap wrapper each time.
		/// </summary>
		internal NodeMap					GetNodeTree()
		{
			IntPtr pNodeTree = new IntPtr(0);	
			int iRetVal;
			if(mpInterface == IntPtr.Zero)
			{
				ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Nodetree is not available, because the node interface is not initialized. Possibly the object is not opened", global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			if((iRetVal = ELSARO_Interface_GetNodeTree(mpInterface, ref pNodeTree)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			return new NodeMap(pNodeTree);
		}
		internal NodeMap					GetNodeList()
		{
			IntPtr pNodeList = new IntPtr(0);	
			int iRetVal;
			if(mpInterface == IntPtr.Zero)
			{
				ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Nodelist is not available, because the node interface is not initialized. Possibly the object is not opened", global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			if((iRetVal = ELSARO_Interface_GetNodeList(mpInterface, ref pNodeList)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			return new NodeMap(pNodeList);		  
		}
		/// <summary>
		/// Two native calls: the first, with a null buffer, only writes the needed length into
		/// iStringSize, and the second fills a StringBuilder of that capacity. For example, a
		/// reported length of 16 gives a buffer of capacity 16. The length is cast to int, so it
		/// has to fit in an int.
		/// </summary>
		internal String						GetDisplayName()
		{
			ulong iStringSize = 0;
			int iRetVal;
			if((iRetVal = ELSARO_Interface_GetDisplayName(mpInterface, null, ref iStringSize)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			StringBuilder pDisplayName = new StringBuilder((int)iStringSize);
			if((iRetVal = ELSARO_Interface_GetDisplayName(mpInterface, pDisplayName, ref iStringSize)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			return pDisplayName.ToString();
		}
		/// <summary>
		/// Same length-then-fill sequence as GetDisplayName, for the transport layer type.
		/// </summary>
		internal String						GetTLType()
		{
			ulong iStringSize = 0;
			int iRetVal;
			if((iRetVal = ELSARO_Interface_GetTLType(mpInterface, null, ref iStringSize)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			StringBuilder pTLType = new StringBuilder((int)iStringSize);
			if((iRetVal = ELSARO_Interface_GetTLType(mpInterface, pTLType, ref iStringSize)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			return pTLType.ToString();

		}
		/// <summary>
		/// Returns the count reported by the library; the Devices collection is neither read nor
		/// changed.
		/// </summary>
		internal uint						GetNumDevices()
		{
			uint iNumDevices = 0;
			int iRetVal;
			if((iRetVal = ELSARO_Interface_GetNumDevices(mpInterface, ref iNumDevices)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}
			return iNumDevices;
		}
		/// <summary>
		/// Passes iTimeout straight to the library and returns the changed flag it writes back; the
		/// managed Devices collection is not updated here.
		/// </summary>
		internal bool						UpdateDeviceList(ulong iTimeout)
		{
			Boolean pbChanged = false;
			int iRetVal;
			if((iRetVal = ELSARO_Interface_UpdateDeviceList(mpInterface, ref pbChanged, iTimeout)) != Result.SUCCESS)
			{
				ThrowBGAPI2Exception.start(iRetVal, ELSARO.Global.getInstance().GetLastError(), global::System.Reflection.MethodInfo.GetCurrentMethod().ToString());
			}

			return pbChanged;
		}

	}
}
