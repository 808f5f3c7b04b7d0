// Stand-in for Microsoft SQL Server (cannot be had here): speaks the TDS subset that System.Data.SqlClient uses and keeps the data in SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace SqlServerStandIn
{
    // One client connection: answers PRELOGIN (no encryption, no MARS), LOGIN7, SQL batches,
    // sp_executesql RPCs and ATTENTION with TDS 7.4 token streams.
    internal sealed class TdsSession
    {
        private const string ServerName = "SqlServerStandIn";
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        // PRELOGIN reply: options (token, offset, length) VERSION, ENCRYPTION, INSTOPT, THREADID, MARS,
        // then their data: version 16.0.1000, encryption 2 (not supported), 0, thread 0, MARS 0.
        private static readonly byte[] PreLogin =
        {
            0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 4, 4, 0, 38, 0, 1, 0xFF,
            16, 0, 0x03, 0xE8, 0, 0, 2, 0, 0, 0, 0, 0, 0
        };

        // TYPE_INFO of result columns; text is always nvarchar(max).
        private static readonly Dictionary<string, byte[]> TypeInfo = new Dictionary<string, byte[]>
        {
            ["int"] = new byte[] { 0x26, 4 },
            ["bigint"] = new byte[] { 0x26, 8 },
            ["uniqueidentifier"] = new byte[] { 0x24, 16 },
            ["bit"] = new byte[] { 0x68, 1 },
            ["nvarchar"] = new byte[] { 0xE7, 0xFF, 0xFF }.Concat(Collation).ToArray()
        };

        private readonly Stream _stream;
        private readonly SqlEngine _engine;
        private readonly IDictionary<string, string> _logins;
        private readonly int _spid;
        private int _packetSize = 4096;
        private bool _loggedIn;

        public TdsSession(Stream stream, SqlEngine engine, IDictionary<string, string> logins, int spid)
        {
            _stream = stream;
            _engine = engine;
            _logins = logins;
            _spid = spid;
        }

        // Serves requests until the login fails; a closed connection ends it with an IOException.
        public async Task RunAsync()
        {
            while (true)
            {
                (byte type, byte[] payload) = await ReadMessageAsync().ConfigureAwait(false);
                // Any other message type ends the session with no reply, and so does a batch or
                // RPC sent before login. SQL Server serves more message types, such as the
                // transaction-manager requests SqlClient sends for BeginTransaction. The client's
                // PRELOGIN options are never read, so the PRELOGIN reply is fixed, whereas SQL
                // Server's reply depends on what the client asked for.
                byte[] response = type switch
                {
                    0x12 => PreLogin,
                    0x10 => Login(payload),
                    0x01 when _loggedIn => Execute(Encoding.Unicode.GetString(payload, BitConverter.ToInt32(payload), payload.Length - BitConverter.ToInt32(payload)), new Dictionary<string, object>(), false),
                    0x03 when _loggedIn => Rpc(payload),
                    0x06 => Tokens(w => WriteDone(w, 0xFD, DoneAttention, 0, 0)),
                    _ => null
                };
                if (response == null)
                {
                    return;
                }
                await SendAsync(response).ConfigureAwait(false);
                if (!_loggedIn && type == 0x10)
                {
                    return;
                }
            }
        }

        // Reads packets up to the end-of-message bit; the other status bits (reset connection) are ignored.
        private async Task<(byte, byte[])> ReadMessageAsync()
        {
            var header = new byte[8];
            var body = new MemoryStream();
            while (true)
            {
                await _stream.ReadExactlyAsync(header).ConfigureAwait(false);
                var data = new byte[((header[2] << 8) | header[3]) - 8];
                await _stream.ReadExactlyAsync(data).ConfigureAwait(false);
                body.Write(data);
                if ((header[1] & 0x01) != 0)
                {
                    return (header[0], body.ToArray());
                }
            }
        }

        // Sends a reply as tabular-result packets no larger than the negotiated packet size.
        private async Task SendAsync(byte[] data)
        {
            var output = new MemoryStream();
            int offset = 0;
            byte packetId = 1;
            do
            {
                int n = Math.Min(_packetSize - 8, data.Length - offset);
                byte status = (byte)(offset + n >= data.Length ? 1 : 0);
                output.Write(new byte[] { 0x04, status, (byte)((n + 8) >> 8), (byte)(n + 8), (byte)(_spid >> 8), (byte)_spid, packetId++, 0 });
                output.Write(data, offset, n);
                offset += n;
            }
            while (offset < data.Length);
            await _stream.WriteAsync(output.ToArray()).ConfigureAwait(false);
        }

        // Checks user and password (stored nibble-swapped and XOR 0xA5) against the logins; a
        // FeatureExt block needs no acknowledgement by System.Data.SqlClient and is ignored.
        private byte[] Login(byte[] p)
        {
            string user = LoginString(p, 40);
            string database = LoginString(p, 68);
            var password = new byte[BitConverter.ToUInt16(p, 46) * 2];
            for (int i = 0; i < password.Length; i++)
            {
                int b = p[BitConverter.ToUInt16(p, 44) + i] ^ 0xA5;
                password[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
            }
            _loggedIn = _logins.TryGetValue(user, out string expected) && expected == Encoding.Unicode.GetString(password);
            if (!_loggedIn)
            {
                return Tokens(w => WriteFailure(w, new SqlError(18456, 1, 14, "Login failed for user '" + user + "'."), false));
            }

            int packetSize = BitConverter.ToInt32(p, 8);
            _packetSize = packetSize >= 512 && packetSize <= 32767 ? packetSize : 4096;
            return Tokens(w =>
            {
                // Any requested database name is echoed back, and the data stays in the one SQLite
                // file. SQL Server instead fails the login with error 4060 for a database that
                // does not exist.
                WriteEnvChange(w, 1, BVarChar(database.Length > 0 ? database : "master"), BVarChar("master"));
                WriteEnvChange(w, 7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[1]);
                WriteEnvChange(w, 2, BVarChar("us_english"), BVarChar(""));
                WriteEnvChange(w, 4, BVarChar(_packetSize.ToString(CultureInfo.InvariantCulture)), BVarChar("4096"));
                // LOGINACK: interface T-SQL, TDS 7.4, program name, version 16.0.1000.
                byte[] name = BVarChar(ServerName);
                w.Write((byte)0xAD);
                w.Write((ushort)(5 + name.Length + 4));
                w.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });
                w.Write(name);
                w.Write(new byte[] { 16, 0, 0x03, 0xE8 });
                WriteDone(w, 0xFD, 0, 0, 0);
            });
        }

        private static string LoginString(byte[] p, int at) => Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, at), BitConverter.ToUInt16(p, at + 2) * 2);

        // sp_executesql (by id 10 or by name): the statement, the parameter declarations, then the named parameters.
        private byte[] Rpc(byte[] p)
        {
            var r = new BinaryReader(new MemoryStream(p));
            r.BaseStream.Position = r.ReadUInt32();
            ushort nameLength = r.ReadUInt16();
            string procedure = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "") : Unicode(r, nameLength * 2);
            r.ReadUInt16();
            var values = new List<KeyValuePair<string, object>>();
            try
            {
                while (r.BaseStream.Position < r.BaseStream.Length)
                {
                    string name = Unicode(r, r.ReadByte() * 2);
                    // The parameter status byte is dropped, so output parameters are read as
                    // inputs and no value is ever sent back for them, unlike SQL Server, which
                    // returns their values.
                    r.ReadByte();
                    values.Add(new KeyValuePair<string, object>(name, ReadValue(r)));
                }
                // Only sp_executesql runs here, while SQL Server runs any stored procedure.
                if (!procedure.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0 || !(values[0].Value is string))
                {
                    throw new SqlError(2812, 62, 16, "Could not find stored procedure '" + procedure + "'.");
                }
            }
            catch (SqlError e)
            {
                return Tokens(w => WriteFailure(w, e, true));
            }
            // The second parameter, the declarations, is skipped, so values are not checked
            // against their declared types as SQL Server checks them.
            return Execute((string)values[0].Value, values.Skip(2).ToDictionary(v => v.Key, v => v.Value), true);
        }

        // One parameter value: INTN, BITN, GUIDTYPE, NVARCHAR (also the PLP form) or NTEXT.
        private static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            if (type == 0x24 || type == 0x26 || type == 0x68)
            {
                r.ReadByte();
                byte[] b = r.ReadBytes(r.ReadByte());
                return b.Length == 0 ? null : type == 0x24 ? new Guid(b) : b.Length == 1 ? b[0] : b.Length == 2 ? BitConverter.ToInt16(b) : b.Length == 4 ? BitConverter.ToInt32(b) : BitConverter.ToInt64(b);
            }
            if (type == 0x63)
            {
                r.ReadBytes(4 + 5);
                int length = r.ReadInt32();
                return length < 0 ? null : Unicode(r, length);
            }
            if (type != 0xE7)
            {
                throw new SqlError(8016, 1, 16, "The stand-in does not accept parameters of TDS type 0x" + type.ToString("X2") + ".");
            }
            ushort maxLength = r.ReadUInt16();
            r.ReadBytes(5);
            if (maxLength != 0xFFFF)
            {
                ushort length = r.ReadUInt16();
                return length == 0xFFFF ? null : Unicode(r, length);
            }
            if (r.ReadUInt64() == ulong.MaxValue)
            {
                return null;
            }
            var sb = new StringBuilder();
            for (uint chunk = r.ReadUInt32(); chunk != 0; chunk = r.ReadUInt32())
            {
                sb.Append(Unicode(r, (int)chunk));
            }
            return sb.ToString();
        }

        private static string Unicode(BinaryReader r, int byteCount) => Encoding.Unicode.GetString(r.ReadBytes(byteCount));

        // Runs the SQL and writes each statement's results with DONE (batch) or DONEINPROC (RPC), then
        // the error that stopped it, or RETURNSTATUS and the closing DONE/DONEPROC.
        private byte[] Execute(string sql, Dictionary<string, object> parameters, bool rpc)
        {
            var results = new List<SqlResult>();
            SqlError error = null;
            try
            {
                _engine.Execute(sql, parameters, results);
            }
            catch (Exception e)
            {
                error = e as SqlError ?? new SqlError(50000, 1, 16, e.Message);
            }
            return Tokens(w =>
            {
                foreach (SqlResult result in results)
                {
                    if (result.Rows != null)
                    {
                        WriteRows(w, result);
                    }
                    WriteDone(w, (byte)(rpc ? 0xFF : 0xFD), (ushort)(DoneMore | (result.Count >= 0 ? DoneCount : 0)), result.Command, result.Count);
                }
                if (error != null)
                {
                    WriteFailure(w, error, rpc);
                    return;
                }
                if (rpc)
                {
                    w.Write((byte)0x79);
                    w.Write(0);
                }
                WriteDone(w, (byte)(rpc ? 0xFE : 0xFD), 0, 0, 0);
            });
        }

        private static void WriteRows(BinaryWriter w, SqlResult result)
        {
            w.Write((byte)0x81);
            w.Write((ushort)result.ColumnTypes.Length);
            for (int c = 0; c < result.ColumnTypes.Length; c++)
            {
                string name = result.ColumnNames[c];
                w.Write(0u);
                // Every column is flagged nullable and nothing else, whatever the table defines,
                // whereas SQL Server reports each column's real nullability and identity.
                w.Write((ushort)0x0001);
                w.Write(TypeInfo[result.ColumnTypes[c]]);
                w.Write(BVarChar(name.Length > 128 ? name.Substring(0, 128) : name));
            }
            foreach (object[] row in result.Rows)
            {
                w.Write((byte)0xD1);
                for (int c = 0; c < row.Length; c++)
                {
                    WriteValue(w, result.ColumnTypes[c], row[c]);
                }
            }
        }

        private static void WriteValue(BinaryWriter w, string type, object value)
        {
            if (type == "nvarchar")
            {
                // PLP: total length (all ones for NULL), then one chunk and the zero terminator (only the
                // terminator for an empty string).
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture) ?? "");
                w.Write(value == null ? ulong.MaxValue : (ulong)text.Length);
                if (value != null)
                {
                    w.Write(text.Length);
                    w.Write(text);
                    w.Write(new byte[text.Length > 0 ? 4 : 0]);
                }
                return;
            }
            byte[] bytes = value == null ? new byte[0]
                : type == "int" ? BitConverter.GetBytes(Convert.ToInt32(value))
                : type == "bigint" ? BitConverter.GetBytes(Convert.ToInt64(value))
                : type == "bit" ? new[] { (byte)(Convert.ToInt64(value) != 0 ? 1 : 0) }
                : Guid.Parse(Convert.ToString(value)).ToByteArray();
            w.Write((byte)bytes.Length);
            w.Write(bytes);
        }

        private static byte[] Tokens(Action<BinaryWriter> write)
        {
            var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms))
            {
                write(w);
            }
            return ms.ToArray();
        }

        private static void WriteFailure(BinaryWriter w, SqlError error, bool rpc)
        {
            string message = error.Message;
            byte[] server = BVarChar(ServerName);
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + server.Length + 1 + 4));
            w.Write(error.Number);
            w.Write((byte)error.State);
            w.Write((byte)error.Class);
            w.Write((ushort)message.Length);
            w.Write(Encoding.Unicode.GetBytes(message));
            w.Write(server);
            w.Write((byte)0);
            // The line number is always 1 and the procedure name empty, whereas SQL Server reports
            // the line of the failing statement.
            w.Write(1);
            WriteDone(w, (byte)(rpc ? 0xFE : 0xFD), DoneError, 0, 0);
        }

        private static void WriteDone(BinaryWriter w, byte token, ushort status, ushort command, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write(command);
            w.Write(count < 0 ? 0UL : (ulong)count);
        }

        private static void WriteEnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + newValue.Length + oldValue.Length));
            w.Write(type);
            w.Write(newValue);
            w.Write(oldValue);
        }

        private static byte[] BVarChar(string value) => new[] { (byte)value.Length }.Concat(Encoding.Unicode.GetBytes(value)).ToArray();
    }
}
