// Stand-in for the Material.Icons.Avalonia control (the served package needs Avalonia 12): a PathIcon that
// draws the icon data of the real Material.Icons package for its Kind.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace Material.Icons.Avalonia;

public class MaterialIcon : PathIcon
{
    public static readonly StyledProperty<MaterialIconKind> KindProperty =
        AvaloniaProperty.Register<MaterialIcon, MaterialIconKind>(nameof(Kind));

    static MaterialIcon()
    {
        KindProperty.Changed.AddClassHandler<MaterialIcon>((icon, _) =>
            icon.Data = StreamGeometry.Parse(MaterialIconDataProvider.GetData(icon.Kind)));
    }

    protected override Type StyleKeyOverride => typeof(PathIcon);

    public MaterialIconKind Kind
    {
        get => GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }
}
