////////////////////////////////////////////////////////////////////////////////////////////////
// Namespace ELSARO
////////////////////////////////////////////////////////////////////////////////////////////////
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;

namespace ELSARO
{
	////////////////////////////////////////////////////////////////////////////////////////////////
	// Class NodeMap
	////////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// A map of Genicam nodes of a module (the tree of a module's root, a flat list of its features,
	/// the entries of an enumeration or the features a selector selects).
	/// </summary>
	public class NodeMap
	{
		/// <summary>
		/// Looks a node up by name: a nonzero result is an error code, and pNode receives the node
		/// handle.
		/// </summary>
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_NodeMap_GetNode(IntPtr nodemap, StringBuilder name, ref IntPtr pNode);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_NodeMap_GetNodeCount(IntPtr nodemap, ref UInt64 piCount);
		[DllImport("elsaro_genicam.dll")]
		private static extern int ELSARO_NodeMap_GetNodeByIndex(IntPtr nodemap, UInt64 index, ref IntPtr pNode);

		/// <summary>
		/// Native handle of this map; every member passes it to the native calls, and none of them
		/// changes it.
		/// </summary>
		private IntPtr mpNodeMap = new IntPtr(0);

		internal NodeMap(IntPtr pNodeMap)
			{
			mpNodeMap = pNodeMap;
			}

		/// <summary>
		/// Each read does a fresh native lookup and wraps the handle in a new Node, so two reads of
		/// the same name give two different Node objects.
		/// </summary>
		public Node this[string name]
			{
			get
				{
				IntPtr pNode = new IntPtr(0);
				int iRetVal = ELSARO_NodeMap_GetNode(mpNodeMap, new StringBuilder(name), ref pNode);
				if (iRetVal != 0)
					{
					// A nonzero code goes to ThrowBGAPI2Exception.start together with the
					// library's last error text and this method's signature; the tests expect an
					// unknown name to raise NotAvailableException.
					ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
					}
				return new Node(pNode);
				}
			}

		/// <summary>
		/// The count is asked of the native map on every read and is never cached.
		/// </summary>
		public UInt64 Count
			{
			get
				{
				UInt64 iCount = 0;
				int iRetVal = ELSARO_NodeMap_GetNodeCount(mpNodeMap, ref iCount);
				if (iRetVal != 0)
					{
					ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
					}
				return iCount;
				}
			}

		/// <summary>
		/// Valid indexes run from 0 to Count minus 1; the tests expect Count itself to be refused
		/// with InvalidParameterException.
		/// </summary>
		public Node GetNodeByIndex(UInt64 index)
			{
			IntPtr pNode = new IntPtr(0);
			int iRetVal = ELSARO_NodeMap_GetNodeByIndex(mpNodeMap, index, ref pNode);
			if (iRetVal != 0)
				{
				ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
				}
			return new Node(pNode);
			}
	}
}
