/*
 * Checks the system, interface and device layers against a producer whose devices are listed as
 * lines of the simulated.cti file in the test folder. Tests open objects through the Sim base and
 * read their identity strings. They check that a second Open throws ResourceInUseException and
 * that closing a parent empties its child list. Two helpers rewrite the producer file so tests can
 * remove or add device lines while an interface is open. The plug-and-play tests observe those
 * edits either by polling or through a registered handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ELSARO;
using ELSARO.Events;
using ELSARO.Exceptions;
using Xunit;

namespace ElsaroTests
{
    public class DeviceTests : Sim
    {
        [Fact]
        public void OpensASystemAndReadsItsInformation()
        {
            ELSARO.System system = OpenSystem();

            Assert.True(system.IsOpen);
            Assert.Equal("simulated.cti", system.Id);
            Assert.Equal("ELSARO Simulation", system.Vendor);
            Assert.Equal("Simulated Producer", system.Model);
            Assert.Equal("1.0.0", system.Version);
            Assert.Equal("Custom", system.TLType);
            Assert.Equal("simulated.cti", system.FileName);
            Assert.Equal(Path.Combine(Folder, "simulated.cti"), system.PathName);
            Assert.Equal("Simulated Producer", system.DisplayName);
            Assert.Equal(system.DisplayName, system.ToString());

            // A closed system lists no interfaces, so Refresh after Close leaves the count at 0.
            system.Close();
            Assert.False(system.IsOpen);
            system.Interfaces.Refresh(100);
            Assert.Equal(0, system.Interfaces.Count);
        }

        [Fact]
        public void ListsOpensAndReadsInterfaces()
        {
            ELSARO.System system = OpenSystem();
            system.Interfaces.Refresh(100);

            Assert.Equal(1, system.Interfaces.Count);
            // find returns a pair whose Value is the object, and the indexer returns that very
            // same instance.
            Interface iface = system.Interfaces.find("SimIface0").Value;
            Assert.Same(iface, system.Interfaces["SimIface0"]);
            Assert.Equal("SimIface0", iface.Id);
            Assert.Equal("Simulated Interface", iface.DisplayName);
            Assert.Equal("Custom", iface.TLType);
            Assert.Same(system, iface.Parent);

            iface.Open();
            Assert.True(iface.IsOpen);
            Assert.Throws<ResourceInUseException>(() => iface.Open());
            iface.Close();
            Assert.False(iface.IsOpen);

            system.Interfaces.Clear();
            Assert.Equal(0, system.Interfaces.Count);
        }

        [Fact]
        public void ListsOpensAndReadsDevices()
        {
            Interface iface = OpenInterface();
            iface.Devices.Refresh(100);

            // The keys are sorted before comparing, so the test does not depend on the order in
            // which devices are listed.
            Assert.Equal(new[] { "SimCam-Color", "SimCam-Mono", "SimCam-Polarized" }, iface.Devices.Keys.OrderBy(k => k));
            Device device = iface.Devices.find("SimCam-Color").Value;
            Assert.Equal("SimCam-Color", device.Id);
            Assert.Equal("ELSARO Simulation", device.Vendor);
            Assert.Equal("SimCam Color", device.Model);
            Assert.Equal("SN1002", device.SerialNumber);
            Assert.Equal("Custom", device.TLType);
            Assert.Equal("SimCam Color SN1002", device.DisplayName);
            Assert.Equal(device.DisplayName, device.ToString());
            Assert.Same(iface, device.Parent);
            Assert.Equal("READWRITE", device.AccessStatus);

            device.Open();
            Assert.True(device.IsOpen);
            Assert.Equal("OPEN_READWRITE", device.AccessStatus);
            Assert.Throws<ResourceInUseException>(() => device.Open());
            device.Close();
            Assert.False(device.IsOpen);

            device.OpenReadOnly();
            Assert.Equal("OPEN_READONLY", device.AccessStatus);
            device.Close();
            // OpenExclusive reports the same OPEN_READWRITE status as Open.
            device.OpenExclusive();
            Assert.Equal("OPEN_READWRITE", device.AccessStatus);
            device.Close();

            iface.Devices.Clear();
            Assert.Equal(0, iface.Devices.Count);
        }

        [Fact]
        public void DevicesFollowTheProducerFile()
        {
            Interface iface = OpenInterface();
            iface.Devices.Refresh(100);
            Device mono = iface.Devices["SimCam-Mono"];
            // Removing the line takes effect only on the next Refresh; mono keeps its object, but
            // Open on it then throws NotAvailableException.
            RemoveDeviceLine("SimCam-Mono");

            iface.Devices.Refresh(100);
            Assert.Null(iface.Devices.find("SimCam-Mono").Value);
            Assert.Throws<NotAvailableException>(() => mono.Open());

            // Once the interface is closed, Refresh lists no devices at all.
            iface.Close();
            iface.Devices.Refresh(100);
            Assert.Equal(0, iface.Devices.Count);
        }

        [Fact]
        public void ReportsPluggedInDevicesByPolling()
        {
            Interface iface = OpenInterface();
            PnPEvent pnp = new PnPEvent();
            // Waiting for an event before RegisterPnPEvent throws NotInitializedException.
            Assert.Throws<NotInitializedException>(() => iface.GetPnPEvent(ref pnp, 10));
            iface.RegisterPnPEvent(EventMode.POLLING);

            Assert.False(iface.GetPnPEvent(ref pnp, 10));
            // Device lines are separated by semicolons: the second field becomes the event's ID
            // and the third its serial number, which may be empty, as the next edit shows.
            EditProducer(lines => lines.Concat(new[] { "device=SimIface0;SimCam-New;SN 2 B;SimCam Mono;mono" }));
            Assert.True(iface.GetPnPEvent(ref pnp, 1000));
            Assert.Equal("SimCam-New", pnp.ID);
            Assert.Equal("SN 2 B", pnp.SerialNumber);
            Assert.Equal(PnPType.DEVICEADDED, pnp.PnPType);
            EditProducer(lines => lines.Concat(new[] { "device=SimIface0;SimCam-Blank;;SimCam Mono;mono" }));
            Assert.True(iface.GetPnPEvent(ref pnp, 1000));
            Assert.Equal("SimCam-Blank", pnp.ID);
            Assert.Equal("", pnp.SerialNumber);

            // A wait of 10000 that is ended through CancelGetPnPEvent is expected to return false
            // rather than deliver an event.
            Assert.Equal(false, EndWait(() => iface.GetPnPEvent(ref pnp, 10000), iface.CancelGetPnPEvent));
        }

        [Fact]
        public void CallsTheHandlerWhenADeviceIsRemoved()
        {
            Interface iface = OpenInterface();
            var events = new List<PnPEventArgs>();
            iface.RegisterPnPEvent(EventMode.EVENT_HANDLER);
            // The handler adds under a lock because it may run while the test thread is reading
            // the list.
            iface.RegisterPnPEventHandler((sender, e) => { lock (events) events.Add(e); });

            RemoveDeviceLine("SimCam-Color");
            // Polls for up to 100 rounds of 20 ms, about two seconds, and stops as soon as one
            // event has arrived.
            for (int i = 0; i < 100 && events.Count == 0; i++) Thread.Sleep(20);
            // Unregistering before the asserts stops later events from changing the list; Single
            // then requires exactly one event.
            iface.UnregisterPnPEvent();

            PnPEventArgs removed = Assert.Single(events);
            Assert.Equal("SimCam-Color", removed.ID);
            Assert.Equal("SN1002", removed.SerialNumber);
            Assert.Equal(PnPType.DEVICEREMOVED, removed.PnPType);
        }

        void RemoveDeviceLine(string id)
        {
            // The id is matched between semicolons, so only a line whose whole id field equals it
            // is removed, not one whose id merely contains it.
            EditProducer(lines => lines.Where(l => !l.Contains(";" + id + ";")));
        }

        /// <summary>Rewrites the producer file in one step, so the stand-in never reads it half written.</summary>
        void EditProducer(Func<string[], IEnumerable<string>> edit)
        {
            string file = Path.Combine(Folder, "simulated.cti");
            File.WriteAllLines(file + ".new", edit(File.ReadAllLines(file)));
            // Passing null as the backup name keeps no copy of the old file.
            File.Replace(file + ".new", file, null);
        }
    }
}
