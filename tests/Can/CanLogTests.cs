/*
 * Tests for the two CAN logs. A text log file is written with received frames, sent frames and two
 * kinds of comment packets, then opened again for reading. The test checks each package's type,
 * COB-ID, data, remote-frame length, time and sequential ID. A one-frame file is checked the same
 * way. The memory log is checked to keep only its newest packages once it passes its capacity.
 */
using System;
using System.IO;
using System.Linq;
using ApplicationSettings;
using CanComm;
using Xunit;

namespace SysaTix.Tests.CanBus
{
    public class CanLogTests
    {
        [Fact]
        public void TextLog_ReadsBackWhatWasWritten()
        {
            // The test expects both comment packets back with this setting on; the setting is a
            // shared singleton, so the finally block turns it off again.
            Settings.Instance.ShowCommentsInCanLog = true;
            string file = Path.GetTempFileName();
            // AddTicks(1234000) adds 123.4 ms, so the round trip must keep the time below whole
            // seconds.
            var time = new DateTime(2024, 5, 17, 13, 45, 12).AddTicks(1234000);
            try
            {
                using (var log = new CanLog(file))
                {
                    // The second frame is built from a length instead of bytes, which makes it a
                    // remote frame with DLC 4.
                    log.Received(new global::Can.ICanIncoming[] {
                        new CanIncoming(0x181, new byte[] { 0x01, 0xAB }, time),
                        new CanIncoming(0x701, 4, time) });
                    log.Sent(new CanOutgoing("sdo", 0x601, new byte[] { 0x40, 0x00, 0x10, 0x00 }) { Time = time });
                    // This frame is given no Time, so only its remote flag and DLC 1 are checked
                    // after reading back.
                    log.Sent(new CanOutgoing("rtr", 0x702, 1));
                    log.Comment(new TextCommentPacket { Message = "a note", Time = time });
                    log.Comment(new BusStatusChangePacket { Message = "Online", Time = time });
                }

                // The writing log has been disposed by the using above before the same file is
                // opened again, this time with true as the second argument.
                using (var read = new CanLog(file, true))
                {
                    var p = read.Get(0, (int)read.Count);
                    Assert.Equal(6, p.Length);
                    Assert.Equal(new[] { typeof(CanIncoming), typeof(CanIncoming), typeof(CanOutgoing), typeof(CanOutgoing), typeof(TextCommentPacket), typeof(BusStatusChangePacket) },
                        p.Select(x => x.GetType()).ToArray());
                    Assert.Equal(new[] { 0x181, 0x701, 0x601, 0x702 }, p.Take(4).Select(x => x.COBID).ToArray());
                    Assert.Equal(new byte[] { 0x01, 0xAB }, p[0].Data);
                    // Both frames that were built from a length come back as remote frames; their
                    // DLCs are 4 and 1, checked on the next line.
                    Assert.True(p[1].RTR && p[3].RTR);
                    Assert.Equal(new byte[] { 4, 1 }, new[] { p[1].DLC, p[3].DLC });
                    Assert.Equal(new byte[] { 0x40, 0x00, 0x10, 0x00 }, p[2].Data);
                    Assert.Equal(time, p[0].Time);
                    Assert.Equal(time, p[2].Time);
                    Assert.Equal("a note", ((TextCommentPacket)p[4]).Message);
                    // This cast only holds if BusStatusChangePacket derives from
                    // TextCommentPacket.
                    Assert.Equal("Online", ((TextCommentPacket)p[5]).Message);
                    // IDs are numbered 0 to 5 in the order the packages were read.
                    Assert.Equal(Enumerable.Range(0, 6).Select(i => (uint)i), p.Select(x => x.ID));
                }
            }
            finally
            {
                Settings.Instance.ShowCommentsInCanLog = false;
                File.Delete(file);
            }
        }

        [Fact]
        public void TextLog_WithOneFrame_ReadsItBack()
        {
            string file = Path.GetTempFileName();
            try
            {
                using (var log = new CanLog(file))
                    log.Received(new global::Can.ICanIncoming[] { new CanIncoming(0x181, new byte[] { 0x01 }, DateTime.Now) });

                using (var read = new CanLog(file, true))
                    Assert.Equal(new[] { 0x181 }, read.Get(0, (int)read.Count).Select(p => p.COBID).ToArray());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void MemoryLog_DropsTheOldestPackagesBeyondItsCapacity()
        {
            // Five frames 0x180..0x184 go into a log of capacity 3, so the two oldest are dropped.
            // Get(0, 10) asks for more than the log holds and returns the three that are left.
            // Their IDs stay 2, 3 and 4, which shows that IDs are not renumbered after a drop.
            var log = new MemoryCanLog(3);
            for (int i = 0; i < 5; i++)
                log.Received(new global::Can.ICanIncoming[] { new CanIncoming(0x180 + i, new byte[0], DateTime.Now) });

            Assert.Equal(new[] { 0x182, 0x183, 0x184 }, log.Get(0, 10).Select(p => p.COBID).ToArray());
            Assert.Equal(new uint[] { 2, 3, 4 }, log.Get(0, 10).Select(p => p.ID).ToArray());
        }
    }
}
