// Stand-in for the product server (Catalog Services, Configure Price Quote) that the app polls:
// it answers the status, sysinfo and logs calls of StatusService under any application suffix.
using System.Diagnostics;
using System.Text.Json;

var app = WebApplication.Create(args);
var config = app.Configuration;
var log = new List<string>();

app.Run(async context =>
{
    var path = context.Request.Path.Value ?? "";
    object? answer = null;
    if (path.EndsWith("/api/status"))
    {
        answer = new
        {
            Version = config["Version"],
            DatastoreStatus = config["DatastoreStatus"],
            CatalogDetails = new
            {
                DateImported = config["CatalogDetails:DateImported"],
                DatastoreName = config["CatalogDetails:DatastoreName"],
                DateExtracted = config["CatalogDetails:DateExtracted"]
            }
        };
    }
    else if (path.EndsWith("/api/status/sysinfo"))
    {
        var process = Process.GetCurrentProcess();
        var cpu = process.TotalProcessorTime.TotalMilliseconds * 100
            / (DateTime.Now - process.StartTime).TotalMilliseconds / Environment.ProcessorCount;
        var drive = new DriveInfo(Path.GetPathRoot(Environment.CurrentDirectory)!);
        answer = new
        {
            CPUUsage = $"{cpu:0.0} %",
            RamAvailable = $"{GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20} MB",
            RamUsage = $"{process.WorkingSet64 >> 20} MB",
            DriveInfo = new
            {
                drive.Name,
                TotalSize = $"{drive.TotalSize >> 30} GB",
                FreeSpace = $"{drive.AvailableFreeSpace >> 30} GB"
            }
        };
    }
    else if (path.EndsWith("/api/status/logs"))
    {
        string text;
        lock (log) text = string.Join("\n", log);
        answer = text;
    }
    else
    {
        context.Response.StatusCode = 404;
    }

    lock (log) log.Add($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {path} {context.Response.StatusCode}");
    if (answer is string plain)
        await context.Response.WriteAsync(plain);
    else if (answer != null)
        await context.Response.WriteAsJsonAsync(answer, new JsonSerializerOptions());
});

app.Run();
