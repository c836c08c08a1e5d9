using System;
using System.Collections.Generic;
using System.Threading;
using SelveRel.Tools.EventHandling;
using Xunit;

namespace SysaTix.Tests.Base
{
    public class ToolsEventHelpersTests
    {
        private class NumberEventArgs : EventArgs
        {
            public int Number;
        }

        [Fact]
        public void SignalEventAsync_DeliversOneSendersEventsInOrder()
        {
            // Packets forwarded to the client (e.g. the blocks of a file) must arrive in order.
            var received = new List<int>();
            var done = new ManualResetEvent(false);
            EventHandler<NumberEventArgs> handler = (s, e) =>
            {
                received.Add(e.Number);
                if (e.Number == 199) done.Set();
            };
            var sender = new object();
            for (int i = 0; i < 200; i++)
                EventHelpers<NumberEventArgs>.SignalEventAsync(handler, sender, new NumberEventArgs { Number = i });

            Assert.True(done.WaitOne(5000));
            for (int i = 0; i < 200; i++)
                Assert.Equal(i, received[i]);
        }
    }
}
