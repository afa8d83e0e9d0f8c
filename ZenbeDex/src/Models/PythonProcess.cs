/*
 * Starts an external program with a hidden window and redirected standard input, output and error.
 * Callers write lines to its input and receive its output through a supplied handler, while error
 * lines go to the log. RunProcessAsync either returns once the process starts or, with waitExit,
 * keeps restarting it on a background task after each exit or timeout until Close clears _isInit.
 * _myRunPro holds the latest instance, which WriteLine, WriteLineAsync and Close act on.
 */
using CyteVik.LogUtil;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ZenbeDex.Models
{
    public class PythonProcess
    {
        [DllImport("kernel32.dll")]
        private static extern bool GenerateConsoleCtrlEvent(int dwCtrlEvent, int dwProcessGroupId); //发送Ctrl+C信号

        [DllImport("kernel32.dll")]
        private static extern bool SetConsoleCtrlHandler(IntPtr handlerRoutine, bool add);

        [DllImport("kernel32.dll")]
        private static extern bool AttachConsole(int dwProcessId);

        private Process _myRunPro;
        private bool _isInit = false;

        public PythonProcess()
        {

        }

        /// <summary>
        /// Kills every process with that name, not only ones started here; failures on individual
        /// processes are ignored.
        /// </summary>
        public void StopProcess(string processname)
        {
            foreach (var process in Process.GetProcessesByName(processname))
            {
                try
                {
                    process.Kill();
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Clearing _isInit first stops the restart loop from launching another process after this
        /// one is killed. An InvalidOperationException, such as for a process with no running
        /// instance, is ignored.
        /// </summary>
        public void Close()
        {
            _isInit = false;
            try
            {
                if (_myRunPro != null && _myRunPro.HandleCount > 0 && _myRunPro.HasExited == false)
                {
                    _myRunPro.Kill();
                }
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Does nothing until a process has been created. AutoFlush, set at start, makes each line
        /// reach the child at once, and write errors are logged, not thrown.
        /// </summary>
        public void WriteLine(string line)
        {
            try
            {
                if (_myRunPro == null)
                    return;
                _myRunPro.StandardInput.WriteLine(line);
            }
            catch (Exception x)
            {
                LogHelper.LogError("_myRunPro | " + x.Message);
            }
        }

        public async Task WriteLineAsync(string line)
        {
            try
            {
                if (_myRunPro == null)
                    return;
                await _myRunPro.StandardInput.WriteLineAsync(line);
            }
            catch (Exception x)
            {
                LogHelper.LogError("_myRunPro | " + x.Message);
            }
        }

        /// <summary>
        /// With waitExit false, the task completes right after start and leaves the process
        /// running. Otherwise each pass waits up to timeoutms, kills an overrunning process,
        /// releases it in finally and starts a new one. For example, a child exiting after 2 s with
        /// timeoutms 5000 is restarted at once. Any exception is logged and ends the loop.
        /// </summary>
        public async Task RunProcessAsync(string exename, string arguments, string cmdline, int timeoutms, DataReceivedEventHandler receivedEventHandler, bool waitExit = true)
        {
            _isInit = true;
            await Task.Factory.StartNew(() =>
            {
                while (_isInit)
                {
                    try
                    {
                        _myRunPro = new Process();
                        _myRunPro.StartInfo.FileName = exename;
                        _myRunPro.StartInfo.Arguments = arguments;
                        _myRunPro.StartInfo.CreateNoWindow = true;//不显示窗口，如果要最小化窗口就得自己写了。
                        _myRunPro.StartInfo.UseShellExecute = false;
                        _myRunPro.StartInfo.RedirectStandardError = true;
                        _myRunPro.StartInfo.RedirectStandardInput = true;
                        _myRunPro.StartInfo.RedirectStandardOutput = true;
                        _myRunPro.ErrorDataReceived += MyRunPro_ErrorDataReceived;
                        if (!_myRunPro.Start())
                        {
                            throw new Exception("创建进程失败");
                        }
                        _myRunPro.StandardInput.AutoFlush = true;
                        if (receivedEventHandler != null)
                            _myRunPro.OutputDataReceived += receivedEventHandler;
                        // Asynchronous reads can only begin after Start; they raise
                        // OutputDataReceived and ErrorDataReceived once per line.
                        _myRunPro.BeginOutputReadLine();
                        _myRunPro.BeginErrorReadLine();
                        if (!waitExit)
                            break;
                        if (!_myRunPro.WaitForExit(timeoutms))
                            _myRunPro.Kill();
                    }
                    catch (Exception x)
                    {
                        LogHelper.LogError(x.ToString());
                        break;
                    }
                    finally
                    {
                        if (_myRunPro != null && waitExit)
                            _myRunPro.Close();
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }

        private void MyRunPro_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Null data marks the end of the error stream and is skipped, along with blank lines.
            if (string.IsNullOrEmpty(e.Data) == false)
            {
                LogHelper.LogError("_myRunPro | " + e.Data);
            }
        }
    }
}
