/*
 * Drives the main window. Once loaded, it creates the view model as DataContext, hooks window
 * closing and the log panel's wheel and resize events to it, and restores the dark-mode toggle
 * from the saved theme setting. Toggling that switch applies the Material Design base theme,
 * passes the theme name to WebPage and saves it. Menu selections navigate the frame through the
 * view model. Frame back navigation is cancelled, and a minimize during an executing mission is
 * undone.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZenbeDex.ViewModels;
using CyteVik.FileOperation;
using ZenbeDex.Models;
using System.Windows.Navigation;

namespace ZenbeDex.Views
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Null until the window's Loaded event, so handlers that use it rely on loading having
        /// finished.
        /// </summary>
        private MainWindowViewModel _viewmodel;
        public MainWindow()
        {
            InitializeComponent();

            this.Loaded += MainWindow_Loaded;
            navFrame.Navigating += NavFrame_Navigating;
            
        }

        private void NavFrame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.NavigationMode == NavigationMode.Back)
            {
                // 该方案屏蔽页面主动回退事件，只能响应用户点击方法回退事件
                e.Cancel = true;
            } 
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _viewmodel = new MainWindowViewModel();
            DataContext = _viewmodel;
            Closing += _viewmodel.Closing;
            RunLogPanel.MouseWheel += _viewmodel.RunLogBlock_MouseWheel;
            RunLogPanel.SizeChanged += _viewmodel.RunLogBlock_SizeChanged;

            // Any stored value other than DarkTheme, including none, means light. Setting true
            // raises Checked and so runs ModifyTheme; setting false raises Unchecked only if the
            // toggle was checked.
            if(CfgOperation.ReadSetting("Settings", "Theme") == "DarkTheme")
            {
                DarkModeToggleButton.IsChecked = true;
            } 
            else
            {
                DarkModeToggleButton.IsChecked = false;
            } 
        }

        private void ModifyTheme(bool isDarkTheme)
        {
            var paletteHelper = new PaletteHelper();
            ITheme theme = paletteHelper.GetTheme();

            theme.SetBaseTheme(isDarkTheme ? Theme.Dark : Theme.Light);
            //这里核心一点的就是调用paletteHelper的SetTheme方法进行主题修改，或者调用SetBaseTheme方法，本质都差不多
            paletteHelper.SetTheme(theme);

            // WebPage.SetTheme is static and waits for the embedded browser's first load, so this
            // may run before that page is shown.
            WebPage.SetTheme(isDarkTheme ? "DarkTheme" : "LightTheme");

            CfgOperation.WriteSetting("Settings", "Theme", isDarkTheme ? "DarkTheme" : "LightTheme");
        }

        private void ModePagesListBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MenuToggleButton.IsChecked = false;
        }

        private void ModePagesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes that add nothing, such as a pure deselection, are ignored so only
            // a new pick navigates.
            if (e.AddedItems.Count <= 0)
                return;

            _viewmodel.NavigateTo(navFrame, e.AddedItems[0]);
        }

        private void imgLight_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _viewmodel.LightFlight();
        }

        
        private void mainWindow_StateChanged(object sender, EventArgs e)
        {
            if(GlobalProjectConfig.MissionState == MissionState.Executing && WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
                _viewmodel.ShowMessage("任务执行中, 请不要最小化窗口!");
            } 
        }

        private void DarkModeToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            this.ModifyTheme(true);
        }

        private void DarkModeToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ModifyTheme(false);
        }
    }
}
