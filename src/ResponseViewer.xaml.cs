/*
 * Shows a text string given to the constructor, writing it into the page's element named Content
 * each time the page appears.
 */
using Newtonsoft.Json;
using Dortanex.Mobile.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dortanex.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResponseViewer : ContentPage
    {

        private string _content;

        public ResponseViewer(string content)
        {
            InitializeComponent();
            _content = content;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // This is set on appearing, not in the constructor, so the stored text is written
            // again whenever the page returns to view.
            Content.Text = _content;
        }

    }
}
