/*
 * Exercises a device's features through its node maps. The tests find nodes by name and by index,
 * and read and write integer, float, string, enumeration, boolean, command and register nodes.
 * They also check the rules the camera enforces on those writes. Each test opens a device by id
 * through the Sim base and works mostly on its RemoteNodeList; write stacking, direct memory
 * access, the configuration file, update mode and serial port mapping are covered as well. Several
 * tests show one feature's value changing another's limits, availability or access mode, so the
 * order of writes inside a test matters.
 */
using System.Linq;
using ELSARO;
using ELSARO.Exceptions;
using Xunit;

#pragma warning disable 618 // IsLocked, ImposedAccessMode and EnumerationValue are marked obsolete

namespace ElsaroTests
{
    public class FeatureTests : Sim
    {
        [Fact]
        public void FindsNodesAndWalksNodeMaps()
        {
            Device device = OpenDevice("SimCam-Mono");
            NodeMap remote = device.RemoteNodeList;

            Assert.Equal("Width", remote["Width"].Name);
            // Walks the flat list by index from 0 to Count minus 1 and collects each node's name.
            var names = Enumerable.Range(0, (int)remote.Count).Select(i => remote.GetNodeByIndex((ulong)i).Name).ToList();
            Assert.Contains("ExposureTime", names);
            Assert.Contains("UserDataRegister", names);
            Assert.Throws<NotAvailableException>(() => remote["NoSuchFeature"]);
            // Count is one past the last index, so it is refused.
            Assert.Throws<InvalidParameterException>(() => remote.GetNodeByIndex(remote.Count));

            Node category = device.RemoteNodeTree["ImageFormatControl"];
            Assert.Equal("ICategory", category.Interface);
            Assert.Contains("PixelFormat", Enumerable.Range(0, (int)category.NodeTree.Count).Select(i => category.NodeTree.GetNodeByIndex((ulong)i).Name));
            // For a category, the tree and the flat list hold the same number of nodes.
            Assert.Equal(category.NodeTree.Count, category.NodeList.Count);
            Assert.Equal(640L, (long)device.RemoteNodeTree["Width"].Value);
            // A node that is not a category, such as Width, has no subtree.
            Assert.Throws<NotAvailableException>(() => remote["Width"].NodeTree);

            // A device's Parent.Parent is its system, and each layer has its own node maps beside
            // the camera's remote ones.
            Assert.Equal("ELSARO Simulation", (string)device.Parent.Parent.NodeList["TLVendorName"].Value);
            Assert.Equal("SimIface0", (string)device.Parent.NodeTree["InterfaceID"].Value);
            Assert.Equal("OPEN_READWRITE", (string)device.NodeList["DeviceAccessStatus"].Value);
            Assert.Equal("SN1001", (string)device.NodeTree["DeviceSerialNumber"].Value);

            device.Close();
            // Once the device is closed, its remote node map can no longer be fetched.
            Assert.Throws<NotInitializedException>(() => device.RemoteNodeList);
        }

