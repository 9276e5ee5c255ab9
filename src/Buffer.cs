using System;
using System.Text;					// needed for the StringBuilder type (BGAPI v1.2.16.37)
// Please note: All StringBuilders must have an initialized (Capacity) to avoid heap-corruption errors (BGAPI v1.2.16.37)
using System.Drawing;

namespace ELSARO
{
	/// <summary>
	/// Buffer Class for the ELSARO_GenApi C.NET wrapper
	/// <para> </para>
	/// <para>For more information please refer to the C-API SDK help reference of the ELSARO </para>
	/// <para> </para>
	/// @ingroup ELSARO_natives_net
	/// </summary>
	public class Buffer : Events.EventControl
	{
		#region BGAPIScriptsBinding
		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_CreateBuffer(ref global::System.IntPtr pBuffer);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_CreateBufferWithUserPtr(ref global::System.IntPtr pBuffer, global::System.IntPtr pUserObj);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_CreateBufferWithOptimizedSize(ref global::System.IntPtr pBuffer, global::System.IntPtr pUserObj);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_CreateBufferWithExternalMemory(ref global::System.IntPtr pBuffer, global::System.IntPtr pUserBuffer, UInt64 iSize, global::System.IntPtr pPrivate);


		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_DeleteBuffer(global::System.IntPtr phBuffer, ref global::System.IntPtr ppUserObj);

		#endregion

		#region BGAPIScriptsBinding
		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_DataStream_AnnounceBuffer(global::System.IntPtr pStream, global::System.IntPtr pBuffer);


		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_DataStream_QueueBuffer(global::System.IntPtr pStream, global::System.IntPtr phBuffer);
		#endregion

		#region BGAPIScriptsBinding
		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetNode(global::System.IntPtr pBuffer, StringBuilder name, ref global::System.IntPtr ppCurNode);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetNodeTree(global::System.IntPtr pBuffer, ref global::System.IntPtr ppNodeMap);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetNodeList(global::System.IntPtr pBuffer, ref global::System.IntPtr ppNodeMap);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetChunkNodeList(global::System.IntPtr pBuffer, ref global::System.IntPtr ppNodeMap);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetMemPtr(global::System.IntPtr phBuffer, ref global::System.IntPtr pBuffer);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetMemSize(global::System.IntPtr phBuffer, ref UInt64 pBufferSize);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetUserPtr(global::System.IntPtr phBuffer, ref global::System.IntPtr pUser);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetTimestamp(global::System.IntPtr phBuffer, ref UInt64 pTimestamp);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetHostTimestamp(global::System.IntPtr phBuffer, ref UInt64 pHostTimestamp);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetNewData(global::System.IntPtr phBuffer, ref bool pNewData);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetIsQueued(global::System.IntPtr phBuffer, ref bool pIsQueued);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetIsAcquiring(global::System.IntPtr phBuffer, ref bool pIsAcquiring);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetIsIncomplete(global::System.IntPtr phBuffer, ref bool pIsIncomplete);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetTLType(global::System.IntPtr phBuffer, StringBuilder pTLType, ref UInt64 piStringLength);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetSizeFilled(global::System.IntPtr phBuffer, ref UInt64 pSizeFilled);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetWidth(global::System.IntPtr phBuffer, ref UInt64 pWidth);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetHeight(global::System.IntPtr phBuffer, ref UInt64 pHeight);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetXOffset(global::System.IntPtr phBuffer, ref UInt64 pXOffset);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetYOffset(global::System.IntPtr phBuffer, ref UInt64 pYOffset);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetXPadding(global::System.IntPtr phBuffer, ref UInt64 pXPadding);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetYPadding(global::System.IntPtr phBuffer, ref UInt64 pYPadding);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetFrameID(global::System.IntPtr phBuffer, ref UInt64 pFrameID);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetImagePresent(global::System.IntPtr phBuffer, ref bool pImagePresent);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetImageOffset(global::System.IntPtr phBuffer, ref UInt64 pImageOffset);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetImageLength(global::System.IntPtr phBuffer, ref UInt64 pImageLength);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetPayloadType(global::System.IntPtr phBuffer, StringBuilder pPayloadType, ref UInt64 piStringLength);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetPixelFormat(global::System.IntPtr phBuffer, StringBuilder pPixelformat, ref UInt64 piStringLength);


		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetDeliveredImageHeight(global::System.IntPtr phBuffer, ref UInt64 pDeliveredPayloadsize);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetDeliveredChunkPayloadSize(global::System.IntPtr phBuffer, ref UInt64 pDeliveredChunkPayloadsize);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetContainsChunk(global::System.IntPtr phBuffer, ref bool pContainsChunk);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetChunkLayoutID(global::System.IntPtr phBuffer, ref UInt64 pChunkLayoutID);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_GetFileName(global::System.IntPtr phBuffer, StringBuilder pFileName, ref UInt64 piStringLength);

