/*
 * Tests how SystemList finds producer files in a folder, keys them by file name and drops them
 * when files vanish or the instance is released. Folder and ShippedProducer come from the Sim base
 * class. The last test checks that failing SDK calls raise typed exceptions that carry the SDK's
 * text.
 */
using System.IO;
using System.Linq;
using ELSARO;
using ELSARO.Exceptions;
using Xunit;

namespace ElsaroTests
{
    public class ProducerTests : Sim
    {
        [Fact]
        public void FindsProducersOfAFolderAndReleasesThem()
        {
            // A second copy of the shipped producer under another name gives the folder two
            // producers, each keyed by its file name.
            File.Copy(ShippedProducer, Path.Combine(Folder, "second.cti"));
            SystemList list = SystemList.CreateInstanceFromPath(Folder);
            list.Refresh();

            Assert.Equal(2, list.Count);
            Assert.Equal(new[] { "second.cti", "simulated.cti" }, list.Keys.OrderBy(k => k));
            Assert.Equal("simulated.cti", list.find("simulated.cti").Value.Id);
            // find returns a pair rather than throwing, and for an unknown key its Value is null.
            Assert.Null(list.find("missing.cti").Value);
            Assert.Equal(2, list.Cast<object>().Count());

            // Deleting the file and refreshing drops its entry.
            File.Delete(Path.Combine(Folder, "second.cti"));
            list.Refresh();
            Assert.Equal(new[] { "simulated.cti" }, list.Keys);

            ELSARO.System open = list["simulated.cti"];
            open.Open();
            // Releasing closes systems still open, and the Instance read afterwards is empty.
            SystemList.ReleaseInstance();
            Assert.Equal(0, SystemList.Instance.Count);
            Assert.False(open.IsOpen);
        }

        [Fact]
        public void FindsProducersOfTheDefaultPath()
        {
            // Releasing first drops any instance left over from another test, so Instance is built
            // anew.
            SystemList.ReleaseInstance();
            SystemList.Instance.Refresh();

            Assert.Contains("simulated.cti", SystemList.Instance.Keys);
            Assert.Equal("Simulated Producer", SystemList.Instance["simulated.cti"].Model);
        }

        [Fact]
        public void LoadsOneProducerFileAndAddsIt()
        {
            // A folder below the scanned one, which the scan does not enter.
            string lone = Path.Combine(Directory.CreateDirectory(Path.Combine(Folder, "lone")).FullName, "lone.cti");
            File.Copy(ShippedProducer, lone);
            SystemList list = SystemList.CreateInstanceFromPath(Folder);
            // A system built from a file path takes the file name as its Id.
            ELSARO.System system = new ELSARO.System(lone);
            list.Add(system);

            Assert.Same(system, list["lone.cti"]);
            Assert.Equal("lone.cti", system.Id);
            Assert.Equal("ELSARO Simulation", system.Vendor);

            // Refresh keeps the hand-added entry as the same object.
            list.Refresh();
            Assert.Equal(new[] { "lone.cti", "simulated.cti" }, list.Keys.OrderBy(k => k));
            Assert.Same(system, list["lone.cti"]);

            SystemList.ReleaseInstance();
            Assert.Null(SystemList.Instance.find("lone.cti").Value);
        }

        [Fact]
        public void FailedCallsThrowTypedExceptionsWithTheSdkText()
        {
            // The description names the SDK function, and ToString carries the SDK's message.
            var missingFolder = Assert.Throws<InvalidParameterException>(
                () => SystemList.CreateInstanceFromPath(Path.Combine(Folder, "missing")).Refresh());
            Assert.Contains("ELSARO_UpdateSystemListFromPath", missingFolder.GetErrorDescription());
            Assert.Contains("is not a readable folder", missingFolder.ToString());

            var missingFile = Assert.Throws<InvalidParameterException>(() => new ELSARO.System(Path.Combine(Folder, "missing.cti")));
            Assert.Contains("can't be read", missingFile.GetErrorDescription());
            Assert.Throws<InvalidParameterException>(() => new ELSARO.System(Folder));

            ELSARO.System system = OpenSystem();
            // Opening an already open system throws instead of being ignored.
            var twice = Assert.Throws<ResourceInUseException>(() => system.Open());
            Assert.Contains("already open", twice.GetErrorDescription());
        }
    }
}
