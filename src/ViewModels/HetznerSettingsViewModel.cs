/*
 * Exposes the stored Hetzner API key as a bindable property and reads it once, at construction,
 * from the plugin settings stored under the "HetznerSettings" name.
 */
namespace DorneVel.Plugins.HetznerServer.ViewModels
{
    using CommunityToolkit.Mvvm.DependencyInjection;

    using DorneVel.Plugins.HetznerServer.Models;
    using DorneVel.Shared.Service;
    using DorneVel.Shared.Setting;
    using DorneVel.Shared.ViewModels;
    public class HetznerSettingsViewModel : ViewModelBase
    {
        private string _apiKey;
        public HetznerSettingsViewModel()
        {
            SettingsManager settingsManager = (SettingsManager) Ioc.Default.GetService<ISettingsManager>();
            Settings settings = new Settings();
            // A fresh Settings object is passed in and its HetznerApiKey is read afterwards, so
            // this load must run before the assignment below.
            settingsManager.LoadPluginSettings("HetznerSettings", settings);
            this.ApiKey = settings.HetznerApiKey;
        }

        public string ApiKey
        {
            get { return _apiKey; }
            set { SetAndRaisePropertyChanged(ref _apiKey, value); }
        }
    }
}
