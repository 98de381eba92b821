/*
 * One-way XAML value converters for displaying cylinder mass. Each converter expects a boxed int,
 * or a byte array for MassSettingsConverter, and any other type makes the cast throw. None of them
 * supports ConvertBack.
 */
using GarviVel.Model;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarviVel.Helper
{
    /// <summary>
    /// Shows mass only for valid percentages: 100 or less gives true, e.g. 101 or 255 gives false.
    /// </summary>
    public class IsMassShown : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((int)value > 100)
                return false;

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    /// <summary>
    /// Returns false only when the value is exactly 2; every other int gives true.
    /// </summary>
    public class IsNeededAuthentication : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((int)value == 2)
                return false;

            else return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Below 5 the result is "&lt;5", 5 to 100 gives the number itself, e.g. 42 gives "42", and
    /// anything above 100 gives an empty string.
    /// </summary>
    public class MassDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int i = (int)value;

            if (i < 5)
                return "<5";

            if (i >= 5 && i <= 100)
                return string.Format("{0}", i);

            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class MassSettingsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Reads the first two bytes as a 16-bit integer in machine byte order, divides by 100
            // and rounds to one decimal. For example 1234 gives 12.34, then "12.3". The comma
            // replacement keeps a dot separator under cultures whose ToString writes a decimal
            // comma.
            return Math.Round((double)BitConverter.ToInt16((byte[])value, 0) / 100, 1).ToString().Replace(",", ".");
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
