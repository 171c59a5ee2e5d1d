/*
 * One-way IValueConverters that turn bound values into a Visibility or a tile brush for XAML
 * bindings; each ConvertBack throws, so they suit only OneWay bindings.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LormeZo.Helpers
{
    public sealed class InverseBoolToVisConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is bool b && b ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    public sealed class NullToVisConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value == null ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    public sealed class NotNullToVisConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value != null && !(value is string s && s.Length == 0) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    public sealed class EmptyToCollapsedConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, "", the int 0 and an ICollection with Count 0 collapse; a negative int, a
            // non-empty value or any other type stays visible.
            if (value == null) return System.Windows.Visibility.Collapsed;
            if (value is string s) return s.Length == 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            if (value is int i) return i == 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            if (value is ICollection c) return c.Count == 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            return System.Windows.Visibility.Visible;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    // ส่งชื่อสีแล้วคืน brush "Tile…" ที่ตั้งไว้ใน resource (ไม่พบ → เทา)
    public sealed class TileBrushConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// For example, "Red" looks up the resource key "TileRed", and a null or non-string value
        /// uses "TileGray". With no Application or no such resource, the result is Brushes.Gray.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => System.Windows.Application.Current?.TryFindResource("Tile" + (value as string ?? "Gray"))
               ?? System.Windows.Media.Brushes.Gray;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
