/*
 * Holds one server as a change-notifying object for data binding. The constructor takes the values
 * from the account's server list, and a rescan or the stored settings fill in the rest afterwards.
 * Status, HasNeedRestart and IsRestartAlways feed the computed IsGood. IsGoodIcon and IsGoodColor
 * have no backing fields, so each of those three setters also raises their change notifications;
 * otherwise the view would never refresh them.
 */
using Avalonia.Media;
using Material.Icons;
using ReactiveUI;

namespace DorneVel.Plugins.HetznerServer.Models;

/// <summary>
/// One Hetzner Cloud server, with what a rescan read from it and the plug-in's own settings for it.
/// </summary>
public class Server : ReactiveObject
{
    private string _status;
    private string _release;
    private DateTime? _backupLastModified;
    private bool _isChecked;
    private bool _hasNeedRestart;
    private bool _isRestartAlways;
    /// <summary>
    /// Domains, Plugins and Instance start empty rather than null, so a server that was never
    /// rescanned binds to empty lists and a blank instance.
    /// </summary>
    private List<Domain> _domains = new();
    private List<Plugin> _plugins = new();
    private Instance _instance = new();

    public Server(long serverId, string name, string status, string type, string ipv4, string ipv6)
    {
        ServerId = serverId;
        Name = name;
        _status = status;
        Type = type;
        Ipv4 = ipv4;
        Ipv6 = ipv6;
    }

    public long ServerId { get; }

    public string Name { get; set; }

    public string Type { get; set; }

    public string Ipv4 { get; set; }

    public string Ipv6 { get; set; }

    /// <summary>
    /// Creation day, "dd.MM.yyyy".
    /// </summary>
    public string Datum { get; set; }

    public string ValriviaApiKey { get; set; } = "";

    public string FastBillId { get; set; } = "";

    public string FastBillNr { get; set; } = "";

    public string Status
    {
        get => _status;
        set
        {
            this.RaiseAndSetIfChanged(ref _status, value);
            // This runs whether or not the value changed. Setting Status to the value it already
            // has raises nothing for Status itself but still raises both IsGood properties.
            RaiseIsGood();
        }
    }

    public string Release
    {
        get => _release;
        set => this.RaiseAndSetIfChanged(ref _release, value);
    }

    public DateTime? BackupLastModified
    {
        get => _backupLastModified;
        set => this.RaiseAndSetIfChanged(ref _backupLastModified, value);
    }

    public bool IsChecked
    {
        get => _isChecked;
        set => this.RaiseAndSetIfChanged(ref _isChecked, value);
    }

    public bool HasNeedRestart
    {
        get => _hasNeedRestart;
        set
        {
            this.RaiseAndSetIfChanged(ref _hasNeedRestart, value);
            RaiseIsGood();
        }
    }

    public bool IsRestartAlways
    {
        get => _isRestartAlways;
        set
        {
            this.RaiseAndSetIfChanged(ref _isRestartAlways, value);
            RaiseIsGood();
        }
    }

    public List<Domain> Domains
    {
        get => _domains;
        // Only replacing the list notifies; adding to or removing from the current list raises
        // nothing.
        set => this.RaiseAndSetIfChanged(ref _domains, value);
    }

    public List<Plugin> Plugins
    {
        get => _plugins;
        set => this.RaiseAndSetIfChanged(ref _plugins, value);
    }

    public Instance Instance
    {
        get => _instance;
        set => this.RaiseAndSetIfChanged(ref _instance, value);
    }

    /// <summary>
    /// Good: running, and either without needrestart or with its restart mode automatic.
    /// </summary>
    private bool IsGood => Status == "running" && (!HasNeedRestart || IsRestartAlways);

    /// <summary>
    /// With status running, HasNeedRestart true and IsRestartAlways false, IsGood is false, giving
    /// AlertCircle here and red below; making IsRestartAlways true turns both good.
    /// </summary>
    public MaterialIconKind IsGoodIcon => IsGood ? MaterialIconKind.CheckCircle : MaterialIconKind.AlertCircle;

    public IBrush IsGoodColor => IsGood ? Brushes.Green : Brushes.Red;

    private void RaiseIsGood()
    {
        this.RaisePropertyChanged(nameof(IsGoodIcon));
        this.RaisePropertyChanged(nameof(IsGoodColor));
    }
}
