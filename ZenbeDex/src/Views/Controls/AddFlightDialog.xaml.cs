/*
 * Code-behind of the add-aircraft dialog; it only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;

namespace ZenbeDex.Views.Controls
{
    /// <summary>
    /// AddFlightDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AddFlightDialog : UserControl
    {
        public AddFlightDialog()
        {
            InitializeComponent();
        }
    }
}
