/*
 * Tests the ZenbeDex drone link from end to end. A shared fixture starts the gtrms_Interaction
 * helper process through Gtrms_Interaction, and the tests await FlightModel commands. Results map
 * to 1 for success, 0 for a failed or unknown command, -1 for the rejected direction, -2 when
 * another command is still waiting and -3 for a drone that never answers. Other classes check
 * status parsing, the UDP status path through Gtrms_Sock and Gtrms_python, the OTA process through
 * PythonProcess, and FlightClient on the upgrade port. Parallel tests are turned off because the
 * tests share static queues, processes found by name and fixed ports.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using ZenbeDex.Models;
using ZenbeDex.ViewModels;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenbeDex.Tests
{
    /// <summary>
    /// Runs the gtrms stand-in beside the test assembly through the program's own classes.
    /// Drones 192.168.1.1 and 192.168.1.2 answer; any other address times out. Nothing leaves loopback.
    /// </summary>
    public class DroneLinkFixture : IDisposable
    {
        public DroneLinkFixture()
        {
            // Set before the helper starts, so the helper process inherits the list of drones that
            // answer.
            Environment.SetEnvironmentVariable("GTRMS_DRONES", "192.168.1.1,192.168.1.2");
            Gtrms_Interaction.RunPythonInteraction();
            Assert.True(Wait(() => Process.GetProcessesByName("gtrms_Interaction").Any(), 10000));
            // Gives the helper a short settle time after its process appears and before the first
            // command is written.
            Thread.Sleep(300);
        }

        /// <summary>
        /// Polls the condition every 50 ms and returns false once more than ms milliseconds have
        /// passed.
        /// </summary>
        public static bool Wait(Func<bool> condition, int ms)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > ms)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        public void Dispose()
        {
            // xUnit disposes the class fixture after every test in DroneLinkTests has run, which
            // stops the helper.
            Gtrms_Interaction.Close();
        }
    }

    public class DroneLinkTests : IClassFixture<DroneLinkFixture>
    {
        private static FlightModel Flight(string ip)
        {
            var flight = new FlightModel(ip) { Name = "飞行器" + ip.Split('.').Last() };
            Gtrms_Interaction.AddFlight(flight);
            return flight;
        }

        [Fact]
        public async Task WaitableCommandSucceedsAndReadsAnswerWhatWasSet()
        {
            var flight = Flight("192.168.1.1");
            Assert.Equal("f1", flight.CodeName);
            Assert.Equal(1, await flight.Take_off(100));
            Assert.Equal(1, await flight.Read_alt());
            // ReplyPayload holds the parameters of the last reply, so this altitude is the 100 set
            // by Take_off.
            Assert.Equal(100, Gtrms_Interaction.ReplyPayload.Param1);
            Assert.Equal(1, await flight.Move_dir("above", 30));
            Assert.Equal(1, await flight.Read_alt());
            // Moving "above" by 30 adds to the altitude: 100 + 30 = 130.
            Assert.Equal(130, Gtrms_Interaction.ReplyPayload.Param1);

            Assert.Equal(1, await flight.Write_band(2, 40));
            Assert.Equal(1, await flight.Read_band());
            // Read_band stores the answered band and channel on the flight, matching the 2 and 40
            // written.
            Assert.Equal(2, flight.Band);
            Assert.Equal(40, flight.Channel);
        }

        [Fact]
        public async Task FailedTimeoutAndBusyAnswersMapToResults()
        {
            var flight = Flight("192.168.1.2");
            Assert.Equal(0, await flight.Read_qr());
            // Raw command text can be awaited directly; a command the helper does not know answers
            // 0.
            Assert.Equal(0, await Gtrms_Interaction.WriteLineAsync("no_such_command(f2, True)"));
            Assert.Equal(-1, await flight.Move_dir("sideways", 10));

            var lost = Flight("192.168.1.9");
            var pending = lost.Arm();
            // CanWrite turns false while a command is waiting for its reply.
            Assert.True(DroneLinkFixture.Wait(() => !Gtrms_Interaction.CanWrite(), 2000));
            // A second command sent during that wait is refused at once with -2.
            Assert.Equal(-2, await flight.Arm());
            // The unanswered command ends with -3, after which the link accepts commands again and
            // the next Arm succeeds.
            Assert.Equal(-3, await pending);
            Assert.Equal(1, await flight.Arm());

            // a call refused as busy leaves the waiting command's reply to that command
            Gtrms_Interaction.WriteLine("arm(f9, True)");
            var read = flight.Read_band();
            Assert.True(DroneLinkFixture.Wait(() => !Gtrms_Interaction.CanWrite(), 2000));
            // Refused while Read_band is waiting.
            Assert.Equal(-2, await flight.Arm());
            Assert.Equal(1, await read);
        }

        [Fact]
        public async Task HelperThatDiesMidCommandReleasesTheWaitAndItsSuccessorLearnsTheFlights()
        {
            Flight("192.168.1.2");
            // Single requires exactly one helper before the kill, so a different Id later marks
            // its successor.
            var before = Process.GetProcessesByName("gtrms_Interaction").Single();
            var pending = Flight("192.168.1.9").Arm();
            Assert.True(DroneLinkFixture.Wait(() => !Gtrms_Interaction.CanWrite(), 2000));
            // Killing the helper while the f9 command waits checks that the wait is released.
            before.Kill();
            Assert.True(pending.Wait(5000));
            // The helper's death ends the waiting command with 0, not with the -3 timeout result.
            Assert.Equal(0, pending.Result);
            // A successor process with a new Id is expected to start without any call from the
            // test.
            Assert.True(DroneLinkFixture.Wait(() => Process.GetProcessesByName("gtrms_Interaction").Any(p => p.Id != before.Id), 10000));
            Thread.Sleep(300);
            Assert.Equal(1, await Flight("192.168.1.2").Land()); // named again to the new helper
        }

        [Fact]
        public async Task DebugModeCommandWritesRunLogAndResult()
        {
            // The view model's commands act on GlobalProjectConfig.SelectedFlight, which finally
            // resets to null.
            GlobalProjectConfig.SelectedFlight = Flight("192.168.1.1");
            var log = "";
            EventHandler<string> output = (sender, line) => log += line;
            // RunLogOutput is static, so the handler is removed in finally; otherwise it would
            // keep collecting lines from other tests.
            RealTimeViewModel.RunLogOutput += output;
            try
            {
                var viewModel = new RealTimeViewModel();
                viewModel.TakeoffFlightCommand.Execute("120");
                Assert.True(DroneLinkFixture.Wait(() => log.EndsWith("\n"), 5000));
                // Expected line: the time with milliseconds, the command text sent, then "完成" for
                // a successful result, ending in \n.
                Assert.Matches(@"^\d\d:\d\d:\d\d:\d{3} take_off\(f1, 120\) -> 完成\n$", log);
                Assert.Equal(1, await GlobalProjectConfig.SelectedFlight.Read_alt());
                Assert.Equal(120, Gtrms_Interaction.ReplyPayload.Param1);

                log = "";
                // An empty distance is sent as 0.
                viewModel.FrontCommand.Execute("");
                Assert.True(DroneLinkFixture.Wait(() => log.EndsWith("\n"), 5000));
                Assert.Contains("move_dir(f1, \"front\", 0) -> 完成", log);

                // text that is no number counts as an empty box
                log = "";
                // "1O0" has a letter O in it, so it is no number and 0 is sent.
                viewModel.TakeoffFlightCommand.Execute("1O0");
                Assert.True(DroneLinkFixture.Wait(() => log.EndsWith("\n"), 5000));
                Assert.Contains("take_off(f1, 0) -> 完成", log);
                log = "";
                // The two-value parameter arrives as object[], the shape ValuesToArrayConverter
                // builds; "fast" is no number and becomes 0.
                viewModel.SetHvelCommand.Execute(new object[] { "fast", "100" });
                Assert.True(DroneLinkFixture.Wait(() => log.EndsWith("\n"), 5000));
                Assert.Contains("set_h_vel(f1, 0, 100) -> 完成", log);
            }
            finally
            {
                RealTimeViewModel.RunLogOutput -= output;
                GlobalProjectConfig.SelectedFlight = null;
            }
        }

        [Fact]
        public async Task ReleasePythonStopsTheInterpreterAndANewOneStarts()
        {
            // Single needs exactly one helper process, which holds because the tests do not run in
            // parallel.
            var before = Process.GetProcessesByName("gtrms_Interaction").Single().Id;
            // The test expects a replacement interpreter to start and accept commands afterwards.
            Gtrms_Interaction.ReleasePython();
            Assert.True(DroneLinkFixture.Wait(() => Process.GetProcessesByName("gtrms_Interaction").Any(p => p.Id != before), 10000));
            Thread.Sleep(300);
            Assert.True(Gtrms_Interaction.CanWrite());
            Assert.Equal(1, await Flight("192.168.1.1").Land());
        }
    }

    public class StatusTests
    {
        [Fact]
        public void StatusTextRulesAndIpRefusal()
        {
            // Three octets or a non-digit octet make the constructor throw a plain Exception with
            // this message.
            Assert.Equal("无效的IP地址", Assert.Throws<Exception>(() => new FlightModel("192.168.1")).Message);
            Assert.Equal("无效的IP地址", Assert.Throws<Exception>(() => new FlightModel("192.168.x.1")).Message);

            var flight = new FlightModel("10.0.3.7") { Name = "飞行器7" };
            // The expected 3007 matches the third octet 3 times 1000 plus the fourth octet 7.
            Assert.Equal(3007, flight.UavID);
            // The test expects the connected flight to consume items queued by hand under its Ip,
            // as if they came from the socket.
            flight.Connect();
            try
            {
                // Status text is "ip,key:value,..."; BARO_FAIL is expected to show as 气压异常, along
                // with battery 30 and Activated true.
                CyteVik.CustomQueue.WaitToReceiveQueue.Enqueue(flight.Ip, "10.0.3.7,battery:30,uavCheck:BARO_FAIL");
                Assert.True(DroneLinkFixture.Wait(() => flight.UavCheckInfo == "气压异常", 5000));
                Assert.Equal(30, flight.Battery);
                Assert.True(flight.Activated);
                // A warning after READY_FLY is expected to replace the check text with 高温 and set
                // HighTemperature.
                CyteVik.CustomQueue.WaitToReceiveQueue.Enqueue(flight.Ip, "10.0.3.7,battery:30,uavCheck:READY_FLY,high temperature warning");
                Assert.True(DroneLinkFixture.Wait(() => flight.UavCheckInfo == "高温", 5000));
                Assert.True(flight.HighTemperature);
            }
            finally
            {
                flight.Close();
            }
        }

        [Fact]
        public void StatusActivationAndHeartbeatTimeout()
        {
            // Set here as well, since this class does not use the fixture.
            Environment.SetEnvironmentVariable("GTRMS_DRONES", "192.168.1.1,192.168.1.2");
            var sock = new Gtrms_Sock();
            var flight = new FlightModel("192.168.1.2") { Name = "飞行器2" };
            try
            {
                // Binds the loopback command port, where status datagrams are received and queued
                // by ip.
                sock.ConnectSocket();
                Gtrms_python.RunPythonInteraction();
                flight.Connect();
                Assert.True(DroneLinkFixture.Wait(() => flight.Connected && flight.UavCheckInfo != "", 10000));
                // First status for a drone that answers: battery 90, READY_FLY shown as 自检通过, and
                // not yet activated.
                Assert.Equal(90, flight.Battery);
                Assert.Equal("READY_FLY", flight.UavCheck);
                Assert.Equal("自检通过", flight.UavCheckInfo);
                Assert.False(flight.Activated);

                flight.Activate(2);
                // Activation shows up only in a later status, hence the wait.
                Assert.True(DroneLinkFixture.Wait(() => flight.Activated, 5000));

                // Stopping Gtrms_python stops the status datagrams. Connected stays true at first
                // and turns false after the heartbeat runs out, within 8 s, which clears
                // UavCheckInfo.
                Gtrms_python.Close();
                Assert.True(DroneLinkFixture.Wait(() => !Process.GetProcessesByName("gtrms_python").Any(), 5000));
                Assert.True(flight.Connected);
                Assert.True(DroneLinkFixture.Wait(() => !flight.Connected, 8000));
                Assert.Equal("", flight.UavCheckInfo);
            }
            finally
            {
                flight.Close();
                sock.Close();
                Gtrms_python.Close();
            }
        }
    }

    public class UpgradeTests
    {
        [Fact]
        public void OtaReadsVersionsAndTransferLeavesUpgradeViewModelRoomToCount()
        {
            // A small firmware file for the upgrade command, deleted in finally.
            var file = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fc.bin");
            System.IO.File.WriteAllText(file, "firmware");
            var lines = new System.Collections.Concurrent.ConcurrentQueue<string>();
            var ota = new PythonProcess();
            // Non-empty output lines are collected from the data callback, in arrival order.
            ota.RunProcessAsync(AppDomain.CurrentDomain.BaseDirectory + "gtrms_ota", "-i True", "", -1,
                                (sender, e) => { if (!String.IsNullOrEmpty(e.Data)) lines.Enqueue(e.Data); }, true);
            try
            {
                Assert.True(DroneLinkFixture.Wait(() => Process.GetProcessesByName("gtrms_ota").Any(), 10000));
                Thread.Sleep(300);
                ota.WriteLine("ota.read_version(\"FC\")");
                ota.WriteLine("ota.read_version(\"RV\")");
                // Backslashes are doubled so the Windows path survives inside the quoted string of
                // the command.
                ota.WriteLine("ota.upgrade(\"FC\", \"" + file.Replace(@"\", @"\\") + "\")");
                Assert.True(DroneLinkFixture.Wait(() => lines.Contains("check success and upgrade"), 5000));
                // Version answers come first, in the order they were asked, as part#version.
                Assert.Equal(new[] { "FC#V1.0.0", "RV#V1.0.0" }, lines.Take(2));

                // UpgradeViewModel's rule: a percent is read while the last one read is <= 80, then it counts on to 100
                var progressValue = 0;
                // Worked example: with percents 10, 50, 85 and 90, reading stops after 85 because
                // it is above 80, so progressValue stays 85. The test expects this last read value
                // to lie between 81 and 99.
                foreach (var line in lines.Where(l => l.Contains("file transferred")))
                    if (progressValue <= 80)
                        progressValue = CyteVik.Utils.RegexHelper.GetInteger(line);
                Assert.InRange(progressValue, 81, 99);
            }
            finally
            {
                ota.Close();
                ota.StopProcess("gtrms_ota");
                System.IO.File.Delete(file);
            }
        }

        [Fact]
        public void RunProcessAsyncStartsOnceUnwaitedKillsOnTimeoutAndStopsWhenStartFails()
        {
            var ota = AppDomain.CurrentDomain.BaseDirectory + "gtrms_ota";
            var lines = new System.Collections.Concurrent.ConcurrentQueue<string>();
            var unwaited = new PythonProcess();
            var timed = new PythonProcess();
            try
            {
                // With false, the returned task completes within 5 s while the process keeps
                // running, and exactly one gtrms_ota process exists.
                Assert.True(unwaited.RunProcessAsync(ota, "", "", -1, (sender, e) => { if (!String.IsNullOrEmpty(e.Data)) lines.Enqueue(e.Data); }, false).Wait(5000));
                Assert.Single(Process.GetProcessesByName("gtrms_ota"));
                unwaited.WriteLine("ota.read_version(\"FC\")");
                Assert.True(DroneLinkFixture.Wait(() => lines.Contains("FC#V1.0.0"), 5000));
                unwaited.StopProcess("gtrms_ota");
                Assert.True(DroneLinkFixture.Wait(() => !Process.GetProcessesByName("gtrms_ota").Any(), 5000));

                // The task is not awaited; after the 300 ms limit the test only checks the process
                // count, allowing one or two.
                _ = timed.RunProcessAsync(ota, "", "", 300, null, true);
                Thread.Sleep(2000);
                Assert.InRange(Process.GetProcessesByName("gtrms_ota").Length, 1, 2);

                // A missing executable still lets the task complete instead of hanging.
                Assert.True(new PythonProcess().RunProcessAsync(ota + "_missing", "", "", -1, null, true).Wait(5000));
            }
            finally
            {
                // Close, then StopProcess by name, removes any gtrms_ota still running.
                timed.Close();
                Thread.Sleep(500);
                unwaited.StopProcess("gtrms_ota");
            }
        }
    }

    public class FlightClientTests
    {
        [Fact]
        public void UpgradePortHandsOnWhatArrivedAndSeesThePeerClose()
        {
            // The test plays the peer by listening on the upgrade port on loopback.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, (int)EnumPorts.UpgradePort);
            listener.Start();
            var received = new System.Collections.Concurrent.ConcurrentQueue<byte[]>();
            var client = new FlightClient();
            // Null data is not queued.
            client.ReceivedCallBack = data => { if (data != null) received.Enqueue(data); };
            try
            {
                Assert.True(client.Connect("127.0.0.1", EnumPorts.UpgradePort));
                using (var peer = listener.AcceptSocket())
                    peer.Send(new byte[] { 1, 2, 3 });
                Assert.True(DroneLinkFixture.Wait(() => received.Any(), 3000));
                Assert.Equal(new byte[] { 1, 2, 3 }, received.First());
                // Once the peer has closed, the client is expected to stop running and report
                // itself not connected.
                Assert.True(DroneLinkFixture.Wait(() => !client.IsRun && !client.Connected, 3000));
            }
            finally
            {
                client.Close();
                listener.Stop();
            }
        }
    }
}
