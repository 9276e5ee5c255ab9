/*
 * Tests DataStream, BufferList and Buffer against the simulated camera: opening streams,
 * announcing and queueing buffers, moving them between queues, acquiring frames of a known test
 * pattern, and reporting new buffers and device events by polling or by handler. Each test gets a
 * stream through OpenStream of the Sim base class and works on Camera. Buffers must be added to
 * the stream's BufferList and queued before acquisition can fill them. When OpenStream is given no
 * size, the image is 64 × 4 Mono8, which gives the 256-byte frames checked below.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using ELSARO;
using ELSARO.Events;
using ELSARO.Exceptions;
using Xunit;
using Buffer = ELSARO.Buffer;

namespace ElsaroTests
{
    public class StreamTests : Sim
    {
        /// <summary>
        /// Announces each new buffer by adding it to the stream's list, then queues it, and returns
        /// the buffers in creation order.
        /// </summary>
        static List<Buffer> AddBuffers(DataStream stream, int count)
        {
            var buffers = new List<Buffer>();
            for (int i = 0; i < count; i++)
            {
                var buffer = new Buffer();
                stream.BufferList.Add(buffer);
                buffer.QueueBuffer();
                buffers.Add(buffer);
            }
            return buffers;
        }

        /// <summary>
        /// Copies only the SizeFilled bytes starting at MemPtr, so a partly filled buffer yields
        /// just its filled part.
        /// </summary>
        static byte[] Bytes(Buffer buffer)
        {
            byte[] data = new byte[buffer.SizeFilled];
            Marshal.Copy(buffer.MemPtr, data, 0, data.Length);
            return data;
        }

                [Fact]
        public void ListsOpensAndReadsTheDataStream()
        {
            DataStream stream = OpenStream("SimCam-Mono", 640, 480);

            Assert.Equal(1, Camera.DataStreams.Count);
            Assert.Same(stream, Camera.DataStreams.find("Stream0").Value);
            Assert.True(stream.IsOpen);
            Assert.Equal("Stream0", stream.Id);
            // 640 × 480 Mono8 pixels at one byte each give 307200 bytes of payload.
            Assert.Equal(307200UL, stream.PayloadSize);
            Assert.False(stream.IsGrabbing);
            Assert.Equal("Custom", stream.TLType);
            Assert.True(stream.IsDefinedPayloadSize);
            Assert.Same(Camera, stream.Parent);
            Assert.Equal("Stream0", (string)stream.NodeList["StreamID"].Value);
            Assert.Throws<ResourceInUseException>(() => stream.Open());

            stream.Close();
            Assert.False(stream.IsOpen);
            Camera.DataStreams.Clear();
            Assert.Equal(0, Camera.DataStreams.Count);
            Camera.Close();
            // After the camera is closed, listing its streams again throws
            // NotInitializedException.
            Assert.Throws<NotInitializedException>(() => Camera.DataStreams.Refresh());
        }

        [Fact]
        public void CreatesAnnouncesQueuesAndRevokesBuffers()
        {
            DataStream stream = OpenStream("SimCam-Mono", 624, 480);
            BufferList list = stream.BufferList;
            IntPtr memory = Marshal.AllocHGlobal(1000);
            var plain = new Buffer();
            var withObject = new Buffer("user");
            var optimized = new Buffer(true, "optimized");
            var external = new Buffer(memory, 1000, null);
            foreach (var buffer in new[] { plain, withObject, optimized, external }) list.Add(buffer);

            Assert.Equal(4UL, list.AnnouncedCount);
            // 624 × 480 gives 299520 bytes; the optimized buffer's 303104 is that figure rounded
            // up to the next multiple of 4096 (74 × 4096).
            Assert.Equal(299520UL, plain.MemSize);
            Assert.Equal(303104UL, optimized.MemSize);
            Assert.Equal(memory, external.MemPtr);
            Assert.Equal(1000UL, external.MemSize);
            Assert.Equal("user", withObject.UserObject);
            Assert.Same(plain, list.find(plain.Id).Value);
            Assert.Same(stream, plain.Parent);

            plain.QueueBuffer();
            withObject.QueueBuffer();
            Assert.Equal(2UL, list.QueuedCount);
            Assert.True(plain.IsQueued);
            // Queueing a buffer that is already queued throws.
            Assert.Throws<ResourceInUseException>(() => plain.QueueBuffer());
            // Trace of the counts: plain and withObject move from the input queue to awaiting
            // delivery; then optimized is queued and FlushUnqueuedToInputQueue adds external, the
            // only buffer in neither queue, so 2 are queued and 2 await delivery.
            list.FlushInputToOutputQueue();
            Assert.Equal(0UL, list.QueuedCount);
            Assert.Equal(2UL, list.AwaitDeliveryCount);
            optimized.QueueBuffer();
            list.FlushUnqueuedToInputQueue();
            Assert.Equal(2UL, list.QueuedCount);
            Assert.Equal(2UL, list.AwaitDeliveryCount);
            list.DiscardOutputBuffers();
            Assert.Equal(2UL, list.QueuedCount);
            Assert.Equal(0UL, list.AwaitDeliveryCount);
            // DiscardAllBuffers empties the input queue, and FlushAllToInputQueue then queues all
            // four announced buffers.
            list.DiscardAllBuffers();
            Assert.Equal(0UL, list.QueuedCount);
            list.FlushAllToInputQueue();
            Assert.Equal(4UL, list.QueuedCount);

            // A queued buffer cannot be revoked; after discarding it can, and RevokeBuffer returns
            // the buffer's user object, null for external.
            Assert.Throws<ResourceInUseException>(() => list.RevokeBuffer(external));
            list.DiscardAllBuffers();
            Assert.Null(list.RevokeBuffer(external));
            Assert.Equal("user", list.RevokeBuffer(withObject));
            Assert.Equal(2, list.Count);
            Assert.Equal(2UL, list.AnnouncedCount);
            list.RemoveAll();
            Assert.Equal(0, list.Count);
            Marshal.FreeHGlobal(memory);

            // The test host swallows a finalizer's exception, so the trace shows whether a delete failed.
            string file = Path.Combine(Folder, "trace.txt");
            Trace.Instance.ActivateOutputToFile(true, file);
            Trace.Instance.ActivateMaskError(true);
            Trace.Instance.Enable(true);
            // The dropped buffer and the buffer whose constructor throws on a zero pointer leave
            // objects for the finalizer, and the trace must then show no failed delete.
            DropABuffer();
            Assert.Throws<InvalidParameterException>(() => new Buffer(IntPtr.Zero, 100, null));
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Trace.Instance.Enable(false);
            Trace.Instance.ActivateMaskError(false);
            Trace.Instance.ActivateOutputToFile(false, "");
            Assert.DoesNotContain("ELSARO_DeleteBuffer", File.ReadAllText(file));
        }

        /// <summary>
        /// Creating the buffer in its own method leaves no reference to it in the test's frame, so
        /// GC.Collect can finalize it.
        /// </summary>
        static void DropABuffer() { new Buffer(); }

        [Fact]
        public void AcquiresFramesOfTheTestPattern()
        {
            DataStream stream = OpenStream("SimCam-Mono");
            AddBuffers(stream, 3);
            // The count of 3 ends acquisition after three frames, so IsGrabbing turns false and a
            // further wait times out and returns null.
            stream.StartAcquisition(3);
            Camera.RemoteNodeList["AcquisitionStart"].Execute();

            for (ulong frame = 1; frame <= 3; frame++)
            {
                Buffer buffer = stream.GetFilledBuffer(1000);
                Assert.Equal(frame, buffer.FrameID);
                Assert.Equal(256UL, buffer.SizeFilled);
                byte[] pixels = Bytes(buffer);
                // Each Mono8 pixel is x + y + frame ID; for frame 2, row 1, column 3 the byte at
                // index 67 is 6.
                for (int y = 0; y < 4; y++)
                    for (int x = 0; x < 64; x++)
                        Assert.Equal((byte)(x + y + (int)frame), pixels[y * 64 + x]);
            }
            Assert.False(stream.IsGrabbing);
            Assert.Null(stream.GetFilledBuffer(20));
            Assert.Equal(3UL, stream.BufferList.DeliveredCount);
        }

        [Fact]
        public void AcquiresColorFramesWithOffsetAndReverse()
        {
            DataStream stream = OpenStream("SimCam-Color", 32, 2);
            Camera.RemoteNodeList["OffsetX"].Value = 16L;
            Camera.RemoteNodeList["OffsetY"].Value = 4L;
            Camera.RemoteNodeList["ReverseX"].Value = true;
            Camera.RemoteNodeList["PixelFormat"].Value = "RGB8";
            AddBuffers(stream, 1);
            stream.StartAcquisition(1);
            Camera.RemoteNodeList["AcquisitionStart"].Execute();

            Buffer buffer = stream.GetFilledBuffer(1000);
            byte[] pixels = Bytes(buffer);
            // 32 × 2 pixels at three bytes each give 192 bytes, and row 1 starts at byte 96.
            Assert.Equal(32 * 2 * 3, pixels.Length);
            Assert.Equal("RGB8", buffer.PixelFormat);
            // In row 1 the first channel is the column shifted by OffsetX 16 and mirrored by
            // ReverseX (47 at x 0, 16 at x 31), the second is the row plus OffsetY (1 + 4 = 5),
            // and the third is the frame ID 1.
            for (int x = 0; x < 32; x++)
                Assert.Equal(new byte[] { (byte)(16 + 31 - x), 5, 1 }, new[] { pixels[96 + 3 * x], pixels[96 + 3 * x + 1], pixels[96 + 3 * x + 2] });
        }

        [Fact]
        public void CountsLostFramesAndCancelsWaits()
        {
            DataStream stream = OpenStream("SimCam-Mono");
            // With no buffers announced, every started frame is an underrun, so the started and
            // underrun counts match and nothing is delivered.
            stream.StartAcquisition();
            Camera.RemoteNodeList["AcquisitionStart"].Execute();
            Thread.Sleep(30);

            Assert.True(stream.IsGrabbing);
            Camera.RemoteNodeList["AcquisitionStop"].Execute();
            Assert.True(stream.BufferList.UnderrunCount > 0);
            Assert.Equal(stream.BufferList.UnderrunCount, stream.BufferList.StartedCount);
            Assert.Equal(0UL, stream.BufferList.DeliveredCount);

            // Both CancelGetFilledBuffer and AbortAcquisition end a long wait with an
            // AbortException, and the abort also stops grabbing.
            Assert.IsType<AbortException>(EndWait(() => stream.GetFilledBuffer(10000), stream.CancelGetFilledBuffer));
            Assert.IsType<AbortException>(EndWait(() => stream.GetFilledBuffer(10000), stream.AbortAcquisition));
            Assert.False(stream.IsGrabbing);
        }

        [Fact]
        public void AcquiresOneFramePerSoftwareTrigger()
        {
            DataStream stream = OpenStream("SimCam-Mono");
            Camera.RemoteNodeList["TriggerMode"].Value = "On";
            AddBuffers(stream, 2);
            stream.StartAcquisition();
            Camera.RemoteNodeList["AcquisitionStart"].Execute();

            // With TriggerMode on, no frame arrives until TriggerSoftware is executed, and each
            // trigger yields one frame.
            Assert.Null(stream.GetFilledBuffer(30));
            Camera.RemoteNodeList["TriggerSoftware"].Execute();
            Assert.Equal(1UL, stream.GetFilledBuffer(1000).FrameID);
            Assert.Null(stream.GetFilledBuffer(30));
            stream.StopAcquisition();
        }

        [Fact]
        public void DescribesAFilledBufferWithChunks()
        {
            DataStream stream = OpenStream("SimCam-Mono");
            Camera.RemoteNodeList["ChunkModeActive"].Value = true;
            var buffer = AddBuffers(stream, 1)[0];
            // Before the first fill the buffer has no new data and no chunk nodes.
            Assert.False(buffer.NewData);
            Assert.Equal(0UL, buffer.ChunkNodeTree.Count);
            stream.StartAcquisition(1);
            Camera.RemoteNodeList["AcquisitionStart"].Execute();
            Assert.Same(buffer, stream.GetFilledBuffer(1000));

            Assert.True(buffer.NewData && buffer.ImagePresent && buffer.ContainsChunk);
            Assert.False(buffer.IsQueued || buffer.IsAcquiring || buffer.IsIncomplete);
            Assert.True(buffer.Timestamp > 0);
            Assert.True(buffer.HostTimestamp > buffer.Timestamp);
            Assert.Equal("Custom", buffer.TLType);
            // 272 bytes are the 256-byte image followed by a 16-byte chunk payload.
            Assert.Equal(272UL, buffer.SizeFilled);
            Assert.Equal(new ulong[] { 64, 4, 0, 0, 0, 0, 0, 256, 4, 16, 1 }, new[] { buffer.Width, buffer.Height, buffer.XOffset,
                buffer.YOffset, buffer.XPadding, buffer.YPadding, buffer.ImageOffset, buffer.ImageLength, buffer.DeliveredImageHeight,
                buffer.DeliveredChunkPayloadSize, buffer.ChunkLayoutID });
            Assert.Equal("ImageExtendedChunk", buffer.PayloadType);
            Assert.Equal("Mono8", buffer.PixelFormat);
            Assert.Equal((long)buffer.FrameID, (long)buffer.ChunkNodeTree["ChunkFrameID"].Value);
            Assert.Equal((long)buffer.Timestamp, (long)buffer.ChunkNodeTree["ChunkTimestamp"].Value);
            Assert.Equal((long)buffer.FrameID, (long)buffer.NodeList["FrameID"].Value);
            // The chunk data right after the image begins with the frame ID as eight bytes in the
            // byte order of BitConverter.
            Assert.Equal(BitConverter.GetBytes(buffer.FrameID), new ArraySegment<byte>(Bytes(buffer), 256, 8));

            buffer.QueueBuffer();
            // Queueing the buffer again clears NewData.
            Assert.False(buffer.NewData);

            stream.StopAcquisition();
            stream.BufferList.DiscardAllBuffers();
            stream.BufferList.RevokeBuffer(buffer);
            // Once the buffer is revoked, its chunk data is gone and reading a chunk node throws
            // NotAvailableException.
            Assert.False(buffer.ContainsChunk);
            Assert.Throws<NotAvailableException>(() => buffer.ChunkNodeTree["ChunkFrameID"].Value);
        }

        [Fact]
        public void FillsASmallBufferAsFarAsItGoes()
        {
            DataStream stream = OpenStream("SimCam-Mono");
            IntPtr memory = Marshal.AllocHGlobal(200);
            // A 200-byte buffer holds only three whole 64-byte rows, so the frame is marked
            // incomplete with 192 bytes and a delivered height of 3.
            var buffer = new Buffer(memory, 200, null);
            stream.BufferList.Add(buffer);
            buffer.QueueBuffer();
            stream.StartAcquisition(1);
            Camera.RemoteNodeList["AcquisitionStart"].Execute();

            Assert.Same(buffer, stream.GetFilledBuffer(1000));
            Assert.True(buffer.IsIncomplete);
            Assert.Equal(3UL, buffer.DeliveredImageHeight);
            Assert.Equal(192UL, buffer.SizeFilled);
            stream.Close();
            Marshal.FreeHGlobal(memory);
        }

        [Fact]
        public void CallsTheHandlerForEachNewBuffer()
        {
            DataStream stream = OpenStream("SimCam-Mono");
            AddBuffers(stream, 5);
            var frames = new List<ulong>();
            stream.RegisterNewBufferEvent(EventMode.EVENT_HANDLER);
            // The handler requeues each buffer it gets, so five frames can be delivered. It locks
            // the list because it may run on a thread other than the test's.
            stream.RegisterNewBufferEventHandler((sender, e) =>
            {
                lock (frames) frames.Add(e.BufferObj.FrameID);
                e.BufferObj.QueueBuffer();
            });
            stream.StartAcquisition(5);
            Camera.RemoteNodeList["AcquisitionStart"].Execute();
            // Polls for up to about two seconds (200 × 10 ms) until all five frames are seen.
            for (int i = 0; i < 200 && frames.Count < 5; i++) Thread.Sleep(10);

            Assert.Equal(new ulong[] { 1, 2, 3, 4, 5 }, frames);
            Camera.Close();
        }

        [Fact]
        public void DeliversExposureEndEventsByPolling()
        {
            DataStream stream = OpenStream("SimCam-Mono");
            Camera.RegisterDeviceEvent(EventMode.POLLING);
            Camera.RemoteNodeList["EventSelector"].Value = "ExposureEnd";
            Camera.RemoteNodeList["EventNotification"].Value = "On";
            Camera.RemoteNodeList["TriggerMode"].Value = "On";
            AddBuffers(stream, 1);
            stream.StartAcquisition();
            Camera.RemoteNodeList["AcquisitionStart"].Execute();
            var ev = new DeviceEvent();
            // No exposure-end event exists before the trigger, so polling times out and returns
            // false.
            Assert.False(Camera.GetDeviceEvent(ref ev, 20));

            Camera.RemoteNodeList["TriggerSoftware"].Execute();
            Buffer buffer = stream.GetFilledBuffer(1000);
            Assert.True(Camera.GetDeviceEvent(ref ev, 1000));
            Assert.Equal("0x9001", ev.ID);
            Assert.Equal("ExposureEnd", ev.Name);
            Assert.Equal("Exposure End", ev.DisplayName);
            Assert.Equal(buffer.Timestamp, ev.Timestamp);
            // The event carries eight bytes holding the frame ID, and its timestamp equals that of
            // the buffer it belongs to.
            Assert.Equal(8UL, ev.EventMemSize);
            Assert.Equal((long)buffer.FrameID, Marshal.ReadInt64(ev.EventMemPtr));
            Assert.Equal((long)buffer.FrameID, (long)Camera.RemoteNodeList["EventExposureEndFrameID"].Value);
            // Each trigger gives exactly one event, so a second poll finds nothing.
            Assert.False(Camera.GetDeviceEvent(ref ev, 20));

            // A cancelled device-event wait returns false rather than throwing, unlike a cancelled
            // buffer wait.
            Assert.Equal(false, EndWait(() => Camera.GetDeviceEvent(ref ev, 10000), Camera.CancelGetDeviceEvent));
            Camera.UnregisterDeviceEvent();
            // After unregistering, polling for device events throws NotInitializedException.
            Assert.Throws<NotInitializedException>(() => Camera.GetDeviceEvent(ref ev, 20));
        }

        [Fact]
        public void CallsTheHandlerForDeviceEvents()
        {
            DataStream stream = OpenStream("SimCam-Mono");
            Camera.RemoteNodeList["EventSelector"].Value = "ExposureStart";
            Camera.RemoteNodeList["EventNotification"].Value = "On";
            var names = new List<string>();
            Camera.RegisterDeviceEvent(EventMode.EVENT_HANDLER);
            // Each ExposureStart event's first eight bytes hold the frame ID, so the two frames
            // log 1 and 2.
            Camera.RegisterDeviceEventHandler((sender, e) => { lock (names) names.Add(e.Name + " " + Marshal.ReadInt64(e.EventMemPtr)); });
            AddBuffers(stream, 2);
            stream.StartAcquisition(2);
            Camera.RemoteNodeList["AcquisitionStart"].Execute();
            for (int i = 0; i < 200 && names.Count < 2; i++) Thread.Sleep(10);

            Assert.Equal(new[] { "ExposureStart 1", "ExposureStart 2" }, names);
            Camera.Close();
        }
    }
}
