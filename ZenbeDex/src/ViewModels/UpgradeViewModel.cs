/*
 * Drives firmware upgrades by talking to an external gtrms_ota process. Commands are written to
 * its input, and its output lines, parsed in Cmd_OutputDataReceived, update the bound version,
 * progress and status properties. RunCmd sends one command at a time and blocks until the output
 * handler sets _writeEventSlim or the timeout passes. A background loop started by the constructor
 * polls the FC and RV versions while IsInit holds and no upgrade runs. UpgradeAsync clears
 * NoUpgrading to pause that loop, sends the upgrade command and reports the result, and Closed
 * ends the loop and closes the process.
 */
using ZenbeDex.Models;
using CyteVik.Utils;
using CyteVik.LogUtil;
using MaterialDesignThemes.Wpf;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Security.Cryptography;

namespace ZenbeDex.ViewModels
{
    /// <summary>
    /// The viewmodel for the firmware upgrade view
    /// </summary>
    public class UpgradeViewModel : ViewModelBase
    {
        /// <summary>
        /// Output lines of this process reach Cmd_OutputDataReceived, which is registered in the
        /// constructor.
        /// </summary>
        private PythonProcess _pythonProcess = new PythonProcess();
        /// <summary>
        /// Set while no command is waiting for a reply and starts set, so the first RunCmd does not
        /// treat the tool as busy; RunCmd resets it before writing, and the output handler sets it
        /// when a reply line arrives.
        /// </summary>
        private ManualResetEventSlim _writeEventSlim = new ManualResetEventSlim(true);
        /// <summary>
        /// Written by the output handler on a success line and read by UpgradeAsync after RunCmd
        /// returns, so it is cleared before each upgrade.
        /// </summary>
        private bool _upgradeSuccess;

        public ICommand UpgradeFCCommand
        {
            get
            {
                return new AnotherCommandImplementation((obj) => UpgradeFC(obj));
            }
        }
        public ICommand UpgradeRVCommand
        {
            get
            {
                return new AnotherCommandImplementation((obj) => UpgradeRV(obj));
            }
        }

        #region Public Members
        /// <summary>
        /// False while an upgrade runs; during that time the version poll loop skips its queries
        /// and UpgradeAsync refuses a second upgrade.
        /// </summary>
        private bool noUpgrading = true;
        public bool NoUpgrading
        {
            get
            {
                return noUpgrading;
            }
            set
            {
                SetProperty(ref noUpgrading, value, nameof(NoUpgrading));
            }
        }
        private string resultmsg = "升级固件:";

