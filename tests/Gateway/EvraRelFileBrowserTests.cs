/*
 * Runs a control-channel service and a client on loopback. It checks that reading a directory tree
 * through the file manager Tools turns a newline-separated path listing into nested Directory
 * nodes. The service handler answers only ReadDirTree requests, sending the size first and then
 * the listing as object data. The test waits on an event that the Tools callback sets.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EvraRel.FileManager;
using QuanoTia;
using QuanoTia.ControlCommunication;
using ValbeVanCommunication;
using Xunit;

namespace SysaTix.Tests.Gateway
{
    public class EvraRelFileBrowserTests
    {
        [Fact]
        public void DirectoryListing_BecomesATreeOfDirectoriesWithTheirFiles()
        {
            int port;
            // Binding to port 0 lets the system pick a free port, which is read and then released
            // so the service can listen on it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // The service answers a directory tree request with the listing as object data.
            byte[] listing = Encoding.ASCII.GetBytes("/x.txt\n/a/\n/a/b/c.txt\n/a/d.txt\n");
            using (var service = new ControlChannelCommunicator(port))
            using (var client = new ControlChannelCommunicator())
            {
                service.Init();
                service.PacketReceived += (s, e) =>
                {
                    var request = e.Packet as FileTransferRequestPacket;
                    if (request == null || request.RequestType != FileTransfer.RequestTypeEnum.ReadDirTree)
                        return;
                    // The response gives the byte count first, then the object data carries the
                    // same count, in this order.
                    service.Send(new FileTransferResponsePacket { RequestType = FileTransfer.RequestTypeEnum.ReadDirTree, Size = (uint)listing.Length });
                    service.Send(new ObjectDataPacket { ByteCountTotal = (uint)listing.Length, ObjectData = listing });
                };
                client.Init();
                client.Connect("127.0.0.1", port);

                Directory root = null;
                var read = new ManualResetEvent(false);
                using (var tools = new EvraRel.FileManager.Tools(client))
                {
                    tools.DirectoryListingRead += (s, e) => { root = e.Directory; read.Set(); };
                    tools.StartReadDirectoryTree();
                    // Waits up to ten seconds, so a missing answer fails the test instead of
                    // hanging it; root is read only after the event is set.
                    Assert.True(read.WaitOne(10000));
                }

                // Paths ending in "/" are directories and the rest are files, each placed under
                // its parent. "/x.txt" stays at the root, "/a/d.txt" goes in a, and "/a/b/c.txt"
                // goes in b, although b never appears as a line of its own.
                Assert.Equal("/", root.FullName);
                Assert.Equal(new[] { "x.txt" }, root.Files.Select(f => f.Name).ToArray());
                var a = root.Nodes.Cast<Directory>().Single();
                Assert.Equal("/a/", a.FullName);
                Assert.Equal(new[] { "d.txt" }, a.Files.Select(f => f.Name).ToArray());
                var b = a.Nodes.Cast<Directory>().Single();
                Assert.Equal("/a/b/", b.FullName);
                Assert.Equal(new[] { "c.txt" }, b.Files.Select(f => f.Name).ToArray());
            }
        }
    }
}
