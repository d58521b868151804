/*
 * Turns bound values into bools, row heights or a passed-through parameter for XAML bindings. The
 * bool-based converters test their input with a type pattern, so null or a non-bool counts as
 * false instead of throwing. The multi-value converters fold every bound value with All or Any.
 * ConditionConverter hands its check to ConditionCheck.CheckCondition with the parameter array.
 * Most ConvertBack methods throw NotSupportedException or return null, so these bindings work one
 * way.
 */
using System;
using System.Globalization;
using System.Linq;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;

namespace Cyritia.Main.Mobile.Driver.Converters
{
    // The value converters that Render, the pages and App.xaml name.

    public class InverseBoolConverter : IValueConverter
    {
        /// <summary>
        /// Anything but a true bool becomes true: null gives true, false gives true, true gives
        /// false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        /// <summary>
        /// ConvertBack uses the same inversion, so a two-way binding round-trips.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    /// <summary>
    /// Inverts a bool; a null value stays false.
    /// </summary>
    public class InverseBoolUnlessNullConverter : IValueConverter
    {
        /// <summary>
        /// Unlike InverseBoolConverter, a null or non-bool input gives false here; only an actual
        /// false gives true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && !b;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class AllTrueMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// All over an empty array is true, so zero bound values give true, while a null array
        /// gives false.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values != null && values.All(v => v is bool b && b);

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => null;
    }

    public class OneTrueMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// Any over an empty array is false, so zero bound values give false.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values != null && values.Any(v => v is bool b && b);

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => null;
    }

    /// <summary>
    /// A visible element gets the row height passed as parameter, a hidden one a zero height.
    /// </summary>
    public class VisibleToHeight : IValueConverter
    {
        /// <summary>
        /// The parameter has to be a GridLength; it is cast only when the value is true, so a
        /// hidden row never touches it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is bool b && b ? (GridLength)parameter : new GridLength(0);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class MultiVisibleToHeight : IMultiValueConverter
    {
        /// <summary>
        /// The row shows when any value is true: (false, true) gives the parameter height, while
        /// (false, false) or no values give a zero height.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values != null && values.Any(v => v is bool b && b) ? (GridLength)parameter : new GridLength(0);

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => null;
    }

    /// <summary>
    /// A true value gives the parameter; otherwise the binding falls back to its FallbackValue.
    /// </summary>
    public class PassthroughParamIfTrueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is bool b && b ? parameter : BindableProperty.UnsetValue;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class StringNotNullOrEmptyConverter : IValueConverter
    {
        /// <summary>
        /// A value that is not a string becomes null under as, so it counts as empty and gives
        /// false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrEmpty(value as string);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class ImageSourceEmptyConverter : IValueConverter
    {
        /// <summary>
        /// Null or a value that is not an ImageSource counts as empty and gives true, the exact
        /// opposite of ImageSourceNotEmptyConverter.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is ImageSource s) || s.IsEmpty;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class ImageSourceNotEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is ImageSource s && !s.IsEmpty;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Checks the bound value against the design condition that Render.GetConditionComponents
    /// passes as parameter (value, operator, negation).
    /// </summary>
    public class ConditionConverter : IValueConverter
    {
        /// <summary>
        /// The parameter has to be the object array built by Render; it is cast without a check.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            ConditionCheck.CheckCondition(value, (object[])parameter);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class GreaterThanZeroConverter : IValueConverter
    {
        /// <summary>
        /// Parsing uses the invariant culture, so the string "1.5" reads as 1.5 whatever the device
        /// culture. Null, zero and negative numbers give false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value != null && System.Convert.ToDouble(value, CultureInfo.InvariantCulture) > 0;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