        [Fact]
        public void WritesAndReadsValuesOfEachType()
        {
            Device device = OpenDevice("SimCam-Color");
            NodeMap r = device.RemoteNodeList;

            // Integer nodes take a long, and Value returns an object that the test casts back.
            r["Width"].Value = 320L;
            Assert.Equal(320L, (long)r["Width"].Value);
            Assert.Equal("320", r["Width"].Value.ToString());
            // Width runs from 16 to 640 in steps of 16, which decides the writes that
            // RefusesWritesAgainstTheRules expects to fail.
            Assert.Equal(16L, (long)r["Width"].Min);
            Assert.Equal(640L, (long)r["Width"].Max);
            Assert.Equal(16L, (long)r["Width"].Inc);
            Assert.True(r["Width"].HasInc);

            r["ExposureTime"].Value = 2500.5;
            Assert.Equal(2500.5, (double)r["ExposureTime"].Value);
            Assert.Equal(100.0, (double)r["ExposureTime"].Min);
            Assert.Equal(1000000.0, (double)r["ExposureTime"].Max);
            // ExposureTime has no increment, unlike Width.
            Assert.False(r["ExposureTime"].HasInc);
            Assert.Equal(2L, (long)r["ExposureTime"].DoublePrecision);

            r["DeviceUserID"].Value = "camera one";
            Assert.Equal("camera one", (string)r["DeviceUserID"].Value);
            // DeviceUserID accepts at most 15 characters.
            Assert.Equal(15L, (long)r["DeviceUserID"].MaxStringLength);

            r["PixelFormat"].Value = "RGB8";
            Assert.Equal("RGB8", (string)r["PixelFormat"].Value);
            Assert.Equal(0x02180014L, (long)r["PixelFormat"].EnumerationValue);
            // An enumeration can also be set by its numeric value: 0x02180015, one above RGB8's
            // value, selects BGR8.
            r["PixelFormat"].Value = 0x02180015L;
            Assert.Equal("BGR8", (string)r["PixelFormat"].Value);

            r["ReverseX"].Value = true;
            Assert.True((bool)r["ReverseX"].Value);
        }

        [Fact]
        public void RefusesWritesAgainstTheRules()
        {
            Device device = OpenDevice("SimCam-Mono");
            NodeMap r = device.RemoteNodeList;

            // 656 is one step above the maximum of 640, and 100 lies in range but is not a
            // multiple of the increment (100 / 16 = 6.25).
            Assert.Throws<InvalidParameterException>(() => r["Width"].Value = 656L);
            Assert.Throws<InvalidParameterException>(() => r["Width"].Value = 100L);
            // SensorWidth is read-only, so any write to it is denied.
            Assert.Throws<AccessDeniedException>(() => r["SensorWidth"].Value = 320L);
            // A long written to the float ExposureTime is refused for its type, and 50.0 is
            // refused for falling below the minimum of 100.0.
            Assert.Throws<InvalidParameterException>(() => r["ExposureTime"].Value = 5000L);
            Assert.Throws<InvalidParameterException>(() => r["ExposureTime"].Value = 50.0);
            // The string is 16 characters long, one over DeviceUserID's limit of 15.
            Assert.Throws<InvalidParameterException>(() => r["DeviceUserID"].Value = "sixteen chars ..");
            // Mono16 is not an entry at all, while RGB8 exists but is unavailable on the mono
            // camera, hence the two different exceptions.
            Assert.Throws<InvalidParameterException>(() => r["PixelFormat"].Value = "Mono16");
            Assert.Throws<NotAvailableException>(() => r["PixelFormat"].Value = "RGB8");

            // Width and OffsetX share 640 columns: Width 320 leaves OffsetX a maximum of 640 - 320
            // = 320, and OffsetX 320 in turn caps Width at 320, so 336 is refused.
            r["Width"].Value = 320L;
            Assert.Equal(320L, (long)r["OffsetX"].Max);
            r["OffsetX"].Value = 320L;
            Assert.Equal(320L, (long)r["Width"].Max);
            Assert.Throws<InvalidParameterException>(() => r["Width"].Value = 336L);

            device.Close();
            device.OpenReadOnly();
            // When the device is opened read-only, writable features report RO and writes to them
            // are denied.
            Assert.Equal("RO", device.RemoteNodeList["Width"].CurrentAccessMode);
            Assert.Throws<AccessDeniedException>(() => device.RemoteNodeList["Height"].Value = 240L);
        }

