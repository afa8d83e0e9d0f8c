/*
 * Holds one ObstructQueue per integer id in a shared static dictionary. Producers queue data by id
 * and wait on a per-id produce gate, while consumers drain by id or by position. Draining by
 * position reopens a queue's produce gate once that queue is empty, and closing the gate is left
 * to ChangeEnqueueStatus. Unknown ids get a fresh queue on lookup, and the dictionary lock is
 * released before each per-queue call.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace CyteVik.CustomQueue
{
    /// <summary>
    /// 待接收数据队列,入队列操作线程阻塞等待
    /// </summary>
    public static class WaitToSendQueue
    {
        /// <summary>
        /// 总数
        /// </summary>
        public static int Count
        {
            get
            {
                lock ((_dicQueue as ICollection).SyncRoot)
                {
                    return _dicQueue.Count;
                }
            }
        }
        private static Dictionary<int, ObstructQueue> _dicQueue = new Dictionary<int, ObstructQueue>();

        /// <summary>
        /// 添加操作
        /// </summary>
        /// <param name="id">队列ID</param>
        /// <param name="obj">队列数据</param>
        public static void Enqueue(int id, object obj)
        {
            // Negative ids are dropped silently here and in Dequeue, but the wait and status
            // methods accept them and create queues for them.
            if (id < 0)
                return;
            ObstructQueue obstructQueue;
            lock ((_dicQueue as ICollection).SyncRoot)
            {
                if (!_dicQueue.TryGetValue(id, out obstructQueue))
                {
                    obstructQueue = new ObstructQueue();
                    _dicQueue.Add(id, obstructQueue);
                }
            }
            // Adding does not close the produce gate; producers that want to block must close it
            // through ChangeEnqueueStatus and then call WaitOneEnqueue.
            obstructQueue.Enqueue(obj);
        }

        /// <summary>
        /// 业务侧获取数据,使用索引获取数据,没有数据则返回null
        /// </summary>
        /// <param name="index">索引</param>
        /// <returns></returns>
        public static object DequeueByIndex(int index)
        {
            if (index < 0 || _dicQueue.Count <= index)
                return null;
            ObstructQueue obstructQueue;
            lock ((_dicQueue as ICollection).SyncRoot)
            {
                // The position follows the dictionary's enumeration order, which is not guaranteed
                // to match key order, so index 0 means whichever queue enumerates first.
                obstructQueue = _dicQueue.ElementAt(index).Value;
            }
            var data = obstructQueue.Dequeue();
            // Once the queue is drained, its produce gate opens so a producer blocked in
            // WaitOneEnqueue resumes. E.g. with one queued item, the item is returned, the count
            // drops to 0 and the gate opens.
            if (obstructQueue.Count <= 0)
                obstructQueue.ChangeEnqueueStatus(true);
            return data;
        }

        /// <summary>
        /// 出队列操作
        /// </summary>
        /// <param name="id"></param>
        public static object Dequeue(int id)
        {
            if (id < 0)
                return null;
            ObstructQueue obstructQueue;
            lock ((_dicQueue as ICollection).SyncRoot)
            {
                if (!_dicQueue.TryGetValue(id, out obstructQueue))
                {
                    obstructQueue = new ObstructQueue();
                    _dicQueue.Add(id, obstructQueue);
                }
            }
            // Returns null for an empty queue and, unlike DequeueByIndex, leaves the produce gate
            // as it is.
            return obstructQueue.Dequeue();
        }

        /// <summary>
        /// 阻塞入队列操作
        /// </summary>
        /// <param name="id"></param>
        public static void WaitOneEnqueue(int id)
        {
            ObstructQueue obstructQueue;
            lock ((_dicQueue as ICollection).SyncRoot)
            {
                if (!_dicQueue.TryGetValue(id, out obstructQueue))
                {
                    obstructQueue = new ObstructQueue();
                    _dicQueue.Add(id, obstructQueue);
                }
            }
            obstructQueue.WaitOneEnqueue();
        }

        /// <summary>
        /// 阻塞出队列操作
        /// </summary>
        /// <param name="id"></param>
        public static void WaitOneDequeue(int id)
        {
            ObstructQueue obstructQueue;
            lock ((_dicQueue as ICollection).SyncRoot)
            {
                if (!_dicQueue.TryGetValue(id, out obstructQueue))
                {
                    obstructQueue = new ObstructQueue();
                    _dicQueue.Add(id, obstructQueue);
                }
            }
            // Blocks until data has been enqueued since the queue was last found empty; a fresh
            // queue's gate starts open.
            obstructQueue.WaitOneDequeue();
        }

        /// <summary>
        /// 入队列状态改变
        /// </summary>
        /// <param name="id"></param>
        public static void ChangeEnqueueStatus(int id, bool enqueueStatus)
        {
            ObstructQueue obstructQueue;
            lock ((_dicQueue as ICollection).SyncRoot)
            {
                if (!_dicQueue.TryGetValue(id, out obstructQueue))
                {
                    obstructQueue = new ObstructQueue();
                    _dicQueue.Add(id, obstructQueue);
                }
            }
            obstructQueue.ChangeEnqueueStatus(enqueueStatus);
        }

        /// <summary>
        /// 清空队列
        /// </summary>
        public static void Clear()
        {
            lock ((_dicQueue as ICollection).SyncRoot)
            {
                _dicQueue.Clear();
            }
        }

        /// <summary>
        /// 移除队列
        /// </summary>
        /// <param name="id">队列ID</param>
        public static void Remove(int id)
        {
            lock ((_dicQueue as ICollection).SyncRoot)
            {
                // A producer already waiting on the removed queue's gate keeps waiting, since
                // later calls with the same id reach a new queue.
                _dicQueue.Remove(id);
            }
        }
    }
}
