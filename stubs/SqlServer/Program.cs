// Stand-in for SQL Server. SQL Server can't be had on these machines, so this small server speaks
// TDS to SqlClient on 127.0.0.1 and hands the work to PostgreSQL: each catalog is a PostgreSQL
// database of the same (lower-case) name, and the T-SQL is translated and interpreted by Session.
//
// Usage: SqlServerStandIn [--port 14330] [--pg "Host=/var/run/postgresql;Username=root"]
//                         [--init CATALOG=FILE]...
// --init creates the catalog if it is missing and runs the T-SQL script (batches split on GO) into
// it before the server starts listening.
using System.Net;
using System.Net.Sockets;
using Npgsql;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 14330;
            string pgBase = "Host=/var/run/postgresql;Username=root";
            var inits = new List<KeyValuePair<string, string>>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[i + 1]);
                        break;
                    case "--pg":
                        pgBase = args[i + 1];
                        break;
                    case "--init":
                        string[] parts = args[i + 1].Split('=', 2);
                        inits.Add(new KeyValuePair<string, string>(parts[0], parts[1]));
                        break;
                    default:
                        Console.Error.WriteLine("unknown argument " + args[i]);
                        return 2;
                }
            }

            foreach (var init in inits)
            {
                CreateDatabase(pgBase, init.Key);
                try
                {
                    Session.RunScript(pgBase, init.Key, File.ReadAllText(init.Value));
                }
                catch (SqlServerError ex)
                {
                    Console.Error.WriteLine(init.Value + ": " + ex.Message);
                    return 1;
                }
                Console.WriteLine("loaded " + init.Value + " into " + init.Key);
            }

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                var thread = new Thread(() =>
                {
                    using (client)
                    {
                        new TdsConnection(client.GetStream(), pgBase).Run();
                    }
                });
                thread.IsBackground = true;
                thread.Start();
            }
        }

        private static void CreateDatabase(string pgBase, string catalog)
        {
            using var conn = new NpgsqlConnection(pgBase + ";Database=postgres");
            conn.Open();
            using var exists = new NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname = @name", conn);
            exists.Parameters.AddWithValue("name", catalog.ToLowerInvariant());
            if (exists.ExecuteScalar() == null)
            {
                using var create = new NpgsqlCommand("CREATE DATABASE \"" + catalog.ToLowerInvariant().Replace("\"", "") + "\"", conn);
                create.ExecuteNonQuery();
            }
        }
    }
}
