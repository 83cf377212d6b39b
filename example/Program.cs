// The host's part: registers the host's settings (the file named first on the command line) and shows the
// plug-in's server page and Hetzner settings page in one window.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.ReactiveUI;
using Avalonia.Themes.Fluent;
using CommunityToolkit.Mvvm.DependencyInjection;
using DorneVel.Plugins.HetznerServer.ViewModels;
using DorneVel.Plugins.HetznerServer.Views;
using DorneVel.Shared.Service;
using Microsoft.Extensions.DependencyInjection;

// The settings path is the first command-line argument, so starting without one throws
// IndexOutOfRangeException, and SettingsManager reads the file at once. ServerService resolves
// ISettingsManager from Ioc.Default and casts it to SettingsManager, so this registration has to
// come before the app starts.
Ioc.Default.ConfigureServices(new ServiceCollection()
    .AddSingleton<ISettingsManager>(new SettingsManager(args[0]))
    .BuildServiceProvider());
AppBuilder.Configure<App>().UsePlatformDetect().UseReactiveUI().StartWithClassicDesktopLifetime(args);

public class App : Application
{
    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        // The DataGrid control gets no styles from FluentTheme, so its own Fluent resource is
        // included; the avares base URI is what a relative Source would resolve against.
        Styles.Add(new StyleInclude(new Uri("avares://example/")) { Source = new Uri("avares://Avalonia.Controls.DataGrid/Themes/Fluent.xaml") });
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Each tab gets its own new view model; under any other application lifetime no window
            // is created.
            desktop.MainWindow = new Window
            {
                Title = "Hetzner server plug-in",
                Width = 1600,
                Height = 700,
                Content = new TabControl
                {
                    Items =
                    {
                        new TabItem { Header = "Server", Content = new ServerView { DataContext = new ServerViewModel() } },
                        new TabItem { Header = "Hetzner", Content = new HetznerSettingsView { DataContext = new HetznerSettingsViewModel() } },
                    },
                },
            };
        }

        base.OnFrameworkInitializationCompleted();
    }
}
