/*
 * Wraps a FIFO of objects with two manual-reset gates that callers wait on before producing or
 * consuming. Enqueue opens the consume gate, Dequeue closes it once it finds the queue empty, and
 * the produce gate moves only through ChangeEnqueueStatus. Neither Enqueue nor Dequeue waits
 * itself, so callers block with the WaitOne methods before calling them. All queue access is
 * serialized on the queue's SyncRoot.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CyteVik.CustomQueue
{
    /// <summary>
    /// 自定义线程阻塞队列
    /// </summary>
    public class ObstructQueue
    {
        public int Count
        {
            get
            {
                lock ((_queue as ICollection).SyncRoot)
                {
                    return _queue.Count;
                }
            }

        }
        /// <summary>
        /// 入队列阻塞
        /// </summary>
        protected ManualResetEvent _enqueueEvent = new ManualResetEvent(true);
        /// <summary>
        /// 出队列阻塞
        /// </summary>
        protected ManualResetEvent _dequeueEvent = new ManualResetEvent(true);

        protected Queue<object> _queue = new Queue<object>();

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="data"></param>
        public virtual void Enqueue(object data)
        {
            lock ((_queue as ICollection).SyncRoot)
            {
                _queue.Enqueue(data);
                _dequeueEvent.Set();
            }
        }

        /// <summary>
        /// 获取
        /// </summary>
        /// <returns></returns>
        public virtual object Dequeue()
        {
            lock ((_queue as ICollection).SyncRoot)
            {
                // An empty queue closes the consume gate and returns null, so a later
                // WaitOneDequeue blocks until the next Enqueue. Null is also what comes back when
                // a null item was queued.
                if (_queue.Count < 1)
                {
                    _dequeueEvent.Reset();
                    if (_queue.Count == 0)
                        return null;
                }
                return _queue.Dequeue();
            }
        }
        /// <summary>
        /// 阻塞出队列
        /// </summary>
        public void WaitOneDequeue()
        {
            // Both gates start signalled, so the first wait returns at once even if the queue is
            // empty.
            _dequeueEvent.WaitOne();
        }
        /// <summary>
        /// 阻塞入队列
        /// </summary>
        public void WaitOneEnqueue()
        {
            _enqueueEvent.WaitOne();
        }

        /// <summary>
        /// 改变入队列阻塞状态
        /// </summary>
        /// <param name="canEnqueue"></param>
        public void ChangeEnqueueStatus(bool canEnqueue)
        {
            if (canEnqueue)
            {
                _enqueueEvent.Set();
            }
            else
            {
                _enqueueEvent.Reset();
            }
        }

        /// <summary>
        /// 改变出队列阻塞状态
        /// </summary>
        /// <param name="canDequeue"></param>
        public void ChangeDequeueStatus(bool canDequeue)
        {
            if (canDequeue)
            {
                _dequeueEvent.Set();
            }
            else
            {
                _dequeueEvent.Reset();
            }
        }
    }
}
