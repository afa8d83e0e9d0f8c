/*
 * Code-behind of a page whose clamp text box calls Clamp on its RealTimeViewModel DataContext when
 * Enter is released, passing the key event along.
 */
using ZenbeDex.Models;
using ZenbeDex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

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
            txt_clamp.KeyUp += (sender, e) => { if (e.Key == Key.Enter) (DataContext as RealTimeViewModel).Clamp(sender, e); };
        }
    }
}