        [Fact]
        public void PayloadSizeFollowsTheImageFormat()
        {
            NodeMap r = OpenDevice("SimCam-Color").RemoteNodeList;
            r["Width"].Value = 320L;
            r["Height"].Value = 240L;
            // Worked sizes: 320 × 240 at one byte a pixel is 76800 bytes, RGB8 at three bytes a
            // pixel is 230400, and chunk mode adds 16 bytes for 230416.
            Assert.Equal(76800L, (long)r["PayloadSize"].Value);
            r["PixelFormat"].Value = "RGB8";
            Assert.Equal(230400L, (long)r["PayloadSize"].Value);
            r["ChunkModeActive"].Value = true;
            Assert.Equal(230416L, (long)r["PayloadSize"].Value);
        }

        [Fact]
        public void DescribesAFeature()
        {
            Device device = OpenDevice("SimCam-Mono");
            Node exposure = device.RemoteNodeList["ExposureTime"];

            Assert.Equal("ExposureTime", exposure.Name);
            Assert.Equal("Exposure Time", exposure.Displayname);
            Assert.Equal("Exposure time in microseconds.", exposure.Description);
            Assert.Equal(exposure.Description, exposure.ToolTip);
            Assert.Equal("IFloat", exposure.Interface);
            Assert.Equal("Beginner", exposure.Visibility);
            Assert.True(exposure.HasUnit);
            Assert.Equal("us", exposure.Unit);
            Assert.Equal("Linear", exposure.Representation);
            Assert.Equal("", exposure.Alias);
            Assert.Equal("", exposure.Extension);
            // EventID is 0 here, while the event feature checked at the end of this test reports
            // 0x9001.
            Assert.Equal(0L, exposure.EventID);
            Assert.True(exposure.IsImplemented && exposure.IsAvailable && exposure.IsReadable && exposure.IsWriteable);
            Assert.Equal("RW", exposure.CurrentAccessMode);
            Assert.Equal("RW", exposure.ImposedAccessMode);

            Node sensor = device.RemoteNodeList["SensorWidth"];
            Assert.Equal("RO", sensor.CurrentAccessMode);
            Assert.False(sensor.IsWriteable);
            Assert.False(sensor.HasUnit);
            Assert.Equal(0x9001L, device.RemoteNodeList["EventExposureEndFrameID"].EventID);
        }

        [Fact]
        public void LocksTheImageFormatWhileAcquiring()
        {
            NodeMap r = OpenDevice("SimCam-Mono").RemoteNodeList;
            Node width = r["Width"];
            Assert.False(width.IsLocked);

            // AcquisitionStart locks image format features such as Width and turns them RO, while
            // ExposureTime stays writable; AcquisitionStop unlocks them again.
            r["AcquisitionStart"].Execute();
            Assert.True(width.IsLocked);
            Assert.Equal("RO", width.CurrentAccessMode);
            Assert.Throws<AccessDeniedException>(() => width.Value = 320L);
            r["ExposureTime"].Value = 2000.0;

            r["AcquisitionStop"].Execute();
            Assert.False(width.IsLocked);
            width.Value = 320L;
        }

        [Fact]
        public void RunsCommands()
        {
            NodeMap r = OpenDevice("SimCam-Mono").RemoteNodeList;
            Node trigger = r["TriggerSoftware"];

            // TriggerSoftware stays unavailable, with access mode NA, until TriggerMode is On;
            // IsDone turns true after Execute.
            Assert.False(trigger.IsAvailable);
            Assert.Equal("NA", trigger.CurrentAccessMode);
            Assert.Throws<NotAvailableException>(() => trigger.Execute());
            r["TriggerMode"].Value = "On";
            Assert.True(trigger.IsAvailable);
            Assert.False(trigger.IsDone);
            trigger.Execute();
            Assert.True(trigger.IsDone);
            // Execute on a node that is not a command is refused.
            Assert.Throws<InvalidParameterException>(() => r["Width"].Execute());
        }

