using SQLite;

namespace Dortanex.Mobile.Common
{
   public class ServerDTO
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string ServerName { get; set; }
        public string ServerUri { get; set; }
        public string ServerPort { get; set; }
        public string ApplicationSuffix { get; set; }
        /// <summary>
        /// Joins ApplicationSuffix as given; it carries its own leading slash, such as "/Catalog".
        /// </summary>
        public string FullUri
        {
            get
            {
                // Uses plain http; a null port gives "host:" with nothing after the colon.
                return "http://" + ServerUri + ":" + ServerPort + ApplicationSuffix;
            }
           
        }
        public string Type { get; set; }
        public bool IsActive { get; set; }
        public bool IsEnabled { get; set; }
    }
}
