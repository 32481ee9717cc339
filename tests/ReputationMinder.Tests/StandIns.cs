using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;

namespace ReputationMinder.Tests
{
    /// <summary>
    /// Starts the Stack Exchange pages of stubs/site on 127.0.0.1, and gives the test host the
    /// program's own config (src/App.config) with its two settings pointed at the stand-ins.
    /// </summary>
    public sealed class StandIns : IDisposable
    {
        public const string Pages = "http://127.0.0.1:18090/users/";
        public static readonly string Site = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/site");

        private readonly Process pages;
        private readonly string config = Path.GetTempFileName();

        public StandIns()
        {
            XDocument settings = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "ReputationMinder.dll.config"));
            Set(settings, "WatchList", "1000001|" + Pages + "1000001/sample-user-one?tab=reputation&sort=time;x|" + Pages + "1000002/sample-user-two?tab=reputation&sort=time");
            Set(settings, "ConnectionManager", "Data Source=127.0.0.1,14340;Initial Catalog=MindYourManners;User ID=minder;Password=minder;Pooling=false;Connect Timeout=2");
            settings.Save(config);
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", config);
            pages = Start("python3", "-m http.server --bind 127.0.0.1 --directory \"" + Site + "\" 18090", 18090);
        }

        /// <summary>
        /// Runs the action while the SQL Server stand-in listens, and returns the rows it stored.
        /// </summary>
        public string[] WithSqlServer(Action action)
        {
            string table = Path.GetTempFileName();
            Process sql = Start("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "SqlServer.dll") + "\" 14340 \"" + table + "\"", 14340);
            try
            {
                action();
            }
            finally
            {
                Stop(sql);
            }

            string[] rows = File.ReadAllLines(table);
            File.Delete(table);
            return rows;
        }

        public void Dispose()
        {
            Stop(pages);
            File.Delete(config);
        }

        private static void Set(XDocument settings, string name, string value)
        {
            settings.Descendants("setting").Single(s => (string)s.Attribute("name") == name).Element("value").Value = value;
        }

        private static Process Start(string fileName, string arguments, int port)
        {
            Process process = Process.Start(fileName, arguments);
            // Probes the port up to 100 times, 100 ms apart, about ten seconds in all, before
            // giving up.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Dispose();
                    return process;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }

            Stop(process);
            throw new TimeoutException(fileName + " did not listen on port " + port);
        }

        private static void Stop(Process process)
        {
            // Kill(true) ends the whole process tree, not just the process that was started.
            process.Kill(true);
            process.WaitForExit();
        }
    }
}