        [Fact]
        public void ListsEnumerationEntriesAndFollowsSelectors()
        {
            NodeMap r = OpenDevice("SimCam-Mono").RemoteNodeList;
            NodeMap entries = r["PixelFormat"].EnumNodeList;

            // PixelFormat has three entries on the mono camera; each entry is a node with its own
            // availability and with its numeric value as Value.
            Assert.Equal(3UL, entries.Count);
            Assert.Equal("IEnumEntry", entries["RGB8"].Interface);
            Assert.True(entries["Mono8"].IsAvailable);
            Assert.False(entries["RGB8"].IsAvailable);
            Assert.Equal(0x02180014L, (long)entries["RGB8"].Value);
            // Only enumeration nodes have an entry list.
            Assert.Throws<InvalidParameterException>(() => r["Width"].EnumNodeList);

            Node selector = r["EventSelector"];
            Assert.True(selector.IsSelector);
            Assert.False(r["Width"].IsSelector);
            // A node that is not a selector gives an empty selected list rather than an exception.
            Assert.Equal(0UL, r["Width"].SelectedNodeList.Count);
            // notification is fetched once and keeps following the selector: each EventSelector
            // value has its own EventNotification, so On written under ExposureEnd reads back Off
            // under ExposureStart and On again under ExposureEnd.
            Node notification = selector.SelectedNodeList["EventNotification"];
            selector.Value = "ExposureEnd";
            notification.Value = "On";
            selector.Value = "ExposureStart";
            Assert.Equal("Off", (string)notification.Value);
            selector.Value = "ExposureEnd";
            Assert.Equal("On", (string)notification.Value);
        }

        [Fact]
        public void ReadsAndWritesRegisterBytes()
        {
            Device device = OpenDevice("SimCam-Mono");
            Node register = device.RemoteNodeList["UserDataRegister"];
            // The register is 16 bytes long at address 0x1000, the same memory that ReadMemory
            // reads below.
            Assert.Equal(16L, (long)register.Length);
            Assert.Equal(0x1000L, (long)register.Address);

            // The test bytes are 3, 6, and so on up to 48.
            byte[] written = Enumerable.Range(1, 16).Select(i => (byte)(i * 3)).ToArray();
            register.set(written);
            byte[] read = new byte[16];
            // get fills an array the caller has made, passed by ref together with the byte count.
            register.get(ref read, 16);
            Assert.Equal(written, read);
            byte[] memory = new byte[16];
            device.ReadMemory(0x1000, ref memory, 16);
            Assert.Equal(written, memory);
            // Writing more bytes than the register's length is refused.
            Assert.Throws<InvalidParameterException>(() => register.set(new byte[17]));
            Assert.Throws<InvalidParameterException>(() => device.RemoteNodeList["Width"].Length);
        }

        [Fact]
        public void ReadsAndWritesDeviceMemory()
        {
            Device device = OpenDevice("SimCam-Mono");
            device.WriteMemory(0x2000, new byte[] { 1, 2, 3, 4 });
            byte[] read = new byte[4];
            device.ReadMemory(0x2000, ref read, 4);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, read);
            // Reading 4 bytes at 0xFFFE is expected to fail, so the readable range ends before
            // 0x10002.
            Assert.Throws<InvalidParameterException>(() => device.ReadMemory(0xFFFE, ref read, 4));

            device.Close();
            device.OpenReadOnly();
            Assert.Throws<AccessDeniedException>(() => device.WriteMemory(0x2000, new byte[] { 9 }));
        }

