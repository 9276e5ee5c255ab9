////////////////////////////////////////////////////////////////////////////////////////////////
// Namespace ELSARO
////////////////////////////////////////////////////////////////////////////////////////////////
using System;
using System.Text; 
using System.Runtime.InteropServices;
using System.Reflection;


/// <summary> 
/// Main namespace of the elsaro_genicam_dotnet.dll.   
/// </summary>  
namespace ELSARO
{

	////////////////////////////////////////////////////////////////////////////////////////////////
	// Class Node
	////////////////////////////////////////////////////////////////////////////////////////////////   
	/// <summary> 
	/// The Node class represents a Genicam node and provides all functionality defined by Genicam in order to access all parameters that are Genicam noded (such as Width, Height, etc.).
	/// This class cannot be instantiated explicitly, use Get/Set Methods to access the Ports of the corrosponding modules which will return nodes.
	/// A Node cannot be deleted explicitly, the C++ library will close node if the corrosponding module is closed.
	/// Use the Interface property to get the type of a Node. 
	/// The valid nodes are IInteger, IFloat, IString, IEnumeration, IBoolean, ICommand and IRegister.    
	/// </summary>
	public class Node
	{
		/// <summary>
		/// Each import binds one flat native function that takes the node handle as its first
		/// argument. The wrappers below treat a zero int result as success and any other value as
		/// an error code. String-returning imports pair a StringBuilder with a length passed by
		/// reference, so a caller can first pass a null buffer to learn the needed size and then
		/// call again with a buffer of that size.
		/// </summary>
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetInterface(IntPtr node, StringBuilder pInterface, ref UInt64 piStringLength);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetExtension(IntPtr node, StringBuilder pExtension, ref UInt64 piStringLength);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetToolTip(IntPtr node, StringBuilder pToolTip, ref UInt64 piStringLength);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetDescription(IntPtr node, StringBuilder pDescription, ref UInt64 piStringLength);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetName(IntPtr node, StringBuilder pName, ref UInt64 piStringLength);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetDisplayname(IntPtr node, StringBuilder pDisplayname, ref UInt64 piStringLength);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetVisibility(IntPtr node, StringBuilder pVisibility, ref UInt64 piStringLength);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetEventID(IntPtr node, ref Int64 pEventId);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetImplemented(IntPtr node, ref bool pImplemented);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetAvailable(IntPtr node, ref bool pAvailable);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetLocked(IntPtr node, ref bool pLocked);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetImposedAccessMode(IntPtr node, StringBuilder pImposedAccessMode, ref UInt64 piStringLength);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetCurrentAccessMode(IntPtr node, StringBuilder pCurrentAccessMode, ref UInt64 piStringLength);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_IsReadable(IntPtr node, ref bool pReadable);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_IsWriteable(IntPtr node, ref bool pWriteable);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetAlias(IntPtr node, StringBuilder pAlias, ref UInt64 piStringLength);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetRepresentation(IntPtr node, StringBuilder pRepresentation, ref UInt64 piStringLength);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_HasUnit(IntPtr node, ref bool pHasUnit);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetUnit(IntPtr node, StringBuilder pUnit, ref UInt64 piStringLength);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetEnumNodeList(IntPtr node, ref IntPtr myEnumNodeMap);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_Execute(IntPtr node);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_IsDone(IntPtr node, ref bool pDone);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetNodeTree(IntPtr node, ref IntPtr pNodemap);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetNodeList(IntPtr node, ref IntPtr pNodemap);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_IsSelector(IntPtr node, ref bool pIsSelector);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetSelectedFeatures(IntPtr node, ref IntPtr pSelectedFeatures);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_HasInc(IntPtr node, ref bool pHasInc);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetInt(IntPtr node, ref Int64 pValue);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_SetInt(IntPtr node, Int64 value);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetDouble(IntPtr node, ref double pValue);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_SetDouble(IntPtr node, double value);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetString(IntPtr node, StringBuilder pValue, ref UInt64 piStringLength);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_SetString(IntPtr node, StringBuilder value);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetBool(IntPtr node, ref bool pValue);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_SetBool(IntPtr node, bool value);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetValue(IntPtr node, StringBuilder pValue, ref UInt64 piStringLength);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_SetValue(IntPtr node, StringBuilder Value);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetIntMin(IntPtr node, ref Int64 pMin);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetDoubleMin(IntPtr node, ref double pMin);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetIntMax(IntPtr node, ref Int64 pMax);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetDoubleMax(IntPtr node, ref double pMax);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetIntInc(IntPtr node, ref Int64 pInc);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetDoubleInc(IntPtr node, ref double pInc);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetDoublePrecision(IntPtr node, ref Int64 pPrec);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetMaxStringLength(IntPtr node, ref Int64 pMaxStringLen);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetLength(IntPtr node, ref Int64 pLength);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_GetAddress(IntPtr node, ref Int64 pAddress);
		/// <summary>
		/// Get and Set exchange raw register bytes through an unmanaged buffer of iLength bytes
		/// that the managed caller allocates, fills or reads, and frees.
		/// </summary>
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_Get(IntPtr node, IntPtr pUserObj, UInt64 iLength);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_Node_Set(IntPtr node, IntPtr pUserObj, UInt64 iLength);

