/*
 * Colours a status text: any string containing READY_FLY gives a blue brush, while null, empty or
 * other text gives red; the converter is one-way.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace ZenbeDex.Converters
{
    public class UavCheckToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string status = value as string;
                if (!string.IsNullOrEmpty(status))
                {
                    // Contains matches the token anywhere, so longer status strings that include
                    // it also count as ready.
                    if (status.Contains("READY_FLY")) return new SolidColorBrush(Color.FromArgb(255, 104, 143, 239));
                }
                return Brushes.Red;
            }
            catch (Exception)
            {

            }
            return new SolidColorBrush(Color.FromArgb(255, 104, 143, 239));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
