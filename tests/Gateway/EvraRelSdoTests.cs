/*
 * Tests CommunicationWrapper and Communicator against a fake gateway, which is a Communicator or a
 * plain UdpClient on a free local UDP port. The SDO test gives each channel scripted status
 * answers. It then checks the order and contents of the setup telegrams, the progress values, and
 * which action ends as finished or aborted. The timeout test checks that a packet that is never
 * acknowledged still times out while other packets keep going out. The settings test checks that
 * the wrapper's setters and queries report what the fake echoes back or refuses.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EvraRel;
using QuanoTia;
using QuanoTia.V02;
using ValbeVanCommunication;
using Xunit;
using SdoControl = QuanoTia.V02.SdoRequestControlPacket.ControlEnum;
using Status = QuanoTia.V02.SdoRequestStatusPacket.StatusEnum;

namespace SysaTix.Tests.Gateway
{
    public class EvraRelSdoTests
    {
        /// <summary>
        /// Binding to port 0 makes the system choose a port; the probe is disposed so the caller
        /// can bind that port next.
        /// </summary>
        private static int FreeUdpPort()
        {
            using (var probe = new UdpClient(0))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        [Fact]
        public void SdoTransfer_SetsUpEachChannelAndFollowsItsStatusToTheEnd()
        {
            // The gateway's end of the data channel: it records the control telegrams and answers
            // each status request of channel 1 with its next state, of channel 2 with an abort.
            int port = FreeUdpPort();
            var commands = new ConcurrentQueue<SdoRequestControlPacket>();
            // One state goes out per GetStatus request on channel 1: first 50 of 200 bytes
            // running, then finished. Once the queue is empty, further status requests get no
            // reply.
            var channel1States = new Queue<SdoRequestStatusPacket>(new[]
            {
                new SdoRequestStatusPacket { SdoChannel = SdoChannelEnum.Channel1, Status = Status.DownloadRunning, CompleteData = 200, SubmittedData = 50 },
                new SdoRequestStatusPacket { SdoChannel = SdoChannelEnum.Channel1, Status = Status.RequestFinished, CompleteData = 200, SubmittedData = 200 },
            });
            var device = new Communicator(port);
            device.Init();
            device.PacketReceived += (s, e) =>
            {
                var packet = e.Packet as SdoRequestControlPacket;
                if (packet == null)
                    return;
                commands.Enqueue(packet);
                if (packet.Control != SdoControl.GetStatus)
                    return;
                // Channel 2 is answered only with an abort, so the upload can end only through the
                // Aborted event.
                if (packet.SdoChannel == SdoChannelEnum.Channel2)
                    device.Send(new SdoRequestStatusPacket { SdoChannel = SdoChannelEnum.Channel2, Status = Status.AbortSdoFailure, SdoError = SdoRequestStatusPacket.SdoErrorEnum.ObjectDoesNotExistInOBD });
                else if (channel1States.Count > 0)
                    device.Send(channel1States.Dequeue());
            };

            var progress = new List<int>();
            FileAction finished = null;
            FileActionAbortedEventArgs aborted = null;
            // Counts down once per ended action, whether it finished or aborted, so the wait below
            // returns only when both transfers are over.
            var ended = new CountdownEvent(2);
            var download = new FileAction("/logs/", "a.bin", FileAction.FileActionEnum.Download, CanControllerInfoEnum.CAN0, SdoChannelEnum.Channel1, 5, 0x2000, 1, true);
            var upload = new FileAction("/", "b.bin", FileAction.FileActionEnum.UploadWithOverwrite, CanControllerInfoEnum.CAN1, SdoChannelEnum.Channel2, 6, 0x2001, 2, false);
            try
            {
                using (var wrapper = new CommunicationWrapper("127.0.0.1", port))
                {
                    wrapper.DownloadRunning += (s, e) => progress.Add(e.Action.Progress);
                    wrapper.Finished += (s, e) => { finished = e.Action; ended.Signal(); };
                    wrapper.Aborted += (s, e) => { aborted = e; ended.Signal(); };

                    wrapper.StartSdoTransfer(new List<FileAction> { download, upload });
                    // The handlers run off the test thread, so the test waits up to ten seconds
                    // for both signals before it reads their results.
                    Assert.True(ended.Wait(10000));
                }
            }
            finally
            {
                // Disposed in finally so the device's port is released even when an assertion
                // inside fails.
                device.Dispose();
            }

            // Dropping the GetStatus polls leaves only the setup sequence of channel 1 in the
            // order it was sent.
            var setup = commands.Where(c => c.SdoChannel == SdoChannelEnum.Channel1 && c.Control != SdoControl.GetStatus).ToList();
            Assert.Equal(new[] { SdoControl.SetDriveLabel, SdoControl.SetDirectory, SdoControl.SetFilename, SdoControl.SetDeviceData, SdoControl.StartDownload }, setup.Select(c => c.Control).ToArray());
            Assert.Equal("/logs/", System.Text.Encoding.ASCII.GetString(setup[1].SdoData).TrimEnd('\0'));
            Assert.Equal("a.bin", System.Text.Encoding.ASCII.GetString(setup[2].SdoData).TrimEnd('\0'));
            // The device data holds 5 and then 0x2000 with its low byte first (0x00, 0x20), framed
            // by the other arguments given to the download.
            Assert.Equal(new byte[] { 1, 5, 0x00, 0x20, 1, 1 }, setup[3].SdoData.Take(6).ToArray());
            var start2 = commands.Last(c => c.SdoChannel == SdoChannelEnum.Channel2 && c.Control == SdoControl.StartUpload);
            Assert.Equal(1, start2.SdoData[0]);

            // Worked case: 50 of 200 bytes submitted gives 25 percent. The finished state raises
            // Finished rather than DownloadRunning, so there is exactly one progress entry.
            Assert.Equal(new[] { 25 }, progress.ToArray());
            Assert.Same(download, finished);
            Assert.Equal(100, download.Progress);
            Assert.Same(upload, aborted.Action);
            Assert.Equal(Status.AbortSdoFailure, aborted.Status);
            Assert.Equal(SdoRequestStatusPacket.SdoErrorEnum.ObjectDoesNotExistInOBD, aborted.SdoError);
        }

        [Fact]
        public void AcknowledgedPacket_TimesOutWhileOtherPacketsKeepGoingOut()
        {
            // A gateway that never acknowledges, while CAN frames go out more often than the
            // acknowledge timeout.
            int port = FreeUdpPort();
            // A plain UdpClient bound to the target port takes the packets but never replies, so
            // nothing is ever acknowledged.
            using (var gateway = new UdpClient(port))
            using (var communicator = new Communicator(FreeUdpPort()))
            {
                var timedOut = new ManualResetEvent(false);
                // 200 ms is set before Init, and the loop below sends a CAN frame about every 50
                // ms, which is more often than the timeout.
                communicator.SetTimeout(200);
                communicator.PacketTimedout += (s, e) => timedOut.Set();
                communicator.Init();
                communicator.Connect("127.0.0.1", port);

                communicator.Send(new ReadWriteValuePacket { Index = 0x10, SubIndex = 1, Value = 1 });
                var until = DateTime.Now.AddSeconds(5);
                // The loop stops when the timeout event fires or after five seconds.
                while (!timedOut.WaitOne(50) && DateTime.Now < until)
                    communicator.Send(new Can20aDataPacket { CobId = 0x100 });

                // WaitOne(0) reads the event's state without waiting, to tell a real timeout from
                // the loop running out.
                Assert.True(timedOut.WaitOne(0));
            }
        }

        [Fact]
        public void Settings_SucceedOnlyWhenTheGatewayConfirmsThem()
        {
            // The gateway takes master nodes 1..127 and reports an MMC card but no USB disk.
            int port = FreeUdpPort();
            var device = new Communicator(port);
            device.Init();
            device.PacketReceived += (s, e) =>
            {
                var request = e.Packet as ReadWriteValuePacket;
                if (request == null)
                    return;
                // The reply echoes the request. A master node outside 1 to 127 gets FalseAction,
                // and for index 0x11 the value is 1 only on subindex 1 and 0 on every other
                // subindex.
                var reply = new ReadWriteValuePacket { Index = request.Index, SubIndex = request.SubIndex, Action = request.Action, Value = request.Value };
                if (request.Index == 0x10 && request.SubIndex == 1 && (request.Value < 1 || request.Value > 127))
                    reply.Action = ReadWriteValuePacket.ReadWriteActionEnum.FalseAction;
                if (request.Index == 0x11)
                    reply.Value = request.SubIndex == 1 ? 1 : 0;
                device.Send(reply);
            };
            try
            {
                using (var wrapper = new CommunicationWrapper("127.0.0.1", port))
                {
                    Assert.True(wrapper.SetMasterNodeAddress(1));
                    // 200 is above 127, so the fake answers with FalseAction and the setter must
                    // return false.
                    Assert.False(wrapper.SetMasterNodeAddress(200));
                    Assert.True(wrapper.IsMmcPresent());
                    Assert.False(wrapper.IsUsbPresent());
                }
            }
            finally
            {
                device.Dispose();
            }
        }
    }
}
