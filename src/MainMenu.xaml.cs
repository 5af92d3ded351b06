/*
 * Main menu page that hides the navigation bar whenever it is shown and makes a tap on the health
 * monitor tile push a new HealthMonitor page onto the navigation stack.
 */
namespace Dortanex.Mobile
{
    using System;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class MainMenu : ContentPage
    {
        public MainMenu()
        {
            InitializeComponent();
        }

        public void OnTestClick()
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // -- Hide the Toolbar and all navigation
            NavigationPage.SetHasNavigationBar(this, false);

            // HEALTH MONITOR
            if (this.HealthMonitorTile.GestureRecognizers.Count == 0)
            {
                // OnAppearing runs every time the page is shown again, so the count check keeps
                // later appearances from adding extra tap handlers that would push duplicate
                // pages.
                this.HealthMonitorTile.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command((view) => this.OnHealthMonitorButtonClick())
                });
            }
        }

        private async void OnHealthMonitorButtonClick()
        {
            await this.Navigation.PushAsync(new HealthMonitor());
        }
    }
}
