using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using ELSARO.Events;
namespace ELSARO
{
	/// <summary>
   /// <para>A class that represents a device. The type of this object can be a camera or a frame grabber.</para>
   /// <para>All devices, no matter to which interface they belong, are regsitered. Registered means that</para>
   /// <para>they are listed in a data base that associates the device id with the address of this object.</para>
   /// <para>Next to this identification id there is an user id that can be defined by the user.</para>
   /// <para>The device list, the interface list and the system list are automatically updated whenever a</para>
   /// <para>new device is appearing or disappearing.  </para>
   /// <para>There are interface objects associated with one or more data streams, one or more ports, and</para>
   /// <para>one or more nodes. Since these are parts of this device object, these parts are controlled by the</para>
   /// <para>device methods,e.g. device__start or &IMAGE; 0_WIDTH.</para>
   /// <para>For detailed information refer to the GenICam Standard Feature Naming Convention documentation.</para>
   /// <para>The following features are available in all GenICam compliant devices and are accessible from</para>
   /// <para>the device object:</para>
   /// <para></para>
	/// <para><b>Camera Control </b></para>
	/// <para><b>AcquisitionMode: </b>Sets the acquisition mode of the device. It defines mainly the number of frames per trigger or the</para>
	/// <para>frame start trigger mode respectively.</para>
	/// <para>Available settings:</para>
	/// <para>-&SINGLE_FRAME;: One frame is acquired per frame start trigger.</para>
	/// <para>-&MULTI_FRAME;: &PARAM_ACQUISITION_FRAME_COUNT; frames are acquired per frame start trigger.</para>
	/// <para>-&CONTINUOUS;: Frames are acquired continuously.</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>Acquisition__start/-stop/-abort: </b>Starts/Stops/Aborts the acquisition of the device.  </para>
	/// <para>Contrary to &TRIGGER_MODE; this starts the internal acquisition in the device which is necessary to receive triggers from</para>
	/// <para>the frame grabber.</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>ExposureMode: </b>Sets the exposure mode of the device. </para>
	/// <para>Available settings:</para>
	/// <para>- Reset: The exposure timer is reset when the exposure is finished. This is the default setting as defined by GenICam Standard.</para>
	/// <para>- TriggerWidth: The exposure timer is reset immediately at the start of exposure. </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>TriggerMode: </b>Sets the trigger mode of the device.  </para>
	/// <para>Available settings:</para>
	/// <para>-&ON;: The selected trigger is activated</para>
	/// <para>-&OFF;: The selected trigger is deactivated</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>TriggerSource: </b>Sets the trigger source of the device.  </para>
	/// <para>Available settings:</para>
	/// <para>-&SOFTWARE;: A trigger signal is given programmatically though a command of the API</para>
	/// <para>-&LINE{x}: &x; determines the number of the hardware line (0..n)</para>
	/// <para>-&PWMC{y}: &y; determines the channel of the PWM (0..3)</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>PWMChannel: </b>Sets the channel for PWM settings </para>
	/// <para>Available settings:</para>
	/// <para>-&PWMC0;</para>
	/// <para>-&PWMC1;</para>
	/// <para>-&PWMC2;</para>
	/// <para>-&PWMC3;</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>PWMClockSelector: </b>Selects the sources of the PWM clock  </para>
	/// <para>Available settings:</para>
	/// <para>-&SYSTEM_CLOCK;: The PWM clock is the system clock</para>
	/// <para>-&EXTERNAL_IN0;: The PWM clock is the external input clock</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>PWMClock: </b>Sets the clock value for the PWM when &PWM_CLOCK_SELECTOR; is CUSTOM.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>ReadOutMode: </b>Sets the mode of the camera sensor readout. This influences the way the sensor is read out, e.g. ordinarily or with TDI.</para>
	/// <para>This is related to the electronic shutter and the rolling shutter. The Available settings are sensor-dependend and could be:</para>
	/// <para></para>
	/// <para>   </para>
	/// <para>-&NORMAL;: The sensor readout will be done in the normal way</para>
	/// <para></para>
	/// <para>   </para>
	/// <para>-TDI: The sensor readout will be done in the TDI mode</para>
	/// <para></para>
	/// <para>   </para>
	/// <para>-&TEST_RAMP;: The sensor readout will be done in a test ramp mode</para>
	/// <para></para>
	/// <para>   </para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   The Available settings depend on the installed device and may be changed at any time, e.g. after uploading a new device's firmware, without notice.  </p>
	/// </div>   </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>GainSelector: </b>Sets the gain selector of the device.  </para>
	/// <para>Available settings:</para>
	/// <para>-&ALL;: The gain setting affects all gain channels</para>
	/// <para>-&RED;: The gain setting affects only the red gain channel</para>
	/// <para>-&GREEN;: The gain setting affects only the green gain channel</para>
	/// <para>-BLUE: The gain setting affects only the blue gain channel</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>BlackLevelSelector: </b>Sets the balck level selector of the device.  </para>
	/// <para>Available settings:</para>
	/// <para>-&ALL;: The black level setting affects all black level channels</para>
	/// <para>-&RED;: The black level setting affects only the red black level channel</para>
	/// <para>-&GREEN;: The black level setting affects only the green black level channel</para>
	/// <para>-BLUE: The black level setting affects only the blue black level channel</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>Image Format Control </b></para>
	/// <para><b>PixelFormat: </b>Sets the pixel format in which the image data is sent from the device to the frame grabber.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   The Available settings depend on the installed device and may be changed at any time, e.g. after uploading a new device's firmware, without notice.  </p>
	/// </div>   </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>Acquisition Control </b></para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>ClockFrequency: </b>Sets the clock frequency [Hz] of the device.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   The Available settings depend on the installed device and may be changed at any time, e.g. after uploading a new device's firmware, without notice.  </p>
	/// </div>   </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   For changing this value the device need probably to be off its power supply.  </p>
	/// </div>   </para>
	/// <para><b>ExposureTime: </b>Sets the exposure time [&mu;s] of the device.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   The Available settings depend on the installed device and may be changed at any time, e.g. after uploading a new device's firmware, without notice.  </p>
	/// </div>   </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   For <b>dual line scan</b> sensors the exposure time corresponds with the line period!  </p>
	/// </div>   </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>LinePeriod: </b>Sets the exposure time [&mu;s] of the device.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   This parameter has the same meaning like &PARAM_ACQUISITION_EXPOSURE_TIME; but in ns and is for writing only.  </p>
	/// </div>   </para>
	/// <para>   </para>
	/// <para><b>AcquisitionLineRate: </b>Sets the line rate for the device.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   The Available settings depend on the installed device and may be changed at any time, e.g. after uploading a new device's firmware, without notice.  </p>
	/// </div>   </para>
	/// <para></para>
	/// <para></para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   For <b>dual line scan</b> sensors the <b>line period</b> must not be less than the dual <b>exposure time</b>!  </p>
	/// </div>   </para>
	/// <para><b>LineFormat: </b>&MISC_NA;  </para>
	/// <para><b>Image Format Control </b></para>
	/// <para><b>SensorWidth: </b>Width of the sensor in pixels.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>SensorHeight: </b>Height of the sensor in pixel.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>WidthMax: </b>Maximum width in pixels of the image that the device can acquire.</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>HeightMax: </b>Maximum height in pixels of the image that the device can acquire.</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>Width: </b>Width of the image provided by the device or the region of interest in pixels.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>Height: </b>Height of the image provided by the device or the region of interest in pixels.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>OffsetX: </b>Horizontal offset from the left of the region of interest in pixels.  </para>
	/// <para></para>
	/// <para><div class="wme_remark"><p>   This parameter get overwritten independently of &OFFSET_AUTO_CENTER; by all &USER_OFFSET_X; adjustments and by any &USER_OFFSET_AUTO_CENTER; adjustment.  </p>
	/// </div>   </para>
	/// <para><div class="wme_remark"><p>   &OFFSET_X; stays as it is when &WIDTH; or &WIDTH_MAX; are changed.  </p>
	/// </div>   </para>
	/// <para><div class="wme_remark"><p>   The Available settings depend on the installed device and may be changed at any time, e.g. after uploading a new device's firmware, without notice.  </p>
	/// </div>   </para>
	/// <para>   </para>
	/// <para><b>OffsetY: </b>Vertical offset from the top of the region of interest in pixels.  </para>
	/// <para></para>
	/// <para><div class="wme_remark"><p>   This parameter get overwritten independently of &OFFSET_AUTO_CENTER; by all &USER_OFFSET_Y; adjustments and by any &USER_OFFSET_AUTO_CENTER; adjustment.  </p>
	/// </div>   </para>
	/// <para><div class="wme_remark"><p>   The Available settings depend on the installed device and may be changed at any time, e.g. after uploading a new device's firmware, without notice.  </p>
	/// </div>   </para>
	/// <para><b>OffsetAutoCenter: </b>Sets the auto center feature of the offset in x and y direction.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>CenterX: </b>.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>CenterY: </b>.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>Scaling: </b>Sets the horizontal sensor direction of the camera sensor. This may result in rotation by 180 degrees.  </para>
	/// <para>The Available options are the following:</para>
	/// <para></para>
	/// <para>   </para>
	/// <para>-&PARAM_SCALING_HORIZONTAL_OFF;: The sensor is scaled in positive x-direction</para>
	/// <para>-&PARAM_SCALING_HORIZONTAL_ON;: The sensor is scaled in negative x-direction</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   The Available settings depend on the installed device and may be changed at any time, e.g. after uploading a new device's firmware, without notice.  </p>
	/// </div>   </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   Only the odd numbered pixels of the acquisition window are exposed in the odd numbered lines and only the even numbered pixels of the acquisition window are exposed in the even numbered lines of the camera sensor.  </p>
	/// </div>   </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>PhysicalBinningHorizontal: </b>Sets the binning size in horizontal direction.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   The Available settings depend on the installed device and may be changed at any time, e.g. after uploading a new device's firmware, without notice.  </p>
	/// </div>   </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   &PARAM_BINNING_HORIZONTAL; and &PARAM_PHYSICAL_BINNING_HORIZONTAL; are normally the same. Depending on the architecture of the installed smart frame grabber or camera there can be an output image resizing between.  </p>
	/// </div>   </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>PhysicalBinningVertical: </b>Sets the binning size in vertical direction.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   The Available settings depend on the installed device and may be changed at any time, e.g. after uploading a new device's firmware, without notice.  </p>
	/// </div>   </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   &PARAM_BINNING_VERTICAL; and &PARAM_PHYSICAL_BINNING_VERTICAL; are normally the same. Depending on the architecture of the installed smart frame grabber or camera there can be an output image resizing between.  </p>
	/// </div>   </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>Analog Control </b></para>
	/// <para><b>GainAuto: </b>Sets the gain mode of the device.  </para>
	/// <para>Available settings:</para>
	/// <para>-CONTINUOUS</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>Gain: </b>Sets the gain of the device.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>TargetGain: </b>Sets the auto target gain of the device  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>GainRaw: </b>Sets the gain of the device corresponding to the GenICam spec.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>BlackLevelAuto: </b>Sets the black level mode of the device.  </para>
	/// <para>Available settings:</para>
	/// <para>-&CONTINUOUS;</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>BlackLevel: </b>Sets the black level of the device.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>TargetBlackLevel: </b>Sets the auto target black level of the device  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>WhiteBalanceAuto: </b>Sets the white balance auto mode of the device.  </para>
	/// <para>Available settings:</para>
	/// <para>-&CONTINUOUS;</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>BalanceRatio: </b>Sets the white balance ratio of the device.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>Gamma: </b>Sets the gamma of the device.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>Lookup Table - Hue, Saturation, Lightness (LUTHSL)  </b></para>
	/// <para><div class="wme_remark"><p>   Attention: This feature may be not available in all devices and frame grabbers. Available settings may differ depending on the device.  </p>
	/// </div>   </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>LUTHueMaxFilter: </b>Controls the start of the hue range within the hue value respectively the hue circle.  </para>
	/// <para>Available settings are: 0 to 359deg.</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>LUTHueMinFilter: </b>Controls the end of the hue range within the hue value respectively the hue circle.  </para>
	/// <para>Available settings are: 0 to 359deg.</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>LUTHueOffset: </b>Controls the hue offset in the hue value respectively the hue circle.  </para>
	/// <para>Available settings are: -359deg to 359deg.</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>LUTSaturationMaxFilter: </b>Controls the start of the saturation range within the saturation value.  </para>
	/// <para>Available settings are: 0% to 100%.</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>LUTSaturationMinFilter: </b>Controls the end of the saturation range within the saturation value.  </para>
	/// <para>Available settings are: 0% to 100%.</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>LUTSaturationOffset: </b>Controls the saturation offset in the saturation value.  </para>
	/// <para>Available settings are: -100% to 100%.</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>LUTLightnessMaxFilter: </b>Controls the start of the lightness range within the lightness value.  </para>
	/// <para>Available settings are: 0% to 100%.</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>LUTLightnessMinFilter: </b>Controls the end of the lightness range within the lightness value.  </para>
	/// <para>Available settings are: 0% to 100%.</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>LUTLightnessOffset: </b>Controls the lightness offset in the lightness value.  </para>
	/// <para>Available settings are: -100% to 100%.</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>LUTEnable: </b>Enables the LUT.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>LUTIndex: </b>Index for all following setting procedings. This is only necessary in case of GenICam interfaces, e.g. GigEVision.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   Attention: This feature may be not available in all devices and frame grabbers. Available settings may differ depending on the device.  </p>
	/// </div>   </para>
	/// <para></para>
	/// <para>   </para>
	/// <para></para>
	/// <para><b>Digital IO Control </b></para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>UserOutputValueAll: </b>Controls the state of all User Output signals as a bit field.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   The Available settings depend on the installed device and may be changed at any time, e.g. after uploading a new device's firmware, without notice.  </p>
	/// </div>   </para>
	/// <para></para>
	/// <para><b>UserOutputSelector: </b>Selects which bit of the digital output is set.  </para>
	/// <para>Available settings:</para>
	/// <para>-&OUTPUT_0;</para>
	/// <para>-&OUTPUT_1;</para>
	/// <para>-&OUTPUT_2;</para>
	/// <para>-&OUTPUT_3;</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   The Available settings depend on the installed device and may be changed at any time, e.g. after uploading a new device's firmware, without notice.  </p>
	/// </div>   </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>UserOutputValue: </b>Controls the state of the selected User Output signal.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   The Available settings depend on the installed device and may be changed at any time, e.g. after uploading a new device's firmware, without notice.  </p>
	/// </div>   </para>
	/// <para></para>
	/// <para><b>AcquisitionTriggerVisualization: </b>Visualizes the start of an frame acquisition in the given mode.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   The Available settings depend on the installed device and may be changed at any time, e.g. after uploading a new device's firmware, without notice.  </p>
	/// </div>   </para>
	/// <para></para>
	/// <para><b>AcquisitionTriggerVisualizationMode: </b>Selects the channel whose start of an acquisition shows in the &PARAM_ACQUISITION_TRIGGER_VISUALIZATION; mode.  </para>
	/// <para>Available settings:</para>
	/// <para>-RED</para>
	/// <para>-GREEN</para>
	/// <para>-BLUE</para>
	/// <para>-GREENR</para>
	/// <para>-GREENB</para>
	/// <para>-FAN</para>
	/// <para></para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   The Available settings depend on the installed device and may be changed at any time, e.g. after uploading a new device's firmware, without notice.  </p>
	/// </div>   </para>
	/// <para><b>DeviceTemperatureSelector: </b>Selects the location within the device for which the temperature will be read by &PARAM_DEVICE_TEMPERATURE;.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   The Available settings depend on the installed device and may be changed at any time, e.g. after uploading a new device's firmware, without notice.  </p>
	/// </div>   </para>
	/// <para><b>DeviceTemperature: </b>Temperature of the device selected by &PARAM_DEVICE_TEMPERATURE_SELECTOR;node in degree Celsius (&deg;C) as a floating point value.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><b>EncoderConfiguration: </b>Configures whether external signals are used in link with the encoder module.  </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   The Available settings depend on the installed device and may be changed at any time, e.g. after uploading a new device's firmware, without notice.  </p>
	/// </div>   </para>
	/// <para></para>
	/// <para>   </para>
	/// <para><div class="wme_remark"><p>   Attention - This parameter is deleted in modern devices without encoder features. Configuration of the modern encoder is done with several IO features now.  </p>
	/// </div>   </para>
	/// <para>The created object is in non-opened state. This means, that this object is not accessible without</para>
	/// <para>calling method Device.Open(). All device objects are stored linked to their interface.</para>
	/// </summary>
	public class Device : DeviceEventControl
	{
        private string mDeviceId;
        private Interface mInterface;

        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_Open")]
        private static extern int ELSARO_Device_Open(IntPtr pDevice);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_OpenExclusive")]
        private static extern int ELSARO_Device_OpenExclusive(IntPtr pDevice);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_OpenReadOnly")]
        private static extern int ELSARO_Device_OpenReadOnly(IntPtr pDevice);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_Close")]
        private static extern int ELSARO_Device_Close(IntPtr pDevice);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_GetNode")]
        private static extern int ELSARO_Device_GetNode(IntPtr pDevice, global::System.Text.StringBuilder name, ref IntPtr ppCurNode);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_GetNodeTree")]
        private static extern int ELSARO_Device_GetNodeTree(IntPtr pDevice, ref IntPtr ppNodeMap);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_GetNodeList")]
        private static extern int ELSARO_Device_GetNodeList(IntPtr pDevice, ref IntPtr ppNodeMap);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_GetRemoteNode")]
        private static extern int ELSARO_Device_GetRemoteNode(IntPtr pDevice, global::System.Text.StringBuilder name, ref IntPtr ppCurNode);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_GetRemoteNodeTree")]
        private static extern int ELSARO_Device_GetRemoteNodeTree(IntPtr pDevice, ref IntPtr ppNodeMap);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_GetRemoteNodeList")]
        private static extern int ELSARO_Device_GetRemoteNodeList(IntPtr pDevice, ref IntPtr ppNodeMap);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_GetRemoteConfigurationFile")]
        private static extern int ELSARO_Device_GetRemoteConfigurationFile(IntPtr pDevice, global::System.Text.StringBuilder pConfigFile, ref ulong piStringLength);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_SetRemoteConfigurationFile")]
        private static extern int ELSARO_Device_SetRemoteConfigurationFile(IntPtr pDevice, global::System.Text.StringBuilder pConfigFile);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_GetNumDataStreams")]
        private static extern int ELSARO_Device_GetNumDataStreams(IntPtr pDevice, ref uint piNumDataStreams);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_GetVendor")]
        private static extern int ELSARO_Device_GetVendor(IntPtr pDevice, global::System.Text.StringBuilder pVendor, ref ulong piStringLength);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_GetModel")]
        private static extern int ELSARO_Device_GetModel(IntPtr pDevice, global::System.Text.StringBuilder pModel, ref ulong piStringLength);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_GetSerialNumber")]
        private static extern int ELSARO_Device_GetSerialNumber(IntPtr pDevice, global::System.Text.StringBuilder pSerialNumber, ref ulong piStringLength);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_GetTLType")]
        private static extern int ELSARO_Device_GetTLType(IntPtr pDevice, global::System.Text.StringBuilder pTLType, ref ulong piStringLength);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_GetDisplayName")]
        private static extern int ELSARO_Device_GetDisplayName(IntPtr pDevice, global::System.Text.StringBuilder pDisplayname, ref ulong piStringLength);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_GetAccessStatus")]
        private static extern int ELSARO_Device_GetAccessStatus(IntPtr pDevice, global::System.Text.StringBuilder pAccessStatus, ref ulong piStringLength);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_IsOpen")]
        private static extern int ELSARO_Device_IsOpen(IntPtr pDevice, ref bool bIsOpen);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_StartStacking")]
        private static extern int ELSARO_Device_StartStacking(IntPtr pDevice, bool bReplaceMode);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_WriteStack")]
        private static extern int ELSARO_Device_WriteStack(IntPtr pDevice);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_CancelStack")]
        private static extern int ELSARO_Device_CancelStack(IntPtr pDevice);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_IsUpdateModeAvailable")]
        private static extern int ELSARO_Device_IsUpdateModeAvailable(IntPtr pDevice, ref bool pIsAvailable);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_IsUpdateModeActive")]
        private static extern int ELSARO_Device_IsUpdateModeActive(IntPtr pDevice, ref bool pIsActive);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_SetUpdateMode")]
        private static extern int ELSARO_Device_SetUpdateMode(IntPtr pDevice, bool bUpdateMode, global::System.Text.StringBuilder sCustomKey);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_GetUpdateNodeTree")]
        private static extern int ELSARO_Device_GetUpdateNodeTree(IntPtr pDevice, ref IntPtr ppNodeMap);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_GetUpdateNodeList")]
        private static extern int ELSARO_Device_GetUpdateNodeList(IntPtr pDevice, ref IntPtr ppNodeMap);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_GetUpdateConfigurationFile")]
        private static extern int ELSARO_Device_GetUpdateConfigurationFile(IntPtr pDevice, global::System.Text.StringBuilder pConfigFile, ref ulong piStringLength);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_WriteMemory")]
        private static extern int ELSARO_Device_WriteMemory(IntPtr pDevice, ulong address, ulong length, IntPtr buffer);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_ReadMemory")]
        private static extern int ELSARO_Device_ReadMemory(IntPtr pDevice, ulong address, ulong length, IntPtr buffer);
        [DllImport("elsaro_genicam.dll", EntryPoint = "ELSARO_Device_SetSerialPort")]
        private static extern int ELSARO_Device_SetSerialPort(IntPtr pDevice, global::System.Text.StringBuilder uartname, global::System.Text.StringBuilder comportname);

