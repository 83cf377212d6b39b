using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using CommunityToolkit.Mvvm.DependencyInjection;
using DorneVel.Shared.Service;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: AvaloniaTestApplication(typeof(Tests.Stand))]

namespace Tests;

/// <summary>
/// Registers the host's settings as the example does, over a copy of example/settings.json, with the
/// repository root as working folder (the key pair of the stand-ins lies in .run/). The stand-ins must run
/// (stubs/host/run).
/// </summary>
public static class Stand
{
    public static SettingsManager Settings { get; private set; } = null!;

    [ModuleInitializer]
    public static void Initialize()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "HetznerServer.slnx")))
        {
            root = Path.GetDirectoryName(root)!;
        }

        Directory.SetCurrentDirectory(root);
        var path = Path.GetTempFileName();
        File.Copy("example/settings.json", path, true);
        Settings = new SettingsManager(path);
        Ioc.Default.ConfigureServices(new ServiceCollection().AddSingleton<ISettingsManager>(Settings).BuildServiceProvider());
    }

    public static AppBuilder BuildAvaloniaApp()
    {
        return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }
}
