/*
 * Avalonia user control whose constructor loads its paired markup layout.
 */
using Avalonia.Controls;

namespace DorneVel.Plugins.HetznerServer.Views;

public partial class ServerDetailView : UserControl
{
    public ServerDetailView()
    {
        // Builds the controls declared in the matching axaml file.
        InitializeComponent();
    }
}
