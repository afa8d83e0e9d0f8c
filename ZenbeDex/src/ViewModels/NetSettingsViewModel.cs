/*
 * Holds the band and channel choice for one FlightModel in a network settings dialog and shows or
 * hides the channel rows to match. Flight has to be set before UserControl_Loaded runs, because
 * that handler copies Flight.Band and Flight.Channel into the check and selection properties. The
 * 5 GHz and manual channel commands get the checkbox state as their parameter and switch the two
 * rows' visibility. ApplyBand turns the current state into a band number and a channel number,
 * writes them through Flight.Write_band and then closes the root dialog.
 */
using ZenbeDex.Models;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace ZenbeDex.ViewModels
{
    /// <summary>
    /// 网络设置视图模型类
    /// </summary>
    public class NetSettingsViewModel : ViewModelBase
    {
        private string caption = "网络设置";
        /// <summary>
        /// 窗口标题属性
        /// </summary>
        public string Caption
        {
            get { return caption; }
            set
            {
                SetProperty(ref caption, value);
            }
        }

        /// <summary>
        /// UserControl_Loaded and ApplyBand both use this without a null check, so it must be
        /// assigned before the view loads.
        /// </summary>
        private FlightModel flight;
        /// <summary>
        /// 飞行器对象属性
        /// </summary>
        public FlightModel Flight
        {
            get { return flight; }
            set
            {
                SetProperty(ref flight, value);
            }
        }

        /// <summary>
        /// Both rows start Hidden, and only UserControl_Loaded or the two commands make them
        /// Visible; in WPF, Hidden keeps the row's layout space, unlike Collapsed.
        /// </summary>
        private Visibility channelModeVibl = Visibility.Hidden;
        /// <summary>
        /// 频道模式行
        /// </summary>
        public Visibility ChannelModeVibl
        {
            get { return channelModeVibl; }
            set
            {
                SetProperty(ref channelModeVibl, value);
            }
        }

        private Visibility channelListVibl = Visibility.Hidden;
        /// <summary>
        /// 频道列表行
        /// </summary>
        public Visibility ChannelListVibl
        {
            get { return channelListVibl; }
            set
            {
                SetProperty(ref channelListVibl, value);
            }
        }

        /// <summary>
        /// Nullable so a three-state checkbox value fits; every check uses == true, so null acts
        /// like false.
        /// </summary>
        private bool? manualChannelChecked = false;
        /// <summary>
        /// 手动选择频道属性
        /// </summary>
        public bool? ManualChannelChecked
        {
            get { return manualChannelChecked; }
            set
            {
                SetProperty(ref manualChannelChecked, value);
            }
        }

        private bool? band5GHzChecked = false;
        /// <summary>
        /// 是否选择5Ghz属性
        /// </summary>
        public bool? Band5GHzChecked
        {
            get { return band5GHzChecked; }
            set { SetProperty(ref band5GHzChecked, value); }
        }

        /// <summary>
        /// These are the channels the list row offers; the default SelectedChannel of 40 is one of
        /// them, though UserControl_Loaded can set a value that is not in the list.
        /// </summary>
        private List<int> channelList = new List<int> { 36, 40, 44, 48, 149, 153, 157, 161, 165 };
        /// <summary>
        /// 信道列表属性
        /// </summary>
        public List<int> ChannelList
        {
            get { return channelList; }
            set
            {
                SetProperty(ref channelList, value);
            }
        }

        private int selectedChannel = 40;
        /// <summary>
        /// 选中信道属性
        /// </summary>
        public int SelectedChannel
        {
            get { return selectedChannel; }
            set
            {
                SetProperty(ref selectedChannel, value);
            }
        }

        /// <summary>
        /// 选择5Ghz命令
        /// </summary>
        public ICommand Band5GHzCommand => new AnotherCommandImplementation(Band5GHz);
        /// <summary>
        /// 手动信道命令
        /// </summary>
        public ICommand ManualChannelCommand => new AnotherCommandImplementation(ManualChannel);
        /// <summary>
        /// 确定命令
        /// </summary>
        public ICommand ApplyBandCommand => new AnotherCommandImplementation(ApplyBand);

        /// <summary>
        /// 加载完成事件
        /// </summary>
        public void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only Band 2 counts as 5 GHz. Any other value leaves the rest skipped and both rows
            // Hidden. For example, Band 2 with Channel 149 shows both rows, checks manual and
            // selects 149, while Band 2 with Channel 0 shows only the mode row.
            Band5GHzChecked = Flight.Band == 2;
            if (Band5GHzChecked == true)
            {
                ChannelModeVibl = Visibility.Visible;
                ManualChannelChecked = Flight.Channel != 0;

                if (ManualChannelChecked == true)
                {
                    ChannelListVibl = Visibility.Visible;
                }

                // This is set even when Channel is 0, so a non-manual flight gets SelectedChannel
                // 0.
                SelectedChannel = Flight.Channel;
            }
        }

        /// <summary>
        /// 选择5Ghz事件
        /// </summary>
        private void Band5GHz(object obj)
        {
            try
            {
                // A null parameter takes the else branch. A parameter that is not a bool makes the
                // cast throw, and the empty catch then leaves every property as it was.
                if ((bool?)obj == true)
                {
                    ChannelModeVibl = Visibility.Visible;
                }
                else
                {
                    ChannelModeVibl = Visibility.Hidden;
                }
                // Changing the band either way clears the manual choice, so a channel picked
                // earlier is not sent unless manual is checked again.
                ManualChannelChecked = false;
                ChannelListVibl = Visibility.Hidden;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 手动信道事件
        /// </summary>
        private void ManualChannel(object obj)
        {
            try
            {
                // This only changes visibility; ApplyBand reads ManualChannelChecked, not this
                // row.
                if ((bool?)obj == true)
                {
                    ChannelListVibl = Visibility.Visible;
                }
                else
                {
                    ChannelListVibl = Visibility.Hidden;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 确定事件
        /// </summary>
        private async void ApplyBand(object obj)
        {
            try
            {
                int channel = 0;
                // Without manual selection, channel stays 0, which is also how UserControl_Loaded
                // tells that a flight is not on a manual channel.
                if (ManualChannelChecked == true)
                {
                    // The message is shown in the "OperationDialog" host and nothing is written.
                    if (SelectedChannel <= 0)
                    {
                        await ShowMessage("请手动选择信道", "提示", IconTypes.Information, false, "OperationDialog");
                        return;
                    }
                    channel = SelectedChannel;
                }

                // For example, 5 GHz checked with manual channel 157 gives Write_band(2, 157,
                // true), and 5 GHz unchecked without manual gives Write_band(1, 0, true).
                int band = 1;
                if (Band5GHzChecked == true)
                {
                    band = 2;
                }

                // The write status is set to true before the band write; RealTimeViewModel's
                // AsyncCommand checks Gtrms_Interaction.CanWrite before it sends anything.
                Gtrms_Interaction.ChangeWriteStatus(true);

                await Flight.Write_band(band, channel, true);
                // The dialog closes only after Write_band completes; if it throws, the empty catch
                // leaves the dialog open and shows no message.
                DialogHost.Close("RootDialog", true);
            }
            catch (Exception)
            {
            }
        }
    }
}
