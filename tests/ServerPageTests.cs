/*
 * Each test builds a fresh ServerViewModel, which loads the servers from the API set in the shared
 * settings, then drives its commands, search or selection and checks the Server objects, saved
 * settings or files. All tests share the one SettingsManager that Stand registers and run one
 * after another. Changes to saved settings, CoreSettings or server state therefore stay visible to
 * later tests. The last two tests check the converters and Server directly.
 */
using System.Globalization;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.VisualTree;
using DorneVel.Plugins.HetznerServer.Converter;
using DorneVel.Plugins.HetznerServer.Models;
using DorneVel.Plugins.HetznerServer.Service;
using DorneVel.Plugins.HetznerServer.ViewModels;
using DorneVel.Plugins.HetznerServer.Views;
using Material.Icons;
using Newtonsoft.Json.Linq;

namespace Tests;

public class ServerPageTests
{
    private static long[] Ids(ServerViewModel viewModel) => viewModel.Server.Select(s => s.ServerId).ToArray();

    [Fact]
    public void ListsTheAccountsServersSortedByIdWithTheirStoredSettings()
    {
        // Index 0 is the lowest id, because the list is sorted by ServerId, as the second
        // assertion checks.
        var alpha = new ServerViewModel().Server[0];

        Assert.Equal(
            (4711L, "web-alpha", "running", "cx32", "127.0.0.2", "2001:db8:0:1::/64", "14.03.2023", "valrivia-key-alpha"),
            (alpha.ServerId, alpha.Name, alpha.Status, alpha.Type, alpha.Ipv4, alpha.Ipv6, alpha.Datum, alpha.ValriviaApiKey));
        Assert.Equal(new long[] { 4711, 4712, 4713 }, Ids(new ServerViewModel()));
    }

    [Fact]
    public void SearchKeepsTheServersWhoseNameOrIdContainsTheText()
    {
        var viewModel = new ServerViewModel();

        // Upper-case ALPHA still finds web-alpha, so the name match ignores case; 4712 matches by
        // id.
        viewModel.SearchText = "ALPHA";
        Assert.Equal(new long[] { 4711 }, Ids(viewModel));
        viewModel.SearchText = "4712";
        Assert.Equal(new long[] { 4712 }, Ids(viewModel));
        viewModel.SearchText = "no such server";
        Assert.Empty(viewModel.Server);
        viewModel.SearchText = "";
        Assert.Equal(3, viewModel.Server.Count);
    }

    [Fact]
    public async Task SelectAllTicksAndDeSelectAllClearsEveryListedServer()
    {
        var viewModel = new ServerViewModel();

        // Awaiting the command's observable, through System.Reactive.Linq, waits until execution
        // completes.
        await viewModel.SelectAll.Execute();
        Assert.All(viewModel.Server, s => Assert.True(s.IsChecked));
        await viewModel.DeSelectAll.Execute();
        Assert.All(viewModel.Server, s => Assert.False(s.IsChecked));
    }

    [AvaloniaFact]
    public void SelectingARowShowsItsDetailsAndExportsTheListedServers()
    {
        var viewModel = new ServerViewModel();
        var view = new ServerView { DataContext = viewModel };
        // The window has to be shown so the view is laid out and its visual descendants, such as
        // the detail TextBlocks, exist.
        new Window { Content = view }.Show();

        view.FindControl<DataGrid>("ServerTable")!.SelectedIndex = 1;

        Assert.Same(viewModel.Server[1], viewModel.SelectedServer);
        Assert.Contains(view.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "mail-beta");
        Assert.Equal(new[] { "web-alpha", "mail-beta", "backup-gamma" },
            JObject.Parse(viewModel.Json!)["Data"]!.Select(c => (string)c["Name"]!));
    }

    [Fact]
    public void SettingsPageShowsTheStoredHetznerApiKey()
    {
        Assert.Equal("stand-in-hetzner-token", new HetznerSettingsViewModel().ApiKey);
    }

