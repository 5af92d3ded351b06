/*
 * Shows a splash page without a navigation bar, where tapping the SplashScreen element pushes the
 * main menu.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dortanex.Mobile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Splash : ContentPage
	{
		public Splash()
		{
			InitializeComponent();

            this.SplashScreen.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command((view) => GotoMenu())
            });
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including a return from the menu.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private async void GotoMenu()
        {
            // The splash page stays beneath the menu on the stack.
            await Navigation.PushAsync(new MainMenu());
        }
    }
}
