/*
 * Receives UDP datagrams on the loopback CommandPort. Each datagram whose text starts with a
 * registered flight's Ip is put into WaitToReceiveQueue under that Ip. The flight list is static,
 * shared by all instances and guarded by a lock on the list itself. ConnectSocket starts one
 * long-running receive loop per call, and Close ends that loop by closing the socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CyteVik.CustomQueue;
using CyteVik.LogUtil;

namespace ZenbeDex.Models
{
    /// <summary>
    /// 接收飞行器状态: "ip,状态" 数据报交给对应飞行器的接收队列
    /// </summary>
    public class Gtrms_Sock
    {
        /// <summary>
        /// Static, so flights added through AddFlight are seen by the receive loop of every
        /// instance.
        /// </summary>
        private static readonly List<FlightModel> _flights = new List<FlightModel>();
        private UdpClient _udp;

        public static void AddFlight(FlightModel flight)
        {
            lock (_flights)
            {
                // Contains uses the flight's equality, so adding the same flight twice keeps one
                // entry.
                if (!_flights.Contains(flight))
                    _flights.Add(flight);
            }
        }

        public static void RemoveFlight(FlightModel flight)
        {
            lock (_flights)
            {
                _flights.Remove(flight);
            }
        }

        public void ConnectSocket()
        {
            // If the port is already bound, the exception from the constructor goes to the caller
            // and no loop starts.
            var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, (int)EnumPorts.CommandPort));
            _udp = udp;
            // The loop keeps its own reference to the UdpClient, so setting _udp to null in Close
            // does not affect it.
            Task.Factory.StartNew(() => Receive(udp), TaskCreationOptions.LongRunning);
        }

        private static void Receive(UdpClient udp)
        {
            var remote = new IPEndPoint(IPAddress.Any, 0);
            // After Close disposes the client, udp.Client is null, and the loop ends at this
            // check.
            while (udp.Client != null)
            {
                try
                {
                    string text = Encoding.UTF8.GetString(udp.Receive(ref remote));
                    string ip = text.Split(',')[0];
                    bool added;
                    lock (_flights)
                    {
                        added = _flights.Any(flight => flight.Ip == ip);
                    }
                    // Datagrams from ips of unregistered flights are dropped; the whole text, ip
                    // included, is queued.
                    if (added)
                        WaitToReceiveQueue.Enqueue(ip, text);
                }
                catch (Exception ex)
                {
                    // Errors raised after Close are not logged; any other error is logged and the
                    // loop goes on.
                    if (udp.Client != null)
                        LogHelper.LogError("Gtrms_Sock | " + ex.Message);
                }
            }
        }

        public void Close()
        {
            _udp?.Close();
            _udp = null;
        }
    }
}
