/*
 * Allows one running copy: the constructor counts processes sharing this process's name, which
 * includes itself, so a count above one shows a notice and shuts the application down.
 */
using System.Windows;
using System.Diagnostics;
using System.Linq;
using CyteVik.LogUtil;

namespace ZenbeDex
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            var curName = Process.GetCurrentProcess().ProcessName;
            var processes = Process.GetProcessesByName(curName);
            if (processes.Count() > 1)
            {
                MessageBox.Show("已存在同名程序!", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                Application.Current.Shutdown();
            }
        }
    }
}
