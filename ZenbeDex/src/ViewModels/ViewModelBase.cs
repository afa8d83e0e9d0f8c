/*
 * Base for view models: it raises PropertyChanged for bound properties, loads MEF exports from a
 * DLL at run time, and shows a message dialog on the UI thread on behalf of any thread. Derived
 * setters call SetProperty so that bindings hear only real changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ZenbeDex.Models;
using ZenbeDex.Views.Controls;
using MaterialDesignThemes.Wpf;

namespace ZenbeDex.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Stores the value and raises PropertyChanged only when it differs under the default
        /// equality comparer, and returns whether it changed; setting the same value twice notifies
        /// once.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T member, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(member, value))
            {
                return false;
            }
            member = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        /// <summary>
        /// Raises PropertyChanged even when the value equals the old one, so bindings re-read it
        /// anyway.
        /// </summary>
        protected virtual bool SetPropertyAlways<T>(ref T member, T value, [CallerMemberName] string propertyName = null)
        {
            member = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 动态加载dll文件方法
        /// </summary>
        public static T GetExportPart<T>(string ContractName, string DllName)
        {
            // Loads the DLL from the given path, builds a MEF catalog of its exports and returns
            // the single export with the contract name; GetExportedValue throws when none or
            // several match.
            Assembly assmebly = Assembly.LoadFrom(DllName);
            AssemblyCatalog catalog = new AssemblyCatalog(assmebly);
            CompositionContainer container = new CompositionContainer(catalog);

            return container.GetExportedValue<T>(ContractName);
        }

        /// <summary>
        /// 显示信息框
        /// </summary>
        /// <param name="msg">需显示的信息</param>
        /// <param name="caption">信息框title</param>
        /// <param name="icon">固定值，如：Information</param>
        /// <param name="showcancel">是否显示取消按键，true为显示</param>
        protected Task<object> ShowMessage(string msg, string caption, IconTypes icon, bool showcancel, string dialogIdentifier = "RootDialog")
        {
            // DialogHost allows one open dialog per identifier, so any open one is closed first.
            if (DialogHost.IsDialogOpen(dialogIdentifier))
            {
                DialogHost.Close(dialogIdentifier);
            }
            // The dialog is built and shown on the UI dispatcher, which lets background tasks such
            // as the upgrade worker call this method.
            DispatcherOperation operation = System.Windows.Application.Current.Dispatcher.BeginInvoke(new Func<Task<object>>(async () =>
            {
                return await DialogHost.Show(
                    new Views.Controls.MessageDialog()
                    {
                        DataContext = new MessageDialogViewModel()
                        {
                            MessageInfo = msg,
                            Caption = caption,
                            IconType = icon,
                            ShowCancel = showcancel
                        }
                    }, dialogIdentifier);
            }));
            // Blocks until the dispatcher has run the delegate. Its result is the task wrapping
            // DialogHost.Show, which completes when the dialog closes, so awaiting the return
            // value waits for the user.
            operation.Wait();
            return (Task<object>)operation.Result;
        }
    }
}