		////////////////////////////////////////////////////////////////////////////////////////////////
		// Method : Execute() 
		// Executes a command node.
		public void Execute()
			{
			int iRetVal = 0;
			iRetVal = ELSARO_Node_Execute(mpNode);
			if (iRetVal != 0)
				{
				// A non-zero status becomes an exception carrying the status, the last error text
				// from the Global instance and this method's signature. The same pattern follows
				// every checked native call in this class.
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			}

		////////////////////////////////////////////////////////////////////////////////////////////////
		// Method : get() 
		// Reads the raw bytes of a register node.
		public void get(ref byte[] arrayBytes, UInt64 uiLength)
			{
			// The native side works on unmanaged memory, so a temporary buffer of uiLength bytes
			// is allocated, and the int cast means the length must fit in an int.
			IntPtr pBuffer = Marshal.AllocHGlobal((int)uiLength);
			int iRetVal = ELSARO_Node_Get(mpNode, pBuffer, uiLength);
			if (iRetVal == 0)
				{
				// Bytes reach the caller's array only on success, so on failure arrayBytes keeps
				// its old contents. The array must already hold at least uiLength elements, or
				// Marshal.Copy throws.
				Marshal.Copy(pBuffer, arrayBytes, 0, (int)uiLength);
				}
			// The buffer is freed before the status check, so it is released whether or not an
			// exception follows.
			Marshal.FreeHGlobal(pBuffer);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			}

		////////////////////////////////////////////////////////////////////////////////////////////////
		// Method : set() 
		// Writes the raw bytes of a register node.
		public void set(byte[] arrayBytes)
			{
			// The whole array is staged into unmanaged memory and its length becomes the byte
			// count, so a 4-byte array writes exactly 4 bytes; no separate length parameter
			// exists.
			IntPtr pBuffer = Marshal.AllocHGlobal(arrayBytes.Length);
			Marshal.Copy(arrayBytes, 0, pBuffer, arrayBytes.Length);
			int iRetVal = ELSARO_Node_Set(mpNode, pBuffer, (UInt64)arrayBytes.Length);
			// Freeing comes before the status check so the buffer is released on both the success
			// and the error path.
			Marshal.FreeHGlobal(pBuffer);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			}

		/// <summary>
		/// The map is built on first access by GetNodeTree and kept in mNodeTree. Later reads
		/// return the same NodeMap instance with no native call, and if the fetch throws, nothing
		/// is cached and the next access tries again.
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
		/// This is the same lazy caching as NodeTree, backed by GetNodeList and mNodeList.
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

		/// <summary>
		/// The interface name is read in two calls: the first passes a null buffer so the native
		/// side reports the length, and the second fills a StringBuilder with that capacity. Min,
		/// Max, Inc, Length, Address and SmartValue all switch on this text, for example "IInteger"
		/// or "IFloat", and every read costs two native calls. Neither status code is checked here.
		/// </summary>
		public string Interface
			{
			get
				{
				UInt64 iStringLength = 0;
				ELSARO_Node_GetInterface(mpNode, null, ref iStringLength);
				StringBuilder strValue = new StringBuilder((int)iStringLength);
				ELSARO_Node_GetInterface(mpNode, strValue, ref iStringLength);
				return strValue.ToString();
				}
			}

		/// <summary>
		/// This uses the same two-call string read as Interface, with unchecked status codes, as do
		/// the other string properties below.
		/// </summary>
		public string Extension
			{
			get
				{
				UInt64 iStringLength = 0;
				ELSARO_Node_GetExtension(mpNode, null, ref iStringLength);
				StringBuilder strValue = new StringBuilder((int)iStringLength);
				ELSARO_Node_GetExtension(mpNode, strValue, ref iStringLength);
				return strValue.ToString();
				}
			}

		public string ToolTip
			{
			get
				{
				UInt64 iStringLength = 0;
				ELSARO_Node_GetToolTip(mpNode, null, ref iStringLength);
				StringBuilder strValue = new StringBuilder((int)iStringLength);
				ELSARO_Node_GetToolTip(mpNode, strValue, ref iStringLength);
				return strValue.ToString();
				}
			}

		public string Description
			{
			get
				{
				UInt64 iStringLength = 0;
				ELSARO_Node_GetDescription(mpNode, null, ref iStringLength);
				StringBuilder strValue = new StringBuilder((int)iStringLength);
				ELSARO_Node_GetDescription(mpNode, strValue, ref iStringLength);
				return strValue.ToString();
				}
			}

		public string Name
			{
			get
				{
				UInt64 iStringLength = 0;
				ELSARO_Node_GetName(mpNode, null, ref iStringLength);
				StringBuilder strValue = new StringBuilder((int)iStringLength);
				ELSARO_Node_GetName(mpNode, strValue, ref iStringLength);
				return strValue.ToString();
				}
			}

		public string Displayname
			{
			get
				{
				UInt64 iStringLength = 0;
				ELSARO_Node_GetDisplayname(mpNode, null, ref iStringLength);
				StringBuilder strValue = new StringBuilder((int)iStringLength);
				ELSARO_Node_GetDisplayname(mpNode, strValue, ref iStringLength);
				return strValue.ToString();
				}
			}

		public string Visibility
			{
			get
				{
				UInt64 iStringLength = 0;
				ELSARO_Node_GetVisibility(mpNode, null, ref iStringLength);
				StringBuilder strValue = new StringBuilder((int)iStringLength);
				ELSARO_Node_GetVisibility(mpNode, strValue, ref iStringLength);
				return strValue.ToString();
				}
			}

		/// <summary>
		/// iEventId starts at 0, and because the status is not checked, a call that leaves it
		/// untouched returns 0.
		/// </summary>
		public Int64 EventID
			{
			get
				{
				Int64 iEventId = 0;
				ELSARO_Node_GetEventID(mpNode, ref iEventId);
				return iEventId;
				}
			}

		/// <summary>
		/// Like the other bool getters in this class, the flag starts false and is returned as the
		/// native call left it, so an unwritten result reads as false.
		/// </summary>
		public bool IsImplemented
			{
			get
				{
				bool bImplemented = false;
				ELSARO_Node_GetImplemented(mpNode, ref bImplemented);
				return bImplemented;
				}
			}

		public bool IsAvailable
			{
			get
				{
				bool bAvailable = false;
				ELSARO_Node_GetAvailable(mpNode, ref bAvailable);
				return bAvailable;
				}
			}

		/// <summary>
		/// The Obsolete attribute makes every use of this property raise a compiler warning; the
		/// read itself is the usual false-default bool pattern.
		/// </summary>
		[Obsolete("This method is deprecated and will be removed by the next release.")]
		public bool IsLocked
			{
			get
				{
				bool bLocked = false;
				ELSARO_Node_GetLocked(mpNode, ref bLocked);
				return bLocked;
				}
			}

		/// <summary>
		/// This is obsolete like IsLocked and uses the two-call string read with unchecked status
		/// codes.
		/// </summary>
		[Obsolete("This method is deprecated and will be removed by the next release.")]
		public string ImposedAccessMode
			{
			get
				{
				UInt64 iStringLength = 0;
				ELSARO_Node_GetImposedAccessMode(mpNode, null, ref iStringLength);
				StringBuilder strValue = new StringBuilder((int)iStringLength);
				ELSARO_Node_GetImposedAccessMode(mpNode, strValue, ref iStringLength);
				return strValue.ToString();
				}
			}

		/// <summary>
		/// The text comes from the native library in the same two-call way as Interface.
		/// </summary>
		public string CurrentAccessMode
			{
			get
				{
				UInt64 iStringLength = 0;
				ELSARO_Node_GetCurrentAccessMode(mpNode, null, ref iStringLength);
				StringBuilder strValue = new StringBuilder((int)iStringLength);
				ELSARO_Node_GetCurrentAccessMode(mpNode, strValue, ref iStringLength);
				return strValue.ToString();
				}
			}

		/// <summary>
		/// This is a false-default bool read with no status check.
		/// </summary>
		public bool IsReadable
			{
			get
				{
				bool bReadable = false;
				ELSARO_Node_IsReadable(mpNode, ref bReadable);
				return bReadable;
				}
			}

		public bool IsWriteable
			{
			get
				{
				bool bWriteable = false;
				ELSARO_Node_IsWriteable(mpNode, ref bWriteable);
				return bWriteable;
				}
			}

		public string Alias
			{
			get
				{
				UInt64 iStringLength = 0;
				ELSARO_Node_GetAlias(mpNode, null, ref iStringLength);
				StringBuilder strValue = new StringBuilder((int)iStringLength);
				ELSARO_Node_GetAlias(mpNode, strValue, ref iStringLength);
				return strValue.ToString();
				}
			}

		public string Representation
			{
			get
				{
				UInt64 iStringLength = 0;
				ELSARO_Node_GetRepresentation(mpNode, null, ref iStringLength);
				StringBuilder strValue = new StringBuilder((int)iStringLength);
				ELSARO_Node_GetRepresentation(mpNode, strValue, ref iStringLength);
				return strValue.ToString();
				}
			}

		public bool HasUnit
			{
			get
				{
				bool bHasUnit = false;
				ELSARO_Node_HasUnit(mpNode, ref bHasUnit);
				return bHasUnit;
				}
			}

		/// <summary>
		/// The unit text is read in two calls and returned whatever HasUnit reports; no check ties
		/// the two together here.
		/// </summary>
		public string Unit
			{
			get
				{
				UInt64 iStringLength = 0;
				ELSARO_Node_GetUnit(mpNode, null, ref iStringLength);
				StringBuilder strValue = new StringBuilder((int)iStringLength);
				ELSARO_Node_GetUnit(mpNode, strValue, ref iStringLength);
				return strValue.ToString();
				}
			}

		/// <summary>
		/// The map is built lazily by GetEnumNodeList and then cached in mEnumNodeList for every
		/// later read.
		/// </summary>
		public NodeMap EnumNodeList
			{
			get
				{
				if (mEnumNodeList == null)
					{
					mEnumNodeList = GetEnumNodeList();
					}
				return mEnumNodeList;
				}
			}

		/// <summary>
		/// This is the same false-default bool read as IsImplemented.
		/// </summary>
		public bool IsDone
			{
			get
				{
				bool bDone = false;
				ELSARO_Node_IsDone(mpNode, ref bDone);
				return bDone;
				}
			}

		public bool IsSelector
			{
			get
				{
				bool bIsSelector = false;
				ELSARO_Node_IsSelector(mpNode, ref bIsSelector);
				return bIsSelector;
				}
			}

		/// <summary>
		/// The map is built once from ELSARO_Node_GetSelectedFeatures through GetSelectedNodeList
		/// and cached in mSelectedNodeList.
		/// </summary>
		public NodeMap SelectedNodeList
			{
			get
				{
				if (mSelectedNodeList == null)
					{
					mSelectedNodeList = GetSelectedNodeList();
					}
				return mSelectedNodeList;
				}
			}

		public Node.SmartValue Value
			{
			get
				{
				// Each read makes a new SmartValue bound to this node. Its conversions read the
				// node live, its From calls write it, and its type tag follows Interface at the
				// moment of creation.
				return new Node.SmartValue(this);
				}
			set
				{
				// The setter dispatches on the incoming SmartValue's mObjType, not on this node's
				// interface. For example, node.Value = 5L turns 5 into a detached Int64 SmartValue
				// that lands in SetValueInt. Assigning another node's Value passes a bound
				// SmartValue, so copying from an IFloat node reads it through GetValueDouble and
				// writes with SetValueDouble. A null SmartValue throws NullReferenceException
				// here.
				if (value.mObjType == typeof(Int64))
					{
					SetValueInt((Int64)value);
					}
				else if (value.mObjType == typeof(double))
					{
					SetValueDouble((double)value);
					}
				else if (value.mObjType == typeof(bool))
					{
					SetBoolValue((bool)value);
					}
				else if (value.mObjType == typeof(string))
					{
					// This branch also takes values bound to IEnumeration nodes, whose tag is
					// string; the cast then reads their CommonValue text.
					SetValueString((string)value);
					}
				else
					{
					// Reached when mObjType is null, as for a SmartValue bound to a node whose
					// interface is none of the five its constructor recognises, such as ICommand
					// or IRegister.
					ThrowBGAPI2Exception.start(Result.INVALID_PARAMETER, "Node has invalid Interface. Valid Interfaces are IInteger, IFloat, IString and IBoolean.", "ELSARO.Node.Value.get");
					}
				}
			}

		public Node.SmartValue Min
			{
			get
				{
				// Interface is read once for the switch. Only IInteger and IFloat nodes have a
				// minimum, and the result is a detached SmartValue holding an Int64 or a double.
				switch (this.Interface)
					{
					case "IInteger":
						return (Node.SmartValue)GetIntMin();
					case "IFloat":
						return (Node.SmartValue)GetDoubleMin();
					default:
						ThrowBGAPI2Exception.start(Result.INVALID_PARAMETER, "Node has invalid Interface. Valid Interfaces are IInteger and IFloat.", "ELSARO.Node.Min.get");
						// The null return gives this path the value the compiler requires after
						// the call.
						return null;
					}
				}
			}

		public Node.SmartValue Max
			{
			get
				{
				// This uses the same dispatch as Min, with GetIntMax or GetDoubleMax supplying the
				// detached result.
				switch (this.Interface)
					{
					case "IInteger":
						return (Node.SmartValue)GetIntMax();
					case "IFloat":
						return (Node.SmartValue)GetDoubleMax();
					default:
						ThrowBGAPI2Exception.start(Result.INVALID_PARAMETER, "Node has invalid Interface. Valid Interfaces are IInteger and IFloat.", "ELSARO.Node.Max.get");
						return null;
					}
				}
			}

		public bool HasInc
			{
			get
				{
				bool bHasInc = false;
				ELSARO_Node_HasInc(mpNode, ref bHasInc);
				return bHasInc;
				}
			}

		public Node.SmartValue Inc
			{
			get
				{
				// This uses the same IInteger and IFloat dispatch as Min, so an integer node
				// yields an Int64 step and a float node a double step.
				switch (this.Interface)
					{
					case "IInteger":
						return (Node.SmartValue)GetIntInc();
					case "IFloat":
						return (Node.SmartValue)GetDoubleInc();
					default:
						ThrowBGAPI2Exception.start(Result.INVALID_PARAMETER, "Node has invalid Interface. Valid Interface is IInteger and IFloat.", "ELSARO.Node.Inc.get");
						return null;
					}
				}
			}

		public Node.SmartValue DoublePrecision
			{
			get
				{
				// Unlike Min and Max, no interface check happens here; any refusal comes only from
				// the native status inside GetDoublePrecision.
				return (Node.SmartValue)GetDoublePrecision();
				}
			}

		[Obsolete("This method is deprecated and will be removed by the next release.")]
		public Node.SmartValue EnumerationValue
			{
			get
				{
				// This reads an IEnumeration node through GetValueInt, giving its integer form.
				// Value's ToString on the same node gives the CommonValue text instead.
				switch (this.Interface)
					{
					case "IEnumeration":
						return (Node.SmartValue)GetValueInt();
					default:
						ThrowBGAPI2Exception.start(Result.INVALID_PARAMETER, "Node has invalid Interface. Valid Interfaces are IEnumeration.", "ELSARO.Node.Value.get");
						return null;
					}
				}
			set
				{
				if (this.Interface == "IEnumeration")
					{
					// Only Int64- or int-tagged values are written. A SmartValue with any other
					// tag passes through with neither a write nor an exception.
					if (value.mObjType == typeof(Int64) || value.mObjType == typeof(int))
						{
						SetValueInt((Int64)value);
						}
					}
				else
					{
					ThrowBGAPI2Exception.start(Result.INVALID_PARAMETER, "Node has invalid Interface. Valid Interfaces are IEnumeration.", "ELSARO.Node.Value.get");
					}
				}
			}

		public Node.SmartValue MaxStringLength
			{
			get
				{
				// The result starts as a detached 0, and only IString nodes query the native
				// maximum, so any other interface yields 0 rather than an exception.
				Node.SmartValue maxLength = (Node.SmartValue)0L;
				if (this.Interface == "IString")
					{
					maxLength = (Node.SmartValue)GetMaxStringLength();
					}
				return maxLength;
				}
			}

		public Node.SmartValue Length
			{
			get
				{
				// Only IRegister nodes pass the switch; the length comes back as a detached Int64
				// SmartValue.
				switch (this.Interface)
					{
					case "IRegister":
						return (Node.SmartValue)GetLength();
					default:
						ThrowBGAPI2Exception.start(Result.INVALID_PARAMETER, "Node has invalid Interface. Valid Interface is IRegister.", "ELSARO.Node.Length.get");
						return null;
					}
				}
			}

		public Node.SmartValue Address
			{
			get
				{
				// This uses the same IRegister-only dispatch as Length, with GetAddress supplying
				// the value.
				switch (this.Interface)
					{
					case "IRegister":
						return (Node.SmartValue)GetAddress();
					default:
						ThrowBGAPI2Exception.start(Result.INVALID_PARAMETER, "Node has invalid Interface. Valid Interface is IRegister.", "ELSARO.Node.Address.get");
						return null;
					}
				}
			}

		/// <summary>
		/// These hold the caches for the four lazily built NodeMap properties, where null means not
		/// yet fetched. They are never cleared once set.
		/// </summary>
		private NodeMap mNodeTree = null;
		private NodeMap mNodeList = null;
		private NodeMap mEnumNodeList = null;
		private NodeMap mSelectedNodeList = null;
		/// <summary>
		/// This is the native node handle passed first to every import. This class never releases
		/// it.
		/// </summary>
		private IntPtr mpNode = new IntPtr(0);

		/// <summary>
		/// Nodes are made only inside the assembly, from a handle the native library returned; the
		/// handle is stored as given, without a validity check.
		/// </summary>
		internal Node(IntPtr pNode)
			{
			mpNode = pNode;
			}

		/// <summary>
		/// This hands the raw handle to other wrapper classes in the assembly for their own native
		/// calls.
		/// </summary>
		internal IntPtr getInternalPtr()
			{
			return mpNode;
			}

		internal NodeMap GetNodeTree()
			{
			IntPtr pNodeMap = new IntPtr(0);
			int iRetVal = 0;
			// The native call fills pNodeMap with a map handle, and a non-zero status goes through
			// the common exception path.
			iRetVal = ELSARO_Node_GetNodeTree(mpNode, ref pNodeMap);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			return new NodeMap(pNodeMap);
			}

		internal NodeMap GetNodeList()
			{
			IntPtr pNodeMap = new IntPtr(0);
			int iRetVal = 0;
			// This follows the same pattern as GetNodeTree, asking the native list call for the
			// map handle that NodeList caches.
			iRetVal = ELSARO_Node_GetNodeList(mpNode, ref pNodeMap);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			return new NodeMap(pNodeMap);
			}

		internal NodeMap GetSelectedNodeList()
			{
			IntPtr pNodeMap = new IntPtr(0);
			int iRetVal = 0;
			// The map handle comes from the selected-features import, and SelectedNodeList caches
			// the wrapper.
			iRetVal = ELSARO_Node_GetSelectedFeatures(mpNode, ref pNodeMap);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			return new NodeMap(pNodeMap);
			}

		internal NodeMap GetEnumNodeList()
			{
			IntPtr pNodeMap = new IntPtr(0);
			int iRetVal = 0;
			// The map handle comes from the enum-list import; EnumNodeList is the cached caller.
			iRetVal = ELSARO_Node_GetEnumNodeList(mpNode, ref pNodeMap);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			return new NodeMap(pNodeMap);
			}

		internal Int64 GetValueInt()
			{
			int iRetVal = 0;
			Int64 iValue = 0;
			// This backs both the Int64 conversion of a bound SmartValue and EnumerationValue.
			// iValue is returned only after a zero status.
			iRetVal = ELSARO_Node_GetInt(mpNode, ref iValue);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			return iValue;
			}

		internal void SetValueInt(Int64 Value)
			{
			int iRetVal = 0;
			// The value goes to the native side unchanged, and range or increment rules are left
			// to it, with a refusal surfacing as the common exception.
			iRetVal = ELSARO_Node_SetInt(mpNode, Value);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			}

		internal double GetValueDouble()
			{
			int iRetVal = 0;
			double dValue = 0;
			// This backs the double conversion of a bound SmartValue and returns dValue only after
			// a zero status.
			iRetVal = ELSARO_Node_GetDouble(mpNode, ref dValue);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			return dValue;
			}

		internal void SetValueDouble(double Value)
			{
			int iRetVal = 0;
			iRetVal = ELSARO_Node_SetDouble(mpNode, Value);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			}

		internal string GetValueString()
			{
			int iRetVal = 0;
			// get the size of the string
			UInt64 iStringLength = 0;
			// Unlike the string properties, both halves of this two-call read check the status. A
			// failed length query therefore does not go on to allocate a buffer.
			iRetVal = ELSARO_Node_GetString(mpNode, null, ref iStringLength);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}

			// The capacity is the length the first call reported, and the second call fills it.
			StringBuilder strValue = new StringBuilder((int)iStringLength);
			iRetVal = ELSARO_Node_GetString(mpNode, strValue, ref iStringLength);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}

