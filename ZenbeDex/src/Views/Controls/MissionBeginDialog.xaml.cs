/*
 * Code-behind of a dialog shown when a mission begins; once loaded, it closes itself after 3.3
 * seconds.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ZenbeDex.Views.Controls
{
    /// <summary>
    /// MissionBeginDialog.xaml 的交互逻辑
    /// </summary>
    public partial class MissionBeginDialog : UserControl
    {
        public MissionBeginDialog()
        {
            InitializeComponent();
            this.Loaded += MissionBeginDialog_Loaded;
        }

        private async void MissionBeginDialog_Loaded(object sender, RoutedEventArgs e)
        {
            await Task.Delay(TimeSpan.FromMilliseconds(3300));
            // The check avoids closing when the dialog has already been dismissed; the close
            // passes true as the dialog result.
            if (DialogHost.IsDialogOpen("RootDialog"))
            {
                DialogHost.Close("RootDialog", true);
            }
        }
    }
}
