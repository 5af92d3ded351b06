/*
 * Checks server health over HTTP and reads status, system info and logs. One HttpClient is used
 * for all calls. Each URL starts from ServerDTO.FullUri and adds a path: GetSuffix picks it from
 * the server type for status calls, and sysinfo and logs use fixed paths. Failures do not escape
 * as exceptions once a request starts. They come back as error DTOs, null or message text. The URI
 * is built before each try, so a malformed address throws to the caller.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dortanex.Mobile.Common;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dortanex.Mobile.Services
{
    public class StatusService
    {
        private HttpClient client;
        const string StatusUrl = "http://www.google.com";

        public StatusService()
        {
            client = new HttpClient();
            // Response bodies over 256000 bytes fail while buffering; callers catch this as an
            // exception.
            client.MaxResponseContentBufferSize = 256000;
            // A server that does not answer within two seconds raises a cancellation, which the
            // callers report as an error message.
            client.Timeout = TimeSpan.FromSeconds(2);
            client.DefaultRequestHeaders.Add("Accept", "application/json");
        }

        /// <summary>
        /// Always reports no error and contacts no server.
        /// </summary>
        public async Task<StatusErrorDTO> GetDummyStatus()
        {
            var poll = new StatusErrorDTO();
            poll.HasError = false;
            return poll;
        }


        /// <summary>
        /// Reports only whether the status URL answers with a success code. The body is not read.
        /// </summary>
        public async Task<StatusErrorDTO> PollStatus(ServerDTO server)
        {
            var result = new StatusErrorDTO();
            result.HasError = false;
            var url = server.FullUri + GetSuffix(server.Type);
            var uri = new Uri(url);
            try
            {
                var response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                    return result;
                else
                {
                    result.HasError = true;
                    result.ErrorMessage = "Status unreachable: " + response.StatusCode.ToString();
                    return result;
                }
            }
            catch (Exception ex)
            {
                result.HasError = true;
                result.ErrorMessage = ex.Message;
                return result;
            }

        }

        /// <summary>
        /// Fetches and parses the status JSON. Any non-success code, parse failure or failure in
        /// BuildStatus becomes a StatusDTO whose StatusError holds the message.
        /// </summary>
        public async Task<StatusDTO> GetStatus(ServerDTO server)
        {
            var url = server.FullUri + GetSuffix(server.Type);
            var uri = new Uri(url);
            try
            {
                var response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();

                    JObject o = JObject.Parse(content);
                    // Awaited inside the try, so exceptions from BuildStatus are caught here too.
                    return await BuildStatus(server, o);
                }
                else
                {
                    return new StatusDTO { StatusError = new StatusErrorDTO { HasError = true, ErrorMessage = "Unreachable: " + response.StatusCode } };

                }
            }
            catch (Exception ex)
            {
                return new StatusDTO { StatusError = new StatusErrorDTO { HasError = true, ErrorMessage = ex.Message } };
            }

        }

        /// <summary>
        /// Maps the top-level Version and DatastoreStatus keys and the CatalogDetails fields into a
        /// StatusDTO. A missing key leaves its token null, and the later ToString call then throws;
        /// GetStatus catches this.
        /// </summary>
        private async Task<StatusDTO> BuildStatus(ServerDTO server, JObject content)
        {
            var status = new StatusDTO();
            JToken Version;
            content.TryGetValue("Version", out Version);

            JToken DatastoreStatus;
            content.TryGetValue("DatastoreStatus", out DatastoreStatus);

            JToken DateImported = content.SelectToken("CatalogDetails.DateImported");
            JToken DatastoreName = content.SelectToken("CatalogDetails.DatastoreName");
            JToken DateExtracted = content.SelectToken("CatalogDetails.DateExtracted");
     

            status.Version = Version.ToString();
            status.Status = DatastoreStatus.ToString();
            status.DateImported = DateImported.ToString();
            status.DatastoreName = DatastoreName.ToString();
            status.DateExtracted = DateExtracted.ToString();
            status.Content = content.ToString();

            // System info is fetched only for versions containing "3.0.0.", so it costs a second
            // request. Other versions keep the empty default SysInfo.
            if (Version.ToString().Contains("3.0.0."))
            {
                var sysInfo = await GetSysInfo(server);
                // A null result from GetSysInfo leaves the default object in place, so SysInfo is
                // never null.
                if (sysInfo != null)
                    status.SysInfo = sysInfo;
            }

            return status;
        }

        /// <summary>
        /// Returns null on a non-success code, a bad body or a missing key. A missing key makes
        /// ToString throw, and the catch turns that into null.
        /// </summary>
        private async Task<SysInfoDTO> GetSysInfo(ServerDTO server)
        {
            var url = server.FullUri + "/api/status/sysinfo";
            var uri = new Uri(url);
            var SysInfoResult = new SysInfoDTO { DriveInfo = new DriveInfoDTO() };
            try
            {
                var response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();

                    JObject o = JObject.Parse(content);
                    SysInfoResult.AvailableRAM = o.SelectToken("RamAvailable").ToString();
                    SysInfoResult.CommittedRAM = o.SelectToken("RamUsage").ToString();
                    SysInfoResult.CPUUsage = o.SelectToken("CPUUsage").ToString();
                    SysInfoResult.DriveInfo.Drive = o.SelectToken("DriveInfo.Name").ToString();
                    SysInfoResult.DriveInfo.TotalSize = o.SelectToken("DriveInfo.TotalSize").ToString();
                    SysInfoResult.DriveInfo.AvailableSpace = o.SelectToken("DriveInfo.FreeSpace").ToString();
                    return SysInfoResult;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the raw log body on success. Otherwise it returns an error text in the same
        /// string, so callers cannot tell logs and errors apart by type.
        /// </summary>
        public async Task<string> GetLogs(ServerDTO server)
        {
            var url = server.FullUri + "/api/status/logs";
            var uri = new Uri(url);
            try
            {
                var response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync();
                }
                else
                {
                    return "Unreachable: " + response.StatusCode;
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Both Catalog Services and Configure Price Quote map to "/api/status". Any other type,
        /// null included, gives an empty string, so the status URL is FullUri alone.
        /// </summary>
        private string GetSuffix(string type)
        {
            var result = string.Empty;
            switch (type)
            {
                case "Catalog Services":
                    result = "/api/status";
                    break;
                case "Configure Price Quote":
                    result = "/api/status";
                    break;
            }
            return result;
        }

    }
}
