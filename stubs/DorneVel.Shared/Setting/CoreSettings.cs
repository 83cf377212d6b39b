// Stand-in for the host's DorneVel.Shared library: the host's own settings that the plug-in reads.
namespace DorneVel.Shared.Setting;

public class CoreSettings
{
    public string SSHClientExecutable { get; set; } = "";
    public string SSHClientExecutableArgs { get; set; } = "";
    public string SCPClientExecutable { get; set; } = "";
    public string SCPClientExecutableArgs { get; set; } = "";
    public string PrivateSSHKeyPath { get; set; } = "";
}
