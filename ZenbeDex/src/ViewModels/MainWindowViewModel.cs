/*
 * Main-window view model for a block-programming and flight-control app: it holds the current
 * project and its flight list, and binds UI commands to project file operations, flight
 * add/edit/remove, mission execute/stop, device upgrade and network settings. Two endless
 * background loops start in Init: one copies Python generated from the block editor into
 * PythonCode every 500 ms, the other offers activation of flights once per second. Most commands
 * first check GlobalProjectConfig.MissionState and refuse to run while a mission is executing.
 * Run-log text from other view models arrives through RunLogOutput and is split into fixed-width
 * lines, and RunLog shows a window of RunLogPageLines of them starting at RunLogSkipLines.
 */
using ZenbeDex.Models;
using ZenbeDex.Views;
using ZenbeDex.Views.Controls;
using CyteVik.LogUtil;
using CyteVik.Utils;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Navigation;

namespace ZenbeDex.ViewModels
{
    public class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Filled by the UpdateCode loop from the block editor; Execute splits it on '\n' to check
        /// the start/end blocks before running.
        /// </summary>
        private string pythonCode = "";
        public string PythonCode
        {
            get => pythonCode; set
            {
                SetProperty(ref pythonCode, value);
            }
        }
        /// <summary>
        /// Set to false while Stop runs and set back to true in its finally block.
        /// </summary>
        private bool stopEnable = true;
        public bool StopEnable
        {
            get { return stopEnable; }
            set
            {
                SetProperty(ref stopEnable, value);
            }
        }
        /// <summary>
        /// Set to false while ForceStop runs and set back to true in its finally block.
        /// </summary>
        private bool forceStopEnable = true;

        public bool ForceStopEnable
        {
            get { return forceStopEnable; }
            set
            {
                SetProperty(ref forceStopEnable, value);
            }
        }

        /// <summary>
        /// Built in the constructor with two entries; index 0 is the programming page and index 1
        /// the real-time debug page, and SelectedMode compares against index 0.
        /// </summary>
        public ObservableCollection<ModeItem> ModeItems { get; }

        private ModeItem selectedMode;
        public ModeItem SelectedMode
        {
            get { return selectedMode; }
            set
            {
                SetProperty(ref selectedMode, value);
                // The project panel is shown only when the first mode is selected and the project
                // has a path. The constructor sets the mode before Init creates any project, so at
                // that point Project is null and the panel starts collapsed.
                if (SelectedMode == ModeItems[0])
                    if (!string.IsNullOrEmpty(Project?.ProjectPath))
                        ProjectVisib = Visibility.Visible;
                    else
                        ProjectVisib = Visibility.Collapsed;
                else
                    ProjectVisib = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// 0 while editing and 1 during a run or in debug mode; NavigateTo, Execute and RunStoped
        /// switch it.
        /// </summary>
        private int selectedTab;
        public int SelectedTab
        {
            get { return selectedTab; }
            set
            {
                SetProperty(ref selectedTab, value);
            }
        }
        /// <summary>
        /// Replaced, never edited in place, by the new/open/save-as commands; Init starts it as a
        /// temporary project.
        /// </summary>
        private GlobalProjectConfig project;
        public GlobalProjectConfig Project
        {
            get => project;
            set
            {
                SetProperty(ref project, value);
            }
        }
        /// <summary>
        /// Closing sets this to false and CloseWindow to true.
        /// </summary>
        private bool? dialogResult;
        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                SetProperty(ref dialogResult, value);
            }
        }

        /// <summary>
        /// Only the visible page of the log: the RunLogSkipLines setter and RunLogOutput rebuild it
        /// from RunLogs.
        /// </summary>
        private string runLog = string.Empty;
        public string RunLog
        {
            get => runLog; set
            {
                SetProperty(ref runLog, value);
            }
        }

        //运行日志
        List<string> runLogs = new List<string>();
        /// <summary>
        /// A plain List, so adding lines raises no change notification; views only see a change
        /// when RunLog is reassigned.
        /// </summary>
        public List<string> RunLogs
        {
            get => runLogs; set
            {
                SetProperty(ref runLogs, value);
            }
        }
        //日志显示行数
        int runLogPageLines = 15;
        /// <summary>
        /// RunLogBlock_SizeChanged recomputes this from the log panel height; changing it does not
        /// rebuild RunLog until the skip value is set again.
        /// </summary>
        public int RunLogPageLines
        {
            get => runLogPageLines; set => SetProperty(ref runLogPageLines, value);
        }

