/*
 * Edits a ServerDTO held in BindingContext: the product picker is filled on construction, and Save
 * stores the record and closes the page. Delete removes it and closes the page only after
 * confirmation.
 */
using System;
using Xamarin.Forms;
using Dortanex.Mobile.Common;

namespace Dortanex.Mobile
{
    public partial class ServerSetup : ContentPage
    {
        public ServerSetup()
        {
            InitializeComponent();
            PopulateProductTypes();
        }

        private void PopulateProductTypes()
        {
            this.ProductSelector.ItemsSource = Products.Types;
            this.ProductSelector.TextColor = Color.White;
        }

        public async void OnSaveClicked(object sender, EventArgs e)
        {
            // The caller must set BindingContext to a ServerDTO first, because any other value
            // makes this cast throw.
            var server = (ServerDTO)BindingContext;
            await App.Services.ServerData.Save(server);
            await Navigation.PopAsync();
        }

        public async void OnDeleteServerClicked(object sender, EventArgs e)
        {
            var server = (ServerDTO)BindingContext;
            // Choosing "No" leaves both the record and the page as they are.
            if (await DisplayAlert("Delete Server", $"Are you sure you wish to remove {server.ServerName}?", "Yes", "No"))
            {
                await App.Services.ServerData.Delete(server);
                await Navigation.PopAsync();
            }
        }

    }
}