    [Fact]
    public async Task ReScanReadsTheTickedServersOverSshAndTheirValriviaInstance()
    {
        var viewModel = new ServerViewModel();
        var (alpha, beta, gamma) = (viewModel.Server[0], viewModel.Server[1], viewModel.Server[2]);
        // Only alpha and gamma are ticked, so beta is never scanned and its Release stays null.
        alpha.IsChecked = gamma.IsChecked = true;

        await viewModel.ReScan.Execute();

        // The expected release comes from this machine's /etc/os-release, which the test expects
        // the SSH command to report.
        var release = File.ReadLines("/etc/os-release").First(l => l.StartsWith("VERSION_ID=")).Split('=')[1].Trim('"');
        Assert.Equal((release, release, (string?)null), (alpha.Release, gamma.Release, beta.Release));
        Assert.Equal(File.Exists("/usr/sbin/needrestart"), gamma.HasNeedRestart);
        Assert.Equal(new[] { "alpha-shop.example", "Blog.Alpha-Shop.example" }, alpha.Domains.Select(d => d.Name));
        Assert.Equal(("alpha", "alpha-sftp-pw", "sftp.alpha-shop.example", true),
            (alpha.Instance.SftpUserName, alpha.Instance.SftpPassword, alpha.Instance.SftpHostName, alpha.Instance.SmtpOwn));
        Assert.Equal(new[] { MaterialIconKind.Check, MaterialIconKind.DownloadCircle }, alpha.Plugins.Select(p => p.Icon));
        // Plugins[1] starts uninstalled; setting Installed must notify Icon as well.
        Assert.PropertyChanged(alpha.Plugins[1], nameof(Plugin.Icon), () => alpha.Plugins[1].Installed = true);
        // Comparing in UTC keeps the two-to-four-hour window independent of the local offset.
        Assert.InRange(DateTime.UtcNow - alpha.BackupLastModified!.Value.ToUniversalTime(), TimeSpan.FromHours(2), TimeSpan.FromHours(4));
        Assert.Empty(gamma.Domains);

        // After a rescan the search also matches domain names, ignoring case, so blog.alpha finds
        // server 4711 through one of its domains.
        viewModel.SearchText = "blog.alpha";
        Assert.Equal(new long[] { 4711 }, Ids(viewModel));
    }

    [Fact]
    public async Task AptUpgradeRunsUpdateThenUpgradeOnTheTickedServersOnly()
    {
        // File.Delete does nothing when the file is absent; clearing it means the log holds only
        // this test's lines.
        File.Delete(".run/apt-get.log");
        var viewModel = new ServerViewModel();
        viewModel.Server[1].IsChecked = true;

        await viewModel.AptUpdate.Execute();

        // Exactly two lines show that only the one ticked server ran the command, update before
        // upgrade.
        Assert.Equal(new[] { "update", "-y upgrade" }, File.ReadAllLines(".run/apt-get.log"));
    }

    [Fact]
    public async Task RebootRestartsTheTickedServersAndReadsTheirStatus()
    {
        var viewModel = new ServerViewModel();
        viewModel.Server[0].IsChecked = true;

        await viewModel.Reboot.Execute();

        // Only the ticked first server reads starting; the others keep their own status.
        Assert.Equal(new[] { "starting", "running", "off" }, viewModel.Server.Select(s => s.Status));
    }

    [Fact]
    public async Task SaveStoresTheSelectedServersSettingsOnceAndTheyAreBackOnTheNextLoad()
    {
        var viewModel = new ServerViewModel();
        viewModel.SelectedServer = viewModel.Server[1];
        viewModel.SelectedServer.FastBillId = "FB-12";
        viewModel.SelectedServer.FastBillNr = "4712-1";

        await viewModel.SaveServerSettings.Execute();
        await viewModel.SaveServerSettings.Execute();

        // A new ServerService reloads from the same SettingsManager, whose in-memory copy the save
        // updated.
        var loaded = new ServerService().SourceCache.Items.OrderBy(s => s.ServerId).ToArray();
        Assert.Equal(("valrivia-key-beta", "FB-12", "4712-1"), (loaded[1].ValriviaApiKey, loaded[1].FastBillId, loaded[1].FastBillNr));
        Assert.Equal("", loaded[0].FastBillId);
        var settings = new Settings();
        Stand.Settings.LoadPluginSettings("HetznerSettings", settings);
        Assert.Single(settings.ServerSettings, s => s.ServerId == 4712);
    }