		~Device() { Dispose(false); }
         /// <summary>
         /// <para>This method opens the device. Now additional pointer or auxiliary object can be created like</para>
         /// <para>node objects, or data streams. All methods which are not static are not available when the device is in closed</para>
         /// <para>state.</para>
         /// </summary>
        public void Open()
        {
            int bgapi2Return=0;
            
            // mIsOpen is set only after the native open returns 0. On any other return code the
            // exception leaves the method first, so the flag never claims an open that failed.
            if ((bgapi2Return = ELSARO_Device_Open(mpDevice))!=0)
            {
               ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            mIsOpen = true;
        }
        
        
         /// <summary>
         /// <para>This method opens the device exclusively. Now additional pointer or auxiliary objects can be created like</para>
         /// <para>node objects, or data streams. Other programs cannot open this device. The consumer needs exclusive access</para>
         /// <para>to the device. All methods which are not static are not available when the device is in closed</para>
         /// <para>state.</para>
         /// <para><div class="wme_remark"><p>   The availability of multiple access depends on the transport layer and device.  </p>
         /// </div>   </para>
         /// </summary>
        public void OpenExclusive()
        {
            int bgapi2Return=0;
            
            // The flag handling matches Open: mIsOpen is set only after the exclusive open has
            // succeeded.
            if((bgapi2Return = ELSARO_Device_OpenExclusive(mpDevice))!=0)
            {
               ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            mIsOpen = true;
        }
        
        
         /// <summary>
         /// <para>This method opens the device with read-only permission. Now additional pointer or auxiliary objects can be created like</para>
         /// <para>node objects, or data streams. Other programs can open this device in exclusive or in control mode. The consumer</para>
         /// <para>needs no access permission to the device. All methods which are not static are not available when the device is in closed</para>
         /// <para>state.</para>
         /// <para><div class="wme_remark"><p>   The availability of multiple access depends on the transport layer and device.  </p>
         /// </div>   </para>
         /// </summary>
        public void OpenReadOnly()
        {
            int bgapi2Return=0;
            
            // The flag handling matches Open: mIsOpen is set only after the read-only open has
            // succeeded.
            if((bgapi2Return = ELSARO_Device_OpenReadOnly(mpDevice))!=0)
            {
               ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            mIsOpen = true;
        }
        
         /// <summary>
         /// <para>This method closes the device. Not all objects associated with this device or the object itself</para>
         /// <para>can be accessed after entering this method.</para>
         /// <para><div class="wme_remark"><p>   Do not use this method within a callback function, because this will cause a deadlock situation. Call and clear all ELSARO events before closing the device.  </p>
         /// </div>   </para>
         /// </summary>
        public void Close() 
        {         
            // close and clear the list of all opened datastreams  
            int bgapi2Return=0;
            // Only streams that report IsOpen are closed; streams that were never opened stay as
            // they are and are then dropped from the list along with the others.
            foreach(KeyValuePair<string, DataStream> kp in myDataStreamList)
            {
                if(kp.Value.IsOpen)
                    kp.Value.Close();
            }
            // The list is cleared before the native close is attempted, so even if closing the
            // device throws below, the stream entries are already gone and a second Close will not
            // try to close them again.
            myDataStreamList.Clear();
            // now close the device itself            
            try
            {
                // A device event is unregistered only when EventMode is above UNREGISTERED. Any
                // exception of the ELSARO.Exceptions.IException type is swallowed, so a failed
                // unregistration never keeps the device from being closed.
                if (EventMode > ELSARO.Events.EventMode.UNREGISTERED)
                    UnregisterDeviceEvent();
                
            }
            catch(ELSARO.Exceptions.IException)
            {;}
            // If the native close fails, the exception leaves this method before the cached node
            // maps are reset and before mIsOpen becomes false, so the object still counts as open
            // afterwards.
            if((bgapi2Return = ELSARO_Device_Close(mpDevice))!=0)
            {
               ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            // reset the assiociated node pointers
            mNodeList = null;
            // Cached node maps refer to the handle that was just closed. Setting them to null
            // makes the next property access fetch fresh maps after the device has been reopened.
            mNodeTree = null;
            mRemoteNodeTree = null;
            mRemoteNodeList = null;
            mUpdateNodeTree = null;
            mUpdateNodeList = null;
            // mIsOpen is this object's own flag. The NodeTree and NodeList getters read it, and
            // Dispose reads it to decide whether to call Close. The IsOpen property does not read
            // it; it asks the native layer instead.
            mIsOpen = false;
        }
        
        
         /// <summary>
         /// <para>Starts the stacking mechanism. Starting the stacking mechanism causes any following write accesses</para>
         /// <para>to take the addressed register and attach their addresses and content to an internal</para>
         /// <para>stack. Instead of immediately being committed to the hardware, a write access, for example,</para>
         /// <para>to the &PARAM_ACQUISITION_FRAME_COUNT; register, only changes the write access register which later on</para>
         /// <para>is attached to the stack and not the &PARAM_ACQUISITION_FRAME_COUNT; register on the hardware.</para>
         /// <para>The stack will be committed to the hardware by calling method Device.WriteStack().</para>
         /// <para>Whether a register read returns the old cached value or the new pending value that has been added</para>
         /// <para>to the stack has to be specified by parameter bReplaceMode. Note that for registers with special</para>
         /// <para>read or write access methods, the settings of bReplaceMode are ignored since it is guaranteed</para>
         /// <para>that the correct (pending) value is being provided:</para>
         /// <para></para>
         /// <para>   </para>
         /// <para><b>Parameter Node</b></para>
         /// <para>&WIDTH_MAX;</para>
         /// <para>&HEIGHT_MAX;</para>
         /// <para>&REVERSE_X;</para>
         /// <para>&REVERSE_Y;</para>
         /// <para>If stacking is active all register writes mentioned in the table above are</para>
         /// <para>immediately getting the value from the cache and return the pending value</para>
         /// <para>instead of the registers cached value.</para>
         /// <para></para>
         /// <para>   </para>
         /// <para>This mechanism is useful for changing one or more parameters that have an impact to the total data processing</para>
         /// <para>pipe, for example, changing various features of the device that might result in an intermediate incorrect state</para>
         /// <para>of the pipe such as &PARAM_EXPOSURE_TIME; 0 and &PARAM_GAIN; 0.4 producing an incorrectly timed image due to limited</para>
         /// <para>maximum gain of that camera model. The stacking mechanism helps to avoid those intermediate states</para>
         /// <para>as it defers all those write accesses until they are explicitly committed using Device.WriteStack().</para>
         /// </summary>
         /// <param name="bReplaceMode">- Specifies whether new write accesses replace previous write accesses to the same register.  </param>
        public void StartStacking(bool bReplaceMode)
        {
            int bgapi2Return=0;
            if((bgapi2Return = ELSARO_Device_StartStacking(mpDevice, bReplaceMode))!=0)
            {
               ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }
        
        
         /// <summary>
         /// <para>Stops the stacking mechanism and writes all pending values to the node. No further stacking</para>
         /// <para>is performed.</para>
         /// </summary>
        public void WriteStack()
        {
            int bgapi2Return=0;
            if((bgapi2Return = ELSARO_Device_WriteStack(mpDevice))!=0)
            {
               ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }
        
        
         /// <summary>
         /// <para>Abort stacking mechanism and set write methods back to normal write behavior.</para>
         /// </summary>
        public void CancelStack()
        {
            int bgapi2Return=0;            
            if((bgapi2Return = ELSARO_Device_CancelStack(mpDevice))!=0)
            {
               ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }
        
        
         /// <summary>
         /// <para>Sets the device in update mode. In update mode the device is prepared for firmware update. This is not possible in normal acquisition mode. By leaving update mode the device is rebooting.</para>
         /// </summary>
        public void SetUpdateMode(Boolean bEnable, string sCustomKey)
        {
            int bgapi2Return=0;            
            // The key is wrapped in a new StringBuilder and handed to the native call. The same
            // native call switches update mode on or off according to bEnable.
            if((bgapi2Return = ELSARO_Device_SetUpdateMode(mpDevice, bEnable, new global::System.Text.StringBuilder(sCustomKey)))!=0)
            {
               ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }
        
        
         /// <summary>
         /// <para>Reads the device's internal memory directly without using any Feature interface. </para>
         /// </summary>
        public void ReadMemory(UInt64 address, ref byte[] arrayBytes, UInt64 uiLength)
        {            
            // The unmanaged buffer is allocated at the requested length. Casting uiLength to int
            // limits a read to int.MaxValue bytes; a larger value wraps around in the cast instead
            // of being rejected.
            IntPtr buffer = Marshal.AllocHGlobal((int)uiLength);            
            int result = ELSARO_Device_ReadMemory(mpDevice, address, uiLength, buffer);
            try
            {
                if (result == 0)
                {
                    // Bytes are copied out only when the native read succeeded. arrayBytes must
                    // already be at least uiLength long, because Marshal.Copy neither grows nor
                    // allocates the target array.
                    Marshal.Copy(buffer, arrayBytes, 0, (int)uiLength);
                }
            }
            finally
            {
                // The buffer is freed before the error check so that a failed read does not leak
                // the unmanaged allocation, and also when Marshal.Copy itself throws.
                Marshal.FreeHGlobal(buffer);
            }
            if (result != 0)
            {
                ThrowBGAPI2Exception.start(result, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            } 
        }
        
         /// <summary>
         /// <para>Writes to the device's internal memory directly without using any Feature interface. Use with caution! Writing to the wrong address can possibly destroy the hardware!</para>
         /// </summary>
        public void WriteMemory(UInt64 address, byte[] arrayBytes)
        {            
            // The whole managed array goes into unmanaged memory, and its length is also the
            // number of bytes handed to the device, so a write always covers exactly
            // arrayBytes.Length bytes starting at address.
            IntPtr buffer = Marshal.AllocHGlobal(arrayBytes.Length);
            Marshal.Copy(arrayBytes, 0, buffer, arrayBytes.Length);            
            int result = ELSARO_Device_WriteMemory(mpDevice, address, (ulong)arrayBytes.Length, buffer);            
            // As in ReadMemory, the buffer is freed before a non-zero result is turned into an
            // exception, so a failed write does not leak it.
            Marshal.FreeHGlobal(buffer);
            if (result != 0)
            {
                ThrowBGAPI2Exception.start(result, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            } 
        }
        
        public void SetSerialPort(string uartname, string comportname)
        {
            int bgapi2Return = 0;
            if ((bgapi2Return = ELSARO_Device_SetSerialPort(mpDevice, new global::System.Text.StringBuilder(uartname), new global::System.Text.StringBuilder(comportname))) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }
        
        /// <summary>
        /// The display name is fetched from the native layer on every call, so ToString throws
        /// whenever GetDisplayName fails.
        /// </summary>
        public override string ToString()
        {
            return GetDisplayName();
        }
        
         /// <summary>
         /// <para>This method returns the data streams list. The data stream interfaces are the heart of the image</para>
         /// <para>transmission. They receive and detect when an image is valid. </para>
         /// <para></para>
         /// <para><div class="wme_remark"><p>   This method does not open the &DATA_STREAM_INTERFACE;.  </p>
         /// </div>   </para>
         /// </summary>
        public DataStreamList DataStreams
        {
            // The existing list object is returned as it is. Opening each stream is left to the
            // caller.
            get {return myDataStreamList;}
        }
        
         /// <summary>
         /// <para>Retrieves the configuration tree of all configuration registers of the device as seen by the transport layer. This map is not cached and does not need the consumer to update any breakpoint.</para>
         /// </summary>
        public NodeMap NodeTree
	    {
            get
            {
                // Unlike the remote and update maps, this tree is fetched again on every access
                // while mIsOpen is false. Only after Open has succeeded is the first result cached
                // and reused.
                if ((mNodeTree==null) || !mIsOpen)            
                    mNodeTree= GetNodeTree();
                return mNodeTree;
            }
	    }
        
         /// <summary>
         /// <para>Retrieves the flat configuration list of all configuration registers of the device as seen by the transport layer. This map is not cached and does not need the consumer to update any breakpoint.</para>
         /// </summary>
        public NodeMap NodeList
	    {
            get
            {
                // The cache rule matches NodeTree: the list is refetched while the device is not
                // flagged open and cached once it is.
                if ((mNodeList==null) || !mIsOpen)          
                    mNodeList = GetNodeList();
                return mNodeList;	        
            }
	    }
        
         /// <summary>
         /// <para> NodeMap of all GenICam nodes of the device as from the remote GenICam XML file. This will reflect exactly the selected camera, because the node map is a copy from the GenICam XML file.</para>
         /// </summary>
        public NodeMap RemoteNodeTree
	    {
	        get
            {   
                // The remote map is cached on first access whatever the open state is. Only Close
                // clears it, so a map fetched before opening stays in use until the next Close.
                if (mRemoteNodeTree==null)                
                    mRemoteNodeTree= GetRemoteNodeTree();
                return mRemoteNodeTree;
             }
	    }
        
         /// <summary>
         /// <para>Flat retrieval of the node map of all configuration registers of the device.</para>
         /// </summary>
        public NodeMap RemoteNodeList
	    {
	        get
            {
                if (mRemoteNodeList==null)                  
                    mRemoteNodeList = GetRemoteNodeList();
                return mRemoteNodeList;	        
            }
	    }
        
         /// <summary>
         /// <para>The GenICam XML file which describes the device's properties. This is the same file as found in the remote device. The feature interface will be generated from this file.</para>
         /// <para><div class="wme_remark"><p>   This only requests the remote GenICam file which is normally placed in the device. Use Device.NodeTree to process the tree.  </b></p>
         /// <p>   After operating the feature interface from the remote file, you should always use the generated feature interface by methods Device.NodeTree or Device.NodeList  </b></p>
         /// <p>   because these nodes contain automatically all relevant information about data access, register addresses and operating settings.  </b></p>
         /// <p>   This have to be done only once after the device was opened.  </p>
         /// </div>   </para>
         /// </summary>
        public string RemoteConfigurationFile
        {
            get 
            { 
                // The XML is read again through the two-pass string query on every access and is
                // not cached, unlike the node maps.
                return GetRemoteConfigurationFile(); 
            }
            set
            {
                // Setting this property passes the XML straight to the native layer. The cached
                // remote node maps are not reset here; only Close resets them.
                SetRemoteConfigurationFile(value);
            }
        }
        
         /// <summary>
         /// <para>Returns the unique ID of the device. This is a unique string for a device over all interfaces and systems</para>
         /// </summary>
        public string Id
        {
            get 
            {
                return mDeviceId;
            }
        }
        
         /// <summary>
         /// <para>Returns the name of the device vendor.</para>
         /// </summary>
        public string Vendor
        {
            get 
            {
                return GetVendor();
            }
        }
        
         /// <summary>
         /// <para>Returns the model name of the device.</para>
         /// </summary>
        public string Model
        {
            get 
            {
                return GetModel();
            }
        }
        
         /// <summary>
         /// <para>Returns the serial number of the device.</para>
         /// </summary>
        public string SerialNumber
        {
            get 
            {
                return GetSerialNumber();
            }
        }
        
         /// <summary>
         /// <para>Returns the transport layer type of the device.</para>
         /// <para></para>
         /// <para><div class="wme_remark"><p>   at the moment available types are: ""  "GigEVision"  "CameraLink"  </p>
         /// </div>   </para>
         /// </summary>
        public string TLType
        {
            get 
            {
                return GetTLType();
            }
        }
        
         /// <summary>
         /// <para>The nice display name of the device.</para>
         /// </summary>
        public string DisplayName
        {
            get
            {
                return GetDisplayName();
            }
        }
        
         /// <summary>
         /// <para>Information about the current exclusive access behavior of the device.</para>
         /// </summary>
        public string AccessStatus
        {
            get
            {
                return GetAccessStatus();
            }
        }
        
         /// <summary>
         /// <para>Check whether this Device was opened</para>
         /// </summary>
        public bool IsOpen
		{
            get 
			{
                bool bIsOpen = false;
				int bgapi2Return = 0;
				// When the handle is zero, for example after Dispose, the native call is skipped
				// and false is returned without throwing.
				if (mpDevice != global::System.IntPtr.Zero && (bgapi2Return = ELSARO_Device_IsOpen(mpDevice, ref bIsOpen))!=0)
				{
					ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
				}
                return bIsOpen;
            }
		}
        
         /// <summary>
         /// <para>Returns whether the connected device is able to update itself by firmware update.</para>
         /// </summary>
        public bool IsUpdateModeAvailable
		{
            get 
			{
                bool bIsAvailable = false;
				int bgapi2Return = 0;
				// With a zero handle this reports false without asking the device.
				if (mpDevice != global::System.IntPtr.Zero && (bgapi2Return = ELSARO_Device_IsUpdateModeAvailable(mpDevice, ref bIsAvailable))!=0)
				{
					ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
				}
                return bIsAvailable;
            }
		}
        
         /// <summary>
         /// <para>Returns if the update mode is active. The camera is able to be updated during this mode. It cannot work in normal acquisition mode.</para>
         /// </summary>
        public bool IsUpdateModeActive
		{
            get 
			{
                bool bIsActive = false;
				int bgapi2Return = 0;
				// With a zero handle this reports false without asking the device.
				if (mpDevice != global::System.IntPtr.Zero && (bgapi2Return = ELSARO_Device_IsUpdateModeActive(mpDevice, ref bIsActive))!=0)
				{
					ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
				}
                return bIsActive;
            }
		}
        
         /// <summary>
         /// <para>The NodeMap of all GenICam nodes of the device in tree order for firmware update</para>
         /// </summary>
        public NodeMap UpdateNodeTree
	    {	        
            get
            {
                // The update node tree is cached on first access and cleared only by Close, not
                // when update mode is switched on or off.
                if (mUpdateNodeTree==null)
                    mUpdateNodeTree= GetUpdateNodeTree();
                return mUpdateNodeTree;
            }
	    }
        
         /// <summary>
         /// <para>The NodeMap of all GenICam nodes of the device in flat order for firmware update</para>
         /// </summary>
        public NodeMap UpdateNodeList
	    {
            get
            {
                // The caching rule matches UpdateNodeTree: fetched once, then kept until Close.
                if (mUpdateNodeList==null)
                    mUpdateNodeList = GetUpdateNodeList();
                return mUpdateNodeList;	        
            }
	    }
        
         /// <summary>
         /// <para>The GenICam XML file which describes the device's properties for firmware update. This is the same file as found in the remote device. The feature interface will be generated from this file.</para>
         /// <para><div class="wme_remark"><p>   After operating the feature interface from the remote file, you should always use the generated feature interface by methods Device::UpdateNodeTree or Device::UpdateNodeList because these nodes contain automatically all relevant information about data access, register addresses and operating settings.  </p>
         /// </div>   </para>
         /// </summary>
        public string UpdateConfigurationFile
        {
            get 
            { 
                return GetUpdateConfigurationFile(); 
            }
        }
        
         /// <summary>
         /// <para>The interface object, this device object belongs to. It is the interface, the device is plugged in.</para>
         /// </summary>
        public Interface Parent
        {
            get 
            {
                return mInterface; 
            }
        }

        /// <summary>
        /// The stream list is created once per Device. Close empties it, but the same list object
        /// is kept and used again after the device is reopened.
        /// </summary>
        private DataStreamList myDataStreamList = new DataStreamList();
        private NodeMap mNodeTree = null;
        private NodeMap mNodeList = null;
        private NodeMap mRemoteNodeTree = null;
        private NodeMap mRemoteNodeList = null;
        private NodeMap mUpdateNodeTree = null;
        private NodeMap mUpdateNodeList = null;
        private bool isDisposed = false;
        /// <summary>
        /// A zero handle means the device was never given a handle or has been disposed; GetNode,
        /// the tree and list getters and the Is... properties check for it.
        /// </summary>
        internal IntPtr mpDevice = new global::System.IntPtr(0);

        /// <summary>
        /// This constructor registers the device with its interface, links the data stream list
        /// back to this object, and starts it with events unregistered and the object closed.
        /// </summary>
        internal Device(string deviceid, Interface pInterface, IntPtr pDevice)
        {
            EventMode = ELSARO.Events.EventMode.UNREGISTERED;
            mDeviceId = deviceid;
            mInterface = pInterface;
            mpDevice = pDevice;
            mBgapiBaseObj = mpDevice;
            myDataStreamList.mpDevice = this;
            mIsOpen = false;
        }

        /// <summary>
        /// This lighter constructor sets only the handle. The id, the parent interface, the data
        /// stream back-link and EventMode keep their defaults.
        /// </summary>
        internal Device(IntPtr pDevice)
        {
            mpDevice = pDevice;
            mBgapiBaseObj = mpDevice;
            mIsOpen = false;
        }

        internal IntPtr getInternalPtr()
        {
            return mpDevice;
        }

        /// <summary>
        /// The isDisposed flag makes Dispose run only once. Close is attempted only on an explicit
        /// dispose of an open device; the finalizer passes false, so it never runs Close on the
        /// finalizer thread. Any exception from Close is swallowed so that disposal always finishes.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!isDisposed)
            {
                if (mpDevice != global::System.IntPtr.Zero && mIsOpen && isDisposing)
                {
                    try
                    {
                        Close();
                    }
                    catch
                    {;}
                }
                // The handle is zeroed even when Close was skipped or failed. After this point the
                // handle checks in GetNode and the Is... properties find it empty.
                mpDevice = global::System.IntPtr.Zero;
                isDisposed = true;
            }
        }

        internal Node GetNode(string name)
        {
            IntPtr mpNodePtr = new global::System.IntPtr(0);
            int bgapi2Return = 0;
            // A zero handle is caught here before the native call and reported with
            // NOT_INITIALIZED and a message that names the requested node.
            if (mpDevice == global::System.IntPtr.Zero)
            {
                ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Node '" + name + "' is not available, because the node interface is not initialized. Possibly the object is not opened.", global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            // The name is passed to the native call as a StringBuilder. The returned pointer is
            // wrapped in a new Node object on every call and is not cached.
            if ((bgapi2Return = ELSARO_Device_GetNode(mpDevice, new global::System.Text.StringBuilder(name), ref mpNodePtr)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            return new Node(mpNodePtr);
        }

        internal NodeMap GetNodeTree()
        {
            IntPtr mpNodeMapPtr = new global::System.IntPtr(0);
            int bgapi2Return = 0;
            // The tree and list getters check for a zero handle with NOT_INITIALIZED in the same
            // way. The remote and update getters below make no such check and pass the handle
            // through as it is.
            if (mpDevice == global::System.IntPtr.Zero)
            {
                ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Nodetree is not available, because the node interface is not initialized. Possibly the object is not opened", global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            if ((bgapi2Return = ELSARO_Device_GetNodeTree(mpDevice, ref mpNodeMapPtr)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            return new NodeMap(mpNodeMapPtr);
        }

        internal NodeMap GetNodeList()
        {
            IntPtr mpNodeMapPtr = new global::System.IntPtr(0);
            int bgapi2Return = 0;
            if (mpDevice == global::System.IntPtr.Zero)
            {
                ThrowBGAPI2Exception.start(Result.NOT_INITIALIZED, "Nodelist is not available, because the node interface is not initialized. Possibly the object is not opened", global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            if ((bgapi2Return = ELSARO_Device_GetNodeList(mpDevice, ref mpNodeMapPtr)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            return new NodeMap(mpNodeMapPtr);
        }

        internal Node GetRemoteNode(string name)
        {
            IntPtr mpNodePtr = new global::System.IntPtr(0);
            int bgapi2Return = 0;
            if ((bgapi2Return = ELSARO_Device_GetRemoteNode(mpDevice, new global::System.Text.StringBuilder(name), ref mpNodePtr)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            return new Node(mpNodePtr);
        }

        internal NodeMap GetRemoteNodeTree()
        {
            IntPtr mpNodeMapPtr = new global::System.IntPtr(0);
            int bgapi2Return = 0;
            if ((bgapi2Return = ELSARO_Device_GetRemoteNodeTree(mpDevice, ref mpNodeMapPtr)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            return new NodeMap(mpNodeMapPtr);
        }

        public NodeMap GetRemoteNodeList()
        {
            IntPtr mpNodeMapPtr = new global::System.IntPtr(0);
            int bgapi2Return = 0;
            if ((bgapi2Return = ELSARO_Device_GetRemoteNodeList(mpDevice, ref mpNodeMapPtr)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            return new NodeMap(mpNodeMapPtr);
        }

        internal string GetRemoteConfigurationFile()
        {
            ulong iStringLength = 0;
            int bgapi2Return = 0;
            // Strings are read in two passes. The first call with a null buffer only returns the
            // required length in iStringLength, and the second call fills a StringBuilder created
            // with that capacity. The vendor, model, serial number, TL type, display name, access
            // status and update file getters below all follow this pattern.
            if ((bgapi2Return = ELSARO_Device_GetRemoteConfigurationFile(mpDevice, null, ref iStringLength)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            // Casting the reported length to int means a length above int.MaxValue wraps around in
            // the cast instead of being rejected.
            global::System.Text.StringBuilder sConfigFile = new global::System.Text.StringBuilder((int)iStringLength);
            if ((bgapi2Return = ELSARO_Device_GetRemoteConfigurationFile(mpDevice, sConfigFile, ref iStringLength)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            return sConfigFile.ToString();
        }

        internal void SetRemoteConfigurationFile(string sXml)
        {
            int bgapi2Return = 0;
            if ((bgapi2Return = ELSARO_Device_SetRemoteConfigurationFile(mpDevice, new global::System.Text.StringBuilder(sXml))) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }

        internal NodeMap GetUpdateNodeTree()
        {
            IntPtr mpNodeMapPtr = new global::System.IntPtr(0);
            int bgapi2Return = 0;
            if ((bgapi2Return = ELSARO_Device_GetUpdateNodeTree(mpDevice, ref mpNodeMapPtr)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            return new NodeMap(mpNodeMapPtr);
        }

        internal NodeMap GetUpdateNodeList()
        {
            IntPtr mpNodeMapPtr = new global::System.IntPtr(0);
            int bgapi2Return = 0;
            if ((bgapi2Return = ELSARO_Device_GetUpdateNodeList(mpDevice, ref mpNodeMapPtr)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            return new NodeMap(mpNodeMapPtr);
        }

        internal string GetUpdateConfigurationFile()
        {
            ulong iStringLength = 0;
            int bgapi2Return = 0;
            // The update XML is read in the same two passes: first the length query, then the
            // fill.
            if ((bgapi2Return = ELSARO_Device_GetUpdateConfigurationFile(mpDevice, null, ref iStringLength)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            global::System.Text.StringBuilder sConfigFile = new global::System.Text.StringBuilder((int)iStringLength);
            if ((bgapi2Return = ELSARO_Device_GetUpdateConfigurationFile(mpDevice, sConfigFile, ref iStringLength)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            return sConfigFile.ToString();
        }

        internal uint GetNumDataStreams()
        {
            uint iNumDataStreams = 0;
            int bgapi2Return = 0;
            // The count stays 0 if the native call leaves it unchanged. A non-zero return code
            // throws instead of returning a count.
            if ((bgapi2Return = ELSARO_Device_GetNumDataStreams(mpDevice, ref iNumDataStreams)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            return iNumDataStreams;
        }

        internal string GetVendor()
        {
            ulong iStringLength = 0;
            int bgapi2Return = 0;
            if ((bgapi2Return = ELSARO_Device_GetVendor(mpDevice, null, ref iStringLength)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            global::System.Text.StringBuilder sVendor = new global::System.Text.StringBuilder((int)iStringLength);
            if ((bgapi2Return = ELSARO_Device_GetVendor(mpDevice, sVendor, ref iStringLength)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            return sVendor.ToString();
        }

        internal string GetModel()
        {
            ulong iStringLength = 0;
            int bgapi2Return = 0;
            if ((bgapi2Return = ELSARO_Device_GetModel(mpDevice, null, ref iStringLength)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            global::System.Text.StringBuilder sModel = new global::System.Text.StringBuilder((int)iStringLength);
            if ((bgapi2Return = ELSARO_Device_GetModel(mpDevice, sModel, ref iStringLength)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            return sModel.ToString();
        }

        internal string GetSerialNumber()
        {
            ulong iStringLength = 0;
            int bgapi2Return = 0;
            if ((bgapi2Return = ELSARO_Device_GetSerialNumber(mpDevice, null, ref iStringLength)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            global::System.Text.StringBuilder sSerialNumber = new global::System.Text.StringBuilder((int)iStringLength);
            if ((bgapi2Return = ELSARO_Device_GetSerialNumber(mpDevice, sSerialNumber, ref iStringLength)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            return sSerialNumber.ToString();
        }

        internal string GetTLType()
        {
            ulong iStringLength = 0;
            int bgapi2Return = 0;
            if ((bgapi2Return = ELSARO_Device_GetTLType(mpDevice, null, ref iStringLength)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            global::System.Text.StringBuilder sTLType = new global::System.Text.StringBuilder((int)iStringLength);
            if ((bgapi2Return = ELSARO_Device_GetTLType(mpDevice, sTLType, ref iStringLength)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            return sTLType.ToString();
        }

        internal string GetDisplayName()
        {
            ulong iStringLength = 0;
            int bgapi2Return = 0;
            if ((bgapi2Return = ELSARO_Device_GetDisplayName(mpDevice, null, ref iStringLength)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            global::System.Text.StringBuilder sDisplayName = new global::System.Text.StringBuilder((int)iStringLength);
            if ((bgapi2Return = ELSARO_Device_GetDisplayName(mpDevice, sDisplayName, ref iStringLength)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            return sDisplayName.ToString();
        }

        internal string GetAccessStatus()
        {
            ulong iStringLength = 0;
            int bgapi2Return = 0;
            if ((bgapi2Return = ELSARO_Device_GetAccessStatus(mpDevice, null, ref iStringLength)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            global::System.Text.StringBuilder sAccessStatus = new global::System.Text.StringBuilder((int)iStringLength);
            if ((bgapi2Return = ELSARO_Device_GetAccessStatus(mpDevice, sAccessStatus, ref iStringLength)) != 0)
            {
                ThrowBGAPI2Exception.start(bgapi2Return, Global.getInstance().GetLastError(), global::System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            return sAccessStatus.ToString();
        }
    }
}