			return strValue.ToString();
			}

		internal void SetValueString(string Value)
			{
			int iRetVal = 0;
			// The string is wrapped in a StringBuilder to match the import's parameter type;
			// SmartValue.FromString and the Value setter both end here.
			iRetVal = ELSARO_Node_SetString(mpNode, new StringBuilder(Value));
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			}

		internal bool GetBoolValue()
			{
			int iRetVal = 0;
			bool bValue = false;
			// This backs the bool conversion of a bound SmartValue, with the same checked-status
			// pattern as GetValueInt.
			iRetVal = ELSARO_Node_GetBool(mpNode, ref bValue);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			return bValue;
			}

		internal void SetBoolValue(bool Value)
			{
			int iRetVal = 0;
			iRetVal = ELSARO_Node_SetBool(mpNode, Value);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			}

		internal string CommonValue
			{
			get
				{
				UInt64 iStringLength = 0;
				// The node is read in its generic string form whatever its interface, and
				// SmartValue.ToString uses this for bound values. Neither accessor checks the
				// native status.
				ELSARO_Node_GetValue(mpNode, null, ref iStringLength);
				StringBuilder strValue = new StringBuilder((int)iStringLength);
				ELSARO_Node_GetValue(mpNode, strValue, ref iStringLength);
				return strValue.ToString();
				}
			set
				{
				// The text is written in generic form without a status check. SmartValue writes
				// strings through SetValueString instead of this setter.
				ELSARO_Node_SetValue(mpNode, new StringBuilder(value));
				}
			}

