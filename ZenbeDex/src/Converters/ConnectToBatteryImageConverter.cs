/*
 * Picks the battery icon for a multi-binding: values[0] is read as a connected flag through its
 * string form, and values[1] as a battery percentage. A disconnected or unparsable flag gives the
 * unplugged image, while a connected one gives one of five level images. Each call builds a new
 * BitmapImage from a pack URI in the application's Resources, and the converter is one-way.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace ZenbeDex.Converters
{
    public class ConnectToBatteryImageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (bool.TryParse(values[0].ToString(), out bool result))
            {
                if (!result) return new BitmapImage(new Uri("pack://application:,,,/小鸟飞飞图形化编程任务软件;component/Resources/action_list_battery_un.png", UriKind.Absolute));
                else
                {
                    int BatPercent = (int)values[1];

                    // The bands are above 75, 51–75, 26–50, 6–25 and 5 or less. For example, 60
                    // selects the 75 icon and 26 selects the 50 icon.
                    if (BatPercent > 75) return new BitmapImage(new Uri("pack://application:,,,/小鸟飞飞图形化编程任务软件;component/Resources/icon_bat_100.png", UriKind.Absolute));
                    else if (BatPercent <= 75 && BatPercent > 50) return new BitmapImage(new Uri("pack://application:,,,/小鸟飞飞图形化编程任务软件;component/Resources/icon_bat_75.png", UriKind.Absolute));
                    else if (BatPercent <= 50 && BatPercent > 25) return new BitmapImage(new Uri("pack://application:,,,/小鸟飞飞图形化编程任务软件;component/Resources/icon_bat_50.png", UriKind.Absolute));
                    else if (BatPercent <= 25 && BatPercent > 5) return new BitmapImage(new Uri("pack://application:,,,/小鸟飞飞图形化编程任务软件;component/Resources/icon_bat_25.png", UriKind.Absolute));
                    else return new BitmapImage(new Uri("pack://application:,,,/小鸟飞飞图形化编程任务软件;component/Resources/icon_bat_5.png", UriKind.Absolute));
                }
            }

            return new BitmapImage(new Uri("pack://application:,,,/小鸟飞飞图形化编程任务软件;component/Resources/action_list_battery_un.png", UriKind.Absolute));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
