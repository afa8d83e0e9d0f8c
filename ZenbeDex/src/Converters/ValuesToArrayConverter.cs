/*
 * WPF multi-binding converter that hands the bound values on as one object[] command parameter; it
 * works in one direction only.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace ZenbeDex.Converters
{
    /// <summary>
    /// 把多个绑定值合成一个object[]命令参数
    /// </summary>
    public class ValuesToArrayConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ToArray makes a new array, separate from the values array the binding passes in.
            return values.ToArray();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back is not supported.
            throw new NotImplementedException();
        }
    }
}