		internal Int64 GetIntMin()
			{
			int iRetVal = 0;
			Int64 iMin = 0;
			// This backs Min for IInteger nodes.
			iRetVal = ELSARO_Node_GetIntMin(mpNode, ref iMin);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			return iMin;
			}

		internal double GetDoubleMin()
			{
			int iRetVal = 0;
			double dMin = 0;
			// This backs Min for IFloat nodes.
			iRetVal = ELSARO_Node_GetDoubleMin(mpNode, ref dMin);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			return dMin;
			}

		internal Int64 GetIntMax()
			{
			int iRetVal = 0;
			Int64 iMax = 0;
			iRetVal = ELSARO_Node_GetIntMax(mpNode, ref iMax);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			return iMax;
			}

		internal double GetDoubleMax()
			{
			int iRetVal = 0;
			double dMax = 0;
			iRetVal = ELSARO_Node_GetDoubleMax(mpNode, ref dMax);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			return dMax;
			}

		internal Int64 GetIntInc()
			{
			int iRetVal = 0;
			Int64 iInc = 0;
			// This backs Inc for IInteger nodes, with the same checked pattern as the other
			// getters.
			iRetVal = ELSARO_Node_GetIntInc(mpNode, ref iInc);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			return iInc;
			}

		internal Int64 GetDoublePrecision()
			{
			int iRetVal = 0;
			Int64 iPrecision = 0;
			// The precision comes back as an Int64 count, not a double, and DoublePrecision wraps
			// it without an interface check.
			iRetVal = ELSARO_Node_GetDoublePrecision(mpNode, ref iPrecision);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			return iPrecision;
			}