    [Fact]
    public void OpenSshAndOpenScpStartTheConfiguredClientsWithAddressKeyAndName()
    {
        var log = Path.GetTempFileName();
        var client = Path.GetTempFileName();
        File.WriteAllText(client, $"#!/bin/sh\necho \"$*\" >> {log}\n");
        // The script must be executable to be started as the client; SetUnixFileMode is available
        // only on Unix-like systems.
        File.SetUnixFileMode(client, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        Stand.Settings.CoreSettings.SSHClientExecutable = Stand.Settings.CoreSettings.SCPClientExecutable = client;
        var viewModel = new ServerViewModel();

        viewModel.SSH(viewModel.Server[0]);
        // SpinUntil returns false on timeout instead of throwing, so a client that never writes
        // shows up in the final assertion.
        SpinWait.SpinUntil(() => File.ReadAllLines(log).Length == 1, TimeSpan.FromSeconds(10));
        viewModel.SCP(viewModel.Server[0]);
        SpinWait.SpinUntil(() => File.ReadAllLines(log).Length == 2, TimeSpan.FromSeconds(10));

        // Each call passes the server name after -T, the program after -e, the key path after -i
        // and root@ with the server's Ipv4.
        Assert.Equal(new[] { "-T web-alpha -e ssh -i .run/id_ed25519 root@127.0.0.2", "-T web-alpha -e sftp -i .run/id_ed25519 root@127.0.0.2" },
            File.ReadAllLines(log));
    }

    [Fact]
    public void ConvertersColourRunningAndBackupsOfTheLastDayGreenAndAllElseRed()
    {
        object? Status(object? value) => new StatusConverter().Convert(value, typeof(IBrush), null, CultureInfo.InvariantCulture);
        object? Backup(object? value) => new DateTimeConverter().Convert(value, typeof(IBrush), null, CultureInfo.InvariantCulture);

        Assert.Equal(new object?[] { Brushes.Green, Brushes.Red }, new[] { Status("running"), Status("off") });
        // ToLocalTime converts the UTC time, while a local time passes through unchanged; 23 hours
        // ago is green, while 25 hours ago and null are red.
        Assert.Equal(new object?[] { Brushes.Green, Brushes.Red, Brushes.Red },
            new[] { Backup(DateTime.UtcNow.AddHours(-23)), Backup(DateTime.Now.AddHours(-25)), Backup(null) });
    }

    [Theory]
    [InlineData("running", false, false, true)]
    [InlineData("running", true, false, false)]
    [InlineData("running", true, true, true)]
    [InlineData("off", false, false, false)]
    public void ServerIsGoodWhenRunningAndWithoutNeedRestartOrRestartingAutomatically(string status, bool hasNeedRestart, bool isRestartAlways, bool good)
    {
        // Because the server starts as running, the running cases set Status to its current value,
        // which raises nothing for Status itself.
        var server = new Server(1, "", "running", "", "", "");
        var raised = new List<string?>();
        server.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        server.Status = status;
        server.HasNeedRestart = hasNeedRestart;
        server.IsRestartAlways = isRestartAlways;

        Assert.Equal(good ? (MaterialIconKind.CheckCircle, Brushes.Green) : (MaterialIconKind.AlertCircle, Brushes.Red),
            (server.IsGoodIcon, server.IsGoodColor));
        // Each of the three setter calls raises both IsGood properties once, whether or not the
        // value changed, so there are exactly three of each.
        Assert.Equal(3, raised.Count(name => name == nameof(Server.IsGoodIcon)));
        Assert.Equal(3, raised.Count(name => name == nameof(Server.IsGoodColor)));
    }
}
