using System;
using System.IO;
using System.Linq;
using SelveRel.Data.Log;
using Xunit;

namespace SysaTix.Tests.Base
{
    public class ToolsDataLogTests
    {
        [Fact]
        public void VbLogClient_RollsOverBeforeHalfTheCap()
        {
            string dir = Path.Combine(Path.GetTempPath(), "vblog" + Guid.NewGuid().ToString("N"));
            var server = new LogServer();
            using (var client = new VbLogClient(dir, 400))
            {
                client.AttachToServer(server);
                for (int i = 0; i < 10; i++)
                    server.AddInfoMessage("message " + i);
                client.DetachFromServer(server);
                server.AddErrorMessage("not logged");
            }

            string current = File.ReadAllText(Path.Combine(dir, VbLogClient.FileName));
            string old = File.ReadAllText(Path.Combine(dir, VbLogClient.OldFileName));
            Assert.True(current.Length <= 200 && old.Length <= 200);
            Assert.Contains("\tInfo\tmessage 9", current);
            Assert.DoesNotContain("not logged", current);
            Assert.DoesNotContain("message 9", old);
            Directory.Delete(dir, true);
        }
    }
}