		internal double GetDoubleInc()
			{
			int iRetVal = 0;
			double dInc = 0;
			iRetVal = ELSARO_Node_GetDoubleInc(mpNode, ref dInc);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			return dInc;
			}

		internal Int64 GetMaxStringLength()
			{
			Int64 iMaxStringLength = 0;
			int iRetVal = 0;
			// This backs MaxStringLength, which calls it only for IString nodes.
			iRetVal = ELSARO_Node_GetMaxStringLength(mpNode, ref iMaxStringLength);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			return iMaxStringLength;
			}

		internal Int64 GetLength()
			{
			int iRetVal = 0;
			Int64 iLength = 0;
			// This backs Length for IRegister nodes.
			iRetVal = ELSARO_Node_GetLength(mpNode, ref iLength);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			return iLength;
			}

		internal Int64 GetAddress()
			{
			int iRetVal = 0;
			Int64 iAddress = 0;
			// This backs Address for IRegister nodes.
			iRetVal = ELSARO_Node_GetAddress(mpNode, ref iAddress);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			return iAddress;
			}

		////////////////////////////////////////////////////////////////////////////////////////////////
		// Class SmartValue
		////////////////////////////////////////////////////////////////////////////////////////////////   
		/// <summary> 
		/// Holds a node value or a detached value and converts between string, integer, float and boolean.
		/// </summary>
		public class SmartValue
		{
			/// <summary>
			/// This is the detached payload, left null while the value is bound to a node.
			/// </summary>
			internal object mValue;
			/// <summary>
			/// This type tag is Int64, double, bool or string. It is null when the value is bound
			/// to a node with an unrecognised interface.
			/// </summary>
			internal Type mObjType;
			/// <summary>
			/// When set, every conversion and From call goes live to this node and ignores mValue.
			/// </summary>
			internal Node mNode;

