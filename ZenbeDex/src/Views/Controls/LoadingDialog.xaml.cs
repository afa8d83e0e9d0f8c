/*
 * Code-behind for the loading dialog; it only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace ZenbeDex.Views.Controls
{
    /// <summary>
    /// LoadingDialog.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingDialog : UserControl
    {
        public LoadingDialog()
        {
            InitializeComponent();
        }
    }
}
