// Stand-in for SQL Server used by ImpresionDeKardex's tests and start command: it hands the
// program's SQL to PostgreSQL. This file writes the TDS 7.4 tokens of the answers (login, result
// sets, row counts, errors) and reads the values of RPC parameters.
using System;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>How a result column travels: the TDS type it is declared as.</summary>
    enum Kind { Int, BigInt, Decimal, Text, DateTime, Bit, Float }

    /// <summary>A TDS answer being built, token after token.</summary>
    sealed class TdsWriter
    {
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        readonly MemoryStream ms = new MemoryStream();

        public byte[] ToArray() => ms.ToArray();
        public void U8(int v) => ms.WriteByte((byte)v);
        public void U16(int v) { U8(v); U8(v >> 8); }
        public void U32(uint v) { U16((int)(v & 0xFFFF)); U16((int)(v >> 16)); }
        public void U64(ulong v) { U32((uint)v); U32((uint)(v >> 32)); }
        public void Raw(byte[] b) => ms.Write(b, 0, b.Length);

        /// <summary>B_VARCHAR: length in characters in one byte, then UTF-16.</summary>
        public void BVarChar(string s)
        {
            s = s ?? "";
            if (s.Length > 255) s = s.Substring(0, 255);
            U8(s.Length);
            Raw(Encoding.Unicode.GetBytes(s));
        }

        /// <summary>A token whose body is preceded by its two-byte length.</summary>
        void Token(int token, TdsWriter body)
        {
            byte[] b = body.ToArray();
            U8(token);
            U16(b.Length);
            Raw(b);
        }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            var b = new TdsWriter();
            b.U8(type);
            b.BVarChar(newValue);
            b.BVarChar(oldValue);
            Token(0xE3, b);
        }

        public void CollationChange()
        {
            var b = new TdsWriter();
            b.U8(7);
            b.U8(Collation.Length);
            b.Raw(Collation);
            b.U8(0);
            Token(0xE3, b);
        }

        public void LoginAck()
        {
            var b = new TdsWriter();
            b.U8(1);
            b.Raw(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            b.BVarChar("Microsoft SQL Server");
            b.Raw(new byte[] { 15, 0, 0x07, 0xD0 });
            Token(0xAD, b);
        }

        public void Error(int number, string message)
        {
            var b = new TdsWriter();
            b.U32((uint)number);
            b.U8(1);   // state
            b.U8(16);  // class: an error the client throws
            message = message ?? "";
            if (message.Length > 4000) message = message.Substring(0, 4000);
            b.U16(message.Length);
            b.Raw(Encoding.Unicode.GetBytes(message));
            b.BVarChar("PostgreSQL");
            b.BVarChar("");
            b.U32(1);
            Token(0xAA, b);
        }

        /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF). Status bits: 0x01 more
        /// follows, 0x02 error, 0x10 the count is valid, 0x20 attention acknowledged.</summary>
        public void Done(int token, int status, int command, long rows)
        {
            U8(token);
            U16(status);
            U16(command);
            U64((ulong)rows);
        }

        public void ReturnStatus(int value)
        {
            U8(0x79);
            U32((uint)value);
        }

        /// <summary>COLMETADATA: every column nullable; decimals at precision 38.</summary>
        public void ColMetadata(string[] names, Kind[] kinds, int[] scales)
        {
            U8(0x81);
            U16(names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                U32(0);       // user type
                U16(0x0001);  // flags: nullable
                switch (kinds[i])
                {
                    case Kind.Int: U8(0x26); U8(4); break;
                    case Kind.BigInt: U8(0x26); U8(8); break;
                    case Kind.Bit: U8(0x68); U8(1); break;
                    case Kind.Float: U8(0x6D); U8(8); break;
                    case Kind.DateTime: U8(0x6F); U8(8); break;
                    case Kind.Decimal: U8(0x6A); U8(17); U8(38); U8(scales[i]); break;
                    // Every text column is declared nvarchar(max) with one fixed collation, so the
                    // client reads each value as PLP and sees no length limit. SQL Server declares
                    // each column's own type, length and collation.
                    default: U8(0xE7); U16(0xFFFF); Raw(Collation); break;  // nvarchar(max)
                }
                BVarChar(names[i]);
            }
        }

        public void Row(object[] values, Kind[] kinds, int[] scales)
        {
            U8(0xD1);
            for (int i = 0; i < values.Length; i++)
            {
                object v = values[i] is DBNull ? null : values[i];
                if (v == null && kinds[i] != Kind.Text) { U8(0); continue; }
                switch (kinds[i])
                {
                    case Kind.Int: U8(4); U32((uint)Convert.ToInt32(v)); break;
                    case Kind.BigInt: U8(8); U64((ulong)Convert.ToInt64(v)); break;
                    case Kind.Bit: U8(1); U8((bool)v ? 1 : 0); break;
                    case Kind.Float: U8(8); U64((ulong)BitConverter.DoubleToInt64Bits(Convert.ToDouble(v))); break;
                    case Kind.DateTime: U8(8); DateTimeValue((DateTime)v); break;
                    case Kind.Decimal: U8(17); DecimalValue((decimal)v, scales[i]); break;
                    default: PlpText(v == null ? null : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)); break;
                }
            }
        }

        /// <summary>datetime: days since 1900-01-01, then three-hundredths of a second.</summary>
        void DateTimeValue(DateTime dt)
        {
            int days = (dt.Date - Base1900).Days;
            long t300 = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
            if (t300 >= 300L * 86400) { days++; t300 = 0; }
            U32((uint)days);
            U32((uint)t300);
        }

        /// <summary>Sign byte, then the value times 10^scale as a 16-byte little-endian integer.</summary>
        void DecimalValue(decimal d, int scale)
        {
            d = Math.Round(d, scale);
            int[] bits = decimal.GetBits(d);
            int own = (bits[3] >> 16) & 0xFF;
            BigInteger m = ((BigInteger)(uint)bits[2] << 64) | ((BigInteger)(uint)bits[1] << 32) | (uint)bits[0];
            m *= BigInteger.Pow(10, scale - own);
            U8(bits[3] < 0 ? 0 : 1);
            byte[] b = m.ToByteArray();
            for (int i = 0; i < 16; i++) U8(i < b.Length ? b[i] : 0);
        }

        /// <summary>nvarchar(max) value: total length, one chunk, the zero terminator.</summary>
        void PlpText(string s)
        {
            if (s == null) { U64(ulong.MaxValue); return; }
            byte[] b = Encoding.Unicode.GetBytes(s);
            U64((ulong)b.Length);
            if (b.Length > 0) { U32((uint)b.Length); Raw(b); }
            U32(0);
        }

        public static int ScaleOf(decimal d) => (decimal.GetBits(d)[3] >> 16) & 0xFF;
    }

    /// <summary>Reads a request's payload.</summary>
    sealed class TdsReader
    {
        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);
        readonly byte[] b;
        public int Pos;

        public TdsReader(byte[] data, int pos) { b = data; Pos = pos; }
        public bool AtEnd => Pos >= b.Length;
        public byte Peek() => b[Pos];
        public int U8() => b[Pos++];
        public int U16() { int v = BitConverter.ToUInt16(b, Pos); Pos += 2; return v; }
        public int I32() { int v = BitConverter.ToInt32(b, Pos); Pos += 4; return v; }
        public ulong U64() { ulong v = BitConverter.ToUInt64(b, Pos); Pos += 8; return v; }

        public byte[] Bytes(int n)
        {
            if (n < 0 || Pos + n > b.Length) throw new InvalidDataException("truncated TDS request");
            byte[] r = new byte[n];
            Array.Copy(b, Pos, r, 0, n);
            Pos += n;
            return r;
        }

        public string Chars(int n) => Encoding.Unicode.GetString(Bytes(2 * n));

        /// <summary>A PLP value: null, or its chunks joined.</summary>
        byte[] Plp()
        {
            if (U64() == ulong.MaxValue) return null;
            var all = new MemoryStream();
            for (int n = I32(); n != 0; n = I32())
            {
                byte[] chunk = Bytes(n);
                all.Write(chunk, 0, n);
            }
            return all.ToArray();
        }

        /// <summary>One RPC parameter value (its TYPE_INFO then its data) as string, long, bool,
        /// double, DateTime, decimal or null.</summary>
        public object Value()
        {
            int type = U8();
            switch (type)
            {
                case 0xE7: case 0xEF: case 0xA7: case 0xAF:  // nvarchar, nchar, varchar, char
                {
                    int max = U16();
                    // The collation is skipped, and char, varchar and text data are read as
                    // Latin-1 whatever code page the collation names. SQL Server decodes them by
                    // the collation.
                    Bytes(5);
                    byte[] data;
                    if (max == 0xFFFF) data = Plp();
                    else
                    {
                        int n = U16();
                        data = n == 0xFFFF ? null : Bytes(n);
                    }
                    return data == null ? null : (type >= 0xE0 ? Encoding.Unicode : Encoding.Latin1).GetString(data);
                }
                case 0x63: case 0x23:  // ntext, text
                {
                    I32();
                    Bytes(5);
                    int n = I32();
                    return n < 0 ? null : (type == 0x63 ? Encoding.Unicode : Encoding.Latin1).GetString(Bytes(n));
                }
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6A: case 0x6C:
                {
                    U8();
                    int scale = 0;
                    if (type == 0x6A || type == 0x6C) { U8(); scale = U8(); }
                    int n = U8();
                    if (n == 0) return null;
                    byte[] d = Bytes(n);
                    switch (type)
                    {
                        case 0x26:
                            return n == 1 ? d[0] : n == 2 ? BitConverter.ToInt16(d, 0) : n == 4 ? BitConverter.ToInt32(d, 0) : BitConverter.ToInt64(d, 0);
                        case 0x68:
                            return d[0] != 0;
                        case 0x6D:
                            return n == 4 ? BitConverter.ToSingle(d, 0) : BitConverter.ToDouble(d, 0);
                        case 0x6F:
                            if (n == 4) return Base1900.AddDays(BitConverter.ToUInt16(d, 0)).AddMinutes(BitConverter.ToUInt16(d, 2));
                            return Base1900.AddDays(BitConverter.ToInt32(d, 0))
                                           .AddTicks((long)Math.Round(BitConverter.ToUInt32(d, 4) * (double)TimeSpan.TicksPerSecond / 300));
                        default:
                            byte[] m = new byte[16];
                            Array.Copy(d, 1, m, 0, Math.Min(n - 1, 16));
                            return new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), d[0] == 0, (byte)scale);
                    }
                }
                default:
                    // Parameters of types not handled above end in this exception, while SQL
                    // Server takes them.
                    throw new NotSupportedException($"The stand-in for SQL Server does not take parameters of TDS type 0x{type:X2}.");
            }
        }
    }
}
