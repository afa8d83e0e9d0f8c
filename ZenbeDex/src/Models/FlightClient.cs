/*
 * Keeps one TCP connection to an aircraft and turns its byte stream into callbacks. Connect opens
 * the socket and starts a long-running ReceiveMessage loop. On non-upgrade ports that loop
 * reassembles frames starting with 0xDD, and on the upgrade port it passes raw chunks; in both
 * cases it calls ReceivedCallBack per frame or chunk, or with null when a pass delivers nothing.
 * SendMessage and SendLongMessage write through the same socket field from the caller's thread.
 * Close clears IsRun, which ends the loop after its current pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyteVik.LogUtil;
using System.Net.Sockets;
using System.Threading;

namespace ZenbeDex.Models
{
    public class FlightClient
    {
        public delegate void SocketReceivedHandler(byte[] receiveBuffer);
        /// <summary>
        /// Must be assigned before data arrives, because complete frames go to it directly; it also
        /// receives null after any loop pass that delivered no frame.
        /// </summary>
        public SocketReceivedHandler ReceivedCallBack;//数据接收后回调事件

        private Socket client;
        private string ip;
        private EnumPorts port;

        public bool Connected { get => client != null && client.Connected; }

        private string _IP { get => ip; set => ip = value; }

        private EnumPorts _Port { get => port; set => port = value; }

        private int _receiveBufferSize = 255;

        /// <summary>
        /// Holds the frame under assembly, starting with the 0xDD marker. It survives across
        /// Receive calls, so a frame split between reads is still completed.
        /// </summary>
        private List<byte> _receiveCache = new List<byte>();

        private bool _startCache;

        /// <summary>
        /// Expected frame length including the marker. 0 means the length byte is still unread,
        /// which is unambiguous because any stored value is at least 3.
        /// </summary>
        private int _cacheLength;

        public bool IsRun = false;

        private object _lock = new object();

        private Task _taskRecive;

        public FlightClient()
        {

        }

        ~FlightClient()
        {
            Close();
        }
        /// <summary>
        /// Returns true only when the blocking connect succeeds. Socket errors return false
        /// unlogged, while other exceptions are logged. Timeouts are in milliseconds and apply to
        /// each blocking Send or Receive.
        /// </summary>
        public bool Connect(string ip, EnumPorts port, int receiveTimeout = 2000, int sendTimeout = 2000)
        {
            _IP = ip;
            _Port = port;
            bool flag = false;
            try
            {
                // The old socket is closed before it is replaced; the running loop reads this
                // field, so it moves to the new socket.
                client?.Close();
                client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                client.ReceiveTimeout = receiveTimeout;
                client.SendTimeout = sendTimeout;
                client.NoDelay = true;
                client.Connect(_IP, (int)_Port);
                if (client.Connected)
                {
                    IsRun = true;
                    LogHelper.LogInfo("(" + _IP + ") has connected ");
                    // Prevents a second parallel reader when Connect is repeated, while a loop
                    // that already finished after Close is replaced.
                    if (_taskRecive == null || _taskRecive.Status != TaskStatus.Running)
                        _taskRecive = Task.Factory.StartNew(ReceiveMessage, TaskCreationOptions.LongRunning);
                    flag = true;
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException x)
            {
                LogHelper.LogError(ip + " Connect : " + x.Message);
            }
            catch (Exception x)
            {
                LogHelper.LogError(ip + " Connect : " + x.Message);
            }
            return flag;
        }

        /// <summary>
        /// Loops because Send may accept fewer bytes than offered. For 1000 bytes and a first Send
        /// of 600, sendBegin becomes 600 and pos 400 for the next call. Errors stop the loop and
        /// are printed or logged, not thrown.
        /// </summary>
        public void SendLongMessage(byte[] message)
        {
            try
            {
                int pos = message.Length;
                int curSend = 0;
                int sendBegin = 0;
                while (pos > 0)
                {
                    curSend = client.Send(message, sendBegin, pos, SocketFlags.None);
                    sendBegin += curSend;
                    pos -= curSend;
                }
            }
            catch (SocketException x)
            {
                Console.WriteLine(ip + " Send:" + x.Message);
            }
            catch (Exception x)
            {
                LogHelper.LogError(ip + " Send:" + x.Message);
            }
        }

        /// <summary>
        /// Makes a single Send under _lock, which no other method takes; it does nothing when the
        /// client is not connected.
        /// </summary>
        public void SendMessage(byte[] message)
        {
            lock (_lock)
            {
                try
                {
                    if (client != null && client.Connected)
                        client.Send(message);
                }
                catch (SocketException x)
                {
                    Console.WriteLine(ip + " Send :" + x.Message);
                }
                catch (Exception x)
                {
                    LogHelper.LogError(ip + " Send:" + x.Message);
                }
            }
        }

        public void ReceiveMessage()
        {
            LogHelper.LogInfo("(" + ip + ") ReceiveMessage Task Begin");
            while (IsRun)
            {
                Thread.Sleep(10);
                bool isReceive = false;
                try
                {
                    byte[] receiveBuffer = new byte[_receiveBufferSize];
                    // A timeout raises SocketException, caught below, so the pass ends with a null
                    // callback and the loop retries. A zero-length read means the peer closed the
                    // connection, which calls Close and ends the loop.
                    int len = client.Receive(receiveBuffer, 0, _receiveBufferSize, SocketFlags.None);
                    if (len > 0)
                    {
                        if (_Port != EnumPorts.UpgradePort)
                        {
                            for (int i = 0; i < len; i++)
                            {
                                if (_startCache)
                                {
                                    // The byte after 0xDD is the length n, and the whole frame
                                    // totals n + 3 bytes counting the marker. For example, DD 04
                                    // followed by five more bytes completes a 7-byte frame.
                                    if (_cacheLength == 0)
                                        _cacheLength = receiveBuffer[i] + 3;
                                    _receiveCache.Add(receiveBuffer[i]);
                                    if (_receiveCache.Count == _cacheLength)
                                    {
                                        LogHelper.LogInfo(ip + " Receive << " + BitConverter.ToString(_receiveCache.ToArray()));
                                        ReceivedCallBack(_receiveCache.ToArray());
                                        isReceive = true;
                                        _receiveCache.Clear();
                                        _cacheLength = 0;
                                        _startCache = false;
                                    }
                                }
                                else if (receiveBuffer[i] == 0xDD)
                                {
                                    // Only 0xDD starts a frame; stray bytes outside a frame are
                                    // skipped.
                                    _startCache = true;
                                    _receiveCache.Add(receiveBuffer[i]);
                                }
                            }
                        }
                        else
                        {
                            // Upgrade traffic bypasses framing, and each read is delivered trimmed
                            // to its received length.
                            LogHelper.LogInfo(ip + " Receive << " + BitConverter.ToString(receiveBuffer, 0, len));
                            ReceivedCallBack(receiveBuffer.Take(len).ToArray());
                            isReceive = true;
                        }
                    }
                    else
                        Close();
                }
                catch (SocketException x)
                {
                    Console.WriteLine(ip + " Receive :" + x.Message);
                }
                catch (ObjectDisposedException x)
                {
                    Console.WriteLine(ip + " Receive :" + x.Message);
                }
                catch (Exception x)
                {
                    LogHelper.LogError(ip + " Receive :" + x.Message);
                }
                finally
                {
                    // Null signals a pass with no complete frame, whether from a timeout, an error
                    // or a frame still being assembled.
                    if (!isReceive)
                        if(ReceivedCallBack!=null)
                        ReceivedCallBack(null);
                }
            }
            LogHelper.LogInfo("(" + ip + ") ReceiveMessage Task End");
        }

        /// <summary>
        /// Closing the socket makes a blocked Receive fail; the loop catches that failure and exits
        /// because IsRun is already false.
        /// </summary>
        public void Close()
        {
            IsRun = false;
            if (client != null)
                client.Close();
        }
    }
}