			internal SmartValue(Node node)
				{
				mNode = node;
				// The tag follows the node's interface: IFloat gives double, IInteger Int64,
				// IEnumeration and IString string, and IBoolean bool. Each comparison re-reads
				// Interface through two native calls, so this can cost up to ten native calls.
				if (mNode.Interface == "IFloat")
					{
					mObjType = typeof(double);
					}
				else if (mNode.Interface == "IInteger")
					{
					mObjType = typeof(Int64);
					}
				else if (mNode.Interface == "IEnumeration")
					{
					mObjType = typeof(string);
					}
				else if (mNode.Interface == "IString")
					{
					mObjType = typeof(string);
					}
				else if (mNode.Interface == "IBoolean")
					{
					mObjType = typeof(bool);
					}
				}

			/// <summary>
			/// This creates a detached instance, which the implicit conversions fill with a payload
			/// and tag straight after.
			/// </summary>
			internal SmartValue()
				{
				}

			public override string ToString()
				{
				string strValue;
				if (mNode != null)
					{
					// Bound values return the node's generic string form, detached ones the
					// payload's own ToString. A detached 2.5 therefore prints with the current
					// culture's format, and an unset payload throws NullReferenceException.
					strValue = mNode.CommonValue;
					}
				else
					{
					strValue = mValue.ToString();
					}
				return strValue;
				}

