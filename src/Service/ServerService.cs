/*
 * Loads the account's servers once, in the constructor: the HetznerSettings section fills
 * _settings, the Hetzner API's server list becomes Server objects merged with their stored
 * settings, and SourceCache keeps them keyed by ServerId. The public methods then act on one
 * Server through shared private helpers: Hetzner for bearer-authenticated API calls, Connect for a
 * root SSH session and Send for every HTTP request. Every call blocks, and a non-success HTTP
 * status throws out of Send.
 */
using System.Net.Http.Headers;
using CommunityToolkit.Mvvm.DependencyInjection;
using DorneVel.Plugins.HetznerServer.Models;
using DorneVel.Shared.Service;
using DynamicData;
using Newtonsoft.Json.Linq;
using Renci.SshNet;

namespace DorneVel.Plugins.HetznerServer.Service;

/// <summary>
/// Reads the servers of the Hetzner account and administers them over the Hetzner API, SSH and each server's
/// Valrivia instance. Every call is synchronous.
/// </summary>
public class ServerService
{
    private readonly SettingsManager _settingsManager;
    private readonly Settings _settings = new();
    private readonly HttpClient _httpClient = new();

    public SourceCache<Server, long> SourceCache { get; } = new(s => s.ServerId);

    public ServerService()
    {
        // The explicit cast throws InvalidCastException when a different ISettingsManager is
        // registered; with none registered it yields null and the next line throws.
        _settingsManager = (SettingsManager)Ioc.Default.GetService<ISettingsManager>();
        // PopulateObject only overwrites the keys the section has, so the defaults in Settings
        // remain for absent keys, and a missing section leaves all of them.
        _settingsManager.LoadPluginSettings("HetznerSettings", _settings);

        foreach (var json in Hetzner(HttpMethod.Get, "/servers")["servers"]!)
        {
            var server = new Server((long)json["id"], (string)json["name"], (string)json["status"],
                (string)json.SelectToken("server_type.name"), (string)json.SelectToken("public_net.ipv4.ip"),
                (string)json.SelectToken("public_net.ipv6.ip"));
            server.Datum = ((DateTime)json["created"]).ToString("dd.MM.yyyy");
            var setting = _settings.ServerSettings.FirstOrDefault(s => s.ServerId == server.ServerId);
            if (setting != null)
            {
                server.ValriviaApiKey = setting.ValriviaApiKey;
                server.FastBillId = setting.FastBillId;
                server.FastBillNr = setting.FastBillNr;
            }

            SourceCache.AddOrUpdate(server);
        }
    }

    /// <summary>
    /// Stores the server's Valrivia key and FastBill data, replacing its earlier entry.
    /// </summary>
    public void SaveSettings(Server server)
    {
        // Removing first keeps a single entry per ServerId, so saving twice does not duplicate it;
        // the whole Settings object, API key included, is written back.
        _settings.ServerSettings.RemoveAll(s => s.ServerId == server.ServerId);
        _settings.ServerSettings.Add(new ServerSetting(server.ServerId, server.ValriviaApiKey, server.FastBillId, server.FastBillNr));
        _settingsManager.SavePluginSettings("HetznerSettings", _settings);
    }

    public void DoReScan(Server server)
    {
        ReadStatus(server);
        using (var ssh = Connect(server))
        {
            // Sources os-release in the remote shell and prints VERSION_ID; Trim drops the
            // trailing newline.
            server.Release = ssh.RunCommand(". /etc/os-release; echo $VERSION_ID").Result.Trim();
            server.HasNeedRestart = ssh.RunCommand("command -v needrestart").ExitStatus == 0;
            // Exits 0 only if some file under /etc/needrestart sets $nrconf{restart} to a between
            // any two characters, such as 'a'. With -s, a missing folder stays silent and just
            // counts as false.
            server.IsRestartAlways = ssh.RunCommand(@"grep -rqsE '^\$nrconf\{restart\}\s*=\s*.a.' /etc/needrestart").ExitStatus == 0;
        }

        // Without a ValriviaApiKey the instance API is not asked, so Domains, Instance, Plugins
        // and BackupLastModified keep their earlier values.
        if (!string.IsNullOrEmpty(server.ValriviaApiKey))
        {
            var request = new HttpRequestMessage(HttpMethod.Get, string.Format(_settings.ValriviaApiUrl, server.Ipv4) + "/instance");
            request.Headers.Add("ApiKey", server.ValriviaApiKey);
            var answer = JObject.Parse(Send(request));
            var instance = answer["instance"]!;
            server.Domains = answer["domains"]!.Select(d => new Domain((string)d["name"])).ToList();
            server.Instance = new Instance
            {
                SftpUserName = (string)instance["sftpUserName"],
                SftpPassword = (string)instance["sftpPassword"],
                SftpHostName = (string)instance["sftpHostName"],
                SmtpOwn = (bool)instance["smtpOwn"],
            };
            server.Plugins = answer["plugins"]!
                .Select(p => new Plugin { Uuid = (string)p["uuid"], Title = (string)p["title"], Installed = (bool)p["installed"] })
                .ToList();
            // A missing or null backupLastModified token yields null, which DateTimeConverter
            // shows red.
            server.BackupLastModified = (DateTime?)answer["backupLastModified"];
        }
    }

    public void DoAptUpgrade(Server server)
    {
        using var ssh = Connect(server);
        // With &&, the upgrade runs only after the update succeeded.
        ssh.RunCommand("apt-get update && apt-get -y upgrade");
    }

    public void DoReboot(Server server)
    {
        Hetzner(HttpMethod.Post, $"/servers/{server.ServerId}/actions/reboot");
        // Status is read right after the reboot request, so it shows the state at that moment
        // rather than after the restart finishes.
        ReadStatus(server);
    }

    private void ReadStatus(Server server)
    {
        server.Status = (string)Hetzner(HttpMethod.Get, $"/servers/{server.ServerId}")["server"]!["status"];
    }

    private SshClient Connect(Server server)
    {
        var ssh = new SshClient(server.Ipv4, "root", new PrivateKeyFile(_settingsManager.CoreSettings.PrivateSSHKeyPath));
        ssh.Connect();
        return ssh;
    }

    private JObject Hetzner(HttpMethod method, string path)
    {
        var request = new HttpRequestMessage(method, _settings.HetznerApiUrl + path);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _settings.HetznerApiKey);
        return JObject.Parse(Send(request));
    }

    private string Send(HttpRequestMessage request)
    {
        // Blocks on the request and on reading the body; EnsureSuccessStatusCode throws
        // HttpRequestException for a non-success status.
        return _httpClient.Send(request).EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
    }
}
