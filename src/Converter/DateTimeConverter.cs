using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace DorneVel.Plugins.HetznerServer.Converter;

/// <summary>
/// A time within the last 24 hours is green; an older one, or none, red.
/// </summary>
public class DateTimeConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is DateTime time && DateTime.Now - time.ToLocalTime() < TimeSpan.FromHours(24) ? Brushes.Green : Brushes.Red;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
