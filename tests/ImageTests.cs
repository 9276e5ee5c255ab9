/*
 * Tests the image side of the library: images built over pinned caller memory or over a filled
 * stream buffer, nearest-neighbour scaling, pixel format conversion and bitmaps. They also cover
 * polarisation images from a polarized camera, reading a freeformat header from raw bytes, and
 * tracing to a file. One ImageProcessor per test class instance creates every image. The Pixels
 * helper copies an image's bytes out for comparison, and AcquireOne queues one buffer, starts a
 * one-frame acquisition and returns the filled buffer. Trace settings live on a shared instance,
 * so the trace test switches every option off again in a finally block.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using ELSARO;
using ELSARO.Exceptions;
using Xunit;
using Buffer = ELSARO.Buffer;
using Image = ELSARO.Image;

namespace ElsaroTests
{
    public class ImageTests : Sim
    {
        readonly ImageProcessor processor = new ImageProcessor();

        /// <summary>Pins bytes for an image over caller memory; the handle stays for the test's life.</summary>
        static IntPtr Pin(byte[] bytes) { return GCHandle.Alloc(bytes, GCHandleType.Pinned).AddrOfPinnedObject(); }

        static byte[] Pixels(Image image)
        {
            // Copies Length bytes from the image's native memory, so the image must point at no
            // fewer than that many bytes.
            byte[] data = new byte[image.Length];
            Marshal.Copy(image.Buffer, data, 0, data.Length);
            return data;
        }

        Buffer AcquireOne(DataStream stream)
        {
            var buffer = new Buffer();
            stream.BufferList.Add(buffer);
            buffer.QueueBuffer();
            // The stream is started for one frame before the camera's AcquisitionStart, and the
            // wait for the filled buffer has a timeout of 1000.
            stream.StartAcquisition(1);
            Camera.RemoteNodeList["AcquisitionStart"].Execute();
            return stream.GetFilledBuffer(1000);
        }

        [Fact]
        public void MakesImagesFromMemoryAndFromABuffer()
        {
            byte[] bytes = { 1, 2, 3, 4, 5, 6, 7, 8 };
            IntPtr memory = Pin(bytes);
            Image image = processor.CreateImage(4, 2, "Mono8", memory, 8);
            // The image reports the given memory pointer as its Buffer.
            Assert.Equal(new object[] { 4u, 2u, 8UL, "Mono8", memory }, new object[] { image.Width, image.Height, image.Length, image.PixelFormat, image.Buffer });
            Assert.Equal(4L, (long)image.NodeList["Width"].Value);
            // 4 × 2 Mono8 needs 8 bytes, so a length of 7 is refused.
            Assert.Throws<InvalidParameterException>(() => processor.CreateImage(4, 2, "Mono8", memory, 7));

            Image empty = processor.CreateImage();
            // Init fills an image that was created empty; 2 × 1 RGB8 at three bytes a pixel needs
            // the 6 bytes given.
            empty.Init(2, 1, "RGB8", memory, 6);
            Assert.Equal("RGB8", empty.PixelFormat);
            Assert.Equal(6UL, empty.Length);

            DataStream stream = OpenStream("SimCam-Mono");
            var unfilled = new Buffer();
            stream.BufferList.Add(unfilled);
            // A buffer that was added but never filled has no data to build an image from.
            Assert.Throws<NoDataException>(() => processor.CreateImage().Init(unfilled));
            Buffer buffer = AcquireOne(stream);
            Image frame = processor.CreateImage();
            frame.Init(buffer);
            Assert.Equal(64u, frame.Width);
            Assert.Equal(4u, frame.Height);
            // The frame image points at the buffer's own memory.
            Assert.Equal(buffer.MemPtr, frame.Buffer);
            frame.Release();
            image.Release();
        }

        [Fact]
        public void ScalesImagesByNearestNeighbour()
        {
            Image image = processor.CreateImage(4, 2, "Mono8", Pin(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }), 8);
            Image half = processor.CreateImage();
            // Halving 4 × 2 gives 2 × 1, taking source columns 0 and 2 of the first row, which
            // hold 1 and 3.
            image.Scale(half, 0.5, 0.5);
            Assert.Equal(new byte[] { 1, 3 }, Pixels(half));

            Image twice = processor.CreateImage();
            // Doubling repeats each pixel and each row: the 8 × 4 result starts 1, 1, 2, 2, and
            // its last row, from byte 24, repeats 5 to 8.
            image.Scale(twice, 2, 2);
            Assert.Equal(8u, twice.Width);
            Assert.Equal(4u, twice.Height);
            Assert.Equal(new byte[] { 1, 1, 2, 2, 3, 3, 4, 4 }, Pixels(twice).Take(8));
            Assert.Equal(new byte[] { 5, 5, 6, 6, 7, 7, 8, 8 }, Pixels(twice).Skip(24));
            // A zero scale factor is refused.
            Assert.Throws<InvalidParameterException>(() => image.Scale(twice, 0, 1));
        }

        [Fact]
        public void ConvertsBetweenPixelFormats()
        {
            Image mono = processor.CreateImage(2, 1, "Mono8", Pin(new byte[] { 10, 200 }), 2);
            // Converting Mono8 to BGR8 writes each grey value into all three channels.
            Assert.Equal(new byte[] { 10, 10, 10, 200, 200, 200 }, Pixels(processor.CreateTransformedImage(mono, "BGR8")));

            Image rgb = processor.CreateImage(1, 1, "RGB8", Pin(new byte[] { 1, 2, 3 }), 3);
            Image bgr = processor.CreateTransformedImage(rgb, "BGR8");
            Assert.Equal("BGR8", bgr.PixelFormat);
            Assert.Equal(new byte[] { 3, 2, 1 }, Pixels(bgr));

            Image grey = processor.CreateTransformedImage(bgr, "Mono8");
            // Worked value: bgr holds B 3, G 2 and R 1, so (77 × 1 + 150 × 2 + 29 × 3 + 128) >> 8
            // = 592 >> 8 = 2.
            Assert.Equal(new byte[] { (77 * 1 + 150 * 2 + 29 * 3 + 128) >> 8 }, Pixels(grey));
            // Mono16 is not a supported target format.
            Assert.Throws<InvalidParameterException>(() => processor.CreateTransformedImage(rgb, "Mono16"));
        }

        [Fact]
        public void MakesBitmaps()
        {
            Image mono = processor.CreateImage(3, 2, "Mono8", Pin(new byte[] { 0, 50, 100, 150, 200, 250 }), 6);
            Bitmap grey = processor.CreateBitmap(mono, false);
            Assert.Equal(new Size(3, 2), grey.Size);
            Assert.Equal(PixelFormat.Format8bppIndexed, grey.PixelFormat);
            // Pixel (1, 1) of a 3-wide image is byte 1 × 3 + 1 = 4, whose value 200 shows as an
            // equal grey.
            Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), grey.GetPixel(1, 1).ToArgb());

            Image rgb = processor.CreateImage(3, 2, "RGB8", Pin(Enumerable.Range(1, 18).Select(i => (byte)(i * 10)).ToArray()), 18);
            Bitmap color = processor.CreateBitmap(rgb, true);
            Assert.Equal(PixelFormat.Format24bppRgb, color.PixelFormat);
            // In RGB8, pixel (1, 1) starts at byte (1 × 3 + 1) × 3 = 12, and its three bytes hold
            // 130, 140 and 150.
            Assert.Equal(Color.FromArgb(130, 140, 150).ToArgb(), color.GetPixel(1, 1).ToArgb());

            Assert.Equal("1.0.0 (stand-in)", processor.GetVersion());
            Assert.Equal(processor.GetVersion(), (string)processor.NodeList["ImageProcessorVersion"].Value);
            processor.Dispose(true);
        }

        [Fact]
        public void ComputesPolarisationImages()
        {
            DataStream stream = OpenStream("SimCam-Polarized", 64, 4);
            Camera.RemoteNodeList["OffsetY"].Value = 240L;
            bool color = true;
            // IsPolarized takes color by ref and clears it for this camera.
            Assert.True(Polarizer.IsPolarized(Camera, ref color));
            Assert.False(color);

            var polarizer = new Polarizer();
            Image image = processor.CreateImage();
            // Get before calibration and initialization throws NotInitializedException.
            Assert.Throws<NotInitializedException>(() => polarizer.Get(Polarizer.Formats.AOP, image));
            // Calibration is read from the camera, and the polarizer is initialized with one
            // acquired buffer before any formats are enabled.
            polarizer.ReadCalibrationData(Camera);
            polarizer.Initialize(AcquireOne(stream));
            polarizer.EnableSingleFormat(Polarizer.Formats.AOP);
            polarizer.Enable(Polarizer.Formats.DOLP, true);
            polarizer.Enable(Polarizer.Formats.Intensity, true);
            polarizer.SetMaxThreads(2);

            // Without interpolation each output is half the 64 × 4 frame in both directions, 32 ×
            // 2, and AOP rises along x within the test's tolerance of the ramp.
            polarizer.Get(Polarizer.Formats.AOP, image);
            Assert.Equal(32u, image.Width);
            Assert.Equal(2u, image.Height);
            byte[] aop = Pixels(image);
            for (int x = 0; x < 32; x++) Assert.InRange(aop[x], 255 * 2 * x / 640 - 2, 255 * 2 * x / 640 + 3);
            polarizer.GetByPredefinedImage(Polarizer.Formats.DOLP, image);
            // DOLP stays near 128 and Intensity near 100 across the whole image.
            Assert.All(Pixels(image), v => Assert.InRange(v, 125, 131));
            polarizer.Get(Polarizer.Formats.Intensity, image);
            Assert.All(Pixels(image), v => Assert.InRange(v, 99, 101));

            // With interpolation the output keeps the full 64 × 4 size, and its pixel at column 11
            // of row 1 (byte 64 + 11) equals pixel 5 of the half-size row 0.
            polarizer.EnableInterpolation(true);
            polarizer.Get(Polarizer.Formats.AOP, image);
            Assert.Equal(64u, image.Width);
            Assert.Equal(4u, image.Height);
            Assert.Equal(aop[5], Pixels(image)[64 + 11]);

            Assert.Throws<NotAvailableException>(() => polarizer.Get(Polarizer.Formats.POL, image));
            Assert.Throws<NotAvailableException>(() => polarizer.Enable(Polarizer.Formats.AOP_R, true));
            Assert.Throws<InvalidParameterException>(() => polarizer.SetMaxThreads(0));
            Assert.Equal("DOLP_R", Polarizer.GetFormatString(Polarizer.Formats.DOLP_R));
            // A format's availability depends on the second argument: AOP_B is available with true
            // and not with false.
            Assert.True(Polarizer.IsFormatAvailable(Polarizer.Formats.UNPOL, false));
            Assert.False(Polarizer.IsFormatAvailable(Polarizer.Formats.AOP_B, false));
            Assert.True(Polarizer.IsFormatAvailable(Polarizer.Formats.AOP_B, true));
            // A value outside the enumeration has no name.
            Assert.Throws<InvalidParameterException>(() => Polarizer.GetFormatString((Polarizer.Formats)99));
        }

        [Fact]
        public void ReadsAVersion2FreeformatHeader()
        {
            byte[] raw = new byte[256];
            // Values are written at fixed offsets of a 256-byte block in the machine's byte order:
            // start pattern at 0, uiPixelGainGreenBlue at 80, X start at 84, extensions at 88 and
            // 90, line counter at 92 and stop pattern at 252; the Y start at 86 stays zero.
            BitConverter.GetBytes(Imageheader.STARTPATTERN_V2).CopyTo(raw, 0);
            BitConverter.GetBytes(0xAABBCCDDu).CopyTo(raw, 80);
            BitConverter.GetBytes((ushort)16).CopyTo(raw, 84);
            BitConverter.GetBytes((ushort)640).CopyTo(raw, 88);
            BitConverter.GetBytes((ushort)480).CopyTo(raw, 90);
            BitConverter.GetBytes(7u).CopyTo(raw, 92);
            BitConverter.GetBytes(0x4A3A2A1Au).CopyTo(raw, 252);

            var header = new FreeformatHeader2(Pin(raw));
            Assert.Equal((uint)Imageheader.STARTPATTERN_V2, header.uiStartPattern);
            Assert.Equal(0xAABBCCDDu, header.uiPixelGainGreenBlue);
            Assert.Equal(new ushort[] { 16, 0, 640, 480 }, new[] { header.usFrameStartPositionX, header.usFrameStartPositionY, header.usFrameExtensionX, header.usFrameExtensionY });
            Assert.Equal(7u, header.uiLineCounter);
            Assert.Equal(0x4A3A2A1Au, header.uiStopPattern);
        }

        [Fact]
        public void TracesToAFile()
        {
            string file = Path.Combine(Folder, "trace.txt");
            Trace trace = Trace.Instance;
            // File output is chosen and the error, warning and information masks are set before
            // tracing is enabled.
            trace.ActivateOutputToFile(true, file);
            trace.ActivateMaskError(true);
            trace.ActivateMaskWarning(true);
            trace.ActivateMaskInformation(true);
            trace.Enable(true);
            try
            {
                Assert.True(trace.IsEnabled);
                DataStream stream = OpenStream("SimCam-Mono");
                Device device = Camera;
                stream.StartAcquisition();
                device.RemoteNodeList["AcquisitionStart"].Execute();
                // Acquisition runs with no buffer queued, and the loop waits up to about 500 ms
                // for the first underrun so that a lost-frame line gets traced.
                for (int i = 0; i < 500 && stream.BufferList.UnderrunCount == 0; i++) Thread.Sleep(1);
                // Opening a device that is already open fails and is traced with its error code.
                Assert.Throws<ResourceInUseException>(() => device.Open());
                // The prefix, timestamp, time difference and thread id options are switched on
                // just before Close, so only the final closed line carries them, as the regex on
                // the last line checks.
                trace.ActivateOutputOptionPrefix(true);
                trace.ActivateOutputOptionTimestamp(true);
                trace.ActivateOutputOptionTimestampDiff(true);
                trace.ActivateOutputOptionThreadId(true);
                device.Close();
            }
            finally
            {
                // Trace.Instance is shared, so every switch is turned off even when an assert
                // fails, which keeps later tests from writing to this file.
                foreach (var off in new Action<bool>[] { trace.Enable, trace.ActivateMaskError, trace.ActivateMaskWarning, trace.ActivateMaskInformation,
                    trace.ActivateOutputOptionPrefix, trace.ActivateOutputOptionTimestamp, trace.ActivateOutputOptionTimestampDiff,
                    trace.ActivateOutputOptionThreadId }) off(false);
                trace.ActivateOutputToFile(false, "");
            }

            string[] lines = File.ReadAllLines(file);
            Assert.Contains("device SimCam-Mono opened", lines);
            Assert.Contains(lines, l => l.StartsWith("ELSARO_Device_Open failed with -1004: ") && l.Contains("already open"));
            Assert.Contains(lines, l => l.StartsWith("frame ") && l.EndsWith(" of device SimCam-Mono lost: no buffer queued"));
            Assert.Matches(new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} \+\d+us \[\d+\] ELSARO Information: device SimCam-Mono closed$"), lines.Last());
            Assert.False(trace.IsEnabled);
        }
    }
}
