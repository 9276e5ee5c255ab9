/*
 * Opens the first system found in a producer folder, then its first interface, device and data
 * stream, each one opened before its children are listed. It sets the image size and exposure
 * through the device's remote features and queues three buffers. It starts the stream and then the
 * camera, collects three filled buffers and saves the last one as a PNG through an image
 * processor. Everything is closed in the reverse order of opening, and the system list is released
 * last.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ELSARO;

namespace Example
{
    /// <summary>
    /// Finds the producers of a folder, opens the first system, interface and camera, acquires a few
    /// frames and saves the last one as a PNG. Usage: Example.exe [producer folder] [output file]
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            // A relative folder resolves against the working directory, so the printed path is
            // always absolute.
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "stubs/producers");
            string output = args.Length > 1 ? args[1] : "frame.png";

            SystemList systems = SystemList.CreateInstanceFromPath(folder);
            systems.Refresh();
            Console.WriteLine("Systems in {0}: {1}", folder, string.Join(", ", systems.Keys));
            // First throws when the sequence is empty, so a folder with no producer ends the
            // program here.
            ELSARO.System system = systems.Values.First();
            system.Open();
            Console.WriteLine("System: {0} {1} {2} ({3})", system.Vendor, system.Model, system.Version, system.TLType);

            system.Interfaces.Refresh(100);
            Interface iface = system.Interfaces.Values.First();
            iface.Open();
            Console.WriteLine("Interface: {0} ({1})", iface.Id, iface.DisplayName);

            iface.Devices.Refresh(100);
            Device device = iface.Devices.Values.First();
            device.Open();
            Console.WriteLine("Device: {0}, serial number {1}, {2}", device.DisplayName, device.SerialNumber, device.AccessStatus);

            NodeMap features = device.RemoteNodeList;
            // The value's type must match the feature: Width takes a long and ExposureTime a
            // double, and the tests show a long written to ExposureTime is refused.
            features["Width"].Value = 320L;
            features["Height"].Value = 240L;
            features["ExposureTime"].Value = 5000.0;
            Console.WriteLine("Width {0}, Height {1}, ExposureTime {2} {3}", features["Width"].Value, features["Height"].Value,
                features["ExposureTime"].Value, features["ExposureTime"].Unit);

            device.DataStreams.Refresh();
            DataStream stream = device.DataStreams.Values.First();
            stream.Open();
            // Buffers are added and queued before acquisition starts, because a frame that arrives
            // with no buffer queued is lost.
            for (int i = 0; i < 3; i++)
            {
                ELSARO.Buffer buffer = new ELSARO.Buffer();
                stream.BufferList.Add(buffer);
                buffer.QueueBuffer();
            }

            // The stream is started before the camera's AcquisitionStart command and is stopped
            // only after AcquisitionStop.
            stream.StartAcquisition(3);
            features["AcquisitionStart"].Execute();
            ELSARO.Buffer last = null;
            for (int i = 0; i < 3; i++)
            {
                // Filled buffers are never requeued, so the three waits use up the three queued
                // buffers, and last keeps the final one.
                last = stream.GetFilledBuffer(1000);
                Console.WriteLine("Frame {0}: {1}x{2}, {3} bytes, {4}", last.FrameID, last.Width, last.Height, last.SizeFilled, last.PixelFormat);
            }
            features["AcquisitionStop"].Execute();
            stream.StopAcquisition();

            ImageProcessor processor = new ImageProcessor();
            Image image = processor.CreateImage();
            image.Init(last);
            // Any format other than Mono8 is drawn as a colour bitmap.
            bool color = image.PixelFormat != "Mono8";
            processor.CreateBitmap(image, color).Save(output, ImageFormat.Png);
            Console.WriteLine("Saved frame {0} to {1}", last.FrameID, output);
            image.Release();

            stream.Close();
            device.Close();
            iface.Close();
            system.Close();
            SystemList.ReleaseInstance();
        }
    }
}
