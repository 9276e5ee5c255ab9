using System;
using System.IO;
using System.Threading;
using ELSARO;
using Xunit;

namespace ElsaroTests
{
    /// <summary>
    /// Lays out producer folders for the stand-in (stubs/) and opens its simulated cameras through the
    /// library's public API. Each test class releases the process-wide SystemList when it is done.
    /// </summary>
    public abstract class Sim : IDisposable
    {
        /// <summary>The producer file that the test project copies beside the tests.</summary>
        public static readonly string ShippedProducer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "producers", "simulated.cti");

        static Sim()
        {
            // The stand-in takes its default producer path from this variable when first called.
            Environment.SetEnvironmentVariable("GENICAM_GENTL64_PATH", Path.GetDirectoryName(ShippedProducer));
        }

        /// <summary>A new folder holding a copy of the shipped producer file.</summary>
        public static string NewProducerFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "elsaro-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.Copy(ShippedProducer, Path.Combine(folder, "simulated.cti"));
            return folder;
        }

        protected string Folder = NewProducerFolder();

        protected ELSARO.System OpenSystem()
        {
            SystemList list = SystemList.CreateInstanceFromPath(Folder);
            list.Refresh();
            ELSARO.System system = list["simulated.cti"];
            system.Open();
            return system;
        }

        protected Interface OpenInterface()
        {
            ELSARO.System system = OpenSystem();
            system.Interfaces.Refresh(100);
            Interface iface = system.Interfaces["SimIface0"];
            iface.Open();
            return iface;
        }

        /// <summary>Opens SimCam-Mono, SimCam-Color or SimCam-Polarized.</summary>
        protected Device OpenDevice(string id)
        {
            Interface iface = OpenInterface();
            iface.Devices.Refresh(100);
            Device device = iface.Devices[id];
            device.Open();
            return device;
        }

        /// <summary>The camera that OpenStream opened.</summary>
        protected Device Camera;

        /// <summary>Opens the camera's stream, with small frames of one millisecond each.</summary>
        protected DataStream OpenStream(string id, long width = 64, long height = 4)
        {
            Camera = OpenDevice(id);
            Camera.RemoteNodeList["Width"].Value = width;
            Camera.RemoteNodeList["Height"].Value = height;
            Camera.RemoteNodeList["ExposureTime"].Value = 1000.0;
            Camera.DataStreams.Refresh();
            DataStream stream = Camera.DataStreams["Stream0"];
            stream.Open();
            return stream;
        }

        /// <summary>
        /// Runs a wait of ten seconds in another thread and calls end until the wait is over, which
        /// must be well before its time; gives what the wait returned or threw.
        /// </summary>
        protected static object EndWait(Func<object> wait, Action end)
        {
            object result = null;
            var started = DateTime.Now;
            var waiting = new Thread(() => { try { result = wait(); } catch (Exception e) { result = e; } });
            waiting.Start();
            while (!waiting.Join(50)) end();
            Assert.True(DateTime.Now - started < TimeSpan.FromSeconds(5));
            return result;
        }

        public void Dispose()
        {
            SystemList.ReleaseInstance();
            Directory.Delete(Folder, true);
        }
    }
}
