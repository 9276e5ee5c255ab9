/*
 * Base class for event controls: it holds the native module handle, the open flag and the worker
 * state flags, and sets the native device event mode through elsaro_genicam.dll. EventIds lists
 * numeric event identifiers, and EventMode and PnPType enumerate modes and plug-and-play kinds.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

using ELSARO.Events;
using ELSARO.Exceptions;

namespace ELSARO.Events
{
    //
    // Defines all IDs of events that the ELSARO passes to a module.
    //
    class EventIds
    {
        public const int ERROR_EVENT = 0;
        public const int NEW_BUFFER_EVENT = 1;
        public const int FEATURE_INVALIDATE_EVENT = 2;
        public const int FEATURE_CHANGE_EVENT = 3;
        public const int DEVICE_EVENT = 4;

        public const int PNP_EVENT = 1000;
    };

    public class EventControl
    {
        internal IntPtr mBgapiBaseObj;

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Device_SetDeviceEventMode(IntPtr pBaseModule, UInt32 eventmode);

        [DllImport("elsaro_genicam.dll")]
        private static extern int ELSARO_Device_GetDeviceEventMode(IntPtr pBaseModule, ref UInt32 eventid);

        /// <summary>
        /// Public get with protected set, so only derived classes change the recorded mode.
        /// </summary>
        public EventMode EventMode { get; protected set; }

        /// <summary>
        /// While this is false, RegisterEvent, UnregisterEvent and the derived register calls throw
        /// NOT_INITIALIZED.
        /// </summary>
        internal bool mIsOpen = false;

        /// <summary>
        /// Written by a derived class's background worker and polled by the thread that starts or
        /// stops it.
        /// </summary>
        internal bool bIsWorking = false;
        internal bool bWasStarted = false;

        public bool isWorking()
        {
            return bIsWorking;
        }

        internal void RegisterEvent(EventMode eventMode)
        {
            int iRetVal = 0;

            if (mIsOpen == false) ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "The event interface is not initialized. Possibly the object is not opened", MethodInfo.GetCurrentMethod().ToString());

            // The mode is passed as its underlying integer: UNREGISTERED 0, POLLING 1,
            // EVENT_HANDLER 2.
            iRetVal = EventControl.ELSARO_Device_SetDeviceEventMode(mBgapiBaseObj, (uint)eventMode);

            if (iRetVal != 0)
                ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());

        }

        internal void UnregisterEvent(UInt32 eventMode)
        {
            int iRetVal = 0;

            if (mIsOpen == false) ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "The event interface is not initialized. Possibly the object is not opened", MethodInfo.GetCurrentMethod().ToString());

            // Always sets the native mode to 0, the integer value of EventMode.UNREGISTERED.
            if ((iRetVal = EventControl.ELSARO_Device_SetDeviceEventMode(mBgapiBaseObj, 0)) != 0)
                ThrowBGAPI2Exception.start(iRetVal, Global.getInstance().GetLastError(), MethodInfo.GetCurrentMethod().ToString());

        }

    };

    public enum EventMode
    {
        UNREGISTERED, POLLING, EVENT_HANDLER
    };

    public enum PnPType
    {
        DEVICEREMOVED, DEVICEADDED
    };

}