        [Fact]
        public void StacksWritesUntilWrittenOrCancelled()
        {
            Device device = OpenDevice("SimCam-Mono");
            Node width = device.RemoteNodeList["Width"];
            Node register = device.RemoteNodeList["UserDataRegister"];
            byte[] bytes = { 1, 2, 3, 4 }, read = new byte[4], memory = new byte[4];

            // With StartStacking(true), writes are held but reads return the held values: Width
            // reads 256 and the register its new bytes, while device memory still shows zeros. A
            // write that breaks the rules fails at once rather than at WriteStack.
            device.StartStacking(true);
            width.Value = 320L;
            width.Value = 256L;
            register.set(bytes);
            Assert.Equal(256L, (long)width.Value);
            register.get(ref read, 4);
            Assert.Equal(bytes, read);
            device.ReadMemory(0x1000, ref memory, 4);
            Assert.Equal(new byte[4], memory);
            Assert.Throws<InvalidParameterException>(() => width.Value = 100L);
            // WriteStack applies the held writes, after which device memory shows the bytes.
            device.WriteStack();
            Assert.Equal(256L, (long)width.Value);
            device.ReadMemory(0x1000, ref memory, 4);
            Assert.Equal(bytes, memory);

            // With false, reads return the applied values, so Width still reads 256 after 128 is
            // held; CancelStack drops the held writes, and after it WriteStack throws
            // NotAvailableException.
            device.StartStacking(false);
            width.Value = 128L;
            register.set(new byte[] { 9, 9, 9, 9 });
            Assert.Equal(256L, (long)width.Value);
            device.CancelStack();
            Assert.Equal(256L, (long)width.Value);
            device.ReadMemory(0x1000, ref memory, 4);
            Assert.Equal(bytes, memory);
            Assert.Throws<NotAvailableException>(() => device.WriteStack());
        }

        [Fact]
        public void ReplacesTheConfigurationFileOnlyWhileClosed()
        {
            Device device = OpenDevice("SimCam-Mono");
            Assert.Contains("<IInteger Name=\"Width\"/>", device.RemoteConfigurationFile);
            Assert.Contains("<IFloat Name=\"ExposureTime\"/>", device.RemoteConfigurationFile);
            // The configuration file can be replaced only while the device is closed; while it is
            // open the write throws ResourceInUseException.
            Assert.Throws<ResourceInUseException>(() => device.RemoteConfigurationFile = "<RegisterDescription/>");

            device.Close();
            device.RemoteConfigurationFile = "<RegisterDescription/>";
            Assert.Equal("<RegisterDescription/>", device.RemoteConfigurationFile);
        }

        [Fact]
        public void EntersAndLeavesUpdateMode()
        {
            Device device = OpenDevice("SimCam-Mono");
            device.RemoteNodeList["Width"].Value = 320L;
            Assert.True(device.IsUpdateModeAvailable);
            Assert.False(device.IsUpdateModeActive);
            // UpdateNodeList is not available until update mode is entered.
            Assert.Throws<NotAvailableException>(() => device.UpdateNodeList);

            // The second argument shows up as the value of UpdateCustomKey.
            device.SetUpdateMode(true, "key42");
            Assert.True(device.IsUpdateModeActive);
            Assert.Equal("key42", (string)device.UpdateNodeList["UpdateCustomKey"].Value);
            Assert.Equal("1.0.0", (string)device.UpdateNodeTree["DeviceFirmwareVersion"].Value);
            Assert.Contains("DeviceFirmwareVersion", device.UpdateConfigurationFile);

            device.SetUpdateMode(false, "");
            Assert.False(device.IsUpdateModeActive);
            // Leaving update mode brings Width back to 640 even though it was set to 320 before,
            // and the key feature becomes unavailable.
            Assert.Equal(640L, (long)device.RemoteNodeList["Width"].Value);
            Assert.False(device.UpdateNodeList["UpdateCustomKey"].IsAvailable);
        }

        [Fact]
        public void MapsTheSerialPort()
        {
            Device device = OpenDevice("SimCam-Mono");
            // Mapping a second name to the same port and mapping to an empty port are both
            // refused; after Close the call throws NotInitializedException.
            device.SetSerialPort("Uart0", "/dev/ttyS0");
            Assert.Throws<InvalidParameterException>(() => device.SetSerialPort("Uart1", "/dev/ttyS0"));
            Assert.Throws<InvalidParameterException>(() => device.SetSerialPort("Uart0", ""));
            device.Close();
            Assert.Throws<NotInitializedException>(() => device.SetSerialPort("Uart0", "/dev/ttyS0"));
        }
    }
}
