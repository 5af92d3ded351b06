/*
 * Holds catalog status as display strings in "Label : value" form, each field starting with a
 * fixed sample value.
 */
using System;

namespace Dortanex.Mobile.Common
{
    public class CatalogStatusDTO
    {
        /// <summary>
        /// The label is part of each value, so a field can be shown as is without further
        /// formatting.
        /// </summary>
        public string Version = "Catalog Version : 7.0.1.827";
        public string WebsiteStatus = "Website Status : Online";
        public string ManagementServerStatus = "Management Service Status : Online";
        public string ServerUrl = "Catalog URL : catalog.host.example:5443";
        public string DatabaseName = "Databse Name : DevGold";
        public string LiveEntities = "Number of Live Entities : 6992";
        public string PublishInProgress = "Publish in progress : false";
        public string LaunchInProgress = "Launch in progress : true";
         

    }
}