        public string Resultmsg
        {
            get
            {
                return resultmsg;
            }
            set
            {
                SetProperty(ref resultmsg, value, nameof(Resultmsg));
            }
        }
        private string caption = "升级固件:";

        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                SetProperty(ref caption, value, nameof(Caption));
            }
        }
        private string rv_version = "未连接";

        public string RV_version
        {
            get
            {
                return rv_version;
            }
            set
            {
                SetProperty(ref rv_version, value, nameof(RV_version));
            }
        }
        private string fc_version = "未连接";

        public string FC_version
        {
            get
            {
                return fc_version;
            }
            set
            {
                SetProperty(ref fc_version, value, nameof(FC_version));
            }
        }
        /// <summary>
        /// Both button flags stay false until the first version poll pass finishes.
        /// </summary>
        private bool fc_btnEna;

        public bool FC_btnEna
        {
            get
            {
                return fc_btnEna;
            }
            set
            {
                SetProperty(ref fc_btnEna, value, nameof(FC_btnEna));
            }
        }
        private bool rv_btnEna;

        public bool RV_btnEna
        {
            get
            {
                return rv_btnEna;
            }
            set
            {
                SetProperty(ref rv_btnEna, value, nameof(RV_btnEna));
            }
        }
        /// <summary>
        /// Loop condition of the version poller; Closed sets it false to stop polling.
        /// </summary>
        private bool isInit = true;

        public bool IsInit
        {
            get
            {
                return isInit;
            }
            set
            {
                SetProperty(ref isInit, value, nameof(IsInit));
            }
        }
        private Visibility pgVisibility = Visibility.Hidden;

        public Visibility PgVisibility
        {
            get
            {
                return pgVisibility;
            }
            set
            {
                SetProperty(ref pgVisibility, value, nameof(PgVisibility));
            }
        }


        /// <summary>
        /// Percent from 0 to 100. Transfer output sets it while it is at most 80, and UpgradeAsync
        /// steps it to 100 after a success reply.
        /// </summary>
        private int progressValue;

        public int ProgressValue
        {
            get { return progressValue; }
            set { SetProperty(ref progressValue, value, nameof(ProgressValue)); }
        }

        private string progressText = "";

        public string ProgressText
        {
            get { return progressText; }
            set { SetProperty(ref progressText, value, nameof(ProgressText)); }
        }
        private string attentionText = "升级前，请确保飞行器电量超过50%。\n" +
                                       "升级时，请不要关闭飞行器电源，以免数据传输异常，损坏固件导致飞行器无法使用！";

        public string AttentionText
        {
            get
            {
                return attentionText;
            }
            set
            {
                SetProperty(ref attentionText, value, nameof(AttentionText));
            }
        }


        #endregion

        #region Constructor
        public UpgradeViewModel()
        {
            // Stops any leftover gtrms_ota process before starting a fresh one from the
            // application directory, with its output routed to Cmd_OutputDataReceived.
            _pythonProcess.StopProcess("gtrms_ota");
            _pythonProcess.RunProcessAsync(AppDomain.CurrentDomain.BaseDirectory + "gtrms_ota",
                                           "-i True", "", -1, Cmd_OutputDataReceived, true);
            // Not awaited; the poll loop keeps running in the background until Closed.
            RequestVersionAsync();
        }

        public void Closed(object sender, RoutedEventArgs e)
        {
            // Clearing IsInit lets the poll loop exit after its current pass.
            IsInit = false;
            _pythonProcess.Close();
            if (DialogHost.IsDialogOpen("RootDialog"))
            {
                DialogHost.Close("RootDialog");
            }
        }

        /// <summary>
        /// Each line is matched against fixed markers in order, and the first match wins, so a
        /// version line that also contains "error" counts as a version. Connect and transfer lines
        /// return before logging, which keeps repeated progress lines out of the log.
        /// </summary>
        private void Cmd_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (String.IsNullOrEmpty(e.Data))
            {
                return;
            }
            if (e.Data.Contains("try to connect to"))
            {
                // The tool is still trying to reach the aircraft, so both versions are shown as
                // not connected.
                RV_version = "未连接";
                FC_version = "未连接";
                ProgressText = e.Data;
                return;
            }
            if (e.Data.Contains("file transferred"))
            {
                ProgressText = "transfer file";
                // Once the shown value exceeds 80, transfer lines no longer move the bar;
                // UpgradeAsync fills in the rest.
                if (ProgressValue <= 80)
                {
                    ProgressValue = RegexHelper.GetInteger(e.Data);
                }
                return;
            }
            LogHelper.LogInfo(string.Format("Gtrms_ota | {0}", e.Data));
            if (e.Data.Contains("RV#"))
            {
                // A version reply: carriage returns and the [TCP_receive] tag are stripped, then
                // the waiting RunCmd is released.
                RV_version = e.Data.Replace("\r", "").Replace("[TCP_receive]", "");
                _writeEventSlim.Set();
                return;
            }
            if (e.Data.Contains("FC#"))
            {
                FC_version = e.Data.Replace("\r", "").Replace("[TCP_receive]", "");
                _writeEventSlim.Set();
                return;
            }
            if (e.Data.Contains("check success and upgrade"))
            {
                // The flag is set before signalling, so UpgradeAsync sees it as soon as RunCmd
                // returns.
                _upgradeSuccess = true;
                ProgressText = e.Data;
				_writeEventSlim.Set();
                return;
            }
            if (e.Data.Contains("failed") || e.Data.Contains("error"))
            {
                // A failure also ends the wait early and leaves _upgradeSuccess false.
                ProgressText = e.Data;
				_writeEventSlim.Set();
                return;
            }
            if (e.Data.Contains("send") || e.Data.Contains("established"))
            {
                // Status-only lines update the text without releasing RunCmd.
                ProgressText = e.Data;
                return;
            }
        }

        /// <summary>
        /// Sends one command and blocks the calling thread until a reply line sets the event or
        /// timeout milliseconds pass; both callers run it on background tasks.
        /// </summary>
        private void RunCmd(string cmd, int timeout)
        {
            lock (_writeEventSlim) // 版本查询与升级依次执行
            {
                // If the event is still unset, an earlier command's wait was never released. The
                // process is then stopped and, after 500 ms, the event is set so this command can
                // proceed.
                if (!_writeEventSlim.Wait(0)) // 等待事件是否完成，并设置等待时间
                {
                    LogHelper.LogInfo("Gtrms_ota is busying");
                    _pythonProcess.StopProcess("gtrms_ota");
                    Task.Delay(500).Wait();
                    _writeEventSlim.Set();
                }
                _writeEventSlim.Reset();
                _pythonProcess.WriteLine(cmd);
                // On timeout the event is set anyway, so a missing reply does not make the next
                // call see the tool as busy. Callers read the outcome from the properties the
                // output handler set.
                if (!_writeEventSlim.Wait(timeout))  // 等待事件是否完成，并设置等待时间
                {
                    _writeEventSlim.Set();
                }
            }
        }

        /// <summary>
        /// Fire-and-forget from the constructor. After a 1 s delay, each pass queries FC and then
        /// RV, each waiting up to 5 s, then sleeps 1 s, so one pass takes from about 1 s to about
        /// 11 s.
        /// </summary>
        private async void RequestVersionAsync()
        {
            RV_btnEna = false;
            FC_btnEna = false;
            await Task.Delay(1000);
            await Task.Factory.StartNew(() =>
            {
                
                while (IsInit)
                {
                    if (NoUpgrading)
                    {
                        RunCmd("ota.read_version(\"FC\")", 5000);
                        RunCmd("ota.read_version(\"RV\")", 5000);

                        // The buttons are enabled after a pass whether or not a version reply
                        // arrived.
                        RV_btnEna = true;
                        FC_btnEna = true;
                    }
                    Thread.Sleep(1000);
                }
                return;
            }, TaskCreationOptions.LongRunning); // 长时间后台运行;

        }

        private async void UpgradeFC(object obj)
        {
            await UpgradeAsync("FC", ".bin");
        }

        private async void UpgradeRV(object obj)
        {
            await UpgradeAsync("RV", ".img");
        }

        /// <summary>
        /// pathtype selects both the Upgrade\&lt;pathtype&gt; folder and the target named in the
        /// ota.upgrade command; filesuffix is the extension the chosen file must have.
        /// </summary>
        private async Task UpgradeAsync(string pathtype, string filesuffix)
        {
            try
            {
                // Rejects a second request while one is running; the catch only guards showing
                // that message.
                if (!NoUpgrading)
                {
                    await ShowMessage("升级进行中!", "提示", IconTypes.Information, false, "OperationDialog");
                    return;
                }
            }
            catch (Exception)
            {
            }

            await Task.Factory.StartNew(async () =>
            {
                try
                {
                    // State is reset on the worker. NoUpgrading false pauses version polling until
                    // the finally block restores it.
                    ProgressValue = 0;
                    NoUpgrading = false;
                    PgVisibility = Visibility.Visible;
                    _upgradeSuccess = false;
                    // Only filePath[0] is used, and its extension must equal filesuffix exactly
                    // under ordinal comparison, e.g. "fw.bin" passes for FC but "fw.BIN" does not.
                    string[] filePath = Directory.GetFiles(System.AppDomain.CurrentDomain.BaseDirectory + "Upgrade\\" + pathtype + "\\"); // 升级文件夹
                    if (filePath.Length == 0 || Path.GetExtension(filePath[0]) != filesuffix)
                    {
                        await ShowMessage("未找到升级所需" + filesuffix + "文件!", "提示", IconTypes.Information, false, "OperationDialog");
                        return;
                    }

                    // Backslashes are doubled so the path survives as a quoted string in the
                    // command; the tool gets 40 s to print a success or failure line.
                    RunCmd("ota.upgrade(\"" + pathtype + "\", \"" + filePath[0].Replace(@"\", @"\\") + "\")", 40000);

                    if (_upgradeSuccess)
                    {
                        int timeout = 115000;
                        string msgbox = "升级完成!请重新连接飞行器wifi!";
                        if (pathtype == "FC")
                        {
                            msgbox = "升级完成!";
                            timeout = 45000;
                        }
                        // Spreads the remaining percent over timeout ms. For FC at 80, 45000 / 20
                        // = 2250 ms per step, about 45 s in all; Math.Max keeps the divisor at
                        // least 1 when the bar already reads 100 or more.
                        int sleepTime = timeout / Math.Max(1, 100 - ProgressValue);
                        while (ProgressValue < 100)
                        {
                            Thread.Sleep(sleepTime);
                            ProgressValue++;
                        }
                        await ShowMessage(msgbox, "提示", IconTypes.Information, false, "OperationDialog");
                        return;
                    }
                    else if (ProgressText.Contains("try to connect to"))
                    {
                        // ProgressText still holds the last connect attempt, so the tool never
                        // reached the aircraft.
                        await ShowMessage("飞行器未连接!", "提示", IconTypes.Information, false, "OperationDialog");
                        return;
                    }
                    else
                    {
                        await ShowMessage("升级失败!", "提示", IconTypes.Information, false, "OperationDialog");
                        return;
                    }
                }
                catch (Exception err)
                {
                    // Also reached when the Upgrade folder is missing, because Directory.GetFiles
                    // throws in that case.
                    LogHelper.LogInfo(string.Format("Gtrms_ota | {0}", err));
                    await ShowMessage(err.Message, "提示", IconTypes.Information, false, "OperationDialog");
                    return;
                }
                finally
                {
                    // Runs only after the awaited message task completes, so polling and new
                    // upgrades stay blocked while the result is on screen.
                    PgVisibility = Visibility.Hidden;
                    NoUpgrading = true;
                }

            }, TaskCreationOptions.LongRunning); // 长时间后台运行;
        }

        #endregion
    }
}
