// Stand-in for the host's DorneVel.Shared library: the service the host registers; the plug-in casts it to
// SettingsManager.
namespace DorneVel.Shared.Service;

public interface ISettingsManager
{
}
