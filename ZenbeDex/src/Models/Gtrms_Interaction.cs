/*
 * Runs one external interpreter process, gtrms_Interaction.exe in the application folder, and
 * drives it by writing a code line followed by an "EOF" line to its standard input.
 * RunPythonInteraction keeps the process alive in a restart loop. WriteLineAsync sends one command
 * at a time: it closes the static _writeEvent gate and blocks until the standard-output handler
 * sees a line naming that command and reports success, failure or timeout. Results come back
 * through the shared static fields _cmdResult, ReplyPayload and ResultObj. ReleasePython kills the
 * process so the loop starts a new one; Close also ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZenbeDex.Models
{
    public class Gtrms_Interaction
    {
        private static Process _cmdProcess;
        private static bool _isInit = false;

        /// <summary>
        /// Signalled means idle. WriteLineAsync resets it while a command is pending, and the
        /// output handler or a process restart sets it again.
        /// </summary>
        private static ManualResetEvent _writeEvent = new ManualResetEvent(true);
        /// <summary>
        /// Name of the pending command, used to match output lines; it is empty while idle, and
        /// then every line passes the match.
        /// </summary>
        private static string _curCmd = "";
        private static int _cmdResult = 0;
        /// <summary>
        /// Drones whose Flight variable has been defined in the current process; it is cleared
        /// whenever the process ends.
        /// </summary>
        private static List<FlightModel> _flights = new List<FlightModel>();
        public static ReplyPayload ReplyPayload = new ReplyPayload();
        public static object ResultObj = new object();

        private Gtrms_Interaction()
        {

        }

        /// <summary>
        /// Defines the drone's CodeName variable in the interpreter once per process, skipping
        /// drones equal by Ip and CodeName. This goes through the ungated WriteLine.
        /// </summary>
        public static void AddFlight(FlightModel flight)
        {
            if (!_flights.Contains(flight))
            {
                WriteLine(flight.CodeName + "=Flight(\"" + flight.Ip + "\")");
                _flights.Add(flight);
            }
        }


        public static bool CanWrite()
        {
            // A zero timeout makes this a non-blocking check that returns true only while no
            // awaited command is pending.
            return _writeEvent.WaitOne(0);
        }

        public static void ChangeWriteStatus(bool canWrite)
        {
            if (canWrite)
                _writeEvent.Set();
            else
                _writeEvent.Reset();
        }

        /// <summary>
        /// Writes without touching the gate and without waiting for output.
        /// </summary>
        public static void WriteLine(string pyCode)
        {
            _cmdProcess.StandardInput?.WriteLine(pyCode);

            _cmdProcess.StandardInput?.WriteLine("EOF");
        }

        /// <summary>
        /// Runs on a pool thread and returns -2 at once if another command is pending, so callers
        /// get no queueing.
        /// </summary>
        public async static Task<int> WriteLineAsync(string pyCode) => await Task.Factory.StartNew(() =>
        {
            if (!_writeEvent.WaitOne(0))
            {
                CyteVik.LogUtil.LogHelper.LogInfo("Gtrms_Interaction is busying");
                return -2;
            }
            try
            {
                // The command name is the text before the first "(", so "arm(f3, True)" gives
                // "arm". Text without "(" makes Substring throw, and the catch returns -2 before
                // the gate is closed.
                _curCmd = pyCode.Substring(0, pyCode.IndexOf("(")).Trim();
                if (_cmdProcess.StandardInput == null || !_cmdProcess.StandardInput.BaseStream.CanWrite)
                    return -2;
                // The reply holder and result are reset before the gate closes, so values from the
                // previous command cannot be read as this one's.
                ReplyPayload = new ReplyPayload();
                _cmdResult = 0;
                _writeEvent.Reset();
                _cmdProcess.StandardInput.WriteLine(pyCode);

                _cmdProcess.StandardInput.WriteLine("EOF");

                // Blocks until the output handler reports a result or the process ends; there is
                // no timeout on this side.
                _writeEvent.WaitOne();

                return _cmdResult;
            }
            catch (Exception ex)
            {
                CyteVik.LogUtil.LogHelper.LogError(ex.Message);
                return -2;
            }
            finally
            {
                _curCmd = "";
            }


        });


        /// <summary>
        /// Each pass starts the process and waits for it to exit, then starts again while _isInit
        /// holds. The loop stops for good only when the executable is missing or Close has run.
        /// </summary>
        public static void RunPythonInteraction()
        {
            _isInit = true;

            Task.Factory.StartNew(() =>
            {
                while (_isInit)
                {
                    try
                    {
                        string pyPath = AppDomain.CurrentDomain.BaseDirectory + @"gtrms_Interaction.exe";
                        if (!File.Exists(pyPath))
                        {
                            CyteVik.LogUtil.LogHelper.LogError("未能找到" + pyPath);
                            break;
                        }
                        _cmdProcess = new Process();

                        _cmdProcess.StartInfo = new ProcessStartInfo();

                        _cmdProcess.StartInfo.FileName = pyPath;

                        _cmdProcess.StartInfo.CreateNoWindow = true;

                        _cmdProcess.StartInfo.UseShellExecute = false;
                        //关键是下面 一个标准输入 一个错误输出
                        _cmdProcess.StartInfo.RedirectStandardInput = true;
                        _cmdProcess.StartInfo.RedirectStandardOutput = true;
                        _cmdProcess.StartInfo.RedirectStandardError = true;
                        _cmdProcess.StartInfo.Verb = "runas";
                        if (!_cmdProcess.Start())
                        {
                            // If the process did not start, the loop tries again immediately.
                            continue;
                        }

                        // AutoFlush sends each written line to the child without an explicit
                        // Flush.
                        _cmdProcess.StandardInput.AutoFlush = true;

                        _cmdProcess.ErrorDataReceived += _cmdProcess_ErrorDataReceived;

                        _cmdProcess.OutputDataReceived += _cmdProcess_OutputDataReceived;

                        _cmdProcess.BeginOutputReadLine();
                        _cmdProcess.BeginErrorReadLine();

                        // Blocks until the child exits. The finally then drops the defined flights
                        // and opens the gate, so a caller waiting in WriteLineAsync is released
                        // with whatever _cmdResult holds.
                        _cmdProcess.WaitForExit();
                    }
                    catch (Exception ex)
                    {
                        CyteVik.LogUtil.LogHelper.LogError(ex.ToString());
                    }
                    finally
                    {
                        if (_cmdProcess != null)
                            _cmdProcess.Close();
                        _flights.Clear();
                        _writeEvent.Set();
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Sorts each output line of the pending command into a result. "success" is checked before
        /// "failed", "invalid" and "timeout", so a line with both counts as success. A matching
        /// line with none of these words leaves the caller waiting.
        /// </summary>
        private static void _cmdProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(e.Data))
                    return;
                CyteVik.LogUtil.LogHelper.LogInfo("Gtrms_Interaction | " + e.Data);
                if (!e.Data.Contains(_curCmd))
                    return;
                if (e.Data.Contains("success"))
                {
                    if (e.Data.Contains("->"))
                    {

                        // The text after "->" holds the values. For read_band, "wifi band:2,
                        // channel:6" gives Param1 2 and Param2 6; other commands except
                        // identify_colors_cv expect a single integer.
                        var result = e.Data.Substring(e.Data.IndexOf("->") + 2);
                        switch (_curCmd)
                        {
                            case "read_band":
                                var arr = result.Split(',');
                                ReplyPayload.Param1 = int.Parse(arr[0].Replace("wifi band:", "").Trim());
                                ReplyPayload.Param2 = int.Parse(arr[1].Replace("channel:", "").Trim());
                                break;
                            case "identify_colors_cv":
                                ResultObj = result;
                                break;
                            default:
                                ReplyPayload.Param1 = int.Parse(result.Replace("->", "").Trim());
                                break;
                        }
                    }
                    _cmdResult = 1;
                    _writeEvent.Set();
                }
                else if (e.Data.Contains("failed") || e.Data.Contains("invalid"))
                {
                    _cmdResult = 0;
                    _writeEvent.Set();
                }
                else if (e.Data.Contains("timeout"))
                {
                    _cmdResult = -3;
                    _writeEvent.Set();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

                // A parse error counts as a failure. The gate is still opened, unless its handle
                // is closed, so the waiting caller is released.
                _cmdResult = 0;
                if (!_writeEvent.SafeWaitHandle.IsClosed && !_writeEvent.SafeWaitHandle.IsInvalid)
                {
                    _writeEvent.Set();
                }
            }

        }

        private static void _cmdProcess_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
                CyteVik.LogUtil.LogHelper.LogError("Gtrms_Interaction | " + e.Data);
        }

        /// <summary>
        /// Kills the interpreter and opens the gate. Because _isInit stays true, the restart loop
        /// starts a new process.
        /// </summary>
        public static void ReleasePython()
        {
            try
            {
                StopPython();

                ChangeWriteStatus(true);
            }
            catch (Exception ex)
            {
                CyteVik.LogUtil.LogHelper.LogError(ex.ToString());
            }
        }

        private static void StopPython()
        {
            _flights.Clear();
            // Kills every process with this name, not only the one this class started.
            var processes = Process.GetProcessesByName("gtrms_Interaction");
            foreach (var process in processes)
            {
                process.Kill();
            }
            CleanupTemp();
        }

        public static void Close()
        {
            try
            {
                // Cleared before the kill, so the restart loop exits instead of starting a new
                // process.
                _isInit = false;
                StopPython();
            }
            catch (Exception ex)
            {
                CyteVik.LogUtil.LogHelper.LogError(ex.ToString());
            }
        }

        private static void CleanupTemp()
        {
            try
            {
                // Deletes every folder in the user's temp directory whose name starts with "_MEI";
                // any error is ignored.
                var dirLIst = Directory.GetDirectories(Path.GetTempPath()).Where(dir => dir.Substring(dir.LastIndexOf("\\") + 1).StartsWith("_MEI")).ToList();
                foreach (var dir in dirLIst)
                {
                    Directory.Delete(dir, true);
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
