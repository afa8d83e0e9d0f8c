/*
 * Code-behind for the message dialog; it only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace ZenbeDex.Views.Controls
{
    /// <summary>
    /// MessageDialog.xaml 的交互逻辑
    /// </summary>
    public partial class MessageDialog : UserControl
    {
        public MessageDialog()
        {
            InitializeComponent();
        }
    }
}