		#endregion

		#region BGAPIScriptsBinding
		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_RegisterFeatureChangedEvent(global::System.IntPtr pBuffer, ref global::System.IntPtr pphEvent);

		[global::System.Runtime.InteropServices.DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Buffer_UnregisterFeatureChangedEvent(global::System.IntPtr pBuffer);

		#endregion

		private string mBufferId;
		private NodeMap mNodeTree = null;
		private NodeMap mNodeList = null;
		private NodeMap mChunkNodeTree = null;
		private object mUserObj = null;

		internal global::System.IntPtr mpBuffer = new global::System.IntPtr(0);
		/** internal used parent datastream instance that created the buffer**/
		internal DataStream mpDataStream;

		/// <summary>
		/// <para>Class constructor of the Buffer Base object</para>
		/// <para>see ELSARO::Buffer constructor in the SDK manual.</para>
		/// @pre ELSARO/ELSARO_init.
		/// </summary>
		public Buffer()
		{
			mUserObj = null;
			mBufferId = "Buffer";					// default ID, if not set
			int res = 0;
			// Every constructor follows the same order: set the default id, create the native
			// buffer and throw on a nonzero result, then mark the object open, rebuild the id from
			// the handle and publish the handle to the base class as mBgapiBaseObj. Because the
			// throw comes first, a failed create never leaves mIsOpen set.
			if ((res = ELSARO_CreateBuffer(ref mpBuffer)) != 0)
			{
				//the constructor could not be built
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			mIsOpen = true;
			// The id embeds the native handle value, so ids differ between live buffers. For
			// example, handle 0x1A2B0 gives "Buffer_107184", since IntPtr.ToString formats in
			// decimal.
			mBufferId = "Buffer_" + mpBuffer.ToString();

			mBgapiBaseObj = mpBuffer;
		}

		/// <summary>
		/// <para>Class constructor of the Buffer Base object</para>
		/// <para>This constructor stores a user specified object, that can be accquired calling the getUserObject()
		/// method later on. An application might store data that should be linked to the buffer object for
		/// internal purposes.</para>
		/// </summary>
		/// <param name="UserObj">The user object to store</param>
		public Buffer(object UserObj)
		{
			mUserObj = UserObj;
			mBufferId = "Buffer";					// default ID, if not set
			int res = 0;
			if ((res = ELSARO_CreateBuffer(ref mpBuffer)) != 0)
			{
				//the constructor could not be built
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			mIsOpen = true;
			mBufferId = "Buffer_" + mpBuffer.ToString();

			mBgapiBaseObj = mpBuffer;
		}


		/// <summary>
		/// <para>Class constructor of the parameter-specific EventControl C++ object.</para>
		/// <para>The .net Buffer is a wrapper class of the ELSARO::Buffer C++ object</para>
		/// <para>This constructor stores a user specified object, that can be accquired calling the getUserObject() method later
		/// on. An application might store data that should be linked to the buffer object for internal purposes. The buffer
		/// is created with an optimized size, which uses the bgapi and the device capabilities to create an internal buffersize suitable for streaming.
		/// This may be implicated that the orvded buffer size is different to the provded pMemPrt size, therefor it's recommended to use always
		/// the internal ELSARO memory size to invoked deModosaicing methods or other procedures.
		/// </para>
		/// </summary>
		/// <param name="optimized_size">not evaluated; the buffer is always created with an optimized size</param>
		/// <param name="UserObj">The user object to store</param>
		public Buffer(bool optimized_size, object UserObj)
		{
			mUserObj = UserObj;
			mBufferId = "Buffer";					// default ID, if not set
			int res = 0;
			// A zero pointer is passed as the native user pointer; the managed user object is kept
			// only in mUserObj. The optimized_size argument is never read.
			if ((res = ELSARO_CreateBufferWithOptimizedSize(ref mpBuffer, IntPtr.Zero)) != 0)
			{
				//the constructor could not be built
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			mIsOpen = true;
			mBufferId = "Buffer_" + mpBuffer.ToString();

			mBgapiBaseObj = mpBuffer;
		}



		/// <summary>
		/// <para>Class constructor of the parameter-specific EventControl C++ object.</para>
		/// <para>The .net Buffer is a wrapper class of the ELSARO::Buffer C++ object</para>
		/// <para>This constructor stores a user specified object, that can be accquired calling the getUserObject() method later
		/// on. An application might store data that should be linked to the buffer object for internal purposes.</para>
		/// <para>The buffer uses the memory provided by the caller.
		/// </para>
		/// </summary>
		/// <param name="pUserBuffer">Pointer to user defined buffer memory.</param>
		/// <param name="iSize">Size of the buffer memory.</param>
		/// <param name="UserObj">The user object to store</param>
		public Buffer(global::System.IntPtr pUserBuffer, UInt64 iSize, object UserObj)
		{
			mUserObj = UserObj;
			mBufferId = "Buffer";					// default ID, if not set
			int res = 0;
			// As with the optimized-size constructor, the native private pointer is passed as zero
			// and the user object stays on the managed side. The caller's memory must stay valid
			// for as long as the native buffer uses it.
			if ((res = ELSARO_CreateBufferWithExternalMemory(ref mpBuffer, pUserBuffer, iSize, IntPtr.Zero)) != 0)
			{
				//the constructor could not be built
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			mIsOpen = true;
			mBufferId = "Buffer_" + mpBuffer.ToString();

			mBgapiBaseObj = mpBuffer;
		}

		/// <summary>
		/// <para>Class destructor of the Buffer Base object</para>
		/// <para>see ELSARO::Buffer destructor in the SDK manual.</para>
		/// @pre ELSARO/ELSARO_init.
		/// </summary>
		~Buffer()
		{
			// The finalizer releases the native buffer. DeleteBuffer reports the user pointer back
			// through pUserObj, but the returned value is not used here; the managed user object
			// lives in mUserObj. A failed delete is swallowed, because an exception that leaves a
			// finalizer ends the process.
			int res = 0;
			IntPtr pUserObj = new global::System.IntPtr(0);
			try
			{
				if ((res = ELSARO_DeleteBuffer(mpBuffer, ref pUserObj)) != 0)
				{
					ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());

				}
			}
			catch (Exception)
			{ }
			Dispose(true);
		}


		/// <summary>
		/// <para>Queues the buffer in the input stack of the data stream module.</para>
		/// </summary>
		public void QueueBuffer()
		{
			int res = 0;

			// mpDataStream is set from outside this file; if it was never assigned, this line
			// throws a NullReferenceException before reaching native code.
			if ((res = ELSARO_DataStream_QueueBuffer(mpDataStream.getInternalPtr(), mpBuffer)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
		}


		/// <summary>
		/// <para>Returns the id of the Buffer object</para>
		/// </summary>
		/// <returns>the string identifier</returns>
		public override string ToString()
		{
			return mBufferId;
		}

		/// <summary>
		/// <para>Returns the internal used identifier string of the Buffer object</para>
		/// </summary>
		public string Id
		{
			get
			{
				return this.mBufferId;
			}

			set
			{
				this.mBufferId = value;
			}
		}

		/// <summary>
		/// Returns the node representation of the buffer.
		/// </summary>
		/// <returns>The node</returns>
		public NodeMap NodeTree
		{
			get
			{
				// The node map is fetched on first access and then cached for the life of this
				// object, so later reads return the same NodeMap instance without calling native
				// code again.
				if (mNodeTree == null)
				{
					mNodeTree = GetNodeTree();
				}
				return mNodeTree;
			}
		}
		/// <summary>
		/// Returns the node representation of the buffer.
		/// </summary>
		/// <returns>The node</returns>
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


		/// <summary>
		/// Returns the node representation of the buffer.
		/// </summary>
		/// <returns>The node</returns>
		public NodeMap ChunkNodeTree
		{
			get
			{
				// The chunk node list is cached after the first read just like the node tree, so
				// later reads do not reflect changes made on the native side.
				if (mChunkNodeTree == null)
				{
					mChunkNodeTree = GetChunkNodeList();
				}
				return mChunkNodeTree;
			}
		}
		/// <summary>
		/// <para>Returns the public user object.</para>
		/// <para>If an object is actually assigned, the method will return the currently assigned user object of the Buffer.
		/// Otherwise, the method will return a NULL object.
		/// </para>
		/// </summary>
		public object UserObject
		{
			get
			{
				// This is the object given to the constructor, or null when the parameterless
				// constructor was used. It is never read back from native memory.
				return this.mUserObj;
			}
		}
		/// <summary>
		/// <para>Alias for GetBufferMemPtr</para>
		/// </summary>
		public global::System.IntPtr MemPtr
		{
			get
			{
				// Every read of this property calls native code, so a value can change between
				// reads while the buffer is being filled. The same applies to the other metadata
				// properties below.
				return GetBufferMemPtr();
			}
		}


		/// <summary>
		/// <para>Alias for GetBufferMemSize</para>
		/// </summary>
		public UInt64 MemSize
		{
			get
			{
				return GetBufferMemSize();
			}
		}


		/// <summary>
		/// <para>Returns the timestamp assigned to the buffer by the device </para>
		/// </summary>
		public UInt64 Timestamp
		{
			get
			{
				return GetBufferTimestamp();
			}
		}


		/// <summary>
		/// <para>Host timestamp </para>
		/// </summary>
		public UInt64 HostTimestamp
		{
			get
			{
				return GetBufferHostTimestamp();
			}
		}


		/// <summary>
		/// <para>Alias for GetBufferNewData</para>
		/// </summary>
		public bool NewData
		{
			get
			{
				return GetBufferNewData();
			}
		}


		/// <summary>
		/// <para>Alias for GetBufferIsQueued</para>
		/// </summary>
		public bool IsQueued
		{
			get
			{
				return GetBufferIsQueued();
			}
		}


		/// <summary>
		/// <para>Alias for GetBufferIsAcquiring</para>
		/// </summary>
		public bool IsAcquiring
		{
			get
			{
				return GetBufferIsAcquiring();
			}
		}


		/// <summary>
		/// <para>Alias for GetBufferIsIncomplete</para>
		/// </summary>
		public bool IsIncomplete
		{
			get
			{
				return GetBufferIsIncomplete();
			}
		}


		/// <summary>
		/// <para>Alias for GetBufferTLType</para>
		/// </summary>
		public string TLType
		{
			get
			{
				return GetBufferTLType();
			}
		}


		/// <summary>
		/// <para>Alias for GetBufferSizeFilled</para>
		/// </summary>
		public UInt64 SizeFilled
		{
			get
			{
				return GetBufferSizeFilled();
			}
		}


		/// <summary>
		/// <para>Alias for GetBufferWidth</para>
		/// </summary>
		public UInt64 Width
		{
			get
			{
				return GetBufferWidth();
			}
		}


		/// <summary>
		/// <para>Alias for GetBufferHeight</para>
		/// </summary>
		public UInt64 Height
		{
			get
			{
				return GetBufferHeight();
			}
		}


		/// <summary>
		/// <para>Alias for GetBufferXOffset</para>
		/// </summary>
		public UInt64 XOffset
		{
			get
			{
				return GetBufferXOffset();
			}
		}


		/// <summary>
		/// <para>Alias for GetBufferYOffset</para>
		/// </summary>
		public UInt64 YOffset
		{
			get
			{
				return GetBufferYOffset();
			}
		}


		/// <summary>
		/// <para>Alias for GetBufferXPadding</para>
		/// </summary>
		public UInt64 XPadding
		{
			get
			{
				return GetBufferXPadding();
			}
		}


		/// <summary>
		/// <para>Alias for GetBufferYPadding</para>
		/// </summary>
		public UInt64 YPadding
		{
			get
			{
				return GetBufferYPadding();
			}
		}


		/// <summary>
		/// <para>Alias for GetBufferFrameID</para>
		/// </summary>
		public UInt64 FrameID
		{
			get
			{
				return GetBufferFrameID();
			}
		}


		/// <summary>
		/// <para>Alias for GetBufferImagePresent</para>
		/// </summary>
		public bool ImagePresent
		{
			get
			{
				return GetBufferImagePresent();
			}
		}


		/// <summary>
		/// <para>Alias for GetBufferImageOffset</para>
		/// </summary>
		public UInt64 ImageOffset
		{
			get
			{
				return GetBufferImageOffset();
			}
		}


		/// <summary>
		/// <para>Alias for GetBufferImageLength</para>
		/// </summary>
		public UInt64 ImageLength
		{
			get
			{
				return GetBufferImageLength();
			}
		}


		/// <summary>
		/// <para>Alias for GetBufferPayloadType</para>
		/// </summary>
		public string PayloadType
		{
			get
			{
				return GetBufferPayloadType();
			}
		}


		/// <summary>
		/// <para>Alias for GetBufferPixelFormat</para>
		/// </summary>
		public string PixelFormat
		{
			get
			{
				return GetBufferPixelFormat();
			}
		}


		/// <summary>
		/// <para>Alias for the buffers Height from meta data</para>
		/// </summary>
		public UInt64 DeliveredImageHeight
		{
			get
			{
				return GetBufferDeliveredImageHeight();
			}
		}


		/// <summary>
		/// <para>Alias for GetBufferDeliveredChunkPayloadsize</para>
		/// </summary>
		public UInt64 DeliveredChunkPayloadSize
		{
			get
			{
				return GetBufferDeliveredChunkPayloadsize();
			}
		}


		/// <summary>
		/// <para>Alias for GetBufferContainsChunk</para>
		/// </summary>
		public bool ContainsChunk
		{
			get
			{
				return GetBufferContainsChunk();
			}
		}

		/// <summary>
		/// <para>Alias for GetBufferChunkLayoutID</para>
		/// </summary>
		public UInt64 ChunkLayoutID
		{
			get
			{
				return GetBufferChunkLayoutID();
			}
		}

		/// <summary>
		/// <para>Returns the datastream that handles the current buffer instance</para>
		/// </summary>
		public DataStream Parent
		{
			get
			{
				// This stays null until a data stream assigns itself to the buffer, and
				// QueueBuffer and AnnounceBuffer depend on it being set.
				return mpDataStream;
			}
		}

		// Dispose the member variables

		private bool isDisposed = false;

		/// <summary>
		/// Disposal only records the disposed state; the native buffer itself is released in the
		/// finalizer, not here.
		/// </summary>
		protected virtual void Dispose(bool isDisposing)
		{
			if (!isDisposed)
			{

				if (isDisposing)
				{
				}
				isDisposed = true;
			}
		}


		/// <summary>
		/// Alias for ELSARO_DataStream_AnnounceBuffer
		/// </summary>
		internal void AnnounceBuffer(string buf_id)
		{
			int res = 0;

			// A missing parent stream is treated as a failure. In that case the short-circuit
			// skips the native call, so res stays 0 and that 0 is what gets reported as the error
			// code.
			if ((mpDataStream == null) || ((res = ELSARO_DataStream_AnnounceBuffer(mpDataStream.getInternalPtr(), mpBuffer)) != 0))
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			// An empty id keeps the current id, which is "Buffer_" plus the handle. Passing null
			// here would throw on .Length.
			if (buf_id.Length > 0)
			{
				this.mBufferId = buf_id;
			}
		}

		internal IntPtr getInternalPtr()
		{
			return this.mpBuffer;
		}

		/// <summary>
		/// Alias for ELSARO_Buffer_GetNode
		/// </summary>
		internal Node GetNode(string name)
		{
			IntPtr node = new global::System.IntPtr(0);
			int res = 0;

			// A zero handle means no native buffer exists, so the call fails early with
			// NOT_INITIALIZED instead of passing a null handle to native code.
			if (mpBuffer == global::System.IntPtr.Zero)
			{
				ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Node '" + name + "' is not available, because the node interface is not initialized. Possibly the object is not valid", global::System.Reflection.MethodBase.GetCurrentMethod().ToString());

			}

			// The name is wrapped in a StringBuilder because the native signature takes one; its
			// capacity comes from the name itself, so the native side receives at least the name's
			// length.
			if ((res = ELSARO_Buffer_GetNode(mpBuffer, new StringBuilder(name), ref node)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return new Node(node);
		}

		/// <summary>
		/// Alias for ELSARO_Buffer_GetNodeTree
		/// </summary>
		internal NodeMap GetNodeTree()
		{
			IntPtr pNodeMap = new global::System.IntPtr(0);

			int res = 0;

			if (mpBuffer == global::System.IntPtr.Zero)
			{
				ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Nodetree is not available, because the node interface is not initialized. Possibly the object is not valid", global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}

			if ((res = ELSARO_Buffer_GetNodeTree(mpBuffer, ref pNodeMap)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return new NodeMap(pNodeMap);
		}

		/// <summary>
		/// Alias for ELSARO_Buffer_GetNodeList
		/// </summary>
		internal NodeMap GetNodeList()
		{
			IntPtr pNodeMap = new global::System.IntPtr(0);

			int res = 0;

			if (mpBuffer == global::System.IntPtr.Zero)
			{
				ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Nodelist is not available, because the node interface is not initialized. Possibly the object is not valid", global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}

			if ((res = ELSARO_Buffer_GetNodeList(mpBuffer, ref pNodeMap)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return new NodeMap(pNodeMap);
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetChunkNodeList
		/// </summary>
		internal NodeMap GetChunkNodeList()
		{
			IntPtr pNodeMap = new global::System.IntPtr(0);

			int res = 0;

			// Unlike GetNodeTree and GetNodeList, this method has no zero-handle check before the
			// native call.
			if ((res = ELSARO_Buffer_GetChunkNodeList(mpBuffer, ref pNodeMap)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return new NodeMap(pNodeMap);
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetMemPtr
		/// </summary>
		internal global::System.IntPtr GetBufferMemPtr()
		{
			IntPtr pBuffer = new global::System.IntPtr(0);

			int res = 0;
			if ((res = ELSARO_Buffer_GetMemPtr(mpBuffer, ref pBuffer)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pBuffer;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetMemSize
		/// </summary>
		internal UInt64 GetBufferMemSize()
		{
			UInt64 pBufferSize = 0;

			int res = 0;
			if ((res = ELSARO_Buffer_GetMemSize(mpBuffer, ref pBufferSize)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pBufferSize;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetUserPtr
		/// </summary>
		internal object GetBufferUserObject()
		{
			IntPtr pUser = new global::System.IntPtr(0);

			int res = 0;
			if ((res = ELSARO_Buffer_GetUserPtr(mpBuffer, ref pUser)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			// This returns the raw pointer boxed as an object, not the managed object passed to
			// the constructor; UserObject returns the managed one.
			return pUser;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetTimestamp
		/// </summary>
		internal UInt64 GetBufferTimestamp()
		{
			UInt64 pTimestamp = 0;

			int res = 0;
			if ((res = ELSARO_Buffer_GetTimestamp(mpBuffer, ref pTimestamp)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pTimestamp;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetHostTimestamp
		/// </summary>
		internal UInt64 GetBufferHostTimestamp()
		{
			UInt64 pHostTimestamp = 0;

			int res = 0;
			if ((res = ELSARO_Buffer_GetHostTimestamp(mpBuffer, ref pHostTimestamp)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pHostTimestamp;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetNewData
		/// </summary>
		internal bool GetBufferNewData()
		{
			bool pNewData = false;

			int res = 0;
			if ((res = ELSARO_Buffer_GetNewData(mpBuffer, ref pNewData)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pNewData;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetIsQueued
		/// </summary>
		internal bool GetBufferIsQueued()
		{
			bool pIsQueued = false;

			int res = 0;
			if ((res = ELSARO_Buffer_GetIsQueued(mpBuffer, ref pIsQueued)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pIsQueued;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetIsAcquiring
		/// </summary>
		internal bool GetBufferIsAcquiring()
		{
			bool pIsAcquiring = false;

			int res = 0;
			if ((res = ELSARO_Buffer_GetIsAcquiring(mpBuffer, ref pIsAcquiring)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pIsAcquiring;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetIsIncomplete
		/// </summary>
		internal bool GetBufferIsIncomplete()
		{
			bool pIsIncomplete = false;

			int res = 0;
			if ((res = ELSARO_Buffer_GetIsIncomplete(mpBuffer, ref pIsIncomplete)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pIsIncomplete;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetTLType
		/// </summary>
		internal string GetBufferTLType()
		{
			// Two-call pattern: the first call passes a null builder so the native side only
			// reports the required length, and the second call fills a StringBuilder of exactly
			// that capacity. The capacity must be set before the second call, because the
			// marshaller hands native code a buffer of the builder's capacity and a smaller one
			// would be overrun.
			UInt64 length = 0;
			int res = 0;
			if ((res = ELSARO_Buffer_GetTLType(mpBuffer, null, ref length)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			// The cast narrows a UInt64 length to int; lengths above int.MaxValue would wrap, so
			// this relies on the native string lengths staying small.
			StringBuilder pTLType = new StringBuilder((int)length);
			if ((res = ELSARO_Buffer_GetTLType(mpBuffer, pTLType, ref length)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pTLType.ToString();
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetSizeFilled
		/// </summary>
		internal UInt64 GetBufferSizeFilled()
		{
			UInt64 pSizeFilled = 0;

			int res = 0;
			if ((res = ELSARO_Buffer_GetSizeFilled(mpBuffer, ref pSizeFilled)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pSizeFilled;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetWidth
		/// </summary>
		internal UInt64 GetBufferWidth()
		{
			UInt64 pWidth = 0;

			int res = 0;
			if ((res = ELSARO_Buffer_GetWidth(mpBuffer, ref pWidth)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pWidth;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetHeight
		/// </summary>
		internal UInt64 GetBufferHeight()
		{
			UInt64 pHeight = 0;

			int res = 0;
			if ((res = ELSARO_Buffer_GetHeight(mpBuffer, ref pHeight)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pHeight;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetXOffset
		/// </summary>
		internal UInt64 GetBufferXOffset()
		{
			UInt64 pXOffset = 0;

			int res = 0;
			if ((res = ELSARO_Buffer_GetXOffset(mpBuffer, ref pXOffset)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pXOffset;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetYOffset
		/// </summary>
		internal UInt64 GetBufferYOffset()
		{
			UInt64 pYOffset = 0;

			int res = 0;
			if ((res = ELSARO_Buffer_GetYOffset(mpBuffer, ref pYOffset)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pYOffset;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetXPadding
		/// </summary>
		internal UInt64 GetBufferXPadding()
		{
			UInt64 pXPadding = 0;

			int res = 0;
			if ((res = ELSARO_Buffer_GetXPadding(mpBuffer, ref pXPadding)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pXPadding;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetYPadding
		/// </summary>
		internal UInt64 GetBufferYPadding()
		{
			UInt64 pYPadding = 0;

			int res = 0;
			if ((res = ELSARO_Buffer_GetYPadding(mpBuffer, ref pYPadding)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pYPadding;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetFrameID
		/// </summary>
		internal UInt64 GetBufferFrameID()
		{
			UInt64 pFrameID = 0;

			int res = 0;
			if ((res = ELSARO_Buffer_GetFrameID(mpBuffer, ref pFrameID)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pFrameID;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetImagePresent
		/// </summary>
		internal bool GetBufferImagePresent()
		{
			bool pImagePresent = false;

			int res = 0;
			if ((res = ELSARO_Buffer_GetImagePresent(mpBuffer, ref pImagePresent)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pImagePresent;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetImageOffset
		/// </summary>
		internal UInt64 GetBufferImageOffset()
		{
			UInt64 pImageOffset = 0;

			int res = 0;
			if ((res = ELSARO_Buffer_GetImageOffset(mpBuffer, ref pImageOffset)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pImageOffset;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetImageLength
		/// </summary>
		internal UInt64 GetBufferImageLength()
		{
			UInt64 pImageLength = 0;

			int res = 0;
			if ((res = ELSARO_Buffer_GetImageLength(mpBuffer, ref pImageLength)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pImageLength;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetPayloadType
		/// </summary>
		internal string GetBufferPayloadType()
		{
			// Same two-call length query as GetBufferTLType: ask for the length with a null
			// builder first, then fill a builder sized to it.
			UInt64 length = 0;
			int res = 0;
			if ((res = ELSARO_Buffer_GetPayloadType(mpBuffer, null, ref length)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}

			StringBuilder pPayloadType = new StringBuilder((int)length);
			if ((res = ELSARO_Buffer_GetPayloadType(mpBuffer, pPayloadType, ref length)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pPayloadType.ToString();
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetPixelFormat
		/// </summary>
		internal string GetBufferPixelFormat()
		{
			// Same two-call length query as GetBufferTLType, used here for the pixel format name.
			UInt64 length = 0;
			int res = 0;
			if ((res = ELSARO_Buffer_GetPixelFormat(mpBuffer, null, ref length)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			StringBuilder pPixelFormat = new StringBuilder((int)length);
			if ((res = ELSARO_Buffer_GetPixelFormat(mpBuffer, pPixelFormat, ref length)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pPixelFormat.ToString();
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetDeliveredImageHeight
		/// </summary>
		internal UInt64 GetBufferDeliveredImageHeight()
		{
			UInt64 pDeliveredImageHeight = 0;

			int res = 0;
			if ((res = ELSARO_Buffer_GetDeliveredImageHeight(mpBuffer, ref pDeliveredImageHeight)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pDeliveredImageHeight;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetDeliveredChunkPayloadSize
		/// </summary>
		internal UInt64 GetBufferDeliveredChunkPayloadsize()
		{
			UInt64 pDeliveredChunkPayloadsize = 0;

			int res = 0;
			if ((res = ELSARO_Buffer_GetDeliveredChunkPayloadSize(mpBuffer, ref pDeliveredChunkPayloadsize)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pDeliveredChunkPayloadsize;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetContainsChunk
		/// </summary>
		internal bool GetBufferContainsChunk()
		{
			bool pContainsChunk = false;

			int res = 0;
			if ((res = ELSARO_Buffer_GetContainsChunk(mpBuffer, ref pContainsChunk)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pContainsChunk;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetChunkLayoutID
		/// </summary>
		internal UInt64 GetBufferChunkLayoutID()
		{
			UInt64 pChunkLayoutID = 0;

			int res = 0;
			if ((res = ELSARO_Buffer_GetChunkLayoutID(mpBuffer, ref pChunkLayoutID)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			return pChunkLayoutID;
		}


		/// <summary>
		/// Alias for ELSARO_Buffer_GetFileName
		/// </summary>
		internal string GetBufferFileName()
		{
			// Same two-call length query as GetBufferTLType, used here for the file name.
			UInt64 length = 0;
			int res = 0;
			if ((res = ELSARO_Buffer_GetFileName(mpBuffer, null, ref length)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}
			StringBuilder pFileName = new StringBuilder((int)length);
			if ((res = ELSARO_Buffer_GetFileName(mpBuffer, pFileName, ref length)) != 0)
			{
				ThrowBGAPI2Exception.start(res, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
			}

			return pFileName.ToString();
		}
	}
}
