using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dortanex.Mobile.Common;
using Dortanex.Mobile.Services;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace Dortanex.Mobile.Tests
{
    /// <summary>
    /// Drives the app's own pages on the phone stand-in, one job a test, then the rules they rest on.
    /// </summary>
    public class AppTests : IDisposable
    {
        /// <summary>
        /// Answer for the sysinfo call; the status test expects its fields under the page's own
        /// labels, e.g. RamUsage 100 MB as "Committed RAM : 100 MB", FreeSpace 20 GB as "Available
        /// Disk Space : 20 GB" and TotalSize 50 GB as "Total Disk Space : 50 GB".
        /// </summary>
        const string SysInfo = "{ \"CPUUsage\": \"12 %\", \"RamAvailable\": \"900 MB\", \"RamUsage\": \"100 MB\", "
            + "\"DriveInfo\": { \"Name\": \"/data\", \"TotalSize\": \"50 GB\", \"FreeSpace\": \"20 GB\" } }";

        /// <summary>
        /// The Phone constructor sets Device.PlatformServices, so building one per test sets it
        /// anew for each test.
        /// </summary>
        readonly Phone.Phone phone = new Phone.Phone();

        /// <summary>
        /// A new Guid per run gives each run its own folder, and a static constructor runs before
        /// the first AppTests is built, so before any Phone or store reads the path.
        /// </summary>
        static AppTests()
        {
            // The platform's IFileHelper puts the database under this folder, not the user's.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "dortanex-tests-" + Guid.NewGuid()));
        }

        public AppTests()
        {
            // Every saved server is deleted before Start, so the monitor loads only what the test
            // itself stores afterwards.
            foreach (var server in App.Services.ServerData.GetAll().Result)
                App.Services.ServerData.Delete(server).Wait();
            // Start calls MainThread.Enter on the test thread, so later RunUntil calls from the
            // test pump the queue the app posts to.
            phone.Start();
        }

        // The window closes: its page disappears, so no poller of an earlier test runs on.
        public void Dispose() => phone.CurrentPage.SendDisappearing();

        internal static string Status(string version, bool withDatastoreName = true)
        {
            return "{ \"Version\": \"" + version + "\", \"DatastoreStatus\": \"Online\", \"CatalogDetails\": { "
                + "\"DateImported\": \"1 Dec\", \"DateExtracted\": \"30 Nov\""
                + (withDatastoreName ? ", \"DatastoreName\": \"Gold\"" : "") + " } }";
        }

        /// <summary>
        /// Returns the object it saved so tests can find its row by Id; they rely on Save leaving
        /// the new Id on this same object.
        /// </summary>
        static ServerDTO Store(ServerDTO server)
        {
            App.Services.ServerData.Save(server).Wait();
            return server;
        }

        /// <summary>
        /// Leaves out Id 99999, the Id of the monitor's catalog dummy row, so counts and Single
        /// checks cover only servers a test saved.
        /// </summary>
        static List<ServerDTO> Stored() => App.Services.ServerData.GetAll().Result.Where(s => s.Id != 99999).ToList();

        /// <summary>
        /// Fails the test if done is still false after 10 seconds of pumping; RunUntil checks done
        /// before each take and waits at most 100 ms for an action, so done is rechecked at least
        /// that often while the queue is idle.
        /// </summary>
        void Until(Func<bool> done) => Assert.True(phone.MainThread.RunUntil(done, TimeSpan.FromSeconds(10)));

        void Do(params string[] commands)
        {
            // Screen renumbers the inputs; every command in one call uses this numbering, since
            // nothing reprints between commands, and each must succeed by returning null.
            phone.Screen();
            foreach (var command in commands)
                Assert.Null(phone.Do(command));
        }

        /// <summary>
        /// Taps the splash, then the menu tile; the start test shows each tap switches page at
        /// once, without pumping.
        /// </summary>
        void OpenMonitor()
        {
            phone.Tap(phone.CurrentPage.FindByName<View>("SplashScreen"));
            phone.Tap(phone.CurrentPage.FindByName<View>("HealthMonitorTile"));
        }

        StackLayout Row(int id)
        {
            // Rows are the StackLayout children of serversList whose ClassId is the server Id as
            // text; this gives null while the list or row is not there yet, which lets Until wait
            // on it.
            var list = phone.CurrentPage.FindByName<StackLayout>("serversList");
            return list?.Children.OfType<StackLayout>().FirstOrDefault(row => row.ClassId == id.ToString());
        }

        /// <summary>
        /// Reads the file of the Image at that child index of a row: index 0 holds the product
        /// icon, index 2 the status icon. It throws while the row is missing, so callers wait for
        /// Row first.
        /// </summary>
        string Icon(int id, int index) => ((FileImageSource)((Image)Row(id).Children[index]).Source).File;

        /// <summary>
        /// Waits for the row, taps it, then waits until the printed screen contains shows, so the
        /// status page has its figures before the test reads it.
        /// </summary>
        void OpenStatus(ServerDTO server, string shows)
        {
            Until(() => Row(server.Id) != null);
            phone.Tap(Row(server.Id));
            Until(() => phone.Screen().Contains(shows));
        }

        [Fact]
        public void Start_opens_the_menu_then_the_monitor_with_its_welcome()
        {
            Assert.IsType<Splash>(phone.CurrentPage);
            phone.Tap(phone.CurrentPage.FindByName<View>("SplashScreen"));
            Assert.IsType<MainMenu>(phone.CurrentPage);
            phone.Tap(phone.CurrentPage.FindByName<View>("HealthMonitorTile"));
            Assert.IsType<HealthMonitor>(phone.CurrentPage);
            Assert.Contains("Welcome. Click ADD button to begin.", phone.Screen());
        }

        [Fact]
        public void Add_saves_the_server_and_the_monitor_lists_it_with_the_catalog_dummy()
        {
            OpenMonitor();
            // The first input on the monitor opens ServerSetup.
            Do("tap 1");
            Assert.IsType<ServerSetup>(phone.CurrentPage);
            // Numbers follow the setup page's inputs in layout order: 1 name, 2 address, 3 port, 5
            // the enabled switch, 6 the product picker and 7 save; input 4 is left as it is.
            Do("type 1 Local", "type 2 127.0.0.1", "type 3 5080", "toggle 5", "pick 6 Catalog Services", "tap 7");
            Until(() => phone.CurrentPage is HealthMonitor && Row(99999) != null);
            var stored = Assert.Single(Stored());
            Assert.Equal(("Local", "127.0.0.1", "5080", true, "Catalog Services"),
                (stored.ServerName, stored.ServerUri, stored.ServerPort, stored.IsEnabled, stored.Type));
            // A Catalog Services server gets cs_icon.png as its product icon, while the dummy row
            // carries catalog_icon.png.
            Assert.Equal("cs_icon.png", Icon(stored.Id, 0));
            Assert.Equal("catalog_icon.png", Icon(99999, 0));
            Assert.Contains("Catalog Dummy", phone.Screen());
        }

        [Fact]
        public void Edit_saves_a_changed_name_over_the_same_server()
        {
            var server = Store(new ServerDTO { ServerName = "Old", ServerUri = "127.0.0.1", ServerPort = "1", Type = Products.CPQ });
            OpenMonitor();
            Until(() => Row(server.Id) != null);
            // Child 3 of a row opens ServerSetup for that server, filled with its stored fields.
            phone.Tap((View)Row(server.Id).Children[3]);
            var setup = Assert.IsType<ServerSetup>(phone.CurrentPage);
            Assert.Equal("Old", setup.FindByName<Entry>("serverNameEntry").Text);
            // Sets the entry directly instead of typing; tap 7 then saves, and the single stored
            // server must keep its Id.
            setup.FindByName<Entry>("serverNameEntry").Text = "New";
            Do("tap 7");
            Until(() => phone.CurrentPage is HealthMonitor);
            var stored = Assert.Single(Stored());
            Assert.Equal((server.Id, "New"), (stored.Id, stored.ServerName));
        }

        [Fact]
        public void Delete_asks_first_and_removes_only_on_yes()
        {
            var server = Store(new ServerDTO { ServerName = "Gone", ServerUri = "127.0.0.1", ServerPort = "1" });
            OpenMonitor();
            Until(() => Row(server.Id) != null);
            phone.Tap((View)Row(server.Id).Children[3]);
            // Input 8 on ServerSetup asks for deletion with an alert naming the server.
            Do("tap 8");
            Assert.Equal("Are you sure you wish to remove Gone?", phone.Alert.Message);
            Assert.True(phone.Answer("No"));
            // Pumps for 300 ms with no end condition, so any work queued after the No runs before
            // the store is counted; the false that RunUntil returns is ignored.
            phone.MainThread.RunUntil(() => false, TimeSpan.FromMilliseconds(300));
            Assert.Single(Stored());
            Assert.IsType<ServerSetup>(phone.CurrentPage);

            Do("tap 8");
            Assert.True(phone.Answer("Yes"));
            Until(() => phone.CurrentPage is HealthMonitor);
            Assert.Empty(Stored());
        }

        [Fact]
        public void Poll_shows_active_inactive_and_disabled_icons()
        {
            // One server answers the status path and the other answers 404 to every path; the
            // disabled entry points at the answering one, so its icon reflects being disabled, not
            // a failed call.
            using (var up = new ProductServer(new Dictionary<string, string> { ["/api/status"] = Status("3.0.0.1") }))
            using (var down = new ProductServer(new Dictionary<string, string>()))
            {
                var reachable = Store(up.Server("Up"));
                var unreachable = Store(down.Server("Down"));
                var disabled = Store(up.Server("Off", enabled: false));
                OpenMonitor();
                // Row is checked first because Icon throws on a missing row.
                Until(() => Row(reachable.Id) != null && Icon(reachable.Id, 2) == "status_active_icon.png");
                Assert.Equal("status_inactive_icon.png", Icon(unreachable.Id, 2));
                Assert.Equal("status_disabled_icon.png", Icon(disabled.Id, 2));

                // Hidden past the 30 second wait, the monitor polls no more; shown again, it polls.
                var polls = up.Paths.Count;
                // Opening ServerSetup hides the monitor; 31 seconds of pumping then outlasts the
                // 30 second wait, and the request count must not move.
                phone.Tap((View)Row(reachable.Id).Children[3]);
                phone.MainThread.RunUntil(() => false, TimeSpan.FromSeconds(31));
                Assert.Equal(polls, up.Paths.Count);
                Do("back");
                // Back shows the monitor again, which must poll again within Until's 10 seconds.
                Until(() => up.Paths.Count > polls);
            }
        }

        [Fact]
        public void Status_shows_the_figures_the_error_or_the_inactive_alert()
        {
            // One server answers status and sysinfo; the other answers 404 to all, which the page
            // shows as "Unreachable: NotFound".
            using (var server = new ProductServer(new Dictionary<string, string> { ["/api/status"] = Status("3.0.0.7"), ["/api/status/sysinfo"] = SysInfo }))
            using (var missing = new ProductServer(new Dictionary<string, string>()))
            {
                var good = Store(server.Server("Good"));
                var bad = Store(missing.Server("Bad"));
                var off = Store(server.Server("Off", enabled: false));
                OpenMonitor();

                OpenStatus(good, "Version : 3.0.0.7");
                var screen = phone.Screen();
                foreach (var line in new[] { "Server Name : Good", "Status : Online", "DateImported : 1 Dec", "DateExtracted : 30 Nov",
                    "DatastoreName : Gold", "CPU Usage : 12 %", "Available RAM : 900 MB", "Committed RAM : 100 MB",
                    "Deployed to disk : /data", "Available Disk Space : 20 GB", "Total Disk Space : 50 GB" })
                    Assert.Contains(line, screen);

                Do("back");
                OpenStatus(bad, "Error : Unable to retrieve Status information");
                Assert.Contains("Error Description : Unreachable: NotFound", phone.Screen());

                Do("back");
                // A disabled server's row raises the Server Inactive alert at once, and the page
                // stays on the monitor.
                phone.Tap(Row(off.Id));
                Assert.Equal("Server Inactive", phone.Alert.Title);
                Assert.IsType<HealthMonitor>(phone.CurrentPage);
            }
        }

        [Fact]
        public void Raw_response_shows_the_json_and_logs_show_the_server_log()
        {
            var json = Status("2.0.0.1");
            using (var server = new ProductServer(new Dictionary<string, string> { ["/api/status"] = json, ["/api/status/logs"] = "one\ntwo" }))
            {
                var stored = Store(server.Server("Raw"));
                OpenMonitor();
                OpenStatus(stored, "Version : 2.0.0.1");
                // On the status page input 2 opens the raw status response and input 1 the server
                // log.
                Do("tap 2");
                Until(() => phone.CurrentPage is ResponseViewer);
                // The expected text is the served JSON parsed and reprinted indented, not the
                // string as served.
                Assert.Equal(JObject.Parse(json).ToString(), phone.CurrentPage.FindByName<Label>("Content").Text);

                Do("back");
                Do("tap 1");
                Until(() => phone.CurrentPage is ResponseViewer);
                // The log comes back as served, line break included.
                Assert.Equal("one\ntwo", phone.CurrentPage.FindByName<Label>("Content").Text);
            }
        }

        [Fact]
        public void Catalog_dummy_status_shows_the_catalog_labels()
        {
            Store(new ServerDTO { ServerName = "Any", ServerUri = "127.0.0.1", ServerPort = "1" });
            OpenMonitor();
            // The dummy row is opened by its Id alone; no ProductServer runs in this test, so its
            // figures come from the app itself.
            OpenStatus(new ServerDTO { Id = 99999 }, "Website Status : Online");
            Assert.Contains("Number of Live Entities : 6992", phone.Screen());
        }

        [Fact]
        public void Other_versions_than_3_0_0_leave_the_system_labels_empty()
        {
            using (var server = new ProductServer(new Dictionary<string, string> { ["/api/status"] = Status("2.1.0.4"), ["/api/status/sysinfo"] = SysInfo }))
            {
                var stored = Store(server.Server("Old"));
                OpenMonitor();
                OpenStatus(stored, "Version : 2.1.0.4");
                Assert.Equal("", phone.CurrentPage.FindByName<Label>("CPUUsage").Text);
                Assert.DoesNotContain("/api/status/sysinfo", server.Paths);
            }
        }
    }

    /// <summary>
    /// The rules of StatusService that the jobs rest on, with no phone, so awaits need no main thread.
    /// </summary>
    public class StatusServiceTests
    {
        [Fact]
        public async Task Status_url_is_full_uri_with_api_status_only_for_status_products()
        {
            using (var server = new ProductServer(new Dictionary<string, string>()))
            {
                var service = new StatusService();
                // Each product type is polled with suffix /MyWebsite, then a CPQ server with none;
                // the expected paths show which types get /api/status after the suffix and which
                // are asked at the bare suffix, and awaiting each call keeps the paths in call
                // order. 404 answers still record their path.
                foreach (var type in Products.Types)
                    await service.PollStatus(server.Server("Url", type, suffix: "/MyWebsite"));
                await service.PollStatus(server.Server("Url", Products.CPQ));
                Assert.Equal(new[] { "/MyWebsite", "/MyWebsite", "/MyWebsite/api/status", "/MyWebsite/api/status", "/MyWebsite", "/MyWebsite", "/api/status" },
                    server.Paths);
            }
        }

        [Fact]
        public async Task A_status_lacking_a_field_is_an_error()
        {
            using (var server = new ProductServer(new Dictionary<string, string> { ["/api/status"] = AppTests.Status("3.0.0.1", withDatastoreName: false) }))
            {
                // The answer lacks DatastoreName, which GetStatus must report as an error with a
                // message.
                var status = await new StatusService().GetStatus(server.Server("Short"));
                Assert.True(status.StatusError.HasError);
                Assert.NotNull(status.StatusError.ErrorMessage);
            }
        }
    }
}
