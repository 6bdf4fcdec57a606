/*
 * Converts the nullable pass flags of the diagnostics view model to display text and back: null
 * becomes an empty string, and true and false become the localized pass and fail strings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Dalmelor.Properties;
using SoldaTix.Utility;

namespace Dalmelor.Housekeeping.Instruments.Diagnostics
{
    #region PassFailConverter
    [ValueConversion(typeof(bool?), typeof(string))]
    public class PassFailConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-null value that is not a bool throws InvalidCastException here.
            var param = (bool?)value;
            if (!param.HasValue)
            {
                return string.Empty;
            }
            return param.Value ? Strings.Pass : Strings.Fail;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var returnValue = (string)value;
            if (StringUtils.IsEmpty(returnValue))
            {
                return null;
            }
            // The comparison is ordinal and case-sensitive against the resource strings, so, for
            // example, a lower-cased pass text reaches the exception below.
            if (returnValue.Equals(Strings.Pass))
                return true;
            if (returnValue.Equals(Strings.Fail))
                return false;

            throw new NotImplementedException("Don't know how to convert " + returnValue);
        }
    }
    #endregion
}
