/*
 * Lets a view model close windows through a binding. Setting the attached DialogResult property to
 * true on the window named mainWindow closes it. On any other window, the value is copied into
 * that window's DialogResult. Targets that are not windows are ignored.
 */
using System;
using System.Windows;

namespace ZenbeDex
{
    public static class ViewOperation
    {
        /// <summary>
        /// Attached property that closes the main window or sets a dialog window's result
        /// </summary>
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty
           .RegisterAttached("DialogResult", typeof(bool?), typeof(ViewOperation)
           , new PropertyMetadata(DialogResultChanged));

        public static void SetDialogResult(DependencyObject obj, bool? value)
        {
            obj.SetValue(DialogResultProperty, value);
        }

        private static void DialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Window window = d as Window;
            if (window != null)
            {
                bool? dialog = e.NewValue as bool?;
                // The main window is closed only on true; false or null leave it open.
                if (window.Name.Equals("mainWindow"))
                {
                    if (dialog == true)
                    {
                        window.Close();
                    }
                }
                else
                {
                    window.DialogResult = dialog;
                }
            }
        }
    }
}
