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
/// Interface class for the PnPEvent 
/// <br>
/// This event will occur when the interface detects the arrival or the removal of a new device or interface.
/// </br>
/// <br> The ELSARO.Events.PnPEvent.PnPType property specifies whether the event was generated when the target device or interface was removed or plugged in. </br>
/// </summary>
public class PnPEvent
{
private bool isDisposed = false;

/// <summary>
/// Zero until createPnPEvent succeeds; every native getter passes this handle.
/// </summary>
internal IntPtr mpInternalEvent = new IntPtr(0); //! Contains the pointer to the internal PnPEvent implementation

/// <summary>
/// Constructor
/// </summary>
public PnPEvent()
{
createPnPEvent();
}

/// <summary>
/// Destructor
/// </summary>
~PnPEvent() { try { Dispose(true); } catch (Exception) { } }

/// <summary>
/// Returns the unique internal ID to identify this device
/// <br> The ID of a device is not overwritable by the user.</br>
/// <br> Since the ID is the base for identifying each device, it must be unique for the system.</br>
/// </summary>
/// <returns> String that contains the id of the device</returns>
public String ID
{
get
{
return GetID();
}
}

/// <summary>
/// Retrieve the serial number of the affected device
/// </summary>
/// <returns> String that contains the serial number of the device</returns>
/// <exception cref="ELSARO.Exceptions.ResourceInUseException"> ResourceInUseException error occurred</exception> 
/// <exception cref="ELSARO.Exceptions.GenericException"> There was an error processing the command </exception> 
public String SerialNumber
{
get
{
return GetSerialNumber();
}
}

/// <summary>
/// Retrieve whether the device or interface was unplugged or plugged in.
/// </summary>
/// <returns> The type of the PnP event</returns>
/// <exception cref="ELSARO.Exceptions.ResourceInUseException"> ResourceInUseException error occurred</exception> 
/// <exception cref="ELSARO.Exceptions.GenericException"> There was an error processing the command </exception> 
public PnPType PnPType
{
get
{
return GetPnPType();
}
}


/// <summary>
///Releases ELSARO.Events.PnPEvent object attached resources
/// </summary>
protected virtual void Dispose(bool isDisposing)
{
if (!this.isDisposed)
{
if (isDisposing)
{
releasePnPEvent();
}
this.isDisposed = true;
}
}

internal IntPtr getInternalPtr()
{
return mpInternalEvent;
}


/// <summary>
/// Two-call pattern: the first call with a null buffer only reports the required length, and the
/// second fills a buffer of that size.
/// </summary>
internal String GetSerialNumber()
{
UInt64 bufferSize = 0;
Int32 bgapi2Error = 0;
// first get the buffer size
if (0 != (bgapi2Error = ELSARO_PnPEvent_GetSerialNumber(mpInternalEvent, null, ref bufferSize)))
{
// A missing serial number gives an empty string instead of an exception; every other error code
// throws.
if (bgapi2Error == Result.NOT_AVAILABLE) // this means that the parameter is not available
{
return "";
}
else
{
ThrowBGAPI2Exception.start(bgapi2Error, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
}
}

// The length comes back as a 64-bit count and is narrowed to int for the StringBuilder capacity.
StringBuilder serialNumber = new StringBuilder((int)bufferSize);
if (0 != (bgapi2Error = ELSARO_PnPEvent_GetSerialNumber(mpInternalEvent, serialNumber, ref bufferSize)))
{
ThrowBGAPI2Exception.start(bgapi2Error, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
}
return serialNumber.ToString();
}

internal PnPType GetPnPType()
{
UInt64 pipnptype = 0;
Int32 bgapi2Error = 0;

if (0 != (bgapi2Error = ELSARO_PnPEvent_GetPnPType(mpInternalEvent, ref pipnptype)))
{
ThrowBGAPI2Exception.start(bgapi2Error, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
}
return (PnPType)pipnptype;
}

/// <summary>
/// Same two-call length query as GetSerialNumber, but here every nonzero code throws, including the
/// one GetSerialNumber maps to "".
/// </summary>
internal String GetID()
{
UInt64 bufferSize = 0;
Int32 bgapi2Error = 0;

// first get the buffer size
if (0 != (bgapi2Error = ELSARO_PnPEvent_GetID(mpInternalEvent, null, ref bufferSize)))
{
ThrowBGAPI2Exception.start(bgapi2Error, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
}

StringBuilder id = new StringBuilder((int)bufferSize);
if (0 != (bgapi2Error = ELSARO_PnPEvent_GetID(mpInternalEvent, id, ref bufferSize)))
{
ThrowBGAPI2Exception.start(bgapi2Error, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
}
return id.ToString();
}

internal void createPnPEvent()
{
IntPtr mem = new IntPtr(0);
Int32 bgapi2Error = 0;
if (0 != (bgapi2Error = ELSARO_CreatePnPEvent(ref mem)))
{
ThrowBGAPI2Exception.start(bgapi2Error, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
}
mpInternalEvent = mem;
}

/// <summary>
/// Does not reset mpInternalEvent, so the finalizer path relies on isDisposed to avoid a second
/// release.
/// </summary>
internal void releasePnPEvent()
{
Int32 bgapi2Error = 0;
if (0 != (bgapi2Error = ELSARO_ReleasePnPEvent(mpInternalEvent)))
{
ThrowBGAPI2Exception.start(bgapi2Error, Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString());
}
}

[DllImport("elsaro_genicam.dll")]
private static extern Int32 ELSARO_CreatePnPEvent(ref IntPtr pPnPEvent);

[DllImport("elsaro_genicam.dll")]
private static extern Int32 ELSARO_ReleasePnPEvent(IntPtr pPnPEvent);

[DllImport("elsaro_genicam.dll")]
private static extern Int32 ELSARO_PnPEvent_GetSerialNumber(IntPtr pPnPEvent, StringBuilder pSerialNumber, ref UInt64 piStringLength);

[DllImport("elsaro_genicam.dll")]
private static extern Int32 ELSARO_PnPEvent_GetPnPType(IntPtr pPnPEvent, ref UInt64 pipnptype);

[DllImport("elsaro_genicam.dll")]
private static extern Int32 ELSARO_PnPEvent_GetID(IntPtr pPnPEvent, StringBuilder pId, ref UInt64 piStringLength);


} // class PnPEvent


/// <summary>
/// Interface class for the PnPEventArgs
/// </summary>
public class PnPEventArgs
{

/// <summary>
/// Constructor
/// </summary>
public PnPEventArgs(String id, String serialnumber, PnPType pnpType)
{
ID = id;
SerialNumber = serialnumber;
PnPType = pnpType;
}


/// <summary>
/// Retrieve the ID of the affected device
/// </summary>
/// <returns> String that contains the ID of the device</returns>
public String ID { get; private set; }

/// <summary>
/// Retrieve the serial number of the affected device
/// </summary>
/// <returns> String that contains the serial number of the device</returns>
public String SerialNumber { get; private set; }

/// <summary>
/// Retrieve the type of the PnP event
/// </summary>
/// <returns> The type of the PnP event</returns>
public PnPType PnPType { get; private set; }

} // public class PnPEventArgs


/// <summary>
/// Interface class for the event control component of ELSARO framework
/// </summary>
public class InterfaceEventControl : EventControl
{
#region EVENT_HANDLING

private BackgroundWorker backgroundWorker1 = null;

/// <summary>
/// Represents the method that will handle the 
/// PnPEvent events
/// </summary>
public delegate void PnPEventHandler(Object sender, PnPEventArgs e);

/// <summary>
/// This event will occur when the interface detects the arrival or the removal of a new device or interface.
/// The Nodes in the corresponding EventArgs will only contain the single interface or device that was attached/removed.
/// If no handler was registered for this event, the information will be lost.
/// </summary>
public event PnPEventHandler PnPEvent;

#endregion

/// <summary>
/// Registers and activates a new PnP event mode for the object.
/// </summary> 
/// <exception cref="ELSARO.Exceptions.ResourceInUseException"> ResourceInUseException error occurred</exception> 
/// <exception cref="ELSARO.Exceptions.GenericException"> There was an error processing the command </exception> 
public void RegisterPnPEvent( EventMode eventMode )
{
// Relies on EventMode values being ordered with UNREGISTERED lowest and EVENT_HANDLER highest; any
// value outside that span throws.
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
if (0 != (bgapi2Error = ELSARO_Interface_SetPnPEventMode(mBgapiBaseObj, register)))
{
ThrowBGAPI2Exception.start( bgapi2Error , Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString()  );
}

// The worker of the old handler mode is stopped before a new one can start. Stopping also clears
// every subscriber to PnPEvent, so handlers must be registered again afterwards.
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
// Spins until DoWork sets bWasStarted, so on return the worker is already polling. If the worker
// never runs, this loop does not end.
while (false == bWasStarted)
{
Thread.Sleep(0);
}
}

// Set only after every step succeeded; a throw above leaves the previous mode recorded.
this.EventMode = eventMode;
}

/// <summary>
/// Disables the currently activated PnP event mechanism.
/// </summary> 
/// <exception cref="ELSARO.Exceptions.ResourceInUseException"> ResourceInUseException error occurred</exception> 
/// <exception cref="ELSARO.Exceptions.GenericException"> There was an error processing the command </exception> 
public void UnregisterPnPEvent()
{
if (mIsOpen == false)
{
ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "The event interface is not initialized. Possibly the object is not opened", MethodBase.GetCurrentMethod().ToString());
}

// Stops the worker before turning the native mode off, so the worker is no longer blocked in
// GetPnPEvent when it is deregistered.
if (EventMode == EventMode.EVENT_HANDLER)
{
backgroundWorker1_DoStop();
}

if (EventMode != EventMode.UNREGISTERED)
{

Int32 bgapi2Error = 0;

//Perform unregister event in ELSARO
if (0 != (bgapi2Error = ELSARO_Interface_SetPnPEventMode(mBgapiBaseObj, 0)))
{
ThrowBGAPI2Exception.start( bgapi2Error , Global.getInstance().GetLastError(), MethodBase.GetCurrentMethod().ToString()  );
}
}
this.EventMode = EventMode.UNREGISTERED;

}


/// <summary>
/// To cancel the ELSARO.EventControl.GetPnPEvent() call from a different thread.
/// ELSARO.EventControl.GetPnPEvent() returns with the exit code and stops trying to wait for a next event.
/// The call is only successful, when the EventMode is set to ELSARO.EventControl.EventMode.POLLING.
/// </summary>
/// <exception cref="ELSARO.Exceptions.ResourceInUseException"> ResourceInUseException error occurred</exception> 
/// <exception cref="ELSARO.Exceptions.GenericException"> There was an error processing the command </exception> 
public void CancelGetPnPEvent()
{
Int32 bgapi2Error = 0;
if (0 != (bgapi2Error = ELSARO_Interface_CancelGetPnPEvent(mBgapiBaseObj)))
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
public bool GetPnPEvent(ref PnPEvent pnpEvent, ulong iTimeout)
{
// pnpEvent must already hold a native event from its constructor; the SDK fills it in place, so
// the same object is reused for each event.
Int32 bgapi2Error = ELSARO_Interface_GetPnPEvent(mBgapiBaseObj, pnpEvent.getInternalPtr(), iTimeout);
// Timeout and abort both return false without throwing, so polling loops can tell "no event" from
// a real failure.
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
public void RegisterPnPEventHandler(PnPEventHandler pEventHandler)
{
if (null == pEventHandler)
{
ThrowBGAPI2Exception.start(Result.INVALID_PARAMETER, "Invalid EventHandler argument passed", MethodBase.GetCurrentMethod().ToString());
}

// Adding the same handler twice makes it run twice for each event.
PnPEvent += pEventHandler;
}

internal void backgroundWorker1_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
{
// all done
bIsWorking = false;
}

/// <summary>
/// Polls in 100 ms steps so a cancel request is noticed within about one timeout period. The
/// PnPEvent object is created once and refilled on each pass.
/// </summary>
internal void backgroundWorker1_DoWork(Object sender, DoWorkEventArgs e)
{
bIsWorking = true;
bWasStarted = true;

PnPEvent pnpEvent = new PnPEvent();

do
{
try
{
if (GetPnPEvent(ref pnpEvent, 100))
{
if (null != PnPEvent)
{
// ID and serial number are read into plain strings before the handler runs, because the next poll
// overwrites the shared native event.
PnPEvent(this, new PnPEventArgs(pnpEvent.ID, pnpEvent.SerialNumber, pnpEvent.GetPnPType()));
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
/// Blocks the calling thread until the worker clears bIsWorking. Calling it from inside a handler
/// would wait on its own thread forever.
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
this.PnPEvent = null;
}

[DllImport("elsaro_genicam.dll")]
private static extern Int32 ELSARO_Interface_GetPnPEvent(IntPtr pBaseModule, IntPtr pphEvent, UInt64 iTimeout);

[DllImport("elsaro_genicam.dll")]
private static extern Int32 ELSARO_Interface_CancelGetPnPEvent(IntPtr pInterface);

[DllImport("elsaro_genicam.dll")]
private static extern Int32 ELSARO_Interface_SetPnPEventMode(IntPtr pInterface, UInt32 eventMode);


} // class InterfaceEventControl
} // namespace Events
} // namespace ELSARO
