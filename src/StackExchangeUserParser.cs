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
        ///     Gets or sets the snapshot database timestamp.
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
        ///     Gets or sets the entity identifier.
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
            var nodes = contentDoc.DocumentNode.SelectNodes(xpathRepScore);
            // EntityID and SnapshotTS are copied whether or not a reputation node is read.
            this.snap.EntityID = this.EntityID;
            this.snap.SnapshotTS = this.SnapshotTS;
            foreach (var node in nodes)
            {
                try
                {
                    // Only a link holding exactly one child node is read; otherwise the reputation
                    // stays 0.
                    if (node.ChildNodes.Count == 1)
                    {
                        // Thousands separators are stripped first, e.g. "12,345" becomes 12345.
                        this.snap.Reputation = int.Parse(node.ChildNodes.First().InnerText.Replace(",", string.Empty));
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    throw;
                }
            }

            nodes = contentDoc.DocumentNode.SelectNodes(xpathLastSeen);
            foreach (var node in nodes)
            {
                try
                {
                    // Reads the cell's second attribute by position, not by name, and expects it
                    // to hold a date string.
                    Console.WriteLine(node.Attributes[1].Value);
                    // DateTime.Parse uses the current culture, so the result depends on the
                    // machine's regional settings.
                    this.snap.LastSeen = DateTime.Parse(node.Attributes[1].Value);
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