        int runLogSkipLines = 0;
        public int RunLogSkipLines
        {
            get => runLogSkipLines;
            set
            {
                RunLog = string.Concat(RunLogs.Skip(value).Take(RunLogPageLines));
                SetProperty(ref runLogSkipLines, value);
            }
        }
        /// <summary>
        /// RunLogOutput cuts incoming text into pieces of this many characters, each stored as one
        /// log line.
        /// </summary>
        private const int LINE_CHARS_COUNT = 46;

        private double runLogThumbHeight;
        public double RunLogThumbHeight { get => runLogThumbHeight; set => SetProperty(ref runLogThumbHeight, value); }

        private Visibility projectVisib = Visibility.Collapsed;

        public Visibility ProjectVisib { get => projectVisib; set => SetProperty(ref projectVisib, value); }

        private string assemblyVersion;

        public string AssemblyVersion { get => assemblyVersion; set => SetProperty(ref assemblyVersion, value); }

        /// <summary>
        /// Each command property is expression-bodied, so every read creates a new command object
        /// wrapping the handler.
        /// </summary>
        public ICommand AddFlightCommand => new AnotherCommandImplementation(AddFlight);

        public ICommand RemoveFlightCommand => new AnotherCommandImplementation(RemoveFlight);

        public ICommand EditFlightCommand => new AnotherCommandImplementation(EditFlight);

        public ICommand ExecuteCommand => new AnotherCommandImplementation(Execute);
        public ICommand SaveProjectCommand => new AnotherCommandImplementation(SaveProject);

        public ICommand SaveProjectAsCommand => new AnotherCommandImplementation(SaveProjectAs);

        public ICommand NewProjectCommand => new AnotherCommandImplementation(NewProject);

        public ICommand OpenProjectCommand => new AnotherCommandImplementation(OpenProject);
        public ICommand ForceStopCommand => new AnotherCommandImplementation(ForceStop);

        public ICommand StopCommand => new AnotherCommandImplementation(Stop);

        public ICommand UpgradeCommand => new AnotherCommandImplementation(Upgrade);

        public ICommand CloseWindowCommand => new AnotherCommandImplementation(CloseWindow);

        public ICommand OpenAlbumCommand => new AnotherCommandImplementation(OpenAlbum);

        public ICommand RunLogPrevPageCommand => new AnotherCommandImplementation(RunLogPrevPage);

        public ICommand RunLogNextPageCommand => new AnotherCommandImplementation(RunLogNextPage);

        public ICommand RunLogCopyCommand => new AnotherCommandImplementation(RunLogCopy);

        public ICommand WifiSettingsCommand => new AnotherCommandImplementation(WifiSettings);

