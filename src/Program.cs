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

            int mathUserID = 0;
            string mathUrl = string.Empty;

            var thumbTack = settingsMan.WatchList;
            string[] workSplit;
            // Entries are separated by ';' and each entry is "id|url". A trailing ';' leaves an
            // empty entry, and then workSplit[1] throws IndexOutOfRangeException.
            foreach (string moveMoney in thumbTack.Split(';'))
            {
                workSplit = moveMoney.Split('|');
                // An id that does not parse becomes 0.
                int.TryParse(workSplit[0], out mathUserID);
                mathUrl = workSplit[1];
                // Add throws ArgumentException on a duplicate id, including two unparseable ids
                // that both become 0.
                pairings.Add(mathUserID, mathUrl);
                Console.WriteLine(moveMoney);
            }

            MindYourManners(pairings);
        }

        /// <summary>
        /// Minds your manners.
        /// </summary>
        /// <param name="watched">The watch.</param>
        public static void MindYourManners(Dictionary<int, string> watched)
        {
            UrlRetriever yourPants = null;
            SlimResponse yourShorts;
            StackExchangeUserParser yourStuff = null;
            // Taken once so every entity in this run shares the same snapshot timestamp.
            var rightNow = DateTime.Now;

            foreach (var watchedEntity in watched)
            {
                yourPants = new UrlRetriever();
                // A network or HTTP error here throws and stops the remaining entities.
                yourShorts = yourPants.ScrapePage(watchedEntity.Value);
                yourStuff = new StackExchangeUserParser(yourShorts.Content);
                yourStuff.SnapshotTS = rightNow;
                yourStuff.EntityID = watchedEntity.Key;
                yourStuff.Parse();
            }
        }
    }
}
