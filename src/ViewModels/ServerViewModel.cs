/*
 * Drives the server list page by binding a filtered, ServerId-sorted view of the ServerService
 * cache. It tracks the row picked in the grid and offers commands that act on each checked server
 * or set the checkbox on all listed rows. Selecting a row opens the side pane and rebuilds Json, a
 * serialized Customers snapshot of the listed servers and their domains. SearchText feeds the
 * filter, and SSH and SCP launch external clients whose executable and argument template come from
 * the core settings.
 */
namespace DorneVel.Plugins.HetznerServer.ViewModels
{
    using Avalonia.Controls;
    using Avalonia.Data;

    using CommunityToolkit.Mvvm.DependencyInjection;

    using DynamicData;
    using DynamicData.Binding;

    using Newtonsoft.Json;

    using DorneVel.Plugins.HetznerServer.Models;
    using DorneVel.Plugins.HetznerServer.Service;
    using DorneVel.Shared.Service;
    using DorneVel.Shared.Setting;
    using DorneVel.Shared.ViewModels;

    using ReactiveUI;

    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Reactive;

    public class ServerViewModel : ViewModelBase
    {

        /// <summary>
        /// Holds the SourceCache that feeds _server, and each action command hands checked servers
        /// to it.
        /// </summary>
        public readonly ServerService ServerService;

        /// <summary>
        /// Set through Bind in the constructor pipeline, it holds only servers that match the
        /// search text, ordered by ServerId.
        /// </summary>
        protected readonly ReadOnlyObservableCollection<Models.Server> _server;

        private SettingsManager _settingsManager;
        public ReactiveCommand<SelectionChangedEventArgs, Unit> SelectionChanged { get; }

        public ReactiveCommand<Unit, Unit> SaveServerSettings { get; }

        public ReactiveCommand<Unit, Unit> AptUpdate { get; }
        public ReactiveCommand<Unit, Unit> ReScan { get; }
        public ReactiveCommand<Unit, Unit> Reboot { get; }

        public ReactiveCommand<Unit, Unit> SelectAll { get; }
        public ReactiveCommand<Unit, Unit> DeSelectAll { get; }


        public ReadOnlyObservableCollection<Models.Server> Server => _server;
        /// <summary>
        /// Starts as true, so the details pane is open before any row is selected.
        /// </summary>
        private bool _isPagePaneOpen = true;
        public ServerViewModel()
        {
            Title = "Server";
            ServerService = new ServerService();
            // A placeholder server with empty text fields, so bindings and SaveServerSettings have
            // an object before the user picks a row.
            SelectedServer = new Models.Server(1, "", "", "", "", "");
            SelectionChanged = ReactiveCommand.Create<SelectionChangedEventArgs>((s) =>
            {
                // The event source is taken as the DataGrid, and its SelectedItem becomes the
                // selected server.
                var dataGrid = s.Source as DataGrid;

                SelectedServer = dataGrid.SelectedItem as Models.Server;
                IsPagePaneOpen = true;

                // Json covers every server in the filtered list, not just the selected one; if the
                // search text "web" matches two servers, Data gets two Customer entries.
                Customers customers = new Customers();

                foreach (var svr in _server)
                {
                    Customer cust = new Customer();
                    cust.Name = svr.Name;
                    cust.Ip4 = svr.Ipv4;
                    cust.ApiKey = svr.ValriviaApiKey;
                    foreach (var d in svr.Domains)
                    {
                        cust.Domains.Add(new Domain() { DomainName = d.Name });
                    }
                    customers.Data.Add(cust);
                }

                // Default Newtonsoft settings are used, so the JSON keys match the property names
                // Ip4, ApiKey, Name, Domains and DomainName.
                Json = JsonConvert.SerializeObject(customers);
            });

            SaveServerSettings = ReactiveCommand.Create(() =>
            {
                // Saves the current selection, which is the placeholder until a row has been
                // picked.
                ServerService.SaveSettings(SelectedServer);
            });

            // AptUpdate, Reboot and ReScan ignore the grid selection and make one service call per
            // checked server, in the list's ServerId order.
            AptUpdate = ReactiveCommand.Create(() =>
            {
                foreach (var svr in Server)
                {
                    if (svr.IsChecked)
                    {
                        this.ServerService.DoAptUpgrade(svr);
                    }
                }
            });

            Reboot = ReactiveCommand.Create(() =>
            {
                foreach (var svr in Server)
                {
                    if (svr.IsChecked)
                    {
                        this.ServerService.DoReboot(svr);
                    }
                }
            });

            ReScan = ReactiveCommand.Create(() =>
            {
                foreach (var svr in Server)
                {
                    if (svr.IsChecked)
                    {
                        this.ServerService.DoReScan(svr);
                    }
                }
            });

           

            // SelectAll and DeSelectAll reach only servers in the filtered list, so servers hidden
            // by the search keep their checkbox state.
            SelectAll = ReactiveCommand.Create(() =>
            {
                foreach (var svr in Server)
                {
                    svr.IsChecked = true;
                }
            });

            DeSelectAll = ReactiveCommand.Create(() =>
            {
                foreach (var svr in Server)
                {
                    svr.IsChecked = false;
                }
            });


            // SSH and SCP read CoreSettings through this field each time they are called.
            _settingsManager = (SettingsManager)Ioc.Default.GetService<ISettingsManager>();


            // Pipeline from the service cache to the bound collection: filter on the current
            // search text, then sort by ServerId. The filter reads _searchText when each item is
            // evaluated, which is why SearchText calls Refresh on the cache after changing it.
            ServerService.SourceCache.Connect()
                .Filter(x => x.Name.Contains(_searchText, StringComparison.OrdinalIgnoreCase) || x.ServerId.ToString().Contains(_searchText, StringComparison.OrdinalIgnoreCase) || x.Domains.Count(d=> d.Name.Contains(_searchText, StringComparison.OrdinalIgnoreCase)) > 0)
                .Sort(SortExpressionComparer<Models.Server>.Ascending(t => t.ServerId), SortOptimisations.None, 100)
                .Bind(out _server)
                .Subscribe();
        }

