// Stand-in for Microsoft SQL Server: TDS 7.4 framing, the tokens the server sends (LOGINACK, ENVCHANGE,
// COLMETADATA, ROW, DONE, ERROR/INFO ...) and the data types read from RPC parameters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServer
{
    /// <summary>
    /// Imitates the server side of SQL Server's TDS protocol. Whole request messages are read from
    /// a stream, and RPC parameter values are decoded from them. Reply tokens are built into a
    /// buffer, which is split into packets when written. The parameter types and column types
    /// handled are those listed in the switches below.
    /// </summary>
    public static class PacketType
    {
        public const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, TransactionManager = 0x0E,
            Login7 = 0x10, PreLogin = 0x12;
    }

    /// <summary>Reads whole TDS messages from the socket and writes replies split into packets.</summary>
    public class TdsStream
    {
        private readonly Stream _stream;
        public int PacketSize { get; set; } = 4096;

        public TdsStream(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>Reads one message (all packets up to end-of-message); null at end of stream.</summary>
        public byte[] ReadMessage(out byte type, out bool resetConnection)
        {
            type = 0;
            resetConnection = false;
            var body = new MemoryStream();
            var header = new byte[8];
            while (true)
            {
                if (!ReadExactly(header, 8))
                    return null;
                type = header[0];
                resetConnection |= (header[1] & 0x18) != 0;
                var length = (header[2] << 8) | header[3];
                var data = new byte[length - 8];
                if (!ReadExactly(data, data.Length))
                    return null;
                body.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0)
                    return body.ToArray();
            }
        }

        private bool ReadExactly(byte[] buffer, int count)
        {
            var read = 0;
            while (read < count)
            {
                var n = _stream.Read(buffer, read, count - read);
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }

        public void WriteMessage(byte type, byte[] body)
        {
            var max = PacketSize - 8;
            var offset = 0;
            byte packetId = 1;
            do
            {
                var chunk = Math.Min(max, body.Length - offset);
                var last = offset + chunk >= body.Length;
                var packet = new byte[chunk + 8];
                packet[0] = type;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((chunk + 8) >> 8);
                packet[3] = (byte)((chunk + 8) & 0xff);
                packet[6] = packetId++;
                Buffer.BlockCopy(body, offset, packet, 8, chunk);
                _stream.Write(packet, 0, packet.Length);
                offset += chunk;
            } while (offset < body.Length);
            _stream.Flush();
        }
    }

    /// <summary>Little-endian reader over a message body.</summary>
    public class TdsReader
    {
        private readonly byte[] _data;
        public int Position;

        public TdsReader(byte[] data, int position = 0)
        {
            _data = data;
            Position = position;
        }

        public bool AtEnd => Position >= _data.Length;
        public byte Byte() => _data[Position++];
        public ushort UShort() { var v = BitConverter.ToUInt16(_data, Position); Position += 2; return v; }
        public int Int() { var v = BitConverter.ToInt32(_data, Position); Position += 4; return v; }
        public uint UInt() { var v = BitConverter.ToUInt32(_data, Position); Position += 4; return v; }
        public long Long() { var v = BitConverter.ToInt64(_data, Position); Position += 8; return v; }
        public byte[] Bytes(int count) { var v = new byte[count]; Buffer.BlockCopy(_data, Position, v, 0, count); Position += count; return v; }
        public string Unicode(int chars) { var v = Encoding.Unicode.GetString(_data, Position, chars * 2); Position += chars * 2; return v; }
        public string BVarChar() => Unicode(Byte());

        /// <summary>Skips ALL_HEADERS at the start of SQLBatch, RPC and transaction-manager requests.</summary>
        public void SkipAllHeaders()
        {
            // SQL Server reads the transaction descriptor and other headers in ALL_HEADERS, but
            // this stub skips the whole block and uses none of them.
            var total = BitConverter.ToInt32(_data, Position);
            Position += total;
        }

        /// <summary>Reads an RPC parameter value: its TYPE_INFO followed by the data.</summary>
        public object ParameterValue()
        {
            var type = Byte();
            switch (type)
            {
                case 0x1F: return DBNull.Value;
                case 0x30: return Byte();
                case 0x32: return Byte() != 0;
                case 0x34: return (short)UShort();
                case 0x38: return Int();
                case 0x7F: return Long();
                case 0x3B: return (double)BitConverter.ToSingle(Bytes(4), 0);
                case 0x3E: return BitConverter.ToDouble(Bytes(8), 0);
                case 0x3D: return DateTimeValue(8);
                case 0x3A: return DateTimeValue(4);
                case 0x3C: return MoneyValue(8);
                case 0x7A: return MoneyValue(4);
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                {
                    Byte(); // max length
                    var length = Byte();
                    if (length == 0)
                        return DBNull.Value;
                    switch (type)
                    {
                        case 0x26: return length == 1 ? (object)Byte() : length == 2 ? (short)UShort() : length == 4 ? (object)Int() : Long();
                        case 0x68: return Byte() != 0;
                        case 0x6D: return length == 4 ? BitConverter.ToSingle(Bytes(4), 0) : BitConverter.ToDouble(Bytes(8), 0);
                        case 0x6E: return MoneyValue(length);
                        case 0x6F: return DateTimeValue(length);
                        default: return new Guid(Bytes(16));
                    }
                }
                case 0x6A: case 0x6C:
                {
                    Byte();
                    Byte(); // precision
                    var scale = Byte();
                    var length = Byte();
                    if (length == 0)
                        return DBNull.Value;
                    var positive = Byte() == 1;
                    var magnitude = Bytes(length - 1);
                    var value = 0m;
                    for (var i = magnitude.Length - 1; i >= 0; i--)
                        value = value * 256 + magnitude[i];
                    for (var i = 0; i < scale; i++)
                        value /= 10;
                    return positive ? value : -value;
                }
                case 0x28: case 0x29: case 0x2A: case 0x2B:
                    return DateAndTimeValue(type);
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
                {
                    var maxLength = UShort();
                    var isText = type != 0xA5 && type != 0xAD;
                    if (isText)
                        Bytes(5); // collation
                    var data = maxLength == 0xFFFF ? PlpBytes() : VarBytes();
                    if (data == null)
                        return DBNull.Value;
                    if (!isText)
                        return data;
                    // This stub decodes varchar and text values with code page 1252 whatever
                    // collation the client sent in the five skipped bytes, while SQL Server uses
                    // the parameter's collation.
                    return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(data) : Encoding.GetEncoding(1252).GetString(data);
                }
                case 0x22: case 0x23: case 0x63:
                {
                    Int(); // max length
                    if (type != 0x22)
                        Bytes(5);
                    var length = Int();
                    if (length < 0)
                        return DBNull.Value;
                    var data = Bytes(length);
                    if (type == 0x22)
                        return data;
                    return type == 0x63 ? Encoding.Unicode.GetString(data) : Encoding.GetEncoding(1252).GetString(data);
                }
                default:
                    // SQL Server accepts parameter types such as sql_variant and table-valued
                    // parameters, but they are not matched above, so this stub rejects them here
                    // with error 8016.
                    throw new SqlError(8016, string.Format("The incoming RPC protocol stream is incorrect: parameter type 0x{0:X2} is not supported by the stand-in.", type));
            }
        }

        private byte[] VarBytes()
        {
            var length = UShort();
            return length == 0xFFFF ? null : Bytes(length);
        }

        private byte[] PlpBytes()
        {
            var total = Long();
            if (total == -1)
                return null;
            var data = new MemoryStream();
            while (true)
            {
                var chunk = Int();
                if (chunk == 0)
                    return data.ToArray();
                data.Write(Bytes(chunk), 0, chunk);
            }
        }

        private object MoneyValue(int length)
        {
            long value = length == 4 ? Int() : ((long)Int() << 32) | UInt();
            return value / 10000m;
        }

        private object DateTimeValue(int length)
        {
            if (length == 4)
            {
                var days = UShort();
                var minutes = UShort();
                return new DateTime(1900, 1, 1).AddDays(days).AddMinutes(minutes);
            }
            var day = Int();
            var ticks = UInt();
            return new DateTime(1900, 1, 1).AddDays(day).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
        }

        private object DateAndTimeValue(byte type)
        {
            var scale = type == 0x28 ? (byte)0 : Byte();
            var length = Byte();
            if (length == 0)
                return DBNull.Value;
            var time = TimeSpan.Zero;
            if (type != 0x28)
            {
                var timeLength = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                var raw = Bytes(timeLength);
                long units = 0;
                for (var i = timeLength - 1; i >= 0; i--)
                    units = (units << 8) | raw[i];
                for (var i = scale; i < 7; i++)
                    units *= 10;
                time = TimeSpan.FromTicks(units);
                if (type == 0x29)
                    return time;
            }
            var d = Bytes(3);
            var date = new DateTime(1, 1, 1).AddDays(d[0] | (d[1] << 8) | (d[2] << 16)).Add(time);
            if (type == 0x2B)
                Bytes(2); // offset in minutes; the UTC time is kept
            return date;
        }
    }

    /// <summary>Builds the token stream of one reply message.</summary>
    public class TokenWriter
    {
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        private readonly MemoryStream _buffer = new MemoryStream();

        public byte[] ToArray() => _buffer.ToArray();
        public void Byte(byte value) => _buffer.WriteByte(value);
        public void UShort(int value) { Byte((byte)(value & 0xff)); Byte((byte)((value >> 8) & 0xff)); }
        public void Int(int value) => Raw(BitConverter.GetBytes(value));
        public void Long(long value) => Raw(BitConverter.GetBytes(value));
        public void Raw(byte[] data) => _buffer.Write(data, 0, data.Length);
        public void BVarChar(string value) { Byte((byte)value.Length); Raw(Encoding.Unicode.GetBytes(value)); }
        public void UsVarChar(string value) { UShort(value.Length); Raw(Encoding.Unicode.GetBytes(value)); }

        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Byte(0xE3);
            UShort(3 + (newValue.Length + oldValue.Length) * 2);
            Byte(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3);
            UShort(3 + newValue.Length + oldValue.Length);
            Byte(type);
            Byte((byte)newValue.Length);
            Raw(newValue);
            Byte((byte)oldValue.Length);
            Raw(oldValue);
        }

        /// <summary>An ERROR (class 11 and above) or INFO token.</summary>
        public void Message(int number, byte severity, string text, byte state = 1)
        {
            // Every message names the server "localhost", with an empty procedure name and line
            // number 1, where SQL Server reports its real instance name and source line.
            const string serverName = "localhost";
            Byte(severity > 10 ? (byte)0xAA : (byte)0xAB);
            UShort(4 + 1 + 1 + 2 + text.Length * 2 + 1 + serverName.Length * 2 + 1 + 4);
            Int(number);
            Byte(state);
            Byte(severity);
            UsVarChar(text);
            BVarChar(serverName);
            BVarChar("");
            Int(1);
        }

        public void LoginAck()
        {
            // This stub always sends fixed interface, TDS version and program version bytes, where
            // SQL Server reports the values of its own build.
            const string program = "Microsoft SQL Server";
            Byte(0xAD);
            UShort(1 + 4 + 1 + program.Length * 2 + 4);
            Byte(1);
            Raw(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(program);
            Raw(new byte[] { 15, 0, 0x07, 0xD0 });
        }

        public void Done(byte token, ushort status, ushort command, long rowCount)
        {
            Byte(token);
            UShort(status);
            UShort(command);
            Long(rowCount);
        }

        public void ReturnStatus(int value)
        {
            Byte(0x79);
            Int(value);
        }

        public void ColumnMetadata(IList<ResultColumn> columns)
        {
            Byte(0x81);
            UShort(columns.Count);
            foreach (var column in columns)
            {
                Int(0);        // user type
                // This stub flags every column as nullable regardless of its declaration, where
                // SQL Server reports the column's actual nullability.
                UShort(0x0009); // nullable, updatability unknown
                var type = column.Type;
                switch (type.Kind)
                {
                    case TdsKind.Int: Byte(0x26); Byte((byte)type.Size); break;
                    case TdsKind.Bit: Byte(0x68); Byte(1); break;
                    case TdsKind.Float: Byte(0x6D); Byte((byte)type.Size); break;
                    case TdsKind.Decimal: Byte(0x6A); Byte(17); Byte(type.Precision); Byte(type.Scale); break;
                    case TdsKind.DateTime: Byte(0x6F); Byte(8); break;
                    case TdsKind.Guid: Byte(0x24); Byte(16); break;
                    case TdsKind.NVarChar: Byte(0xE7); UShort(column.Long ? 0xFFFF : 8000); Raw(Collation); break;
                    case TdsKind.VarBinary: Byte(0xA5); UShort(column.Long ? 0xFFFF : 8000); break;
                }
                BVarChar(column.Name);
            }
        }

        public void Row(IList<ResultColumn> columns, object[] values)
        {
            Byte(0xD1);
            for (var i = 0; i < columns.Count; i++)
            {
                var type = columns[i].Type;
                var value = values[i];
                var isNull = value == null || value is DBNull;
                switch (type.Kind)
                {
                    case TdsKind.Int:
                        if (isNull) { Byte(0); break; }
                        Byte((byte)type.Size);
                        var number = (long)value;
                        if (type.Size == 1) Byte((byte)number);
                        else if (type.Size == 2) UShort((int)number);
                        else if (type.Size == 4) Int((int)number);
                        else Long(number);
                        break;
                    case TdsKind.Bit:
                        if (isNull) { Byte(0); break; }
                        Byte(1);
                        Byte((bool)value ? (byte)1 : (byte)0);
                        break;
                    case TdsKind.Float:
                        if (isNull) { Byte(0); break; }
                        Byte((byte)type.Size);
                        Raw(type.Size == 4 ? BitConverter.GetBytes((float)(double)value) : BitConverter.GetBytes((double)value));
                        break;
                    case TdsKind.Decimal:
                        if (isNull) { Byte(0); break; }
                        var d = (decimal)value;
                        var scaled = Math.Round(Math.Abs(d), type.Scale);
                        for (var s = 0; s < type.Scale; s++)
                            scaled *= 10;
                        var bits = decimal.GetBits(decimal.Truncate(scaled));
                        Byte(17);
                        Byte(d < 0 ? (byte)0 : (byte)1);
                        Int(bits[0]); Int(bits[1]); Int(bits[2]); Int(0);
                        break;
                    case TdsKind.DateTime:
                        if (isNull) { Byte(0); break; }
                        var dt = (DateTime)value;
                        var epoch = new DateTime(1900, 1, 1);
                        var days = (int)Math.Floor((dt - epoch).TotalDays);
                        var ticks = (uint)Math.Round((dt - epoch.AddDays(days)).TotalMilliseconds * 0.3);
                        Byte(8);
                        Int(days);
                        Raw(BitConverter.GetBytes(ticks));
                        break;
                    case TdsKind.Guid:
                        if (isNull) { Byte(0); break; }
                        Byte(16);
                        Raw(((Guid)value).ToByteArray());
                        break;
                    case TdsKind.NVarChar:
                    case TdsKind.VarBinary:
                        var data = isNull ? null : value as byte[] ?? Encoding.Unicode.GetBytes((string)value);
                        if (columns[i].Long)
                        {
                            if (data == null) { Long(-1); break; }
                            Long(data.Length);
                            if (data.Length > 0) { Int(data.Length); Raw(data); }
                            Int(0);
                        }
                        else if (data == null)
                            UShort(0xFFFF);
                        else
                        {
                            UShort(data.Length);
                            Raw(data);
                        }
                        break;
                }
            }
        }
    }

    public enum TdsKind { Int, Bit, Float, Decimal, DateTime, Guid, NVarChar, VarBinary }

    /// <summary>The SQL Server type of a result column, chosen from the declared column type.</summary>
    public class TdsType
    {
        public TdsKind Kind;
        public int Size;
        public byte Precision = 18, Scale;

        public TdsType(TdsKind kind, int size = 0)
        {
            Kind = kind;
            Size = size;
        }

        /// <summary>Maps a declared SQL Server (or SQLite) column type; null when the name is not known.</summary>
        public static TdsType FromDeclared(string declared)
        {
            if (string.IsNullOrWhiteSpace(declared))
                return null;
            var text = declared.Trim().ToLowerInvariant();
            var paren = text.IndexOf('(');
            var name = (paren < 0 ? text : text.Substring(0, paren)).Trim().Trim('"', '[', ']');
            var args = paren < 0 ? new string[0] : text.Substring(paren + 1).TrimEnd(')', ' ').Split(',');
            switch (name)
            {
                case "int": case "integer": return new TdsType(TdsKind.Int, 4);
                case "bigint": return new TdsType(TdsKind.Int, 8);
                case "smallint": return new TdsType(TdsKind.Int, 2);
                case "tinyint": return new TdsType(TdsKind.Int, 1);
                case "bit": case "boolean": return new TdsType(TdsKind.Bit, 1);
                case "float": case "double": return new TdsType(TdsKind.Float, 8);
                case "real": return new TdsType(TdsKind.Float, 4);
                // This stub sends money and smallmoney columns as decimal(19,4), where SQL Server
                // uses its money type tokens.
                case "money": case "smallmoney": return new TdsType(TdsKind.Decimal) { Precision = 19, Scale = 4 };
                case "decimal": case "numeric":
                    var type = new TdsType(TdsKind.Decimal);
                    if (args.Length > 0 && byte.TryParse(args[0].Trim(), out var precision)) type.Precision = Math.Min(precision, (byte)38);
                    if (args.Length > 1 && byte.TryParse(args[1].Trim(), out var scale)) type.Scale = scale;
                    return type;
                // This stub sends all these types as 8-byte datetime, so datetime2 precision
                // beyond 1/300 second and the datetimeoffset offset are lost, where SQL Server
                // sends date, datetime2 and datetimeoffset with their own type tokens.
                case "datetime": case "smalldatetime": case "datetime2": case "date": case "datetimeoffset": return new TdsType(TdsKind.DateTime);
                case "uniqueidentifier": case "guid": return new TdsType(TdsKind.Guid);
                case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "sysname":
                // This stub sends char, varchar, xml and time as nvarchar, where SQL Server
                // returns them as varchar, XML and time types.
                case "xml": case "time": case "clob": return new TdsType(TdsKind.NVarChar);
                // This stub sends timestamp and rowversion as varbinary, where SQL Server sends
                // binary(8).
                case "binary": case "varbinary": case "image": case "blob": case "timestamp": case "rowversion": return new TdsType(TdsKind.VarBinary);
                default: return null;
            }
        }
    }

    public class ResultColumn
    {
        public string Name;
        public TdsType Type;
        public bool Long; // sent as a MAX type (PLP) because a value is longer than 8000 bytes
    }
}