			public static implicit operator string(Node.SmartValue value)
				{
				// This lets a SmartValue stand wherever a string is expected, reading a bound node
				// live.
				return value.ToString();
				}

			public static implicit operator Node.SmartValue(string value)
				{
				// The result is a detached value tagged string that never touches a node until
				// assigned to Value.
				Node.SmartValue smartValue = new Node.SmartValue();
				smartValue.FromString(value);
				return smartValue;
				}

			public void FromString(string value)
				{
				// On a bound value this writes the node at once through SetValueString. On a
				// detached one it replaces the payload and retags it as string.
				if (mNode != null)
					{
					mNode.SetValueString(value);
					}
				else
					{
					mValue = value;
					mObjType = typeof(string);
					}
				}

			public static implicit operator Int64(Node.SmartValue value)
				{
				Int64 iValue;
				// A bound value always reads through GetValueInt, whatever its tag, so converting
				// a bound IFloat value asks the native side for an integer.
				if (value.mNode != null)
					{
					iValue = value.mNode.GetValueInt();
					}
				else
					{
					if (value.mObjType == typeof(double))
						{
						// A detached double truncates toward zero, so 2.9 gives 2 and -2.9 gives
						// -2.
						iValue = (Int64)(double)value.mValue;
						}
					else if (value.mObjType == typeof(bool))
						{
						// true gives 1 and false gives 0.
						iValue = (bool)value.mValue ? 1 : 0;
						}
					else
						{
						// Any other payload is unboxed as Int64, so a string payload such as "5"
						// throws InvalidCastException rather than parsing.
						iValue = (Int64)value.mValue;
						}
					}
				return iValue;
				}

