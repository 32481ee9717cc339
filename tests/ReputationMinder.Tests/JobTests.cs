using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using Xunit;

namespace ReputationMinder.Tests
{
    public class JobTests : IClassFixture<StandIns>
    {
        private readonly StandIns standIns;

        public JobTests(StandIns standIns)
        {
            this.standIns = standIns;
        }

        [Fact]
        public void WatchRunStoresASnapshotOfEachEntry()
        {
            string[] rows = standIns.WithSqlServer(() => Program.Main(new string[0]));

            Assert.Equal(2, rows.Length);
            // SnapshotTS is set at run time, so it is taken from the first row; comparing both
            // rows with it checks that one run uses a single timestamp.
            string snapshotTS = rows[0].Split('\t')[1];
            Assert.Equal("1000001\t" + snapshotTS + "\t12345\t" + Stored("2012-12-13 10:15:00Z"), rows[0]);
            // The second WatchList entry has the ID x, and the test expects it stored with
            // EntityID 0.
            Assert.Equal("0\t" + snapshotTS + "\t678\t" + Stored("2012-11-02 08:30:45Z"), rows[1]);
        }

        [Fact]
        public void WatchRunGoesOnPastAPageWithoutTheUserFields()
        {
            // The folder listing of the stand-in site has neither the reputation nor the last-seen node.
            var watched = new Dictionary<int, string> { { 1000003, StandIns.Pages }, { 1000001, StandIns.Pages + "1000001/sample-user-one" } };

            string[] rows = standIns.WithSqlServer(() => Program.MindYourManners(watched));

            Assert.Single(rows);
            Assert.StartsWith("1000001\t", rows[0]);
        }

        [Fact]
        public void ScrapePageReturnsThePage()
        {
            string file = Path.Combine(StandIns.Site, "users/1000001/sample-user-one");

            // Python's http.server ignores the query string and serves the file as it is.
            SlimResponse page = new UrlRetriever().ScrapePage(StandIns.Pages + "1000001/sample-user-one?tab=reputation");

            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            Assert.Equal(File.ReadAllText(file), page.Content);
            Assert.Equal(new FileInfo(file).Length, page.ContentLength);
        }

        [Fact]
        public void ContentHashIsUppercaseMd5OfTheContent()
        {
            var page = new SlimResponse { Content = "abc" };
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", page.ContentHash);
        }

        [Fact]
        public void CheckEmGivesTheStatusAndThrowsOnAnErrorStatus()
        {
            var retriever = new UrlRetriever();

            Assert.Equal(HttpStatusCode.OK, retriever.CheckEm(StandIns.Pages + "1000002/sample-user-two"));
            Assert.Throws<WebException>(() => retriever.CheckEm(StandIns.Pages + "1000003/sample-user-three"));
        }

        [Fact]
        public void SaveStoresOneRow()
        {
            var snapshot = new EntitySnapshot { EntityID = 42, SnapshotTS = new DateTime(2026, 12, 13, 9, 30, 0), Reputation = 1234, LastSeen = new DateTime(2026, 12, 12, 23, 59, 58) };

            string[] rows = standIns.WithSqlServer(snapshot.Save);

            Assert.Equal(new[] { "42\t2026-12-13 09:30:00.000\t1234\t2026-12-12 23:59:58.000" }, rows);
        }

        [Fact]
        public void SaveWritesTheErrorWhenNoServerListens()
        {
            var console = new StringWriter();
            TextWriter stdout = Console.Out;
            Console.SetOut(console);
            try
            {
                // Nothing listens on port 14340 here, and Connect Timeout=2 keeps the failure
                // short; the test passes only if Save writes the SqlException to the console
                // instead of throwing it.
                new EntitySnapshot { SnapshotTS = DateTime.Now, LastSeen = DateTime.Now }.Save();
            }
            finally
            {
                // Restored in finally so that later tests write to the real console again.
                Console.SetOut(stdout);
            }

            Assert.Contains("SqlException", console.ToString());
        }

        /// <summary>
        /// A page's last-seen time as the program reads it and the stand-in stores it.
        /// </summary>
        private static string Stored(string lastSeen)
        {
            // DateTime.Parse turns the Z time into local time, so the expected value follows the
            // machine's time zone.
            return DateTime.Parse(lastSeen).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
    }
}
