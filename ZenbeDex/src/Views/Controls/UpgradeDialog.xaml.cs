/*
 * Code-behind for the upgrade dialog: it loads its XAML and passes the close button's click to the
 * UpgradeViewModel set as its DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using ZenbeDex.ViewModels;

namespace ZenbeDex.Views.Controls
{
    /// <summary>
    /// UpgradeDialog.xaml 的交互逻辑
    /// </summary>
    public partial class UpgradeDialog : UserControl
    {
        public UpgradeDialog()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as UpgradeViewModel).Closed(sender, e);
        }
    }
}
