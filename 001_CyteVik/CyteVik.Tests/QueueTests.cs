using System.Threading;
using System.Threading.Tasks;
using CyteVik.CustomQueue;
using Xunit;

namespace CyteVik.Tests
{
    public class QueueTests
    {
        [Fact]
        public void ObstructQueueBlocksUntilDataArrives()
        {
            var queue = new ObstructQueue();
            Assert.Null(queue.Dequeue());
            var reader = Task.Run(() => { queue.WaitOneDequeue(); return queue.Dequeue(); });
            Assert.False(reader.Wait(200));
            queue.Enqueue("data");
            Assert.True(reader.Wait(2000));
            Assert.Equal("data", reader.Result);
        }

        [Fact]
        public void ObstructQueueEnqueueStatusSwitch()
        {
            var queue = new ObstructQueue();
            queue.ChangeEnqueueStatus(false);
            var writer = Task.Run(() => queue.WaitOneEnqueue());
            Assert.False(writer.Wait(200));
            queue.ChangeEnqueueStatus(true);
            Assert.True(writer.Wait(2000));
        }

        [Fact]
        public void WaitToReceiveQueueKeepsIdsApartAndBlocksWhenEmptied()
        {
            WaitToReceiveQueue.Enqueue("192.168.1.1", "a");
            WaitToReceiveQueue.Enqueue("192.168.1.2", "b");
            Assert.Equal("b", WaitToReceiveQueue.Dequeue("192.168.1.2"));
            Assert.Equal("a", WaitToReceiveQueue.Dequeue("192.168.1.1"));

            var reader = Task.Run(() => WaitToReceiveQueue.WaitOneDequeue("192.168.1.1"));
            Assert.False(reader.Wait(200));
            WaitToReceiveQueue.ChangeDequeueStatus("192.168.1.1", true);
            Assert.True(reader.Wait(2000));
            WaitToReceiveQueue.Remove("192.168.1.1");
            WaitToReceiveQueue.Remove("192.168.1.2");
        }

        [Fact]
        public void WaitToSendQueueDequeueByIndexReopensEnqueue()
        {
            WaitToSendQueue.Clear();
            WaitToSendQueue.Enqueue(-1, "ignored");
            Assert.Equal(0, WaitToSendQueue.Count);
            Assert.Null(WaitToSendQueue.DequeueByIndex(0));

            WaitToSendQueue.Enqueue(7, "x");
            WaitToSendQueue.Enqueue(9, "y");
            WaitToSendQueue.ChangeEnqueueStatus(9, false);
            var writer = Task.Run(() => WaitToSendQueue.WaitOneEnqueue(9));
            Assert.False(writer.Wait(200));
            Assert.Equal("y", WaitToSendQueue.DequeueByIndex(1));
            Assert.True(writer.Wait(2000));
            Assert.Equal("x", WaitToSendQueue.Dequeue(7));
            Assert.Null(WaitToSendQueue.Dequeue(-1));
            WaitToSendQueue.Clear();
        }
    }
}
