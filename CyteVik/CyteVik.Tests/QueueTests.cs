/*
 * Tests the blocking queues from CyteVik.CustomQueue: an ObstructQueue instance and the static,
 * id-keyed WaitToReceiveQueue and WaitToSendQueue. Most tests start a waiting call on a worker
 * task and check that a short Wait(200) times out. A state change from the test thread must then
 * release the wait within two seconds. The static queues are shared across the process, so each
 * test removes or clears its ids at the end.
 */
using System.Diagnostics;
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
            // An empty queue returns null from Dequeue instead of blocking; the test uses
            // WaitOneDequeue as the blocking call.
            Assert.Null(queue.Dequeue());
            var reader = Task.Run(() => { queue.WaitOneDequeue(); return queue.Dequeue(); });
            // The 200 ms timeout shows the reader is still parked in WaitOneDequeue before any
            // data exists.
            Assert.False(reader.Wait(200));
            queue.Enqueue("data");
            Assert.True(reader.Wait(2000));
            Assert.Equal("data", reader.Result);
        }

        [Fact]
        public void ObstructQueueEnqueueStatusSwitch()
        {
            var queue = new ObstructQueue();
            // With enqueue status set to false, WaitOneEnqueue is expected to block until the
            // status is set back to true.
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
            // Each id has its own queue, so taking items out of enqueue order across ids still
            // returns the matching item.
            Assert.Equal("b", WaitToReceiveQueue.Dequeue("192.168.1.2"));
            Assert.Equal("a", WaitToReceiveQueue.Dequeue("192.168.1.1"));
            // After its only item is taken, the id's queue is empty and Dequeue returns null. The
            // test then expects WaitOneDequeue to block.
            Assert.Null(WaitToReceiveQueue.Dequeue("192.168.1.1"));

            var reader = Task.Run(() => WaitToReceiveQueue.WaitOneDequeue("192.168.1.1"));
            Assert.False(reader.Wait(200));
            // ChangeDequeueStatus releases the waiter without any data being enqueued.
            WaitToReceiveQueue.ChangeDequeueStatus("192.168.1.1", true);
            Assert.True(reader.Wait(2000));
            WaitToReceiveQueue.Remove("192.168.1.1");
            WaitToReceiveQueue.Remove("192.168.1.2");
        }

        [Fact]
        public void WaitToReceiveQueueLosesNoWakeUpBetweenProducerAndConsumer()
        {
            // pairs of items, the second sent a little later each time, so that it meets the reader at every point
            // of taking the first; each pair must arrive within a second
            int sent = 0, received = 0;
            var reading = true;
            var consumer = Task.Run(() =>
            {
                while (reading)
                {
                    WaitToReceiveQueue.WaitOneDequeue("drone");
                    var msgInfo = WaitToReceiveQueue.Dequeue("drone");
                    // A wake-up with nothing to take is allowed; only real items are counted.
                    if (msgInfo == null)
                        continue;
                    Interlocked.Increment(ref received);
                }
            });
            var run = Stopwatch.StartNew();
            // spin steps by 37 modulo 40000, so the delay between the two enqueues sweeps a wide
            // range of spin counts over the two-second run.
            for (int spin = 0; run.ElapsedMilliseconds < 2000; spin = (spin + 37) % 40000)
            {
                WaitToReceiveQueue.Enqueue("drone", sent++);
                Thread.SpinWait(spin);
                WaitToReceiveQueue.Enqueue("drone", sent++);
                var wait = Stopwatch.StartNew();
                // Busy-waits up to one second for the consumer to catch up. A lost wake-up would
                // leave received short of sent and fail the assert.
                while (Volatile.Read(ref received) < sent && wait.ElapsedMilliseconds < 1000) { }
                Assert.True(Volatile.Read(ref received) == sent, $"{received} of {sent} received");
            }
            reading = false;
            // This extra item wakes the consumer blocked in WaitOneDequeue, so it checks reading
            // again and leaves its loop.
            WaitToReceiveQueue.Enqueue("drone", sent);
            Assert.True(consumer.Wait(2000));
            WaitToReceiveQueue.Remove("drone");
        }

        [Fact]
        public void WaitToSendQueueDequeueByIndexReopensEnqueue()
        {
            WaitToSendQueue.Clear();
            // An item with a negative id is dropped, so Count stays 0 and DequeueByIndex(0) on the
            // empty queue returns null.
            WaitToSendQueue.Enqueue(-1, "ignored");
            Assert.Equal(0, WaitToSendQueue.Count);
            Assert.Null(WaitToSendQueue.DequeueByIndex(0));

            WaitToSendQueue.Enqueue(7, "x");
            WaitToSendQueue.Enqueue(9, "y");
            // Closing the enqueue status of id 9 makes WaitOneEnqueue(9) block.
            WaitToSendQueue.ChangeEnqueueStatus(9, false);
            var writer = Task.Run(() => WaitToSendQueue.WaitOneEnqueue(9));
            Assert.False(writer.Wait(200));
            // Index 1 is the second queued entry, id 9. The writer is expected to be released
            // after this dequeue.
            Assert.Equal("y", WaitToSendQueue.DequeueByIndex(1));
            Assert.True(writer.Wait(2000));
            Assert.Equal("x", WaitToSendQueue.Dequeue(7));
            // Dequeue(-1) for an id that holds no items returns null.
            Assert.Null(WaitToSendQueue.Dequeue(-1));
            WaitToSendQueue.Clear();
        }
    }
}
