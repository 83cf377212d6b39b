using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace DorneVel.Plugins.HetznerServer.Converter;

/// <summary>
/// A server status of "running" is green, any other red.
/// </summary>
public class StatusConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value as string == "running" ? Brushes.Green : Brushes.Red;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