        /// <summary>
        /// True while the upgrade dialog is open; CheckActivation, Execute and Closing all refuse
        /// to act while it is set.
        /// </summary>
        private bool _DeviceUpgrading = false;
        private Gtrms_Sock _gtrms_sock = new Gtrms_Sock();
        /// <summary>
        /// Any exception during setup is logged and swallowed, so the window still opens with
        /// whatever was set before the failure.
        /// </summary>
        public MainWindowViewModel()
        {
            try
            {
                LogHelper.CleanUPLogFiles();
                // Working folder next to the executable; CreateDirectory does nothing if it
                // already exists.
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "tempPy");
                var ver = Assembly.GetExecutingAssembly().GetName().Version;
                string revise = ver.Revision == 0 ? "" : "." + ver.Revision.ToString();
                AssemblyVersion = $"V{ver.Major}.{ver.Minor}.{ver.Build}{revise}";
                ModeItems = new ObservableCollection<ModeItem>
                {
                    new ModeItem(){Name="编程模式",Link="/Views/WebPage.xaml" },
                    new ModeItem(){Name="调试模式",Link="/Views/RealTimePage.xaml" }
                };
                // Goes through the setter, so ProjectVisib is computed here as well.
                SelectedMode = ModeItems[0];
                Init();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.Message, ex);
            }
        }
        /// <summary>
        /// Starts the two background loops, creates a temporary project, subscribes to run-log and
        /// stop events on the other view models, and resets the three connections by closing each
        /// one before starting it again.
        /// </summary>
        private void Init()
        {
            try
            {
                LogHelper.LogInfo("Init");
                UpdateCode();
                CheckActivationTask();
                Project = GlobalProjectConfig.NewTempProject();
                // These are static events, so the handlers stay attached for the process lifetime;
                // calling Init again would attach them twice and each log line would be added
                // twice.
                RealTimeViewModel.RunLogOutput += RunLogOutput;
                BlocklyFunctionsViewModel.RunLogOutput += RunLogOutput;
                BlocklyFunctionsViewModel.Stoped += RunStoped;
                _gtrms_sock.Close();
                Gtrms_Interaction.Close();
                Gtrms_python.Close();
                _gtrms_sock.ConnectSocket();
                Gtrms_Interaction.RunPythonInteraction();
                Gtrms_python.RunPythonInteraction();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.ToString());
            }

        }
        /// <summary>
        /// Runs CheckActivation, then waits one second, with no exit condition or cancellation, so
        /// the loop lasts as long as the process.
        /// </summary>
        private void CheckActivationTask()
        {
            Task.Factory.StartNew(async () =>
            {
                while (true)
                {
                    await CheckActivation();
                    await Task.Delay(1000);
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Offers activation only when nothing else is in progress: a project exists, no mission is
        /// running, no upgrade is under way and no dialog is open on RootDialog. Any exception is
        /// swallowed so the polling loop keeps going.
        /// </summary>
        private async Task CheckActivation()
        {
            try
            {
                if (Project != null && GlobalProjectConfig.MissionState != MissionState.Executing && !_DeviceUpgrading && !DialogHost.IsDialogOpen("RootDialog"))
                {
                    // Candidates are flights not yet activated whose UavCheck is non-empty and
                    // does not contain "INITALIZING". The query is lazy, so ToList below evaluates
                    // it again after the dialog closes and only acts on flights that still match.
                    var flights = Project.FlightItems.Where(flight => !flight.Activated && !string.IsNullOrEmpty(flight.UavCheck) && !flight.UavCheck.Contains("INITALIZING"));
                    if (flights.Any())
                    {
                        // The message has no cancel button; the result is cast to bool, so a null
                        // dialog result throws and is swallowed by the catch.
                        if ((bool)await ShowMessage("欢迎使用小鸟飞飞F650，请点击确认，开启飞行之旅！", "提示", IconTypes.Information, false, "RootDialog"))
                        {
                            flights.ToList().ForEach(flight =>
                            {
                                flight.Activate(2);
                            });
                            //执行后先等待2秒钟, 让飞机重启一下
                            await Task.Delay(2000);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Navigates the frame to the page in the ModeItem's Link, passing the item as navigation
        /// state, and clears the run log. For the real-time page it selects tab 1 and registers
        /// every project flight with Gtrms_Interaction; otherwise it selects tab 0. A non-ModeItem
        /// argument causes a NullReferenceException, which is logged.
        /// </summary>
        public void NavigateTo(Frame frame, object item)
        {
            try
            {
                var modeItem = item as ModeItem;
                frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
                frame.NavigationService.Navigate(new Uri(modeItem.Link, UriKind.RelativeOrAbsolute), item); //视图跳转
                RunLogClear();
                if (modeItem.Link == "/Views/RealTimePage.xaml")
                {
                    SelectedTab = 1;
                    if (Project != null)
                        foreach (var flight in Project.FlightItems)
                        {
                            Gtrms_Interaction.AddFlight(flight);
                        }
                }
                else
                {
                    SelectedTab = 0;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.Message, ex);
            }
        }

        /// <summary>
        /// Shared by LightFlight and Execute: a new find cancels the previous one, and starting a
        /// mission cancels any find still running.
        /// </summary>
        CancellationTokenSource _cancellFind;
        /// <summary>
        /// 点亮飞机
        /// </summary>
        public async void LightFlight()
        {
            if (GlobalProjectConfig.SelectedFlight == null)
            {
                return;
            }
            LogHelper.LogInfo($"LightFlightCommand");

            _cancellFind?.Cancel();
            _cancellFind = new CancellationTokenSource();
            // Cancelling the old source before creating the new one means only the newest Find
            // call keeps a live token.
            await GlobalProjectConfig.SelectedFlight.Find(_cancellFind.Token);
        }

        /// <summary>
        /// Refuses to run during a mission or without a named project, then asks for an IP in a
        /// dialog. An empty, malformed or duplicate IP shows an error and reopens this same dialog
        /// through IpExceptionHandle, so the user is prompted until they give a valid IP or cancel.
        /// </summary>
        private async void AddFlight(object obj)
        {
            try
            {
                if (GlobalProjectConfig.MissionState == MissionState.Executing)
                {
                    await ShowMessage("任务执行中", "提示", IconTypes.Information, false, "RootDialog");
                    return;
                }
                if (Project == null || string.IsNullOrEmpty(Project.ProjectName))
                {
                    await ShowMessage("请先新建或打开一个项目！", "提示", IconTypes.Information, false, "RootDialog");
                    return;
                }
                LogHelper.LogInfo($"AddFlightCommand");

                var view = new AddFlightDialog
                {
                    DataContext = new AddFlightDialogViewModel()
                    {
                        Caption = "添加飞行器",
                        IconType = IconTypes.AddFlight
                    }
                };
                var result = await DialogHost.Show(view, "RootDialog");
                // A cancelled dialog returns false; a null result would fail the cast and be
                // logged by the catch.
                if (!(bool)result)
                {
                    return;
                }

                var ip = (view.DataContext as AddFlightDialogViewModel).IP;
                if (string.IsNullOrEmpty(ip))
                {
                    IpExceptionHandle(obj, "IP地址不能为空!", AddFlight);
                    return;
                }

                if (!RegexHelper.IsIpAddress(ip))
                {
                    IpExceptionHandle(obj, "无效的IP地址!", AddFlight);
                    return;
                }

                if (!Project.FlightItems.Any(flight => flight.Ip == ip))
                {
                    var name = "飞行器" + ip.Split('.').Last();
                    Project.FlightItems.Add(
                        new FlightModel(ip)
                        {
                            Name = name
                        }
                    );
                }
                else
                {
                    IpExceptionHandle(obj, "IP地址已存在!", AddFlight);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.ToString());
            }

        }

        /// <summary>
        /// async void, so the caller returns at once while the error dialog is open. After it
        /// closes, the same handler is called again with the original argument, which shows the
        /// input dialog again.
        /// </summary>
        private async void IpExceptionHandle(object obj, string message, Action<object> caller)
        {
            await ShowMessage(message, "提示", IconTypes.Error, false, "RootDialog");
            caller.Invoke(obj);
        }

        /// <summary>
        /// Works like AddFlight but starts from the selected flight's IP. The duplicate check skips
        /// the selected flight itself, so keeping the same IP passes. On success the selected
        /// flight is removed and a new FlightModel built only from the IP and a derived name is
        /// added at the end of the collection.
        /// </summary>
        private async void EditFlight(object obj)
        {
            try
            {
                if (GlobalProjectConfig.SelectedFlight == null)
                {
                    return;
                }
                if (GlobalProjectConfig.MissionState == MissionState.Executing)
                {
                    await ShowMessage("任务执行中", "提示", IconTypes.Information, false, "RootDialog");
                    return;
                }
                LogHelper.LogInfo($"EditFlightCommand");

                var view = new AddFlightDialog
                {
                    DataContext = new AddFlightDialogViewModel()
                    {
                        Caption = "修改飞行器",
                        IP = GlobalProjectConfig.SelectedFlight.Ip,
                        ConfirmText = "修改",
                        IconType = IconTypes.EditFlight
                    }
                };
                var result = await DialogHost.Show(view, "RootDialog");
                if (!(bool)result)
                {
                    return;
                }

                var ip = (view.DataContext as AddFlightDialogViewModel).IP;
                if (string.IsNullOrEmpty(ip))
                {
                    IpExceptionHandle(obj, "IP地址不能为空!", EditFlight);
                    return;
                }

                if (!RegexHelper.IsIpAddress(ip))
                {
                    IpExceptionHandle(obj, "无效的IP地址!", EditFlight);
                    return;
                }

                if (!Project.FlightItems.Any(flight => flight.Ip == ip && flight != GlobalProjectConfig.SelectedFlight))
                {
                    Project.FlightItems.Remove(GlobalProjectConfig.SelectedFlight);
                    Project.FlightItems.Add(new FlightModel(ip) { Name = "飞行器" + ip.Split('.').Last() });
                }
                else
                {
                    IpExceptionHandle(obj, "IP地址已存在!", EditFlight);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// Asks for confirmation with a cancel option and then removes the selected flight. Any
        /// exception is swallowed without logging.
        /// </summary>
        private async void RemoveFlight(object obj)
        {
            try
            {
                if (GlobalProjectConfig.SelectedFlight == null)
                {
                    return;
                }
                if (GlobalProjectConfig.MissionState == MissionState.Executing)
                {
                    await ShowMessage("任务执行中", "提示", IconTypes.Information, false, "RootDialog");
                    return;
                }
                LogHelper.LogInfo($"RemoveFlightCommand");
                if (!(bool)await ShowMessage("是否要删除选中飞行器？", "询问", IconTypes.RemoveFlight, true, "RootDialog"))
                {
                    return;
                }
                Project.FlightItems.Remove(GlobalProjectConfig.SelectedFlight);
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// If a named project is open, the user must confirm, and it is saved before the file
        /// dialog appears. The old project is closed only after a file name is chosen, then a new
        /// project is created at that path and the panel is shown.
        /// </summary>
        private async void NewProject(object obj)
        {
            try
            {
                if (GlobalProjectConfig.MissionState == MissionState.Executing)
                {
                    await ShowMessage("任务执行中", "提示", IconTypes.Information, false, "RootDialog");
                    return;
                }
                if (Project != null && !string.IsNullOrEmpty(Project.ProjectName))
                {
                    if (!(bool)await ShowMessage("是否保存并关闭当前项目，新建其他项目？", "询问", IconTypes.Question, true, "RootDialog"))
                    {
                        return;
                    }
                    Project.SaveProject();
                }
                LogHelper.LogInfo($"NewProjectCommand");
                ProjectVisib = Visibility.Collapsed;
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Title = "新建",
                    Filter = "Fii文件|*.torrodor",
                    AddExtension = true,
                    RestoreDirectory = true
                };
                var result = saveFileDialog.ShowDialog();
                // ShowDialog returns a nullable bool; only an explicit false stops here. At this
                // point ProjectVisib is already collapsed and the old project is still current.
                if (result == false)
                {
                    return;
                }

                Project?.CloseProject();
                Project = GlobalProjectConfig.NewProject(saveFileDialog.FileName);
                ProjectVisib = Visibility.Visible;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.ToString());
            }

        }


        /// <summary>
        /// Saves in place after the usual mission and project checks and confirms with a message;
        /// errors are logged but not shown.
        /// </summary>
        private async void SaveProject(object obj)
        {
            try
            {
                if (GlobalProjectConfig.MissionState == MissionState.Executing)
                {
                    await ShowMessage("任务执行中", "提示", IconTypes.Information, false, "RootDialog");
                    return;
                }
                if (Project == null || string.IsNullOrEmpty(Project.ProjectName))
                {
                    await ShowMessage("请先新建或打开一个项目！", "提示", IconTypes.Information, false, "RootDialog");
                    return;
                }
                LogHelper.LogInfo($"SaveProjectCommand");
                Project.SaveProject();
                await ShowMessage("保存成功！", "提示", IconTypes.Information, false, "RootDialog");
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.ToString());
            }

        }

        /// <summary>
        /// The file dialog picks the target path. Project is then set to the object returned by
        /// SaveProjectAs, so later saves write to the new location.
        /// </summary>
        private async void SaveProjectAs(object obj)
        {
            try
            {
                if (GlobalProjectConfig.MissionState == MissionState.Executing)
                {
                    await ShowMessage("任务执行中", "提示", IconTypes.Information, false, "RootDialog");
                    return;
                }
                if (Project == null || string.IsNullOrEmpty(Project.ProjectName))
                {
                    await ShowMessage("请先新建或打开一个项目！", "提示", IconTypes.Information, false, "RootDialog");
                    return;
                }
                LogHelper.LogInfo($"SaveProjectAsCommand");
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Title = "另存为";
                saveFileDialog.Filter = "Fii文件|*.torrodor";
                saveFileDialog.RestoreDirectory = true;
                var result = saveFileDialog.ShowDialog();
                if (result == false)
                {
                    return;
                }

                Project = Project.SaveProjectAs(saveFileDialog.FileName);
                await ShowMessage("保存成功！", "提示", IconTypes.Information, false, "RootDialog");
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// Same save-and-confirm flow as NewProject, but it opens an existing file. After loading,
        /// the blocks are loaded from the folder that contains the project file.
        /// </summary>
        private async void OpenProject(object obj)
        {
            try
            {
                if (GlobalProjectConfig.MissionState == MissionState.Executing)
                {
                    await ShowMessage("任务执行中", "提示", IconTypes.Information, false, "RootDialog");
                    return;
                }
                if (Project != null && !string.IsNullOrEmpty(Project.ProjectName))
                {
                    if (!(bool)await ShowMessage("是否保存并关闭当前项目，打开其他项目？", "询问", IconTypes.Question, true, "RootDialog"))
                    {
                        return;
                    }
                    Project.SaveProject();
                }
                LogHelper.LogInfo($"OpenProjectCommand");
                ProjectVisib = Visibility.Collapsed;
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    AddExtension = true,
                    RestoreDirectory = true,
                    Title = "打开",
                    Filter = "Fii文件|*.torrodor"
                };
                var result = openFileDialog.ShowDialog();
                if (result == false)
                {
                    return;
                }

                Project?.CloseProject();
                
                Project = GlobalProjectConfig.OpenProject(openFileDialog.FileName);
                GlobalProjectConfig.OpenBlocks(Path.GetDirectoryName(openFileDialog.FileName));
                ProjectVisib = Visibility.Visible;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.ToString());
            }

        }

        /// <summary>
        /// Window-closing handler. e.Cancel is set before the first await because an async void
        /// handler returns to the caller at that point, and a cancel set later would come too late
        /// to keep the window open. The connections are closed only when closing is allowed.
        /// </summary>
        public async void Closing(object sender, CancelEventArgs e)
        {
            try
            {
                DialogResult = false;
                if (GlobalProjectConfig.MissionState == MissionState.Executing)
                {
                    e.Cancel = true;
                    await ShowMessage("任务执行中,请不要关闭软件!", "提示", IconTypes.Information, false, "RootDialog");
                    return;
                }
                if (_DeviceUpgrading)
                {
                    e.Cancel = true;
                    // Uses the OperationDialog host because RootDialog is held by the upgrade
                    // dialog for as long as _DeviceUpgrading is true.
                    await ShowMessage("设备升级中,请不要关闭软件!", "提示", IconTypes.Information, false, "OperationDialog");
                    return;
                }
                LogHelper.LogInfo("Closing");
                _gtrms_sock.Close();
                Gtrms_Interaction.Close();
                Gtrms_python.Close();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Only sets DialogResult to true; Closing sets it back to false when the window starts to
        /// close.
        /// </summary>
        private void CloseWindow(object obj)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Every 500 ms, when no mission is running, reads the Python generated by the web page's
        /// blocks. If no code has been captured yet, the blocks produce code and the project has no
        /// name, the blocks are cleared and the user is told to create or open a project, so blocks
        /// cannot be built before a project exists. Otherwise PythonCode is updated. Errors are
        /// logged and the loop goes on.
        /// </summary>
        public void UpdateCode()
        {
            Task.Factory.StartNew(async () =>
            {
                while (true)
                {
                    try
                    {
                        if (GlobalProjectConfig.MissionState != MissionState.Executing)
                        {
                            var code = await WebPage.BlocksToPython();
                            // Once PythonCode is non-empty this branch is never taken again, so
                            // later edits are always copied even without a project name.
                            if (string.IsNullOrEmpty(PythonCode) && !string.IsNullOrEmpty(code) && string.IsNullOrEmpty(Project?.ProjectName))
                            {
                                WebPage.ClearBlocks();
                                await ShowMessage("请先新建或打开一个项目！", "提示", IconTypes.Information, false, "RootDialog");
                            }
                            else
                            {
                                PythonCode = code;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogError(ex.Message, ex);
                    }
                    Thread.Sleep(500);
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Stops the running project, lands each flight, and then releases the Python side. The
        /// finally block runs even on the early return inside try, so a timestamped line such as
        /// "14:03:07:125 Stop" is always added to the log.
        /// </summary>
        private void Stop(object obj)
        {
            try
            {
                if (Project == null || Project.FlightItems == null)
                {
                    return;
                }
                LogHelper.LogInfo("StopCommand");
                StopEnable = false;
                //工程停止
                BlocklyFunctionsViewModel.StopProject();
                //工程里所有飞机得停
                foreach (var flight in Project.FlightItems)
                {
                    flight.Land(false); //降落
                }
                //任务执行的进程和线程发送关闭
                Gtrms_Interaction.ReleasePython();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.ToString());
            }
            finally
            {
                StopEnable = true;
                RunLogOutput(null, DateTime.Now.ToString("HH:mm:ss:fff") + " Stop\n");
            }
        }

        /// <summary>
        /// While the upgrade dialog is open, _DeviceUpgrading blocks activation prompts, execution
        /// and window closing. The flag is cleared after the dialog returns.
        /// </summary>
        private async void Upgrade(object obj)
        {
            try
            {
                if (GlobalProjectConfig.MissionState == MissionState.Executing)
                {
                    await ShowMessage("任务执行中,无法进行升级操作", "提示", IconTypes.Information, false, "RootDialog");
                    return;
                }
                LogHelper.LogInfo($"UpgradeCommand");
                _DeviceUpgrading = true;
                var upgradeViewModel = new UpgradeViewModel();
                var view = new UpgradeDialog
                {
                    DataContext = upgradeViewModel
                };
                await DialogHost.Show(view, "RootDialog");
                _DeviceUpgrading = false;
            }
            catch(Exception ex)
            {
                LogHelper.LogError(ex.Message ?? ""); 
            }
            

        }

        /// <summary>
        /// Creates the Images folder next to the executable if it is missing and opens it in
        /// Explorer. A failure to start is logged and shown to the user.
        /// </summary>
        private async void OpenAlbum(object obj)
        {
            try
            {
                var path = AppDomain.CurrentDomain.BaseDirectory + "Images";
                Directory.CreateDirectory(path);
                ProcessStartInfo processStartInfo = new ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = path,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    Verb = "runas"
                };
                Process process = new Process
                {
                    StartInfo = processStartInfo
                };
                if (!process.Start())
                {
                    throw new Exception("创建进程失败");
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.Message ?? "");
                await ShowMessage(ex.Message, "提示", IconTypes.Error, false, "RootDialog");
            }
        }
        /// <summary>
        /// Same sequence as Stop, but calls Force_disarm on each flight instead of landing it. The
        /// finally block always restores ForceStopEnable and logs a "ForceStop" line.
        /// </summary>
        public void ForceStop(object obj)
        {
            try
            {
                if (Project == null || Project.FlightItems == null)
                {
                    return;
                }
                LogHelper.LogInfo("ForceStopCommand");
                ForceStopEnable = false;
                BlocklyFunctionsViewModel.StopProject();
                foreach (FlightModel flight in Project.FlightItems)
                {
                    flight.Force_disarm(false);
                }
                //任务执行的进程和线程发送关闭
                Gtrms_Interaction.ReleasePython();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.ToString());
            }
            finally
            {
                ForceStopEnable = true;

                RunLogOutput(null, DateTime.Now.ToString("HH:mm:ss:fff") + " ForceStop\n");
            }
        }

        /// <summary>
        /// Checks run in order and each failure is thrown as an exception whose message is shown:
        /// no upgrade under way, exactly one line containing "start()" and exactly one containing
        /// "end()", and, if any line contains "flip(", no connected flight at 35% battery or below
        /// (35 blocks, 36 passes). It then runs CheckActivation, which may show its dialog and wait
        /// 2 s. Any connected flight whose UavCheck lacks "READY_FLY" also blocks the run. Only
        /// then are finds cancelled, the project saved, the log cleared, tab 1 selected and
        /// execution started.
        /// </summary>
        private async void Execute(object obj)
        {
            try
            {
                if (Project.FlightItems == null)
                    return;
                if (_DeviceUpgrading == true)
                {
                    throw new Exception("设备升级中...");
                }
                if (GlobalProjectConfig.MissionState == MissionState.Executing)
                    return;
                if (Project == null || string.IsNullOrEmpty(Project.ProjectName))
                    return;
                LogHelper.LogInfo("ExecuteCommand");
                // 命令重组
                string[] software_code = PythonCode.Split('\n');
                // Counts lines, not calls, so two start() calls on one line would count as one.
                if (software_code.Where(code => code.Contains("start()")).Count() != 1)
                {
                    throw new Exception("程序必须有且仅有1个\"开始\"控件");
                }
                if (software_code.Where(code => code.Contains("end()")).Count() != 1)
                {
                    throw new Exception("程序必须有且仅有1个\"结束\"控件");
                }
                if (software_code.Any(code => code.Contains("flip(")))
                {
                    var lowBatteryFlights = Project.FlightItems.Where(flight => flight.Connected && flight.Battery <= 35);
                    if (lowBatteryFlights.Any())
                    {
                        throw new Exception(lowBatteryFlights.First().Name + "电池电量低于35%无法执行空翻运动");
                    }
                }
                await CheckActivation();

                var flights = Project.FlightItems.Where(flight => flight.Connected && !flight.UavCheck.Contains("READY_FLY"));
                if (flights.Any())
                {
                    throw new Exception(flights.First().Name + flights.First().UavCheckInfo + ",请稍后运行");
                }
                _cancellFind?.Cancel();
                Project?.SaveProject();
                RunLogClear();
                SelectedTab = 1;
                BlocklyFunctionsViewModel.ExecuteProject(Project);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.Message);
                await ShowMessage(ex.Message, "提示", IconTypes.Information, false, "RootDialog");
            }
        }

        /// <summary>
        /// Raised by BlocklyFunctionsViewModel when a run ends; switches the view back to tab 0.
        /// </summary>
        private void RunStoped(object sender, EventArgs e)
        {
            SelectedTab = 0;
        }
        /// <summary>
        /// Setting RunLogSkipLines to 0 rebuilds RunLog from the now-empty list before it is also
        /// cleared explicitly.
        /// </summary>
        private void RunLogClear()
        {
            RunLogs.Clear();
            RunLogSkipLines = 0;
            RunLog = string.Empty;
        }
        /// <summary>
        /// Moves forward by one page but never past the last full page. With 40 lines and 15 per
        /// page, skip goes from 0 to min(15, 25) = 15, then to min(30, 25) = 25. Paging is disabled
        /// during a mission because new output keeps moving the window.
        /// </summary>
        private void RunLogNextPage(object obj)
        {
            if (GlobalProjectConfig.MissionState == MissionState.Executing)
            {
                return;
            }
            RunLogSkipLines = Math.Min(RunLogSkipLines + RunLogPageLines, Math.Max(0, RunLogs.Count - RunLogPageLines));
        }
        /// <summary>
        /// Moves back by one page and stops at 0: from 25 with 15 per page, it goes to 10 and then
        /// to 0.
        /// </summary>
        private void RunLogPrevPage(object obj)
        {
            if (GlobalProjectConfig.MissionState == MissionState.Executing)
            {
                return;
            }
            RunLogSkipLines = Math.Max(0, RunLogSkipLines - RunLogPageLines);
        }
        /// <summary>
        /// Splits text into pieces of LINE_CHARS_COUNT characters. For a 100-character string the
        /// loop runs i = 0, 1, 2, giving characters 0 to 45, 46 to 91 and 92 to 99. Every piece
        /// except the last gets a '\n' if it lacks one. Empty or "\n"-only pieces are dropped, such
        /// as the empty third piece of a 92-character string. While the log fits one page the whole
        /// text is shown; after that each added line moves the window down by one.
        /// </summary>
        private void RunLogOutput(object sender, string e)
        {
            try
            {
                for (int i = 0; i <= e.Length / LINE_CHARS_COUNT; i++)
                {
                    var str = string.Concat(e.Skip(i * LINE_CHARS_COUNT).Take(LINE_CHARS_COUNT));
                    if (string.IsNullOrEmpty(str) || str == "\n")
                    {
                        continue;
                    }
                    if (i == e.Length / LINE_CHARS_COUNT)
                    {
                        RunLogs.Add(str);
                    }
                    else if (str.Last() != '\n')
                    {
                        RunLogs.Add($"{str}\n");
                    }
                    else
                    {
                        RunLogs.Add(str);
                    }
                    // Incrementing goes through the setter, which rebuilds RunLog, so the visible
                    // text follows the newest line one line at a time.
                    if (RunLogs.Count > RunLogPageLines)
                    {
                        RunLogSkipLines++;
                    }
                    else
                    {
                        RunLog = string.Concat(RunLogs);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private void StackPanel_Scroll(object sender, ScrollEventArgs e)
        {
        }

        /// <summary>
        /// Copies the whole log, not just the visible page.
        /// </summary>
        private void RunLogCopy(object obj)
        {
            try
            {
                Clipboard.Clear();
                Clipboard.SetText(string.Concat(RunLogs));
                Clipboard.Flush();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// A positive Delta (wheel up) moves back and a negative one moves forward, one line per 60
        /// units, so a standard 120-unit notch moves two lines. Scrolling down stops when the last
        /// page is already shown, and scrolling up stops at skip 0.
        /// </summary>
        public void RunLogBlock_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                if (RunLogs.Count - RunLogSkipLines <= RunLogPageLines && e.Delta < 0)
                {
                    return;
                }
                if (RunLogSkipLines <= 0 && e.Delta > 0)
                {
                    return;
                }
                RunLogSkipLines -= e.Delta / 60;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Page size is the panel height divided by 17, rounded by Convert.ToInt32: a height of 260
        /// gives 15.29, so 15 lines. A sender that is not a DockPanel throws, and the error is
        /// swallowed.
        /// </summary>
        public void RunLogBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                var block = sender as DockPanel;
                RunLogPageLines = Convert.ToInt32(block.ActualHeight / 17);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Registers the selected flight with Gtrms_Interaction, enables writing, and shows a
        /// loading dialog without awaiting it so the band read can run while it is displayed. It
        /// then closes that dialog, which frees RootDialog for the network settings dialog.
        /// "Network set" is confirmed only when that dialog returns true.
        /// </summary>
        private async void WifiSettings(object obj)
        {
            try
            {
                if (GlobalProjectConfig.MissionState == MissionState.Executing)
                {
                    await ShowMessage("任务执行中", "提示", IconTypes.Information, false, "RootDialog");
                    return;
                }
                if (GlobalProjectConfig.SelectedFlight == null)
                {
                    await ShowMessage("请先选择一架飞行器", "提示", IconTypes.Information, false, "RootDialog");
                    return;
                }
                LogHelper.LogInfo($"WifiSettingsCommand");
                Gtrms_Interaction.AddFlight(GlobalProjectConfig.SelectedFlight);
                Gtrms_Interaction.ChangeWriteStatus(true);
                var result = DialogHost.Show(new LoadingDialog(), "RootDialog");
                await GlobalProjectConfig.SelectedFlight.Read_band(true);
                DialogHost.Close("RootDialog");
                var network = new NetSettingsViewModel();
                network.Flight = GlobalProjectConfig.SelectedFlight;
                var view = new NetSettingsDialog
                {
                    DataContext = network
                };
                var flag = (bool?)await DialogHost.Show(view, "RootDialog");
                if (flag == true)
                {
                    await ShowMessage("网络已设置", "提示", IconTypes.Information, false, "RootDialog");
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.Message, ex);
            }
        }

        /// <summary>
        /// Fire-and-forget shortcut for an information message on RootDialog without a cancel
        /// button.
        /// </summary>
        public async void ShowMessage(string msg)
        {
            await ShowMessage(msg, "提示", IconTypes.Information, false, "RootDialog");
        }
    }
}
