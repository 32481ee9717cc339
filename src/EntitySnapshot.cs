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
        ///     Gets or sets the entity identifier.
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

        private int reputation;

        /// <summary>
        ///     Gets or sets the reputation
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
        ///     Gets or sets the last seen time.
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
            string connMan = settingsMan.ConnectionManager;

            // The using block closes the connection even when the procedure call throws.
            using (var conn = new System.Data.SqlClient.SqlConnection(connMan))
            {
                try
                {
                    conn.Open();
                    // The procedure is expected to accept exactly the four parameters added below,
                    // matched by name.
                    var cmd = new System.Data.SqlClient.SqlCommand("dbo.EntitySnapshotAdd");
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Connection = conn;

                    var parameter = new System.Data.SqlClient.SqlParameter("@EntityID", System.Data.SqlDbType.Int);
                    parameter.Value = EntityID;
                    cmd.Parameters.Add(parameter);

                    // SqlDbType.DateTime holds years 1753 to 9999 only, so an unset DateTime (year
                    // 1) fails when the command runs.
                    parameter = new System.Data.SqlClient.SqlParameter("@SnapshotTS", System.Data.SqlDbType.DateTime);
                    parameter.Value = SnapshotTS;
                    cmd.Parameters.Add(parameter);

                    parameter = new System.Data.SqlClient.SqlParameter("@Reputation", System.Data.SqlDbType.Int);
                    parameter.Value = Reputation;
                    cmd.Parameters.Add(parameter);

                    parameter = new System.Data.SqlClient.SqlParameter("@LastSeen", System.Data.SqlDbType.DateTime);
                    parameter.Value = LastSeen;
                    cmd.Parameters.Add(parameter);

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
