using System;
using System.Collections.Generic;

namespace ReputationMinder
{
    public class Program
    {
        /// <summary>
        /// Defines the entry point of the application.
        /// </summary>
        /// <param name="args">The arguments.</param>
        public static void Main(string[] args)
        {
            Properties.Settings settingsMan = new Properties.Settings();
            Dictionary<int, string> pairings = new Dictionary<int, string>();

            int userID = 0;

            string[] idAndUrl;
            // Entries are separated by ';' and each entry is "id|url". A trailing ';' leaves an
            // empty entry, and then idAndUrl[1] throws IndexOutOfRangeException.
            foreach (string entry in settingsMan.WatchList.Split(';'))
            {
                idAndUrl = entry.Split('|');
                // An id that does not parse becomes 0.
                int.TryParse(idAndUrl[0], out userID);
                // Add throws ArgumentException on a duplicate id, including two unparseable ids
                // that both become 0.
                pairings.Add(userID, idAndUrl[1]);
                Console.WriteLine(entry);
            }

            MindYourManners(pairings);
        }

        /// <summary>
        /// Minds your manners.
        /// </summary>
        /// <param name="watched">The watch.</param>
        public static void MindYourManners(Dictionary<int, string> watched)
        {
            UrlRetriever retriever = null;
            SlimResponse page;
            StackExchangeUserParser parser = null;
            // Taken once so every entity in this run shares the same snapshot timestamp.
            var rightNow = DateTime.Now;

            foreach (var watchedEntity in watched)
            {
                retriever = new UrlRetriever();
                // A network or HTTP error here throws and stops the remaining entities.
                page = retriever.ScrapePage(watchedEntity.Value);
                parser = new StackExchangeUserParser(page.Content);
                parser.SnapshotTS = rightNow;
                parser.EntityID = watchedEntity.Key;
                parser.Parse();
            }
        }
    }
}
