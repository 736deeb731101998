// Stand-in for Microsoft SQL Server, for this project's development and tests only: it speaks the part of TDS
// that Mono's System.Data.SqlClient uses, and MariaDB does all the work. This file: TDS packets, token writing,
// and the TDS data types (type info and values) read from requests and written in replies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    static class TdsToken
    {
        public const byte ReturnStatus = 0x79, ColMetadata = 0x81, Error = 0xAA, LoginAck = 0xAD, ReturnValue = 0xAC,
            Row = 0xD1, EnvChange = 0xE3, Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        public const ushort CmdSelect = 0xC1;
    }

    /// <summary>Reads whole TDS messages (one or more packets up to end-of-message).</summary>
    class TdsReader
    {
        readonly Stream stream;
        public TdsReader(Stream stream) { this.stream = stream; }

        /// <summary>The next message: its type and payload; null when the client has gone.</summary>
        public (byte Type, byte[] Payload)? ReadMessage()
        {
            var payload = new MemoryStream();
            var header = new byte[8];
            byte type;
            while (true)
            {
                if (!ReadExactly(header, 8)) return null;
                type = header[0];
                int length = (header[2] << 8) | header[3];
                var body = new byte[length - 8];
                if (!ReadExactly(body, body.Length)) return null;
                payload.Write(body, 0, body.Length);
                // Only the end-of-message bit of the status byte is read here; SQL Server also
                // acts on other status bits, such as reset-connection, which this stub ignores.
                if ((header[1] & 0x01) != 0) break;
            }
            return (type, payload.ToArray());
        }

        bool ReadExactly(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }
    }

    /// <summary>Writes one reply message, split into packets of the negotiated size.</summary>
    class TdsWriter
    {
        readonly Stream stream;
        readonly MemoryStream buffer = new MemoryStream();
        public int PacketSize = 4096;
        byte packetId = 1;

        public TdsWriter(Stream stream) { this.stream = stream; }

        public void Byte(byte b) { buffer.WriteByte(b); if (buffer.Length >= PacketSize - 8) FlushPacket(false); }
        public void Bytes(byte[] b) { Bytes(b, 0, b.Length); }
        public void Bytes(byte[] b, int offset, int count)
        {
            while (count > 0)
            {
                int n = Math.Min(count, PacketSize - 8 - (int)buffer.Length);
                buffer.Write(b, offset, n);
                offset += n; count -= n;
                if (buffer.Length >= PacketSize - 8) FlushPacket(false);
            }
        }
        public void UShort(int v) { Bytes(BitConverter.GetBytes((ushort)v)); }
        public void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void UInt(uint v) { Bytes(BitConverter.GetBytes(v)); }
        public void Long(long v) { Bytes(BitConverter.GetBytes(v)); }
        public void BVarChar(string s) { s = s ?? ""; Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarChar(string s) { s = s ?? ""; UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        /// <summary>Sends what is left as the last packet of the message.</summary>
        public void EndMessage() { FlushPacket(true); packetId = 1; }

        void FlushPacket(bool last)
        {
            int length = (int)buffer.Length + 8;
            // Bytes 4 and 5 of the header carry the session ID; this stub always sends zero there,
            // whereas SQL Server sends the ID of the session.
            var header = new byte[] { 0x04, (byte)(last ? 0x01 : 0x00), (byte)(length >> 8), (byte)length, 0, 0, packetId++, 0 };
            stream.Write(header, 0, 8);
            stream.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
            buffer.SetLength(0);
            if (last) stream.Flush();
        }

        /// <summary>A token whose body is built first, so that its length can lead it.</summary>
        public void LengthToken(byte token, Action<BinaryWriter> body)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms, Encoding.Unicode);
            body(w);
            w.Flush();
            Byte(token);
            UShort((int)ms.Length);
            Bytes(ms.ToArray());
        }

        public void Done(byte token, ushort status, ushort command, long count)
        {
            Byte(token); UShort(status); UShort(command); Long(count);
        }

        public void Error(int number, string message, string procedure)
        {
            LengthToken(TdsToken.Error, w =>
            {
                // State is always 1, class always 16 and, below, the line number always 1,
                // whatever the error; SQL Server sends the actual state, severity and line of each
                // error.
                w.Write(number); w.Write((byte)1); w.Write((byte)16);
                w.Write((ushort)message.Length); w.Write(Encoding.Unicode.GetBytes(message));
                WriteBVarChar(w, Environment.MachineName);
                WriteBVarChar(w, procedure ?? "");
                w.Write(1);
            });
        }

        public static void WriteBVarChar(BinaryWriter w, string s)
        {
            w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s));
        }
    }

    /// <summary>Reads little-endian values from a request payload.</summary>
    class PayloadReader
    {
        public readonly byte[] Data;
        public int Pos;
        public PayloadReader(byte[] data, int pos = 0) { Data = data; Pos = pos; }
        public bool AtEnd => Pos >= Data.Length;
        public byte Byte() => Data[Pos++];
        public ushort UShort() { var v = BitConverter.ToUInt16(Data, Pos); Pos += 2; return v; }
        public int Int() { var v = BitConverter.ToInt32(Data, Pos); Pos += 4; return v; }
        public uint UInt() { var v = BitConverter.ToUInt32(Data, Pos); Pos += 4; return v; }
        public ulong ULong() { var v = BitConverter.ToUInt64(Data, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { var b = new byte[n]; Array.Copy(Data, Pos, b, 0, n); Pos += n; return b; }
        public string Unicode(int chars) { var s = Encoding.Unicode.GetString(Data, Pos, chars * 2); Pos += chars * 2; return s; }
    }

    /// <summary>A TDS TYPE_INFO: the type of a parameter or a column, and how its values are read and written.</summary>
    class TdsType
    {
        public const byte Image = 0x22, Text = 0x23, Guid = 0x24, IntN = 0x26, BitN = 0x68, DecimalN = 0x6A, NumericN = 0x6C,
            FltN = 0x6D, MoneyN = 0x6E, DateTimeN = 0x6F, NText = 0x63, BigVarBinary = 0xA5, BigVarChar = 0xA7,
            BigBinary = 0xAD, BigChar = 0xAF, NVarChar = 0xE7, NChar = 0xEF;
        // SQL_Latin1_General_CP1_CI_AS
        public static readonly byte[] DefaultCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly Dictionary<byte, byte> FixedSizes = new Dictionary<byte, byte>
        {
            { 0x1F, 0 }, { 0x30, 1 }, { 0x32, 1 }, { 0x34, 2 }, { 0x38, 4 }, { 0x3A, 4 }, { 0x3B, 4 }, { 0x3C, 8 },
            { 0x3D, 8 }, { 0x3E, 8 }, { 0x7A, 4 }, { 0x7F, 8 },
        };
        static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);

        public byte Id;
        public int MaxLength;
        public byte Precision, Scale;
        public byte[] Collation;

        bool IsFixed => FixedSizes.ContainsKey(Id);
        bool IsUShortLen => Id == BigVarBinary || Id == BigVarChar || Id == BigBinary || Id == BigChar || Id == NVarChar || Id == NChar;
        bool IsLongLen => Id == Image || Id == Text || Id == NText;
        bool IsPlp => IsUShortLen && MaxLength == 0xFFFF;
        bool HasCollation => Id == BigVarChar || Id == BigChar || Id == NVarChar || Id == NChar || Id == Text || Id == NText;

        public static TdsType Read(PayloadReader r)
        {
            var t = new TdsType { Id = r.Byte() };
            if (t.IsFixed) t.MaxLength = FixedSizes[t.Id];
            else if (t.IsUShortLen) t.MaxLength = r.UShort();
            else if (t.IsLongLen) t.MaxLength = r.Int();
            else t.MaxLength = r.Byte();
            if (t.Id == DecimalN || t.Id == NumericN) { t.Precision = r.Byte(); t.Scale = r.Byte(); }
            if (t.HasCollation) t.Collation = r.Bytes(5);
            return t;
        }

        public void Write(TdsWriter w)
        {
            w.Byte(Id);
            if (IsFixed) { }
            else if (IsUShortLen) w.UShort(MaxLength);
            else if (IsLongLen) w.Int(MaxLength);
            else w.Byte((byte)MaxLength);
            if (Id == DecimalN || Id == NumericN) { w.Byte(Precision); w.Byte(Scale); }
            if (HasCollation) w.Bytes(Collation ?? DefaultCollation);
        }

        /// <summary>Reads a parameter value of this type; DBNull for NULL.</summary>
        public object ReadValue(PayloadReader r)
        {
            byte[] data;
            if (IsFixed) data = r.Bytes(MaxLength);
            else if (IsPlp)
            {
                ulong total = r.ULong();
                if (total == ulong.MaxValue) return DBNull.Value;
                var ms = new MemoryStream();
                for (int chunk = r.Int(); chunk != 0; chunk = r.Int()) ms.Write(r.Bytes(chunk), 0, chunk);
                data = ms.ToArray();
            }
            else if (IsUShortLen)
            {
                int n = r.UShort();
                if (n == 0xFFFF) return DBNull.Value;
                data = r.Bytes(n);
            }
            else if (IsLongLen)
            {
                int n = r.Int();
                if (n == -1) return DBNull.Value;
                data = r.Bytes(n);
            }
            else
            {
                int n = r.Byte();
                if (n == 0) return DBNull.Value;
                data = r.Bytes(n);
            }
            if (Id == 0x1F) return DBNull.Value;
            return Decode(data);
        }

        object Decode(byte[] d)
        {
            switch (Id)
            {
                case IntN: case 0x30: case 0x34: case 0x38: case 0x7F:
                    switch (d.Length)
                    {
                        case 1: return d[0];
                        case 2: return BitConverter.ToInt16(d, 0);
                        case 4: return BitConverter.ToInt32(d, 0);
                        default: return BitConverter.ToInt64(d, 0);
                    }
                case BitN: case 0x32: return d[0] != 0;
                case FltN: case 0x3B: case 0x3E:
                    return d.Length == 4 ? (object)BitConverter.ToSingle(d, 0) : BitConverter.ToDouble(d, 0);
                case DateTimeN: case 0x3A: case 0x3D:
                    if (d.Length == 4)
                        return Epoch1900.AddDays(BitConverter.ToUInt16(d, 0)).AddMinutes(BitConverter.ToUInt16(d, 2));
                    return Epoch1900.AddDays(BitConverter.ToInt32(d, 0))
                        .AddTicks((long)Math.Round(BitConverter.ToUInt32(d, 4) * (TimeSpan.TicksPerSecond / 300.0)));
                case MoneyN: case 0x3C: case 0x7A:
                    long money = d.Length == 4 ? BitConverter.ToInt32(d, 0)
                        : ((long)BitConverter.ToInt32(d, 0) << 32) | BitConverter.ToUInt32(d, 4);
                    return money / 10000m;
                case DecimalN: case NumericN:
                    var bits = new int[4];
                    for (int i = 0; i < 3 && 1 + i * 4 < d.Length; i++) bits[i] = BitConverter.ToInt32(d, 1 + i * 4);
                    return new decimal(bits[0], bits[1], bits[2], d[0] == 0, Scale);
                case Guid: return new System.Guid(d).ToString();
                case NVarChar: case NChar: case NText: return Encoding.Unicode.GetString(d);
                case BigVarChar: case BigChar: case Text: return Encoding.Latin1.GetString(d);
                case BigVarBinary: case BigBinary: case Image: return d;
            }
            // Any type not listed above throws here, although SQL Server itself handles more
            // types, such as date, time and xml.
            throw new NotSupportedException($"TDS type 0x{Id:X2} is not supported by the SQL Server stand-in.");
        }

        /// <summary>Writes a value (from MariaDB) as this type; null or DBNull as NULL.</summary>
        public void WriteValue(TdsWriter w, object v)
        {
            bool isNull = v == null || v is DBNull;
            if (IsPlp)
            {
                if (isNull) { w.Long(-1); return; }
                byte[] data = Bytes(v);
                w.Long(data.Length);
                for (int offset = 0; offset < data.Length; offset += 8000)
                {
                    int n = Math.Min(8000, data.Length - offset);
                    w.Int(n); w.Bytes(data, offset, n);
                }
                w.Int(0);
                return;
            }
            if (IsUShortLen)
            {
                if (isNull) { w.UShort(0xFFFF); return; }
                byte[] data = Bytes(v);
                w.UShort(data.Length); w.Bytes(data);
                return;
            }
            if (isNull) { w.Byte(0); return; }
            switch (Id)
            {
                case IntN:
                    long l = Convert.ToInt64(v);
                    w.Byte((byte)MaxLength);
                    w.Bytes(BitConverter.GetBytes(l), 0, MaxLength);
                    return;
                case BitN: w.Byte(1); w.Byte((byte)(Convert.ToBoolean(v) ? 1 : 0)); return;
                case FltN:
                    w.Byte((byte)MaxLength);
                    w.Bytes(MaxLength == 4 ? BitConverter.GetBytes(Convert.ToSingle(v)) : BitConverter.GetBytes(Convert.ToDouble(v)));
                    return;
                case DateTimeN:
                    var dt = v is DateTime d ? d : v is DateTimeOffset o ? o.UtcDateTime : Convert.ToDateTime(v);
                    if (dt < new DateTime(1753, 1, 1)) dt = new DateTime(1753, 1, 1);
                    int days = (dt.Date - Epoch1900).Days;
                    long ticks300 = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    if (ticks300 >= 300L * 86400) { days++; ticks300 = 0; }
                    w.Byte(8); w.Int(days); w.UInt((uint)ticks300);
                    return;
                case MoneyN:
                    long m = (long)Math.Round(Convert.ToDecimal(v) * 10000m);
                    w.Byte(8); w.Int((int)(m >> 32)); w.UInt((uint)m);
                    return;
                case DecimalN: case NumericN:
                    decimal dec = Math.Round(Convert.ToDecimal(v), Scale);
                    var parts = decimal.GetBits(decimal.Truncate(dec * Pow10(Scale)));
                    int size = Precision <= 9 ? 4 : Precision <= 19 ? 8 : Precision <= 28 ? 12 : 16;
                    w.Byte((byte)(size + 1));
                    w.Byte((byte)(dec < 0 ? 0 : 1));
                    for (int i = 0; i < size / 4; i++) w.Int(i < 3 ? parts[i] : 0);
                    return;
                case Guid: w.Byte(16); w.Bytes(System.Guid.Parse(v.ToString()).ToByteArray()); return;
            }
            throw new NotSupportedException($"TDS type 0x{Id:X2} cannot be sent back by the SQL Server stand-in.");
        }

        static decimal Pow10(int n) { decimal p = 1; while (n-- > 0) p *= 10; return p; }

        byte[] Bytes(object v)
        {
            if (Id == BigVarBinary || Id == BigBinary)
                return v as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
            string s = v is byte[] b ? Encoding.UTF8.GetString(b) : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
            // Char and varchar text is always encoded as Latin-1 here, whatever collation the type
            // carries; SQL Server encodes it with the code page of the column's collation.
            return Id == BigVarChar || Id == BigChar ? Encoding.Latin1.GetBytes(s) : Encoding.Unicode.GetBytes(s);
        }
    }
}
