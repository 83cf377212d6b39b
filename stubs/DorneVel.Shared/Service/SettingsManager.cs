// Stand-in for the host's DorneVel.Shared library: the host's settings, kept in one JSON file whose top-level
// sections are "CoreSettings" and one per plug-in.
using DorneVel.Shared.Setting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorneVel.Shared.Service;

public class SettingsManager : ISettingsManager
{
    private readonly string _path;
    private readonly JObject _file;

    public SettingsManager(string path)
    {
        _path = path;
        _file = JObject.Parse(File.ReadAllText(path));
        CoreSettings = _file["CoreSettings"]?.ToObject<CoreSettings>() ?? new CoreSettings();
    }

    public CoreSettings CoreSettings { get; }

    public void LoadPluginSettings(string name, object target)
    {
        if (_file[name] is JToken section)
        {
            JsonConvert.PopulateObject(section.ToString(), target);
        }
    }

    public void SavePluginSettings(string name, object source)
    {
        _file[name] = JObject.FromObject(source);
        File.WriteAllText(_path, _file.ToString());
    }
}
