using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.ComponentModel;
using System.Text;
using System.Threading;
using ELSARO.Exceptions;

namespace ELSARO
{
namespace Events
{

/// <summary>
/// Interface class for the event represents a device event.
/// <br>
/// This event is registered per device, remote or locally.Remote devices are identified by "Remote" in the ID of the device.
/// ELSARO.Events.DeviceEvent.EventMemPtr is used in remote events e.g GCRegEvent events.Local events may have the extra Node address added by registering the event with the extra data.
/// For local events this pointer will be NULL.
/// </br>
/// </summary>
public class DeviceEvent
{
private bool isDisposed = false;

/// <summary>
/// Zero until createDeviceEvent succeeds; every native getter passes this handle.
/// </summary>
internal IntPtr mpInternalEvent = new IntPtr(0); //! Contains the pointer to the internal DeviceEvent implementation

/// <summary>
/// Constructor
/// </summary>
public DeviceEvent()
{
createDeviceEvent();
}


/// <summary>
/// Destructor
/// </summary>
~DeviceEvent() { try { Dispose(true); } catch (Exception) { } }

/// <summary>
/// Retrieve unique device ID.
/// </summary>
/// <returns> ID property String</returns>
public String ID
{
get
{
return GetID();
}
}

/// <summary>
/// Retrieves the name of the event e.g. GenTLEventLinkLost
/// </summary>
/// <returns>Name or empty string</returns>
public String Name
{
get
{
return GetName();
}
}


/// <summary>
/// Retrieves the display name of the event
/// </summary>
/// <returns>Display name or empty string</returns>
public String DisplayName
{
get
{
return GetDisplayName();
}
}


/// <summary>
///  Retrieves the time the event has occurred.
/// </summary>
/// <returns>Timestamp representing the device timestamp</returns>
public UInt64 Timestamp
{
get
{
return GetTimeStamp();
}
}


/// <summary>
/// Returns extra event data containing the Node address. In case of remote GenCP events this shall be 64 bit address.
/// </summary>
/// <returns>Pointer to extra data</returns>
public IntPtr EventMemPtr
{
get
{
return GetEventMemPtr();
}
}


/// <summary>
/// Returns extra event data size.
/// </summary>
/// <returns>Data size in bytes</returns>
public UInt64 EventMemSize
{
get
{
return GetEventMemSize();
}
}

/// <summary>
///Releases objects attached resources
/// </summary>
protected virtual void Dispose(bool isDisposing)
{
if (!this.isDisposed)
{
if (isDisposing)
{
releaseDeviceEvent();
}
this.isDisposed = true;
}
}

internal IntPtr getInternalPtr()
{
return mpInternalEvent;
}


/// <summary>
/// Two-call pattern: a null buffer first returns the required length, then a buffer of that
/// capacity is filled. Unlike the PnP serial number, any error code throws.
/// </summary>
internal String GetName()
{
UInt64 bufferSize = 0;
Int32 bgapi2Error = 0;
// first get the buffer size
if (0 != (bgapi2Error = ELSARO_DeviceEvent_GetName(mpInternalEvent, null, ref bufferSize)))
{
ThrowBGAPI2Exception.start(bgapi2Error, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
}

// The 64-bit length is narrowed to int for the StringBuilder capacity.
StringBuilder name = new StringBuilder((int)bufferSize);
if (0 != (bgapi2Error = ELSARO_DeviceEvent_GetName(mpInternalEvent, name, ref bufferSize)))
{
ThrowBGAPI2Exception.start(bgapi2Error, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
}
return name.ToString();
}

/// <summary>
/// Same two-call length query as GetName.
/// </summary>
internal String GetDisplayName()
{
UInt64 bufferSize = 0;
Int32 bgapi2Error = 0;

// first get the buffer size
if (0 != (bgapi2Error = ELSARO_DeviceEvent_GetDisplayName(mpInternalEvent, null, ref bufferSize)))
{
ThrowBGAPI2Exception.start(bgapi2Error, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
}

StringBuilder displayName = new StringBuilder((int)bufferSize);
if (0 != (bgapi2Error = ELSARO_DeviceEvent_GetDisplayName(mpInternalEvent, displayName, ref bufferSize)))
{
ThrowBGAPI2Exception.start(bgapi2Error, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
}
return displayName.ToString();
}

internal UInt64 GetTimeStamp()
{
UInt64 timestamp = 0;
Int32 bgapi2Error = 0;

if (0 != (bgapi2Error = ELSARO_DeviceEvent_GetTimeStamp(mpInternalEvent, ref timestamp)))
{
ThrowBGAPI2Exception.start(bgapi2Error, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
}
return timestamp;
}


/// <summary>
/// Same two-call length query as GetName.
/// </summary>
internal String GetID()
{
UInt64 bufferSize = 0;
Int32 bgapi2Error = 0;

// first get the buffer size
if (0 != (bgapi2Error = ELSARO_DeviceEvent_GetID(mpInternalEvent, null, ref bufferSize)))
{
ThrowBGAPI2Exception.start(bgapi2Error, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
}

StringBuilder id = new StringBuilder((int)bufferSize);
if (0 != (bgapi2Error = ELSARO_DeviceEvent_GetID(mpInternalEvent, id, ref bufferSize)))
{
ThrowBGAPI2Exception.start(bgapi2Error, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
}
return id.ToString();
}

/// <summary>
/// Returns the native pointer as is. It is owned by the SDK and stays valid only while this event
/// is not refilled or released.
/// </summary>
internal IntPtr GetEventMemPtr()
{
IntPtr dataPtr = new IntPtr(0);
Int32 bgapi2Error = 0;

if (0 != (bgapi2Error = ELSARO_DeviceEvent_GetEventMemPtr(mpInternalEvent, ref dataPtr)))
{
ThrowBGAPI2Exception.start(bgapi2Error, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
}
return dataPtr;
}


/// <summary>
/// Gives the number of bytes readable at EventMemPtr; read no further than this.
/// </summary>
internal UInt64 GetEventMemSize()
{
UInt64 dataSize = 0;
Int32 bgapi2Error = 0;

if (0 != (bgapi2Error = ELSARO_DeviceEvent_GetEventMemSize(mpInternalEvent, ref dataSize)))
{
ThrowBGAPI2Exception.start(bgapi2Error, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
}
return dataSize;
}

internal void createDeviceEvent()
{
IntPtr mem = new IntPtr(0);
Int32 bgapi2Error = 0;
if (0 != (bgapi2Error = ELSARO_CreateDeviceEvent(ref mem)))
{
ThrowBGAPI2Exception.start(bgapi2Error, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
}
mpInternalEvent = mem;
}

/// <summary>
/// Does not reset mpInternalEvent; only isDisposed guards against a second release.
/// </summary>
internal void releaseDeviceEvent()
{
Int32 bgapi2Error = 0;
if (0 != (bgapi2Error = ELSARO_ReleaseDeviceEvent(mpInternalEvent)))
{
ThrowBGAPI2Exception.start(bgapi2Error, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
}
}

[DllImport("elsaro_genicam.dll")]
private static extern Int32 ELSARO_CreateDeviceEvent(ref IntPtr pDeviceEvent);

[DllImport("elsaro_genicam.dll")]
private static extern Int32 ELSARO_ReleaseDeviceEvent(IntPtr pDeviceEvent);

[DllImport("elsaro_genicam.dll")]
private static extern Int32 ELSARO_DeviceEvent_GetName(IntPtr pDeviceEvent, StringBuilder pName, ref UInt64 piStringLength);

[DllImport("elsaro_genicam.dll")]
private static extern Int32 ELSARO_DeviceEvent_GetDisplayName(IntPtr pDeviceEvent, StringBuilder pDisplayName, ref UInt64 piStringLength);

[DllImport("elsaro_genicam.dll")]
private static extern Int32 ELSARO_DeviceEvent_GetTimeStamp(IntPtr pDeviceEvent, ref UInt64 pTimeStamp);

[DllImport("elsaro_genicam.dll")]
private static extern Int32 ELSARO_DeviceEvent_GetID(IntPtr pDeviceEvent, StringBuilder pId, ref UInt64 piStringLength);

[DllImport("elsaro_genicam.dll")]
private static extern Int32 ELSARO_DeviceEvent_GetEventMemPtr(IntPtr pDeviceEvent, ref IntPtr mem_ptr);

[DllImport("elsaro_genicam.dll")]
private static extern Int32 ELSARO_DeviceEvent_GetEventMemSize(IntPtr pDeviceEvent, ref UInt64 pBufferSize);


} // class DeviceEvent


/// <summary>
/// Interface class for the event control component of ELSARO framework
/// </summary>
public class DeviceEventControl : EventControl
{
#region EVENT_HANDLING

private BackgroundWorker backgroundWorker1 = null;

/// <summary>
/// Represents the method that will handle the 
/// DeviceEvent events
/// </summary>
public delegate void DeviceEventHandler(Object sender, DeviceEvent e);

/// <summary>
/// This event occurs when a device event is fired.
/// If no handler was registered for this event, the information will be lost.
/// </summary>
public event DeviceEventHandler DeviceEvent;

#endregion

/// <summary>
/// Registers and activates a new device event mode for the object.
/// </summary> 
/// <exception cref="ELSARO.Exceptions.ResourceInUseException"> ResourceInUseException error occurred</exception> 
/// <exception cref="ELSARO.Exceptions.GenericException"> There was an error processing the command </exception> 
public void RegisterDeviceEvent( EventMode eventMode )
{
// Relies on EventMode values being ordered with UNREGISTERED lowest and EVENT_HANDLER highest.
if ((EventMode.UNREGISTERED > eventMode) || (EventMode.EVENT_HANDLER < eventMode))
{
ThrowBGAPI2Exception.start(Result.INVALID_PARAMETER, "The input EventMode is out of range.", MethodBase.GetCurrentMethod().ToString() );
}

if (mIsOpen == false)
{
ThrowBGAPI2Exception.start( Result.NOT_INITIALIZED , "The event interface is not initialized. Possibly the object is not opened", MethodBase.GetCurrentMethod().ToString() );
}

// Asking for the mode already active returns early, so the native mode is not set again and no
// second worker is started.
if (this.EventMode == eventMode)
{
return;
}

Int32 bgapi2Error = 0;
UInt32 register = 0;

if (EventMode.UNREGISTERED == eventMode)
{
register = 0;
}
else
{
register = 1;
}

//Perform unregister/register event in ELSARO
if (0 != (bgapi2Error = ELSARO_Device_SetDeviceEventMode(mBgapiBaseObj, register)))
{
ThrowBGAPI2Exception.start( bgapi2Error , Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString()  );
}

// The old worker is stopped first. Stopping clears every DeviceEvent subscriber, so handlers must
// be attached again.
if (EventMode == EventMode.EVENT_HANDLER && eventMode != EventMode.EVENT_HANDLER)
{
backgroundWorker1_DoStop();
}

if (EventMode.EVENT_HANDLER == eventMode)
{
// start thread
bWasStarted = false;
backgroundWorker1 = new BackgroundWorker();
backgroundWorker1.WorkerSupportsCancellation = true;
backgroundWorker1.DoWork += new DoWorkEventHandler(backgroundWorker1_DoWork);
backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);

backgroundWorker1.RunWorkerAsync();
// Spins until DoWork sets bWasStarted, so on return the worker is already polling.
while (false == bWasStarted)
{
Thread.Sleep(0);
}
}

// Set only after every step succeeded; a throw above keeps the previous mode.
this.EventMode = eventMode;
}

/// <summary>
/// Disables the currently activated device event mechanism.
/// </summary> 
/// <exception cref="ELSARO.Exceptions.ResourceInUseException"> ResourceInUseException error occurred</exception> 
/// <exception cref="ELSARO.Exceptions.GenericException"> There was an error processing the command </exception> 
public void UnregisterDeviceEvent()
{
if (mIsOpen == false)
{
ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "The event interface is not initialized. Possibly the object is not opened", MethodBase.GetCurrentMethod().ToString());
}

// Stops the worker before turning the native mode off, so the worker is not blocked in
// GetDeviceEvent when it is deregistered.
if (EventMode == EventMode.EVENT_HANDLER)
{
backgroundWorker1_DoStop();
}

if (EventMode != EventMode.UNREGISTERED)
{

Int32 bgapi2Error = 0;

//Perform unregister event in ELSARO
if (0 != (bgapi2Error = ELSARO_Device_SetDeviceEventMode(mBgapiBaseObj, 0)))
{
ThrowBGAPI2Exception.start( bgapi2Error , Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString()  );
}
}
this.EventMode = EventMode.UNREGISTERED;

}

/// <summary>
/// To cancel the ELSARO.EventControl.GetDeviceEvent() call from a different thread.
/// ELSARO.EventControl.GetDeviceEvent() returns with the exit code and stops trying to wait for a next event.
/// The call is only successful, when the EventMode is set to ELSARO.EventControl.EventMode.POLLING.
/// </summary>
/// <exception cref="ELSARO.Exceptions.ResourceInUseException"> ResourceInUseException error occurred</exception> 
/// <exception cref="ELSARO.Exceptions.GenericException"> There was an error processing the command </exception> 
public void CancelGetDeviceEvent()
{
Int32 bgapi2Error = 0;
if (0 != (bgapi2Error = ELSARO_Device_CancelGetDeviceEvent(mBgapiBaseObj)))
{
ThrowBGAPI2Exception.start( bgapi2Error , Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString()  );
}
}

/// <summary>
/// To wait for an event to fire with a timeout period.
/// The call is successful only when the EventMode is set to ELSARO.EventControl.EventMode.POLLING.
/// </summary>
/// <returns>true if event was fetched false if the call timed out or was canceled.</returns>
/// <exception cref="ELSARO.Exceptions.ResourceInUseException"> ResourceInUseException error occurred</exception> 
/// <exception cref="ELSARO.Exceptions.GenericException"> There was an error processing the command </exception> 
public bool GetDeviceEvent(ref DeviceEvent dEvent, ulong iTimeout)
{
// dEvent must hold a native event; the SDK overwrites it in place on each fetch.
Int32 bgapi2Error = ELSARO_Device_GetDeviceEvent(mBgapiBaseObj, dEvent.getInternalPtr(), iTimeout);
// Timeout and abort return false instead of throwing, so callers can keep polling.
if (bgapi2Error == Result.TIMEOUT)
{
// everything is fine, but we just timed out
return false;
}
else if (bgapi2Error == Result.ABORT)
{
// everything is fine, but get registration was canceled
return false;
}
else if (0 != bgapi2Error)
{
ThrowBGAPI2Exception.start(bgapi2Error, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
}
return true;
}


/// <summary>
/// Attaches the given EventHandler to this object.
/// </summary>
/// <exception cref="ELSARO.Exceptions.InvalidParameterException"> InvalidParameterException error occurred</exception> 
/// <exception cref="ELSARO.Exceptions.ResourceInUseException"> ResourceInUseException error occurred</exception> 
/// <exception cref="ELSARO.Exceptions.GenericException"> There was an error processing the command </exception> 
public void RegisterDeviceEventHandler(DeviceEventHandler pDevEvenHandler)
{
if (null == pDevEvenHandler)
{
ThrowBGAPI2Exception.start(Result.INVALID_PARAMETER, "Invalid EventHandler argument passed", MethodBase.GetCurrentMethod().ToString());
}

// Adding the same handler twice makes it run twice for each event.
DeviceEvent += pDevEvenHandler;
}

internal void backgroundWorker1_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
{
// all done
bIsWorking = false;
}

/// <summary>
/// Polls every 100 ms so cancellation is seen within about one timeout period. One DeviceEvent is
/// reused for every fetch.
/// </summary>
internal void backgroundWorker1_DoWork(Object sender, DoWorkEventArgs e)
{
bIsWorking = true;
bWasStarted = true;

DeviceEvent deviceEvent = new DeviceEvent();

do
{
try
{
if (GetDeviceEvent(ref deviceEvent, 100))
{
if (null != DeviceEvent)
{
// Handlers get the shared live object, not a copy; its values change at the next poll, so copy
// anything needed later before returning.
DeviceEvent(this, deviceEvent);
}
}
}
catch (Exceptions.IException)
{
// cannot do much here. just wait for next event
;
}
}
while (!backgroundWorker1.CancellationPending);
e.Cancel = true;

bIsWorking = false;
}

/// <summary>
/// Blocks until the worker clears bIsWorking. Calling it from a handler running on the worker
/// thread never returns.
/// </summary>
internal void backgroundWorker1_DoStop()
{
// cancel thread
if (null != backgroundWorker1)
{
backgroundWorker1.CancelAsync();
// wait for thread to complete and cleanup
while (bIsWorking)
{
Thread.Sleep(0); //!< releases thread
}

backgroundWorker1.DoWork -= new DoWorkEventHandler(backgroundWorker1_DoWork);
backgroundWorker1.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);
backgroundWorker1 = null;
}
// Removes all subscribers even when no worker was running.
this.DeviceEvent = null;
}

[DllImport("elsaro_genicam.dll")]
private static extern Int32 ELSARO_Device_GetDeviceEvent(IntPtr pBaseModule, IntPtr pphEvent, UInt64 iTimeout);

[DllImport("elsaro_genicam.dll")]
private static extern Int32 ELSARO_Device_CancelGetDeviceEvent(IntPtr pDevice);

[DllImport("elsaro_genicam.dll")]
private static extern Int32 ELSARO_Device_SetDeviceEventMode(IntPtr pDevice, UInt32 eventMode);


} // class DeviceEventControl
} // namespace Events
} // namespace ELSARO