			public Int64 ToLong()
				{
				return (Int64)this;
				}

			public static implicit operator Node.SmartValue(Int64 value)
				{
				// The result is detached and tagged Int64, which the Value setter routes to
				// SetValueInt.
				Node.SmartValue smartValue = new Node.SmartValue();
				smartValue.FromLong(value);
				return smartValue;
				}

			public void FromLong(Int64 value)
				{
				// A bound value writes the node immediately; a detached one only replaces its
				// payload and tag.
				if (mNode != null)
					{
					mNode.SetValueInt(value);
					}
				else
					{
					mValue = value;
					mObjType = typeof(Int64);
					}
				}

			public static implicit operator double(Node.SmartValue value)
				{
				double dValue;
				// A bound value always reads through GetValueDouble, whatever its tag.
				if (value.mNode != null)
					{
					dValue = value.mNode.GetValueDouble();
					}
				else
					{
					if (value.mObjType == typeof(Int64))
						{
						// A detached Int64 widens, so 3 gives 3.0; true gives 1.0.
						dValue = (Int64)value.mValue;
						}
					else if (value.mObjType == typeof(bool))
						{
						dValue = (bool)value.mValue ? 1 : 0;
						}
					else
						{
						// Any other payload is unboxed as double, which throws
						// InvalidCastException for a string payload.
						dValue = (double)value.mValue;
						}
					}
				return dValue;
				}

			public double ToDouble()
				{
				return (double)this;
				}

			public static implicit operator Node.SmartValue(double value)
				{
				// The result is detached and tagged double, routed by the Value setter to
				// SetValueDouble.
				Node.SmartValue smartValue = new Node.SmartValue();
				smartValue.FromDouble(value);
				return smartValue;
				}

			public void FromDouble(double value)
				{
				// A bound value writes the node now through SetValueDouble; a detached one stores
				// the double and retags.
				if (mNode != null)
					{
					mNode.SetValueDouble(value);
					}
				else
					{
					mValue = value;
					mObjType = typeof(double);
					}
				}

			public static implicit operator bool(Node.SmartValue value)
				{
				bool bValue;
				if (value.mNode != null)
					{
					bValue = value.mNode.GetBoolValue();
					}
				else
					{
					// A detached payload must be a bool; an Int64 1 or a string "true" is not
					// converted, and unboxing throws InvalidCastException.
					bValue = (bool)value.mValue;
					}
				return bValue;
				}

			public bool ToBool()
				{
				return (bool)this;
				}

			public static implicit operator Node.SmartValue(bool value)
				{
				// The result is detached and tagged bool, routed by the Value setter to
				// SetBoolValue.
				Node.SmartValue smartValue = new Node.SmartValue();
				smartValue.FromBool(value);
				return smartValue;
				}

			public void FromBool(bool value)
				{
				// A bound value writes the node at once; a detached one keeps the bool as its
				// payload.
				if (mNode != null)
					{
					mNode.SetBoolValue(value);
					}
				else
					{
					mValue = value;
					mObjType = typeof(bool);
					}
				}
		}
	}
}
