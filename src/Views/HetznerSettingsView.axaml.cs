using Avalonia.Controls;

namespace DorneVel.Plugins.HetznerServer.Views;

public partial class HetznerSettingsView : UserControl
{
    /// <summary>
    /// DataContext must be a HetznerSettingsViewModel.
    /// </summary>
    public HetznerSettingsView()
    {
        InitializeComponent();
    }
}
