using CyteVik.LogUtil;
using ZenbeDex.Models;
using System;
using System.Windows.Data;
using MaterialDesignThemes.Wpf;

namespace ZenbeDex.Converters
{
    public class IconTypeToPackIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                IconTypes type = (IconTypes)value;

                switch (type)
                {
                    case IconTypes.Information: return (PackIconKind)3946;
                    case IconTypes.Question: return (PackIconKind)3706;
                    case IconTypes.Check: return (PackIconKind)1668;
                    case IconTypes.Error: return (PackIconKind)184;
                    case IconTypes.AddFlight: return (PackIconKind)157;
                    case IconTypes.EditFlight: return (PackIconKind)152;
                    case IconTypes.RemoveFlight: return (PackIconKind)156;
                    default: return (PackIconKind)4766;
                }
            }
            catch (Exception e)
            {
                LogHelper.LogError(e.ToString());
            }
            return (PackIconKind)4766;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
