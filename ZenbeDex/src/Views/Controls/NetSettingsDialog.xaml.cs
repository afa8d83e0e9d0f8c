/*
 * Code-behind of the network settings dialog, which hands its Loaded event to the view model.
 */
using System.Windows;
using System.Windows.Controls;
using ZenbeDex.ViewModels;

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
            // The DataContext must be a NetSettingsViewModel by load time; otherwise the cast
            // yields null and this call throws.
            Loaded += (sender, e) => (DataContext as NetSettingsViewModel).UserControl_Loaded(sender, e);
        }
    }
}
