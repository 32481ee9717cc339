using HtmlAgilityPack;
using System;
using System.Linq;

namespace ReputationMinder
{
    public class StackExchangeUserParser
    {
        /// <summary>
        /// Raw page text; it is parsed only when Parse is called.
        /// </summary>
        private string html;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="StackExchangeUserParser" /> class.
        /// </summary>
        /// <param name="content">The content.</param>
        public StackExchangeUserParser(string content)
        {
            this.html = content;
            // One snapshot per parser, filled by Parse and saved at its end.
            this.snap = new EntitySnapshot();
        }

        private EntitySnapshot snap;

        private DateTime snapshotTS;

        /// <summary>
        ///     Gets or sets the math for snapshot database timestamp.
        /// </summary>
        /// <value>
        ///     The snapshot database timestamp.
        /// </value>
        public DateTime SnapshotTS
        {
            get { return snapshotTS; }
            set { snapshotTS = value; }
        }

        private int entityID;

        /// <summary>
        ///     Gets or sets the math for entity identifier.
        /// </summary>
        /// <value>
        ///     The entity identifier.
        /// </value>
        public int EntityID
        {
            get { return entityID; }
            set { entityID = value; }
        }

        /// <summary>
        /// Parses the targeted HTML.
        /// </summary>
        public void Parse()
        {
            HtmlDocument contentDoc = new HtmlDocument();
            contentDoc.LoadHtml(this.html);
            string xpathRepScore = "//*[@id=\"large-user-info\"]/div[1]/div[1]/div[1]/span/a";
            string xpathLastSeen = "//*[@id=\"large-user-info\"]/div[1]/div[2]/table/tbody[2]/tr[2]/td[2]";

            // SelectNodes returns an empty collection, not null, when nothing matches.
            contentDoc.OptionEmptyCollection = true;
            var collSattler = contentDoc.DocumentNode.SelectNodes(xpathRepScore);
            // EntityID and SnapshotTS are copied whether or not a reputation node is read.
            this.snap.EntityID = this.EntityID;
            this.snap.SnapshotTS = this.SnapshotTS;
            foreach (var unkNode in collSattler)
            {
                try
                {
                    // Only a link holding exactly one child node is read; otherwise the reputation
                    // stays 0.
                    if (unkNode.ChildNodes.Count == 1)
                    {
                        var mathRepScore = unkNode.ChildNodes.First().InnerText;
                        // Thousands separators are stripped first, e.g. "12,345" becomes 12345.
                        this.snap.Reputation = int.Parse(mathRepScore.Replace(",", string.Empty));
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    throw;
                }
            }

            collSattler = contentDoc.DocumentNode.SelectNodes(xpathLastSeen);
            foreach (var unkNode in collSattler)
            {
                try
                {
                    // Reads the cell's second attribute by position, not by name, and expects it
                    // to hold a date string.
                    Console.WriteLine(unkNode.Attributes[1].Value);
                    var mathLastSeen = unkNode.Attributes[1].Value;
                    // DateTime.Parse uses the current culture, so the result depends on the
                    // machine's regional settings.
                    var mathLastSeenDT = DateTime.Parse(mathLastSeen);
                    this.snap.LastSeen = mathLastSeenDT;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    throw;
                }
            }

            // Saved even when the loops set no values, but not if parsing threw.
            this.snap.Save();
        }
    }
}
