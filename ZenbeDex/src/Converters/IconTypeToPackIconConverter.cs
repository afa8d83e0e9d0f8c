/*
 * Maps an IconTypes value to the Material Design PackIconKind shown by a binding. The mapping is
 * one-way, and a bad input still yields an icon instead of an error.
 */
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
                // A value that is not a boxed IconTypes makes this cast throw; the exception is
                // logged and Mood is returned below.
                IconTypes type = (IconTypes)value;

                switch (type)
                {
                    case IconTypes.Information: return PackIconKind.Information;
                    case IconTypes.Question: return PackIconKind.HelpCircle;
                    case IconTypes.Check: return PackIconKind.CheckCircle;
                    case IconTypes.Error: return PackIconKind.AlertCircle;
                    case IconTypes.AddFlight: return PackIconKind.AirplanePlus;
                    case IconTypes.EditFlight: return PackIconKind.AirplaneEdit;
                    case IconTypes.RemoveFlight: return PackIconKind.AirplaneRemove;
                    // Numeric values outside the named members land here and also show Mood.
                    default: return PackIconKind.Mood;
                }
            }
            catch (Exception e)
            {
                LogHelper.LogError(e.ToString());
            }
            return PackIconKind.Mood;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
