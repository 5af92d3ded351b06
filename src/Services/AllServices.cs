/*
 * Owns one SQLite connection and hands out service objects, creating each on first access and
 * reusing it after that.
 */
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dortanex.Mobile.Common;
using SQLite;

namespace Dortanex.Mobile.Services
{
    public class AllServices
    {
        private readonly SQLiteAsyncConnection dbConnection;

        /// <summary>
        /// Every store made here shares this one connection to the database file at dbPath.
        /// </summary>
        public AllServices(string dbPath)
        {
            dbConnection = new SQLiteAsyncConnection(dbPath);
        }

        private StatusService statusService;

        public StatusService StatusService
        {
            get
            {
                return statusService ?? (statusService = new StatusService());
            }
        }

        private ServerData serverData;

        public ServerData ServerData
        {
            get
            {
                // On first access the ServerData constructor creates the ServerDTO table, blocking
                // until that is done.
                return serverData ?? (serverData = new ServerData(dbConnection));
            }
        }
    }
}
