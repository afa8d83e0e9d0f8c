using ZenbeDex.Models;
using ZenbeDex.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace ZenbeDex.Views
{
    /// <summary>
    /// RealTimePage.xaml 的交互逻辑
    /// </summary>
    public partial class RealTimePage : Page
    {
        public RealTimePage()
        {
            InitializeComponent();
        }
    }
}
