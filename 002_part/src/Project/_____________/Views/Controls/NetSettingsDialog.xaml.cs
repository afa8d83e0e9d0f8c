using System.Windows;
using System.Windows.Controls;

namespace ZenbeDex.Views.Controls
{
    /// <summary>
    /// NetSettingsDialog.xaml 的交互逻辑
    /// </summary>
    public partial class NetSettingsDialog : UserControl
    {
        public NetSettingsDialog()
        {
            InitializeComponent();
        }
    }
}