        public bool IsPagePaneOpen
        {
            get => _isPagePaneOpen;
            set => SetAndRaisePropertyChanged(ref _isPagePaneOpen, value);
        }


        /// <summary>
        /// Starts empty, and Contains with an empty string is true, so every server passes the
        /// filter until text is typed.
        /// </summary>
        private string _searchText = "";


        public string SearchText
        {
            get => _searchText;
            set
            {
                SetAndRaisePropertyChanged(ref _searchText, value);
                // Runs after the field is set, so when the filter is re-evaluated for each item it
                // already reads the new text.
                ServerService.SourceCache.Refresh();
            }
        }

        private Models.Server? _selectedServer;
        public Models.Server? SelectedServer
        {
            get => _selectedServer;
            set => SetAndRaisePropertyChanged(ref _selectedServer, value);
        }

        private string? _json;
        public string? Json
        {
            get => _json;
            set => SetAndRaisePropertyChanged(ref _json, value);
        }

        /// <summary>
        /// The argument template is formatted with {0} as the server IPv4 address, {1} as the
        /// private key path and {2} as the server name; for example, a template "-i {1} root@{0}"
        /// becomes "-i &lt;key path&gt; root@&lt;ip&gt;".
        /// </summary>
        public void SSH(Models.Server server)
        {
            using Process process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = _settingsManager.CoreSettings.SSHClientExecutable,
                    Arguments = string.Format(_settingsManager.CoreSettings.SSHClientExecutableArgs, server.Ipv4, _settingsManager.CoreSettings.PrivateSSHKeyPath, server.Name)
                }
            };

            // Start launches the client and returns without waiting for it to exit.
            process.Start();
        }

        /// <summary>
        /// Uses the same placeholder order as SSH, filled into the SCP executable's own argument
        /// template.
        /// </summary>
        public void SCP(Models.Server server)
        {
            using Process process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = _settingsManager.CoreSettings.SCPClientExecutable,
                    Arguments = string.Format(_settingsManager.CoreSettings.SCPClientExecutableArgs, server.Ipv4, _settingsManager.CoreSettings.PrivateSSHKeyPath, server.Name)
                }
            };

            process.Start();
        }
    }
}
