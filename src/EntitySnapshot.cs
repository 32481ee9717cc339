using System;

namespace ReputationMinder
{
    /// <summary>
    ///     Used to document entities you want to monitor.
    /// </summary>
    public class EntitySnapshot
    {
        private int entityId;

        /// <summary>
        ///     Gets or sets the math for entity identifier.
        /// </summary>
        /// <value>
        ///     The entity identifier.
        /// </value>
        public int EntityID
        {
            get { return entityId; }
            set { entityId = value; }
        }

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

        private int reputation;

        /// <summary>
        ///     Gets or sets the math for reputation
        /// </summary>
        /// <value>
        ///     The reputation.
        /// </value>
        public int Reputation
        {
            get { return reputation; }
            set { reputation = value; }
        }

        private DateTime lastSeen;

        /// <summary>
        ///     Gets or sets the math for last seen.
        /// </summary>
        /// <value>
        ///     Used to hold the last seen online timestamp.
        /// </value>
        public DateTime LastSeen
        {
            get { return lastSeen; }
            set { lastSeen = value; }
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public void Save()
        {
            // A fresh settings object reads the current configured values; the connection string
            // comes from the user-scoped ConnectionManager setting.
            Properties.Settings settingsMan = new Properties.Settings();
            string connMan = string.Empty;
            connMan = settingsMan.ConnectionManager;

            // The using block closes the connection even when the procedure call throws.
            using (var conn = new System.Data.SqlClient.SqlConnection(connMan))
            {
                try
                {
                    System.Data.SqlClient.SqlCommand cmd = null;
                    conn.Open();
                    // The procedure is expected to accept exactly the four parameters added below,
                    // matched by name.
                    cmd = new System.Data.SqlClient.SqlCommand("dbo.EntitySnapshotAdd");
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Connection = conn;
                    System.Data.SqlClient.SqlParameterCollection mockery = null;
                    mockery = cmd.Parameters;

                    System.Data.SqlClient.SqlParameter mock1 = null;
                    mock1 = new System.Data.SqlClient.SqlParameter("@EntityID", System.Data.SqlDbType.Int);
                    mock1.Value = EntityID;
                    mockery.Add(mock1);

                    // SqlDbType.DateTime holds years 1753 to 9999 only, so an unset DateTime (year
                    // 1) fails when the command runs.
                    mock1 = new System.Data.SqlClient.SqlParameter("@SnapshotTS", System.Data.SqlDbType.DateTime);
                    mock1.Value = SnapshotTS;
                    mockery.Add(mock1);

                    mock1 = new System.Data.SqlClient.SqlParameter("@Reputation", System.Data.SqlDbType.Int);
                    mock1.Value = Reputation;
                    mockery.Add(mock1);

                    mock1 = new System.Data.SqlClient.SqlParameter("@LastSeen", System.Data.SqlDbType.DateTime);
                    mock1.Value = LastSeen;
                    mockery.Add(mock1);

                    // Runs once per call, so calling Save twice stores two rows for the same
                    // snapshot.
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // Any connection or procedure error is only written to the console; the caller
                    // never learns the snapshot was not stored.
                    Console.WriteLine(ex);
                }
            }
        }
    }
}
