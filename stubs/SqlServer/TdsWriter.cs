// Stand-in for SQL Server, used only for running and testing the program here; it is not part of the program.
// Builds TDS token streams (MS-TDS 2.2.7) for the replies: LOGINACK, ENVCHANGE, ERROR, COLMETADATA, ROW, DONE.
using System;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    public enum ColKind { Int, Bit, Float, Decimal, DateTime, NVarChar, VarBinary }

    public sealed class ColInfo
    {
        public string Name;
        public ColKind Kind;
        public int Size;        // Int: 1/2/4/8 bytes; NVarChar: max chars (-1 = max); VarBinary: max bytes (-1 = max)
        public byte Precision;  // Decimal
        public byte Scale;      // Decimal
    }

    public sealed class TdsWriter
    {
        public const ushort DoneFinal = 0x00, DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
        public const ushort CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS
        static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

        readonly MemoryStream ms = new MemoryStream();

        public byte[] ToArray() => ms.ToArray();
        public long Length => ms.Length;
        public void Append(TdsWriter other) { byte[] b = other.ToArray(); ms.Write(b, 0, b.Length); }

        public void U8(int v) => ms.WriteByte((byte)v);
        public void U16(int v) { U8(v); U8(v >> 8); }
        public void U32(uint v) { U16((int)(v & 0xFFFF)); U16((int)(v >> 16)); }
        public void I32(int v) => U32(unchecked((uint)v));
        public void I64(long v) { U32(unchecked((uint)v)); U32(unchecked((uint)(v >> 32))); }
        public void Bytes(byte[] b) => ms.Write(b, 0, b.Length);
        public void BVarChar(string s) { s = s ?? ""; if (s.Length > 255) s = s.Substring(0, 255); U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarChar(string s) { s = s ?? ""; U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        // Token with a 2-byte length: the body is written by the callback.
        void Sized(byte token, Action<TdsWriter> body)
        {
            var w = new TdsWriter();
            body(w);
            U8(token);
            U16((int)w.Length);
            Append(w);
        }

        public void EnvChangeString(int type, string newValue, string oldValue) =>
            Sized(0xE3, w => { w.U8(type); w.BVarChar(newValue); w.BVarChar(oldValue); });

        public void EnvChangeBytes(int type, byte[] newValue, byte[] oldValue) =>
            Sized(0xE3, w =>
            {
                w.U8(type);
                w.U8(newValue.Length); w.Bytes(newValue);
                w.U8(oldValue.Length); w.Bytes(oldValue);
            });

        public void EnvChangeCollation() => EnvChangeBytes(7, Collation, new byte[0]);

        /// <summary>
        /// The acknowledgement always reports the same TDS and program version, whatever the
        /// client's login asked for, whereas SQL Server answers with the TDS version it negotiated
        /// and its own build.
        /// </summary>
        public void LoginAck() =>
            Sized(0xAD, w =>
            {
                w.U8(1); // SQL_TSQL
                w.U8(0x74); w.U8(0x00); w.U8(0x00); w.U8(0x04); // TDS 7.4
                w.BVarChar("Microsoft SQL Server");
                w.U8(15); w.U8(0); w.U8(0x07); w.U8(0xD0); // 15.0.2000
            });

        public void Error(int number, byte cls, string message) =>
            Sized(0xAA, w =>
            {
                w.I32(number);
                w.U8(1); // state
                w.U8(cls);
                w.UsVarChar(message);
                w.BVarChar("SQLSTANDIN");
                w.BVarChar("");
                w.I32(1); // line
            });

        public void Done(byte token, ushort status, ushort curCmd, long rowCount)
        {
            U8(token); // 0xFD DONE, 0xFE DONEPROC, 0xFF DONEINPROC
            U16(status);
            U16(curCmd);
            I64(rowCount);
        }

        public void ReturnStatus(int value) { U8(0x79); I32(value); }

        public void ColMetadata(ColInfo[] cols)
        {
            U8(0x81);
            U16(cols.Length);
            foreach (ColInfo c in cols)
            {
                U32(0);       // user type
                // Every column is flagged nullable, whereas SQL Server sets this flag from each
                // column's own definition.
                U16(0x0009);  // nullable, updateable unknown
                switch (c.Kind)
                {
                    case ColKind.Int: U8(0x26); U8(c.Size); break;
                    case ColKind.Bit: U8(0x68); U8(1); break;
                    case ColKind.Float: U8(0x6D); U8(8); break;
                    case ColKind.DateTime: U8(0x6F); U8(8); break;
                    case ColKind.Decimal: U8(0x6A); U8(DecimalLength(c.Precision)); U8(c.Precision); U8(c.Scale); break;
                    case ColKind.NVarChar: U8(0xE7); U16(c.Size < 0 ? 0xFFFF : c.Size * 2); Bytes(Collation); break;
                    case ColKind.VarBinary: U8(0xA5); U16(c.Size < 0 ? 0xFFFF : c.Size); break;
                }
                BVarChar(c.Name);
            }
        }

        static int DecimalLength(byte precision) => precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17;

        public void Row(ColInfo[] cols, object[] values)
        {
            U8(0xD1);
            for (int i = 0; i < cols.Length; i++) Value(cols[i], values[i]);
        }

        void Value(ColInfo c, object v)
        {
            bool isNull = v == null || v is DBNull;
            switch (c.Kind)
            {
                case ColKind.Int:
                    if (isNull) { U8(0); return; }
                    long l = ToLong(v);
                    U8(c.Size);
                    switch (c.Size)
                    {
                        case 1: U8(checked((byte)l)); break;
                        case 2: U16(checked((short)l)); break;
                        case 4: I32(checked((int)l)); break;
                        default: I64(l); break;
                    }
                    return;
                case ColKind.Bit:
                    if (isNull) { U8(0); return; }
                    U8(1); U8(ToBool(v) ? 1 : 0);
                    return;
                case ColKind.Float:
                    if (isNull) { U8(0); return; }
                    U8(8); I64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v, CultureInfo.InvariantCulture)));
                    return;
                case ColKind.DateTime:
                    if (isNull) { U8(0); return; }
                    DateTime d = ToDateTime(v);
                    int days = (int)(d.Date - SqlEpoch).TotalDays;
                    long ticks = (long)Math.Round(d.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0));
                    if (ticks >= 300L * 86400) { days++; ticks = 0; }
                    U8(8); I32(days); U32((uint)ticks);
                    return;
                case ColKind.Decimal:
                    if (isNull) { U8(0); return; }
                    DecimalValue(c, ToDecimal(v));
                    return;
                case ColKind.NVarChar:
                {
                    byte[] b = isNull ? null : Encoding.Unicode.GetBytes(ToText(v));
                    if (c.Size < 0) Plp(b);
                    else if (b == null) U16(0xFFFF);
                    else { U16(b.Length); Bytes(b); }
                    return;
                }
                case ColKind.VarBinary:
                {
                    byte[] b = isNull ? null : v as byte[] ?? Encoding.UTF8.GetBytes(ToText(v));
                    if (c.Size < 0) Plp(b);
                    else if (b == null) U16(0xFFFF);
                    else { U16(b.Length); Bytes(b); }
                    return;
                }
            }
        }

        void Plp(byte[] b)
        {
            if (b == null) { I64(-1); return; }
            I64(b.Length);
            if (b.Length > 0) { I32(b.Length); Bytes(b); }
            I32(0);
        }

        void DecimalValue(ColInfo c, decimal d)
        {
            d = Math.Round(d, c.Scale, MidpointRounding.AwayFromZero);
            int[] bits = decimal.GetBits(d);
            int scale = (bits[3] >> 16) & 0xFF;
            bool negative = bits[3] < 0;
            BigInteger m = new BigInteger((uint)bits[0]) | (new BigInteger((uint)bits[1]) << 32) | (new BigInteger((uint)bits[2]) << 64);
            if (scale < c.Scale) m *= BigInteger.Pow(10, c.Scale - scale);
            else if (scale > c.Scale) m /= BigInteger.Pow(10, scale - c.Scale);
            int len = DecimalLength(c.Precision);
            byte[] mag = m.ToByteArray(); // little-endian, may carry a trailing 0 sign byte
            int used = mag.Length;
            while (used > 0 && mag[used - 1] == 0) used--;
            if (used > len - 1) throw new OverflowException("Arithmetic overflow error converting numeric to data type numeric.");
            U8(len);
            U8(negative && !m.IsZero ? 0 : 1);
            for (int i = 0; i < len - 1; i++) U8(i < used ? mag[i] : 0);
        }

        // Conversions from what SQLite stores (long, double, string, byte[]) to the declared column type.
        static long ToLong(object v)
        {
            if (v is long l) return l;
            if (v is double dbl) return (long)Math.Round(dbl);
            if (v is string s)
            {
                if (long.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long r)) return r;
                return (long)Math.Round(decimal.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture));
            }
            return Convert.ToInt64(v, CultureInfo.InvariantCulture);
        }

        static bool ToBool(object v)
        {
            if (v is string s)
            {
                s = s.Trim();
                if (bool.TryParse(s, out bool b)) return b;
                return ToLong(s) != 0;
            }
            return ToLong(v) != 0;
        }

        static decimal ToDecimal(object v)
        {
            if (v is string s) return decimal.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            return Convert.ToDecimal(v, CultureInfo.InvariantCulture);
        }

        static string ToText(object v)
        {
            if (v is string s) return s;
            if (v is double d) return d.ToString("R", CultureInfo.InvariantCulture);
            if (v is byte[] b) return Encoding.UTF8.GetString(b);
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        static readonly string[] DateFormats =
        {
            "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd",
            "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss", "yyyyMMdd HH:mm:ss.FFFFFFF", "yyyyMMdd HH:mm:ss",
            "yyyyMMdd HH:mm", "yyyyMMdd"
        };

        public static DateTime ToDateTime(object v)
        {
            string s = v is long l ? l.ToString(CultureInfo.InvariantCulture) : ToText(v).Trim();
            if (DateTime.TryParseExact(s, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d)) return d;
            return DateTime.Parse(s, CultureInfo.InvariantCulture);
        }
    }
}
