/*
 * Holds a native feature-changed event handle and declares the native call that copies that
 * event's feature name into a caller-supplied buffer, passing the string length by reference.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ELSARO
{
    public class EventFeatureChanged
    {

#region Functions





[DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_EventFeatureChanged_GetFeatureName")]
private static extern Int32 ELSARO_EventFeatureChanged_GetFeatureName ( 
    IntPtr pEventFeatureChanged,
	StringBuilder pFeatureName,
	ref UInt64 piStringLength);

#endregion

        IntPtr mpEvent = new IntPtr(0);

/// <summary>
///  constructor
///  
/// </summary>
/// 
internal EventFeatureChanged(IntPtr pEvent)
        {
            mpEvent = pEvent;
        }

        
    }
}
