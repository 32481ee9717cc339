// Stand-in for SQL Server, for running and testing ReputationMinder on a machine that has none.
// It answers only the part of the TDS protocol that System.Data.SqlClient uses to open a connection
// and call dbo.EntitySnapshotAdd: PRELOGIN, LOGIN7 and RPC. Each row it is given is appended to a
// tab-separated table file and printed. Any other procedure gets an error.
// Usage: dotnet SqlServer.dll PORT TABLE-FILE
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SqlServerStandIn
{
    public class Program
    {
        private static string tableFile;
        private static readonly object tableLock = new object();

        public static void Main(string[] args)
        {
            tableFile = args[1];
            // Binds to loopback only, so unlike SQL Server it cannot be reached from another
            // machine.
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() => Serve(client));
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        // Any other message type, such as a SQL batch or an attention, gets no
                        // answer at all, while SQL Server answers every request it receives.
                        if (type == 0x12)
                        {
                            Send(stream, PreloginAnswer());
                        }
                        else if (type == 0x10)
                        {
                            Send(stream, LoginAnswer(message));
                        }
                        else if (type == 0x03)
                        {
                            Send(stream, RpcAnswer(message));
                        }
                    }
                }
                catch (IOException)
                {
                    // The client went away.
                }
            }
        }

        /// <summary>
        /// Reads packets until the one marked last; returns their payloads joined, or null at the end
        /// of the stream.
        /// </summary>
        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            type = 0;
            var payload = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                if (!ReadAll(stream, header))
                {
                    return null;
                }

                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadAll(stream, body))
                {
                    return null;
                }

                payload.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);
            return payload.ToArray();
        }

        private static bool ReadAll(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                {
                    return false;
                }

                read += n;
            }

            return true;
        }

        /// <summary>
        /// Sends one answer (type 0x04) as a single packet.
        /// </summary>
        private static void Send(Stream stream, byte[] payload)
        {
            int length = payload.Length + 8;
            byte[] header = { 0x04, 0x01, (byte)(length >> 8), (byte)length, 0, 0, 1, 0 };
            stream.Write(header, 0, header.Length);
            stream.Write(payload, 0, payload.Length);
            stream.Flush();
        }

        private static byte[] PreloginAnswer()
        {
            // Options VERSION, ENCRYPTION (not supported), INSTOPT, THREADID (empty) and MARS (off).
            byte[] data = { 16, 0, 0, 0, 0, 0, 0x02, 0x00, 0x00 };
            byte[] lengths = { 6, 1, 1, 0, 1 };
            var answer = new MemoryStream();
            int offset = lengths.Length * 5 + 1;
            for (byte token = 0; token < lengths.Length; token++)
            {
                answer.Write(new byte[] { token, (byte)(offset >> 8), (byte)offset, 0, lengths[token] }, 0, 5);
                offset += lengths[token];
            }

            answer.WriteByte(0xFF);
            answer.Write(data, 0, data.Length);
            return answer.ToArray();
        }

        /// <summary>
        /// Accepts every login without checking the user or password, unlike SQL Server, which
        /// rejects unknown logins and wrong passwords.
        /// </summary>
        private static byte[] LoginAnswer(byte[] login)
        {
            // The database asked for: offset and character count at bytes 68 and 70 of LOGIN7.
            string database = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), BitConverter.ToUInt16(login, 70) * 2);
            var answer = new BinaryWriter(new MemoryStream());

            byte[] program = BVarChar("SQL Server stand-in");
            answer.Write((byte)0xAD);
            answer.Write((ushort)(1 + 4 + program.Length + 4));
            answer.Write((byte)0x01);
            answer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            answer.Write(program);
            answer.Write(new byte[] { 16, 0, 0, 0 });

            byte[] newName = BVarChar(database);
            byte[] oldName = BVarChar("master");
            answer.Write((byte)0xE3);
            answer.Write((ushort)(1 + newName.Length + oldName.Length));
            answer.Write((byte)0x01);
            answer.Write(newName);
            answer.Write(oldName);

            WriteDone(answer, 0xFD, 0x0000, 0);
            return ((MemoryStream)answer.BaseStream).ToArray();
        }

        private static byte[] RpcAnswer(byte[] rpc)
        {
            var reader = new BinaryReader(new MemoryStream(rpc));
            reader.BaseStream.Position = reader.ReadInt32();
            string procedure = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadUInt16() * 2));
            reader.ReadUInt16();

            var answer = new BinaryWriter(new MemoryStream());
            if (procedure != "dbo.EntitySnapshotAdd")
            {
                byte[] text = Encoding.Unicode.GetBytes("Could not find stored procedure '" + procedure + "'.");
                byte[] server = BVarChar("stand-in");
                byte[] procName = BVarChar(procedure);
                answer.Write((byte)0xAA);
                answer.Write((ushort)(4 + 1 + 1 + 2 + text.Length + server.Length + procName.Length + 4));
                answer.Write(2812);
                answer.Write((byte)1);
                answer.Write((byte)16);
                answer.Write((ushort)(text.Length / 2));
                answer.Write(text);
                answer.Write(server);
                answer.Write(procName);
                answer.Write(1);
                WriteDone(answer, 0xFE, 0x0002, 0);
                return ((MemoryStream)answer.BaseStream).ToArray();
            }

            // Reads each parameter as a one-byte length and value, shown as a datetime or an int,
            // so types, nulls and output parameters that SQL Server would take are not read as it
            // would read them.
            var values = new System.Collections.Generic.Dictionary<string, string>();
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                string name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
                reader.ReadByte();
                byte dataType = reader.ReadByte();
                reader.ReadByte();
                byte[] value = reader.ReadBytes(reader.ReadByte());
                values[name] = dataType == 0x6F ? ToDateTime(value) : BitConverter.ToInt32(value, 0).ToString();
            }

            // Instead of running dbo.EntitySnapshotAdd, the row goes to the table file, and the
            // reply always gives return status 0 and one row, whatever the real procedure would
            // give.
            string row = values["@EntityID"] + "\t" + values["@SnapshotTS"] + "\t" + values["@Reputation"] + "\t" + values["@LastSeen"];
            lock (tableLock)
            {
                File.AppendAllText(tableFile, row + "\n");
            }

            Console.WriteLine(row);
            answer.Write((byte)0x79);
            answer.Write(0);
            WriteDone(answer, 0xFE, 0x0010, 1);
            return ((MemoryStream)answer.BaseStream).ToArray();
        }

        /// <summary>
        /// A datetime value: days since 1900-01-01, then three-hundredths of a second since midnight.
        /// </summary>
        private static string ToDateTime(byte[] value)
        {
            DateTime day = new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(value, 0));
            return day.AddMilliseconds(Math.Round(BitConverter.ToUInt32(value, 4) * 10 / 3.0)).ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
        }

        private static void WriteDone(BinaryWriter answer, byte token, ushort status, long rows)
        {
            answer.Write(token);
            answer.Write(status);
            answer.Write((ushort)0);
            answer.Write(rows);
        }

        /// <summary>
        /// A name as a one-byte character count and UTF-16LE.
        /// </summary>
        private static byte[] BVarChar(string text)
        {
            byte[] chars = Encoding.Unicode.GetBytes(text);
            byte[] result = new byte[chars.Length + 1];
            result[0] = (byte)text.Length;
            chars.CopyTo(result, 1);
            return result;
        }
    }
}
