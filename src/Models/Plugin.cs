/*
 * Describes an installable plugin whose icon follows its installed state: a check once installed,
 * a download icon otherwise.
 */
using Material.Icons;
using ReactiveUI;

namespace DorneVel.Plugins.HetznerServer.Models;

public class Plugin : ReactiveObject
{
    private bool _installed;
    private MaterialIconKind _icon;

    public Plugin()
    {
        Installed = false;
        Icon = MaterialIconKind.DownloadCircle;
    }

    public string Title { get; set; }

    public bool Installed
    {
        get => _installed;
        set
        {
            this.RaiseAndSetIfChanged(ref _installed, value);
            // Icon is computed from Installed, so its change must be announced here too or bound
            // views would keep the old icon.
            this.RaisePropertyChanged(nameof(Icon));
        }
    }

    public MaterialIconKind Icon
    {
        get => Installed ? MaterialIconKind.Check : MaterialIconKind.DownloadCircle;
        set => this.RaiseAndSetIfChanged(ref _icon, value);
    }

    public string Uuid { get; set; }
}
