namespace DorneVel.Plugins.HetznerServer.Models;

/// <summary>
/// The plug-in's "HetznerSettings" section of the host's settings.
/// </summary>
public class Settings
{
    public string HetznerApiKey { get; set; } = "";

    public string HetznerApiUrl { get; set; } = "https://api.hetzner.cloud/v1";

    /// <summary>
    /// {0} is the server's IPv4 address.
    /// </summary>
    public string ValriviaApiUrl { get; set; } = "https://{0}/api";

    public List<ServerSetting> ServerSettings { get; set; } = new();
}
