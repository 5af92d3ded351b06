/*
 * Stores server entries in SQLite through a shared async connection. The constructor makes sure
 * the table exists, so it must run before any query. Reads come back sorted by name or filtered,
 * and Save chooses between insert and update from the Id.
 */
using Dortanex.Mobile.Common;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dortanex.Mobile.Services
{
    public class ServerData
    {
        private readonly SQLiteAsyncConnection database;

        public ServerData(SQLiteAsyncConnection dbConnection)
        {
            database = dbConnection;
            // Waits synchronously so the table exists before any method below runs against it.
            database.CreateTableAsync<ServerDTO>().Wait();
        }

        public Task<List<ServerDTO>> GetAll()
        {
            Task<List<ServerDTO>> getAll = database.Table<ServerDTO>().OrderBy(f => f.ServerName).ToListAsync();

            // Reading Result blocks until the query finishes. If the list is non-empty and has no
            // row with Id 99999, one in-memory dummy entry is appended. An empty table gets no
            // dummy, and the dummy is never written to the database.
            if (getAll.Result.Count > 0)
                if (!getAll.Result.Exists(i => i.Id == 99999))
                    getAll.Result.Add(new ServerDTO { 
                        Id = 99999,
                        ServerName = "Catalog Dummy",
                        Type = "Catalog",
                        IsActive = true,
                        IsEnabled = true,
                        ServerUri = "a.dummy.server",
                        ServerPort = "80",
                        ApplicationSuffix = "/Catalog"
                    });
            // The same task is returned, and its Result is the list changed above, so callers see
            // the dummy too.
            return getAll;
        }

        public Task<List<ServerDTO>> GetByName(string name)
        {
            // The name is passed as a parameter, not pasted into the SQL text.
            return database.QueryAsync<ServerDTO>("SELECT * FROM [ServerDTO] WHERE [ServerName] = ?", name);
        }

        public Task<ServerDTO> GetById(int id)
        {
            return database.Table<ServerDTO>().Where(i => i.Id == id).FirstOrDefaultAsync();
        }

        public Task<int> Save(ServerDTO server)
        {
            // Id 0 means never saved, because AutoIncrement assigns a non-zero key on insert. Any
            // other Id is updated in place.
            return server.Id != 0 ? database.UpdateAsync(server) : database.InsertAsync(server);
        }

        public Task<int> Delete(ServerDTO server)
        {
            return database.DeleteAsync(server);
        }
    }
}
