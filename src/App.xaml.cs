/*
 * Starts the Xamarin.Forms app by showing a splash page inside a colored navigation bar, and
 * lazily builds one shared AllServices for the whole app, bound to a SQLite file path that the
 * platform's IFileHelper resolves.
 */
using Xamarin.Forms;
using Dortanex.Mobile.Services;
using Dortanex.Mobile.Interfaces;
namespace Dortanex.Mobile
{
    public partial class App : Application
    {
        static AllServices services;

        public static AllServices Services
        {
            get
            {
                // Built on first access and reused afterwards, so the platform IFileHelper must be
                // registered before Services is first read.
                if (services == null)
                {
                    services = new AllServices(DependencyService.Get<IFileHelper>().GetLocalFilePath("SRSQLite1.db3"));
                }
                return services;
            }
        }

        public App()
        {
            InitializeComponent();
            // Wrapping Splash in a NavigationPage lets later pages be pushed onto its navigation
            // stack.
            MainPage = new NavigationPage(new Splash())
            {
                BarBackgroundColor = Color.FromHex("#FE5622"),
                BarTextColor = Color.White
            };
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
