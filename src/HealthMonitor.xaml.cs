/*
 * Shows the saved servers as a list of rows and keeps their health icons current with a background
 * loop. When the page appears, it loads the servers, shows either the welcome layout or the server
 * list, and starts Poller. When it disappears, it cancels that loop through the shared
 * CancellationTokenSource. Each loop pass reloads the servers, sets IsActive from a status poll,
 * and hands the list to RenderServers, which rebuilds every row on the main thread. Tapping a row
 * or its config icon opens the status or setup page for that row's server.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dortanex.Mobile.Common;
using Dortanex.Mobile.Services;
using Xamarin.Forms;

namespace Dortanex.Mobile
{
    public partial class HealthMonitor : ContentPage
    {
        /// <summary>
        /// Holds the health icon image of each row, indexed by the server's position in the list
        /// passed to RenderServers. Every render overwrites the slots from zero, so only the latest
        /// render's slots are current.
        /// </summary>
        private Image[] healthIcons = new Image[99];

        /// <summary>
        /// Shared by Poller and OnDisappearing. Each Poller call replaces it, so cancelling it ends
        /// only the latest loop; any earlier loop was already cancelled when it was replaced.
        /// </summary>
        private CancellationTokenSource source;

        public HealthMonitor()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            var servers = await App.Services.ServerData.GetAll();

            // Both layouts are hidden first so that exactly one ends up visible, even when the
            // page reappears with a different server count.
            welcomeLayout.IsVisible = false;
            serversLayout.IsVisible = false;

            if (servers.Count == 0)
            {
                welcomeLayout.IsVisible = true;
            }
            else
            {
                serversLayout.IsVisible = true;
                RenderServers(servers);
            }

            // Poller returns as soon as the loop is started, so this await does not wait for
            // polling. Each return to this page, for example back from ServerSetup, reloads the
            // servers and starts a fresh loop.
            await Poller(servers);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Null-conditional because the page can disappear before any loop has started, for
            // example when no servers existed.
            source?.Cancel();
        }

        /// <summary>
        /// Starts a long-running background loop that reloads the servers every 30 seconds, polls
        /// each enabled one and redraws the list, until the page disappears or the next loop starts;
        /// returns at once when no servers exist, so an empty list is never polled.
        /// </summary>
        private async Task Poller(List<ServerDTO> servers)
        {
            if (servers.Count == 0)
            {
                return;
            }

            // Cancels a loop from an earlier appearance before replacing the source. The old loop
            // holds its own token, so it stops at its next wait.
            source?.Cancel();
            source = new CancellationTokenSource();
            var token = source.Token;

            // The loop runs on a dedicated thread, so blocking on .Result and on the wait do not
            // hold up the UI; only RenderServers touches the page, and it marshals to the main
            // thread.
            Task.Factory.StartNew(() =>
            {
                do
                {
                    // Reloads on every pass, so servers added or edited while the loop runs are
                    // picked up. This rebinds the captured servers parameter to the fresh list.
                    servers = App.Services.ServerData.GetAll().Result;
                    var svc = new StatusService();

                    for (int i = 0; i < servers.Count; i++)
                    {
                        var server = servers[i];

                        // The server with Id 99999 is never polled. It awaits GetDummyStatus and
                        // is marked active whether or not it is enabled, and the check below skips
                        // it.
                        if (server.Id == 99999)
                        {
                            svc.GetDummyStatus().Wait();
                            server.IsActive = true;
                        }

                        if (server.IsEnabled && server.Id != 99999)
                        {
                            // Any error from the poll marks the server inactive. Disabled servers
                            // keep their previous IsActive value, which SetHealthIcon ignores for
                            // them.
                            var csStatus = svc.PollStatus(server).Result;

                            if (csStatus.HasError)
                            {
                                server.IsActive = false;
                            }
                            else
                            {
                                server.IsActive = true;
                            }

                        }
                    }

                    RenderServers(servers);
                    // Waits after rendering, so the first poll result appears without the 30
                    // second wait; a cancel ends the wait.
                    token.WaitHandle.WaitOne(30000);
                } while (!token.IsCancellationRequested);
            }, token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private void RenderServers(List<ServerDTO> servers)
        {
            // Marshalled because the poll loop calls this from a background thread, and the page's
            // views may only be changed on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Every call rebuilds all rows from scratch, so the row order always follows the
                // list order.
                serversList.Children.Clear();

                for (int i = 0; i < servers.Count; i++)
                {

                    var server = servers[i];
                    var stk = new StackLayout
                    {
                        HeightRequest = 40,
                        Padding = new Thickness(0, 0, 0, 0),
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        ClassId = server.Id.ToString()
                    };

                    // server is declared inside the loop, so each handler captures its own row's
                    // server rather than the last one.
                    stk.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(view =>
                        {
                            StatusClick(server);
                        })
                    });

                    var serverImage = new Image { Aspect = Aspect.AspectFit };
                    serverImage.Source = GetProductTypeIcon(server.Type);
                    stk.Children.Add(serverImage);

                    var serverName = new Label() { VerticalTextAlignment = TextAlignment.Center };
                    serverName.SetBinding(Label.TextProperty, "ServerName");
                    serverName.BindingContext = server;
                    serverName.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                    serverName.HorizontalOptions = LayoutOptions.StartAndExpand;
                    serverName.TextColor = Color.White;
                    stk.Children.Add(serverName);

                    var healthImage = new Image { Aspect = Aspect.AspectFit };
                    // Stored by row index so SetHealthIcon can reach the image by index; for
                    // example, the third server in the list writes slot 2.
                    healthIcons[i] = healthImage;
                    SetHealthIcon(server, i);
                    stk.Children.Add(healthIcons[i]);


                    var configImage = new Image { Aspect = Aspect.AspectFit };
                    configImage.Source = FileImageSource.FromFile("config_icon.png");

                    configImage.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(view =>
                        {
                            OnEditClick(server);
                        })
                    });

                    stk.Children.Add(configImage);
                    serversList.Children.Add(stk);
                }
            });
        }

        private void SetHealthIcon(ServerDTO server, int index)
        {
            // Disabled takes precedence over IsActive, so a disabled server shows the disabled
            // icon even when IsActive is true, as the 99999 server can be. The two later checks
            // cover the remaining enabled cases, so every server gets exactly one icon.
            if (!server.IsEnabled)
            {
                healthIcons[index].Source = FileImageSource.FromFile("status_disabled_icon.png");
                return;
            }

            if (server.IsEnabled && server.IsActive)
            {
                healthIcons[index].Source = FileImageSource.FromFile("status_active_icon.png");
                return;
            }

            if (server.IsEnabled && !server.IsActive)
            {
                healthIcons[index].Source = FileImageSource.FromFile("status_inactive_icon.png");
                return;
            }
        }

        /// <summary>
        /// Determine which icon to show in list of servers
        /// </summary>
        /// <param name="type">The type of server</param>
        /// <returns>The ImageSource</returns>
        private ImageSource GetProductTypeIcon(string type)
        {
            // Matching is exact and case-sensitive. An unknown type, or null, falls back to the
            // same icon as Catalog Services.
            switch (type)
            {
                case "Catalog Services":
                    return FileImageSource.FromFile("cs_icon.png");

                case "Configure Price Quote":
                    return FileImageSource.FromFile("cpq_icon.png");

                case "Catalog":
                    return FileImageSource.FromFile("catalog_icon.png");

                case "SMP":
                    return FileImageSource.FromFile("provisioning_icon.png");

                case "Order Management":
                    return FileImageSource.FromFile("om_icon.png");

                default:
                    return FileImageSource.FromFile("cs_icon.png");
            }
        }

        public async void OnAddClick(object sender, EventArgs e)
        {
            // Binds ServerSetup to a new ServerDTO, whereas OnEditClick binds the existing
            // instance from the row.
            await Navigation.PushAsync(new ServerSetup
            {
                BindingContext = new ServerDTO()
            });
        }

        private async void OnEditClick(ServerDTO server)
        {
            // Passes the same DTO instance the row was built from, not a copy.
            await Navigation.PushAsync(new ServerSetup
            {
                BindingContext = server
            });
        }

        public async void StatusClick(ServerDTO server)
        {
            // Disabled servers have no status page; they get an alert and no navigation.
            if (!server.IsEnabled)
            {
                await DisplayAlert("Server Inactive", "Status is unavailable for inactive servers", "OK");
                return;
            }

            await Navigation.PushAsync(new StatusPage(server));
        }

    }
}
