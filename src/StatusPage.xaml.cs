/*
 * Shows one server's status on a page built from XAML. When the page appears and the server's Id
 * equals 99999, it fills and unhides catalog labels from a new CatalogStatusDTO without calling
 * any service. For any other server, it awaits the status service and writes the server name, type
 * and returned fields into labels, or shows the error labels instead. The two button handlers
 * issue their own service calls for logs or status and push the result onto a ResponseViewer page.
 */
using System;
using Dortanex.Mobile.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dortanex.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatusPage : ContentPage
    {
        /// <summary>
        /// Set once by the constructor and read by every service call on this page.
        /// </summary>
        private ServerDTO currentServer;
        public StatusPage(ServerDTO server)
        {
            InitializeComponent();
            this.currentServer = server;
        }
        /// <summary>
        /// Xamarin.Forms calls this each time the page becomes visible, so status is fetched again
        /// on every return to it.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // This branch makes no service call: the catalog labels get their text from a freshly
            // constructed CatalogStatusDTO and are made visible here.
            if (currentServer.Id == 99999)
            {
                CatalogStatusDTO catalogStatus = new CatalogStatusDTO();
                this.CatalogWebsiteStatus.IsVisible = true;
                this.CatalogWebsiteStatus.Text = catalogStatus.WebsiteStatus;

                this.ManagementServerStatus.IsVisible = true;
                this.ManagementServerStatus.Text = catalogStatus.ManagementServerStatus;

                this.CatalogServerUrl.IsVisible = true;
                this.CatalogServerUrl.Text = catalogStatus.ServerUrl;

                this.DatabaseName.IsVisible = true;
                this.DatabaseName.Text = catalogStatus.DatabaseName;

                this.LiveEntities.IsVisible = true;
                this.LiveEntities.Text = catalogStatus.LiveEntities;

                this.PublishInProgress.IsVisible = true;
                this.PublishInProgress.Text = catalogStatus.PublishInProgress;

                this.LaunchInProgress.IsVisible = true;
                this.LaunchInProgress.Text = catalogStatus.LaunchInProgress;

            }
            else
            {
                // Adapt feedback to user
                var status = await App.Services.StatusService.GetStatus(currentServer);

                ServerName.Text = @"Server Name : " + currentServer.ServerName;
                Type.Text = @"Server Type : " + currentServer.Type;
                // On error, only the error labels change; the version, status and system labels
                // keep whatever text they already had.
                if (status.StatusError.HasError)
                {
                    this.Error.IsVisible = true;
                    this.ErrorReason.IsVisible = true;
                    this.Error.Text = "Error : Unable to retrieve Status information";
                    this.ErrorReason.Text = @"Error Description : " + status.StatusError.ErrorMessage;
                }
                else
                {
                    // The error labels are hidden explicitly because an earlier appearance of the
                    // page may have shown them.
                    this.Error.IsVisible = false;
                    this.ErrorReason.IsVisible = false;
                    this.Version.Text = @"Version : " + status.Version;
                    this.DatastoreStatus.Text = @"Status : " + status.Status;
                    this.DateImported.Text = @"DateImported : " + status.DateImported;
                    this.DateExtracted.Text = "DateExtracted : " + status.DateExtracted;
                    this.DatastoreName.Text = "DatastoreName : " + status.DatastoreName;

                    if (status.Version.Contains("3.0.0.") && status.SysInfo != null)
                    {
                        this.CPUUsage.Text = "CPU Usage : " + status.SysInfo.CPUUsage;
                        this.AvailableRAM.Text = "Available RAM : " + status.SysInfo.AvailableRAM;
                        this.CommittedRAM.Text = "Committed RAM : " + status.SysInfo.CommittedRAM;
                        this.DiskName.Text = "Deployed to disk : " + status.SysInfo.DriveInfo.Drive;
                        this.AvailableDiskSpace.Text = "Available Disk Space : " + status.SysInfo.DriveInfo.AvailableSpace;
                        this.TotalDiskSpace.Text = "Total Disk Space : " + status.SysInfo.DriveInfo.TotalSize;
                    }
                }
            }


        }
        // Button event handlers
        async void OnLogsClicked(object sender, EventArgs e)
        {
            // Logs are requested fresh on each tap, not cached.
            var logs = await App.Services.StatusService.GetLogs(currentServer);
            await Navigation.PushAsync(new ResponseViewer(logs));
        }
        async void OnRawResponseClick(object sender, EventArgs e)
        {
            // This issues a new status request, so the raw content shown can differ from the
            // values shown in the labels.
            var status = await App.Services.StatusService.GetStatus(currentServer);
            await Navigation.PushAsync(new ResponseViewer(status.Content));
        }

    }
}
