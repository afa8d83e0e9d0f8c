/*
 * Keeps one ObstructQueue per caller-chosen key in a shared static dictionary and forwards queue,
 * wait and gate calls to the queue for that key. Every lookup of an unknown key creates and
 * registers an empty queue, including Dequeue and the wait calls. The dictionary lock is released
 * before the per-queue call, so a queue fetched just before Remove or Clear keeps working but can
 * no longer be reached by key. Only the consume gate can be changed here.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections;

namespace CyteVik.CustomQueue
{
    /// <summary>
    /// 仪器命令队列
    /// </summary>
    public static class WaitToReceiveQueue
    {
        /// <summary>
        /// 总数
        /// </summary>
        public static int Count
        {
            get
            {
                // Counts keys, not queued items.
                lock ((_dicQueue as ICollection).SyncRoot)
                {
                    return _dicQueue.Count;
                }
            }
        }
        /// <summary>
        /// Keys are compared with their own Equals and GetHashCode; a null key makes the dictionary
        /// throw ArgumentNullException.
        /// </summary>
        private static Dictionary<object, ObstructQueue> _dicQueue = new Dictionary<object, ObstructQueue>();

        /// <summary>
        /// 入队列操作
        /// </summary>
        /// <param name="id"></param>
        /// <param name="obj"></param>
        /// <returns>当前数量</returns>
        public static int Enqueue(object id, object obj)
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
            // Runs outside the dictionary lock, so other threads may change this queue between
            // adding and reading the count. The return value is the size of this key's queue, e.g.
            // 3 after adding to a queue of 2 with no other activity.
            obstructQueue.Enqueue(obj);
            return obstructQueue.Count;
        }

        /// <summary>
        /// 出队列操作
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static object Dequeue(object id)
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
            // Returns null when this key's queue is empty, including a queue just created above.
            var obj = obstructQueue.Dequeue();
            return obj;
        }

        /// <summary>
        /// 阻塞入队列操作
        /// </summary>
        /// <param name="id"></param>
        public static void WaitOneEnqueue(object id)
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
            // Blocks until the underlying queue's produce gate is open. This class has no method
            // that closes it, so the wait returns immediately on a queue created here.
            obstructQueue.WaitOneEnqueue();
        }

        /// <summary>
        /// 阻塞出队列操作
        /// </summary>
        /// <param name="id"></param>
        public static void WaitOneDequeue(object id)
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
            obstructQueue.WaitOneDequeue();
        }

        /// <summary>
        /// 出队列状态改变
        /// </summary>
        /// <param name="id"></param>
        public static void ChangeDequeueStatus(object id, bool dequeueStatus)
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
            obstructQueue.ChangeDequeueStatus(dequeueStatus);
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
        public static void Remove(object id)
        {
            lock ((_dicQueue as ICollection).SyncRoot)
            {
                // Removing an absent key does nothing.
                _dicQueue.Remove(id);
            }
        }
    }
}
