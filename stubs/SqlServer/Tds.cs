// Stand-in for SQL Server (see Program.cs): the TDS 7.4 front end. It reads what SqlClient sends
// (PRELOGIN, LOGIN7, SQL batches, RPC calls of sp_executesql, transaction-manager
// requests) and writes back the token stream SqlClient expects. The work itself is done by Session.
using System.Data;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// One client connection: reads TDS messages and answers them until the client goes away.
    /// </summary>
    public sealed class TdsConnection
    {
        // Chinese_PRC_CI_AS: LCID 0x0804 (code page 936), case-, kana- and width-insensitive.
        private static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 };
        private static readonly Encoding CollationEncoding;

        private readonly Stream _stream;
        private readonly string _pgBase;
        private int _packetSize = 4096;
        private Session _session;
        private long _transactionId;

        static TdsConnection()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            CollationEncoding = Encoding.GetEncoding(936);
        }

        public TdsConnection(Stream stream, string pgBase)
        {
            _stream = stream;
            _pgBase = pgBase;
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    var (type, status, data) = ReadMessage();
                    if (type < 0)
                    {
                        return;
                    }
                    if ((status & 0x08) != 0 || (status & 0x10) != 0)
                    {
                        // RESETCONNECTION: a pooled connection is being handed to a new user.
                        _session?.Reset();
                    }
                    var w = new TokenWriter();
                    switch (type)
                    {
                        case 0x12:
                            WritePreLogin(w);
                            break;
                        case 0x10:
                            Login(data, w);
                            break;
                        case 0x01:
                            Batch(data, w);
                            break;
                        case 0x03:
                            Rpc(data, w);
                            break;
                        case 0x0E:
                            TransactionManager(data, w);
                            break;
                        case 0x06:
                            w.Done(0x0020, 0, 0, 0xFD);
                            break;
                        default:
                            w.Error(new SqlServerError("Unsupported TDS message type " + type));
                            w.Done(0x0002, 0, 0, 0xFD);
                            break;
                    }
                    Send(w.ToArray());
                }
            }
            catch (IOException)
            {
            }
            catch (SocketException)
            {
            }
            finally
            {
                _session?.Dispose();
            }
        }

        private (int type, int status, byte[] data) ReadMessage()
        {
            var data = new MemoryStream();
            int type = -1, status;
            var header = new byte[8];
            do
            {
                if (!ReadExactly(header, 8))
                {
                    return (-1, 0, null);
                }
                type = header[0];
                status = header[1];
                int length = (header[2] << 8) | header[3];
                var body = new byte[length - 8];
                if (!ReadExactly(body, body.Length))
                {
                    return (-1, 0, null);
                }
                data.Write(body, 0, body.Length);
            }
            while ((status & 0x01) == 0);
            return (type, header[1], data.ToArray());
        }

        private bool ReadExactly(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        private void Send(byte[] payload)
        {
            int max = _packetSize - 8;
            int offset = 0;
            byte packetId = 1;
            do
            {
                int len = Math.Min(max, payload.Length - offset);
                bool last = offset + len >= payload.Length;
                var packet = new byte[len + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((len + 8) >> 8);
                packet[3] = (byte)(len + 8);
                // Bytes 4 and 5 of the header stay zero, where SQL Server puts the session's
                // process id.
                packet[6] = packetId++;
                Array.Copy(payload, offset, packet, 8, len);
                _stream.Write(packet, 0, packet.Length);
                offset += len;
            }
            while (offset < payload.Length);
            _stream.Flush();
        }

        private static void WritePreLogin(TokenWriter w)
        {
            // Option table: VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, terminator.
            byte[][] values =
            {
                new byte[] { 11, 0, 0x0B, 0xB8, 0, 0 },
                new byte[] { 0x02 },
                new byte[] { 0x00 },
                new byte[0],
                new byte[] { 0x00 },
            };
            int offset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                w.Byte((byte)i);
                w.UShortBE(offset);
                w.UShortBE(values[i].Length);
                offset += values[i].Length;
            }
            w.Byte(0xFF);
            foreach (var v in values)
            {
                w.Bytes(v);
            }
        }

        /// <summary>
        /// Only the packet size and the database are read from LOGIN7. User name, password and the
        /// other login fields are never looked at, so every login is accepted, unlike SQL Server,
        /// which checks credentials and answers a bad login with error 18456.
        /// </summary>
        private void Login(byte[] data, TokenWriter w)
        {
            int requested = BitConverter.ToInt32(data, 8);
            if (requested >= 512 && requested <= 32767)
            {
                _packetSize = requested;
            }
            string database = LoginString(data, 68);
            if (string.IsNullOrEmpty(database))
            {
                database = "master";
            }
            try
            {
                _session = new Session(_pgBase, database);
            }
            catch (Exception ex)
            {
                w.Error(new SqlServerError("Cannot open database \"" + database + "\" requested by the login. " + ex.Message, 4060, 11));
                w.Done(0x0002, 0, 0, 0xFD);
                return;
            }
            w.EnvChange(1, database, "master");
            w.EnvChangeBytes(7, Collation, new byte[0]);
            w.EnvChange(4, _packetSize.ToString(), "4096");
            // LOGINACK: interface T-SQL, TDS 7.4, server name and version 11.0.3000 (SQL Server 2012).
            var ack = new TokenWriter();
            ack.Byte(1);
            ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            ack.BVarChar("Microsoft SQL Server");
            ack.Bytes(new byte[] { 11, 0, 0x0B, 0xB8 });
            w.Byte(0xAD);
            w.UShort(ack.Length);
            w.Bytes(ack.ToArray());
            w.Done(0, 0, 0, 0xFD);
        }

        private static string LoginString(byte[] data, int position)
        {
            int offset = BitConverter.ToUInt16(data, position);
            int length = BitConverter.ToUInt16(data, position + 2);
            return Encoding.Unicode.GetString(data, offset, length * 2);
        }

        private static int SkipAllHeaders(byte[] data)
        {
            return BitConverter.ToInt32(data, 0);
        }

        private void Batch(byte[] data, TokenWriter w)
        {
            int start = SkipAllHeaders(data);
            string sql = Encoding.Unicode.GetString(data, start, data.Length - start);
            Run(w, sql, new List<SqlParam>(), false);
        }

        private void Rpc(byte[] data, TokenWriter w)
        {
            var r = new TdsReader(data, SkipAllHeaders(data));
            int nameLength = r.UShort();
            string procName = null;
            int procId = 0;
            if (nameLength == 0xFFFF)
            {
                procId = r.UShort();
            }
            else
            {
                procName = r.UnicodeChars(nameLength);
            }
            r.UShort();
            var parameters = new List<SqlParam>();
            while (!r.End && r.Peek() != 0xFF && r.Peek() != 0x80)
            {
                parameters.Add(r.Parameter());
            }

            string sql;
            List<SqlParam> bound;
            // Only sp_executesql, given by name or by id 10, is run. SQL Server also executes any
            // stored procedure named here, and other special ids such as those of sp_prepare and
            // sp_execute, which get an error in this stub.
            if (procId == 10 || string.Equals(procName, "sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                sql = parameters[0].Value as string ?? "";
                bound = parameters.Skip(2).ToList();
            }
            else
            {
                w.Error(new SqlServerError("Unsupported RPC procedure " + (procName ?? "id " + procId)));
                w.Done(0x0002, 0, 0, 0xFE);
                return;
            }
            Run(w, sql, bound, true);
        }

        private void Run(TokenWriter w, string sql, List<SqlParam> parameters, bool rpc)
        {
            var sink = new Sink(w, rpc ? (byte)0xFF : (byte)0xFD);
            bool failed = false;
            try
            {
                _session.Execute(sql, parameters, sink);
            }
            catch (Exception ex)
            {
                failed = true;
                w.Error(ex as SqlServerError ?? new SqlServerError(ex.Message));
            }
            if (rpc)
            {
                w.Byte(0x79);
                w.Int(failed ? -6 : 0);
                for (int i = 0; i < parameters.Count; i++)
                {
                    if (parameters[i].IsOutput)
                    {
                        w.ReturnValue(i, parameters[i]);
                    }
                }
                w.Done((ushort)(failed ? 0x0002 : 0), 0, 0, 0xFE);
            }
            else
            {
                w.Done((ushort)(failed ? 0x0002 : 0), 0, 0, 0xFD);
            }
        }

        private void TransactionManager(byte[] data, TokenWriter w)
        {
            var r = new TdsReader(data, SkipAllHeaders(data));
            int request = r.UShort();
            try
            {
                // Only begin, commit and rollback are handled, so a save-transaction request ends
                // in an error. The transaction name and the flag asking commit or rollback to
                // start a new transaction at once are never read, where SQL Server honours both.
                switch (request)
                {
                    case 5:
                        _session.BeginTransaction(IsolationFromTds(r.Byte()));
                        _transactionId++;
                        w.EnvChangeBytes(8, BitConverter.GetBytes(_transactionId), new byte[0]);
                        break;
                    case 7:
                        _session.Commit();
                        w.EnvChangeBytes(9, new byte[0], BitConverter.GetBytes(_transactionId));
                        break;
                    case 8:
                        _session.Rollback();
                        w.EnvChangeBytes(10, new byte[0], BitConverter.GetBytes(_transactionId));
                        break;
                    default:
                        throw new SqlServerError("Unsupported transaction request " + request);
                }
                w.Done(0, 0, 0, 0xFD);
            }
            catch (Exception ex)
            {
                w.Error(ex as SqlServerError ?? new SqlServerError(ex.Message));
                w.Done(0x0002, 0, 0, 0xFD);
            }
        }

        private static IsolationLevel IsolationFromTds(byte level)
        {
            switch (level)
            {
                case 1: return IsolationLevel.ReadUncommitted;
                case 3: return IsolationLevel.RepeatableRead;
                case 4: return IsolationLevel.Serializable;
                case 5: return IsolationLevel.Snapshot;
                default: return IsolationLevel.ReadCommitted;
            }
        }

        /// <summary>
        /// Turns what a batch produces into COLMETADATA, ROW and DONE tokens.
        /// </summary>
        private sealed class Sink : IResultSink
        {
            private readonly TokenWriter _w;
            private readonly byte _doneToken;

            public Sink(TokenWriter w, byte doneToken)
            {
                _w = w;
                _doneToken = doneToken;
            }

            public void ResultSet(IReadOnlyList<ColumnInfo> columns, IReadOnlyList<object[]> rows)
            {
                var types = columns.Select((c, i) => TdsType.For(c.Type, c.Size, c.Precision, c.Scale, rows.Select(r => r[i]))).ToList();
                _w.Byte(0x81);
                _w.UShort(columns.Count);
                for (int i = 0; i < columns.Count; i++)
                {
                    _w.Int(0);
                    // Every column is flagged nullable whatever the source column allows, where
                    // SQL Server reports each column's real nullability.
                    _w.UShort(0x0001 | 0x0008);
                    types[i].WriteInfo(_w);
                    _w.BVarChar(columns[i].Name ?? "");
                }
                foreach (var row in rows)
                {
                    _w.Byte(0xD1);
                    for (int i = 0; i < columns.Count; i++)
                    {
                        types[i].WriteValue(_w, row[i]);
                    }
                }
                _w.Done(0x0001 | 0x0010, 0xC1, rows.Count, _doneToken);
            }

            public void RowsAffected(long count)
            {
                _w.Done(0x0001 | 0x0010, 0xC3, count, _doneToken);
            }
        }

        /// <summary>
        /// The wire type chosen for a column or an output parameter, and how its values are written.
        /// </summary>
        private sealed class TdsType
        {
            private byte _code;
            private int _length;
            private byte _precision;
            private byte _scale;

            public static TdsType For(SqlDbType type, int size, byte precision, byte scale, IEnumerable<object> values)
            {
                // Money and SmallMoney go out as decimal, and DateTime2 and SmallDateTime go out
                // as datetime rounded to 1/300 second, so datetime2 values lose digits. SQL Server
                // sends each in its own wire type. Time and DateTimeOffset fall to the default and
                // go out as Unicode text.
                switch (type)
                {
                    case SqlDbType.TinyInt: return new TdsType { _code = 0x26, _length = 1 };
                    case SqlDbType.SmallInt: return new TdsType { _code = 0x26, _length = 2 };
                    case SqlDbType.Int: return new TdsType { _code = 0x26, _length = 4 };
                    case SqlDbType.BigInt: return new TdsType { _code = 0x26, _length = 8 };
                    case SqlDbType.Bit: return new TdsType { _code = 0x68, _length = 1 };
                    case SqlDbType.Real: return new TdsType { _code = 0x6D, _length = 4 };
                    case SqlDbType.Float: return new TdsType { _code = 0x6D, _length = 8 };
                    case SqlDbType.Decimal:
                    case SqlDbType.Money:
                    case SqlDbType.SmallMoney:
                        if (precision == 0)
                        {
                            precision = 38;
                        }
                        return new TdsType { _code = 0x6A, _precision = precision, _scale = scale, _length = precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17 };
                    case SqlDbType.Date: return new TdsType { _code = 0x28 };
                    case SqlDbType.DateTime:
                    case SqlDbType.DateTime2:
                    case SqlDbType.SmallDateTime:
                        return new TdsType { _code = 0x6F, _length = 8 };
                    case SqlDbType.UniqueIdentifier: return new TdsType { _code = 0x24, _length = 16 };
                    case SqlDbType.VarBinary:
                    case SqlDbType.Binary:
                    case SqlDbType.Image:
                    case SqlDbType.Timestamp:
                        return new TdsType { _code = 0xA5, _length = Fits(values, size, 8000, v => ((byte[])v).Length) };
                    default:
                        return new TdsType { _code = 0xE7, _length = Fits(values, size * 2, 8000, v => Convert.ToString(v).Length * 2) };
                }
            }

            // The declared byte length when every value fits in it, else 0xFFFF (max, sent in chunks).
            private static int Fits(IEnumerable<object> values, int declared, int limit, Func<object, int> length)
            {
                int longest = values.Where(v => v != null && v != DBNull.Value).Select(length).DefaultIfEmpty(0).Max();
                int result = declared > 0 && declared <= limit ? declared : limit;
                return longest > result ? 0xFFFF : Math.Max(result, 2);
            }

            public void WriteInfo(TokenWriter w)
            {
                w.Byte(_code);
                switch (_code)
                {
                    case 0x6A:
                        w.Byte((byte)_length);
                        w.Byte(_precision);
                        w.Byte(_scale);
                        break;
                    case 0x28:
                        break;
                    case 0xE7:
                        w.UShort(_length);
                        w.Bytes(Collation);
                        break;
                    case 0xA5:
                        w.UShort(_length);
                        break;
                    default:
                        w.Byte((byte)_length);
                        break;
                }
            }

            public void WriteValue(TokenWriter w, object value)
            {
                bool isNull = value == null || value == DBNull.Value;
                if (_code == 0xE7 || _code == 0xA5)
                {
                    byte[] bytes = isNull ? null : _code == 0xE7 ? Encoding.Unicode.GetBytes(Convert.ToString(value)) : (byte[])value;
                    if (_length == 0xFFFF)
                    {
                        if (bytes == null)
                        {
                            w.Long(-1);
                            return;
                        }
                        w.Long(bytes.Length);
                        if (bytes.Length > 0)
                        {
                            w.Int(bytes.Length);
                            w.Bytes(bytes);
                        }
                        w.Int(0);
                        return;
                    }
                    if (bytes == null)
                    {
                        w.UShort(0xFFFF);
                        return;
                    }
                    w.UShort(bytes.Length);
                    w.Bytes(bytes);
                    return;
                }
                if (isNull)
                {
                    w.Byte(0);
                    return;
                }
                switch (_code)
                {
                    case 0x26:
                        w.Byte((byte)_length);
                        long n = Convert.ToInt64(value);
                        for (int i = 0; i < _length; i++)
                        {
                            w.Byte((byte)(n >> (8 * i)));
                        }
                        break;
                    case 0x68:
                        w.Byte(1);
                        w.Byte((byte)(Convert.ToBoolean(value) ? 1 : 0));
                        break;
                    case 0x6D:
                        w.Byte((byte)_length);
                        w.Bytes(_length == 4 ? BitConverter.GetBytes(Convert.ToSingle(value)) : BitConverter.GetBytes(Convert.ToDouble(value)));
                        break;
                    case 0x6A:
                        WriteDecimal(w, Convert.ToDecimal(value));
                        break;
                    case 0x28:
                        int days = (int)(Convert.ToDateTime(value).Date - DateTime.MinValue).TotalDays;
                        w.Byte(3);
                        w.Bytes(new[] { (byte)days, (byte)(days >> 8), (byte)(days >> 16) });
                        break;
                    case 0x6F:
                        var dt = Convert.ToDateTime(value);
                        w.Byte(8);
                        w.Int((int)(dt.Date - new DateTime(1900, 1, 1)).TotalDays);
                        w.Int((int)Math.Round(dt.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0)));
                        break;
                    case 0x24:
                        w.Byte(16);
                        w.Bytes(value is Guid g ? g.ToByteArray() : Guid.Parse(Convert.ToString(value)).ToByteArray());
                        break;
                }
            }

            private void WriteDecimal(TokenWriter w, decimal value)
            {
                // The unscaled integer of the value at the column's scale, from decimal's own bits.
                value = Math.Round(value, _scale, MidpointRounding.AwayFromZero);
                int[] bits = decimal.GetBits(value);
                var magnitude = new BigInteger((uint)bits[0]) | (new BigInteger((uint)bits[1]) << 32) | (new BigInteger((uint)bits[2]) << 64);
                magnitude *= BigInteger.Pow(10, _scale - ((bits[3] >> 16) & 0xFF));
                w.Byte((byte)_length);
                w.Byte((byte)(value < 0 ? 0 : 1));
                var bytes = magnitude.ToByteArray();
                for (int i = 0; i < _length - 1; i++)
                {
                    w.Byte(i < bytes.Length ? bytes[i] : (byte)0);
                }
            }
        }

        /// <summary>
        /// Builds a token stream in little-endian order.
        /// </summary>
        private sealed class TokenWriter
        {
            private readonly MemoryStream _m = new MemoryStream();

            public int Length => (int)_m.Length;
            public byte[] ToArray() => _m.ToArray();
            public void Byte(byte b) => _m.WriteByte(b);
            public void Bytes(byte[] b) => _m.Write(b, 0, b.Length);
            public void UShort(int v) => Bytes(BitConverter.GetBytes((ushort)v));
            public void UShortBE(int v) { Byte((byte)(v >> 8)); Byte((byte)v); }
            public void Int(int v) => Bytes(BitConverter.GetBytes(v));
            public void Long(long v) => Bytes(BitConverter.GetBytes(v));

            public void BVarChar(string s)
            {
                Byte((byte)s.Length);
                Bytes(Encoding.Unicode.GetBytes(s));
            }

            public void EnvChange(byte type, string newValue, string oldValue)
            {
                Byte(0xE3);
                UShort(3 + 2 * newValue.Length + 2 * oldValue.Length);
                Byte(type);
                BVarChar(newValue);
                BVarChar(oldValue);
            }

            public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
            {
                Byte(0xE3);
                UShort(3 + newValue.Length + oldValue.Length);
                Byte(type);
                Byte((byte)newValue.Length);
                Bytes(newValue);
                Byte((byte)oldValue.Length);
                Bytes(oldValue);
            }

            public void Done(ushort status, ushort command, long rows, byte token)
            {
                Byte(token);
                UShort(status);
                UShort(command);
                Long(rows);
            }

            public void Error(SqlServerError error)
            {
                // State is always 1, the server and procedure names are empty, the line number is
                // always 1, and messages are cut at 4000 characters. SQL Server reports the real
                // state, server, procedure and line.
                string message = error.Message.Length > 4000 ? error.Message.Substring(0, 4000) : error.Message;
                Byte(0xAA);
                UShort(4 + 1 + 1 + 2 + message.Length * 2 + 1 + 1 + 4);
                Int(error.Number);
                Byte(1);
                Byte(error.Class);
                UShort(message.Length);
                Bytes(Encoding.Unicode.GetBytes(message));
                Byte(0);
                Byte(0);
                Int(1);
            }

            public void ReturnValue(int ordinal, SqlParam p)
            {
                var type = TdsType.For(p.Type, p.Size, p.Precision, p.Scale, new[] { p.Value });
                Byte(0xAC);
                UShort(ordinal);
                BVarChar(p.Name ?? "");
                Byte(0x01);
                Int(0);
                UShort(0x0001);
                type.WriteInfo(this);
                type.WriteValue(this, p.Value);
            }
        }

        /// <summary>
        /// Reads RPC request data: names and parameters with their TYPE_INFO and values.
        /// </summary>
        private sealed class TdsReader
        {
            private readonly byte[] _d;
            private int _p;

            public TdsReader(byte[] data, int position)
            {
                _d = data;
                _p = position;
            }

            public bool End => _p >= _d.Length;
            public byte Peek() => _d[_p];
            public byte Byte() => _d[_p++];
            public int UShort() { int v = BitConverter.ToUInt16(_d, _p); _p += 2; return v; }
            public int Int() { int v = BitConverter.ToInt32(_d, _p); _p += 4; return v; }
            public byte[] Take(int n) { var b = new byte[n]; Array.Copy(_d, _p, b, 0, n); _p += n; return b; }
            public string UnicodeChars(int n) => Encoding.Unicode.GetString(Take(n * 2));

            public SqlParam Parameter()
            {
                var p = new SqlParam { Name = UnicodeChars(Byte()) };
                p.IsOutput = (Byte() & 0x01) != 0;
                byte code = Byte();
                switch (code)
                {
                    case 0x26:
                    {
                        int max = Byte();
                        p.Type = max == 1 ? SqlDbType.TinyInt : max == 2 ? SqlDbType.SmallInt : max == 4 ? SqlDbType.Int : SqlDbType.BigInt;
                        var b = Take(Byte());
                        p.Value = b.Length == 0 ? null : b.Length == 1 ? b[0] : b.Length == 2 ? BitConverter.ToInt16(b, 0) : b.Length == 4 ? BitConverter.ToInt32(b, 0) : (object)BitConverter.ToInt64(b, 0);
                        break;
                    }
                    case 0x68:
                    {
                        Byte();
                        p.Type = SqlDbType.Bit;
                        var b = Take(Byte());
                        p.Value = b.Length == 0 ? null : (object)(b[0] != 0);
                        break;
                    }
                    case 0x6D:
                    {
                        int max = Byte();
                        p.Type = max == 4 ? SqlDbType.Real : SqlDbType.Float;
                        var b = Take(Byte());
                        p.Value = b.Length == 0 ? null : b.Length == 4 ? BitConverter.ToSingle(b, 0) : (object)BitConverter.ToDouble(b, 0);
                        break;
                    }
                    case 0x6E:
                    {
                        Byte();
                        p.Type = SqlDbType.Money;
                        p.Scale = 4;
                        var b = Take(Byte());
                        long raw = b.Length == 4 ? BitConverter.ToInt32(b, 0) : b.Length == 8 ? ((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4) : 0;
                        p.Value = b.Length == 0 ? null : (object)(raw / 10000m);
                        break;
                    }
                    case 0x6A:
                    case 0x6C:
                    {
                        Byte();
                        p.Type = SqlDbType.Decimal;
                        p.Precision = Byte();
                        p.Scale = Byte();
                        var b = Take(Byte());
                        if (b.Length > 0)
                        {
                            var magnitude = new BigInteger(b.Skip(1).Concat(new byte[] { 0 }).ToArray());
                            decimal v = (decimal)magnitude;
                            for (int i = 0; i < p.Scale; i++)
                            {
                                v /= 10;
                            }
                            p.Value = b[0] == 0 ? -v : v;
                        }
                        break;
                    }
                    case 0x6F:
                    {
                        Byte();
                        p.Type = SqlDbType.DateTime;
                        var b = Take(Byte());
                        if (b.Length == 8)
                        {
                            p.Value = new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(b, 4) * (TimeSpan.TicksPerSecond / 300.0)));
                        }
                        else if (b.Length == 4)
                        {
                            p.Value = new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                        }
                        break;
                    }
                    case 0x24:
                    {
                        Byte();
                        p.Type = SqlDbType.UniqueIdentifier;
                        var b = Take(Byte());
                        p.Value = b.Length == 0 ? null : (object)new Guid(b);
                        break;
                    }
                    case 0x28:
                    {
                        p.Type = SqlDbType.Date;
                        var b = Take(Byte());
                        p.Value = b.Length == 0 ? null : (object)DateTime.MinValue.AddDays(b[0] | (b[1] << 8) | (b[2] << 16));
                        break;
                    }
                    case 0x29:
                    case 0x2A:
                    case 0x2B:
                    {
                        int scale = Byte();
                        p.Type = code == 0x29 ? SqlDbType.Time : code == 0x2A ? SqlDbType.DateTime2 : SqlDbType.DateTimeOffset;
                        var b = Take(Byte());
                        if (b.Length > 0)
                        {
                            int timeLength = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                            long units = 0;
                            for (int i = timeLength - 1; i >= 0; i--)
                            {
                                units = (units << 8) | b[i];
                            }
                            var time = new TimeSpan(units * (long)Math.Pow(10, 7 - scale));
                            if (code == 0x29)
                            {
                                p.Value = time;
                            }
                            else
                            {
                                // For a datetimeoffset, the two offset bytes after the date are
                                // never read. The value is the UTC date and time carried on the
                                // wire with no offset, where SQL Server keeps the offset.
                                int days = b[timeLength] | (b[timeLength + 1] << 8) | (b[timeLength + 2] << 16);
                                p.Value = DateTime.MinValue.AddDays(days).Add(time);
                            }
                        }
                        break;
                    }
                    case 0xA7:
                    case 0xAF:
                    case 0xE7:
                    case 0xEF:
                    {
                        int max = UShort();
                        // The five collation bytes the client sends are skipped, and non-Unicode
                        // text is always decoded with code page 936 whatever collation the
                        // parameter carries. SQL Server uses the parameter's own collation.
                        Take(5);
                        bool unicode = code == 0xE7 || code == 0xEF;
                        p.Type = unicode ? (code == 0xE7 ? SqlDbType.NVarChar : SqlDbType.NChar) : (code == 0xA7 ? SqlDbType.VarChar : SqlDbType.Char);
                        p.Size = max == 0xFFFF ? -1 : unicode ? max / 2 : max;
                        var b = max == 0xFFFF ? Plp() : ShortBytes();
                        p.Value = b == null ? null : unicode ? Encoding.Unicode.GetString(b) : CollationEncoding.GetString(b);
                        break;
                    }
                    case 0xA5:
                    case 0xAD:
                    {
                        int max = UShort();
                        p.Type = code == 0xA5 ? SqlDbType.VarBinary : SqlDbType.Binary;
                        p.Size = max == 0xFFFF ? -1 : max;
                        p.Value = max == 0xFFFF ? Plp() : ShortBytes();
                        break;
                    }
                    case 0x63:
                    case 0x23:
                    case 0x22:
                    {
                        Int();
                        if (code != 0x22)
                        {
                            Take(5);
                        }
                        p.Type = code == 0x63 ? SqlDbType.NText : code == 0x23 ? SqlDbType.Text : SqlDbType.Image;
                        int len = Int();
                        var b = len < 0 ? null : Take(len);
                        p.Value = b == null ? null : code == 0x63 ? Encoding.Unicode.GetString(b) : code == 0x23 ? CollationEncoding.GetString(b) : (object)b;
                        break;
                    }
                    default:
                        // Types with no case above, such as xml, sql_variant and table-valued
                        // parameters, end here with an error, where SQL Server accepts them.
                        throw new SqlServerError("Unsupported parameter type 0x" + code.ToString("X2"));
                }
                return p;
            }

            private byte[] ShortBytes()
            {
                int len = UShort();
                return len == 0xFFFF ? null : Take(len);
            }

            private byte[] Plp()
            {
                long total = BitConverter.ToInt64(_d, _p);
                _p += 8;
                if (total == -1)
                {
                    return null;
                }
                var m = new MemoryStream();
                int chunk;
                while ((chunk = Int()) != 0)
                {
                    m.Write(Take(chunk), 0, chunk);
                }
                return m.ToArray();
            }
        }
    }
}
