// Stands in for SQL Server (TDS) over MariaDB: TDS data types read from RPC parameters and written in result sets.
using System.Buffers.Binary;
using System.Numerics;
using System.Text;

namespace TdsServer;

/// <summary>A TYPE_INFO as sent by the client (type byte, max length, precision, scale).</summary>
record struct TypeInfo(byte Type, int Len, byte Prec = 0, byte Scale = 0)
{
    public bool Plp => Len == 0xFFFF && Type is 0xA5 or 0xA7 or 0xAD or 0xAF or 0xE7 or 0xEF;
    public bool IsText => Type is 0xA7 or 0xAF or 0xE7 or 0xEF or 0x27 or 0x2F;
}

/// <summary>A table-valued parameter: its type name, column types and rows (columns by ordinal).</summary>
sealed class Tvp
{
    public string TypeName = "";
    public readonly List<TypeInfo> Columns = new();
    public readonly List<object[]> Rows = new();
}

/// <summary>SQL Server column types this stand-in returns.</summary>
enum Sql { NVarChar, Int, BigInt, Bit, Guid, DateTime2, Date, Time, Decimal, Float, VarBinary }

record struct OutCol(string Name, Sql Kind, byte Prec = 38, byte Scale = 10);

static class TdsTypes
{
    static readonly DateTime Epoch1900 = new(1900, 1, 1);

    // ---------- reading what the client sends ----------

    public static TypeInfo ReadTypeInfo(Rd r)
    {
        byte t = r.U8();
        switch (t)
        {
            case 0x1F: return new(t, 0);                                        // NULL
            case 0x30: case 0x32: return new(t, 1);                             // INT1, BIT
            case 0x34: return new(t, 2);                                        // INT2
            case 0x38: case 0x3A: case 0x3B: case 0x7A: return new(t, 4);       // INT4, DATETIM4, FLT4, MONEY4
            case 0x3C: case 0x3D: case 0x3E: case 0x7F: return new(t, 8);       // MONEY, DATETIME, FLT8, INT8
            case 0x28: return new(t, 3);                                        // DATEN
            case 0x29: case 0x2A: case 0x2B: return new(t, 0, 0, r.U8());       // TIMEN, DATETIME2N, DATETIMEOFFSETN
            case 0x37: case 0x3F: case 0x6A: case 0x6C:                         // DECIMAL(N), NUMERIC(N)
                { int len = r.U8(); byte p = r.U8(); return new(t, len, p, r.U8()); }
            case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: // GUID, INTN, BITN, FLTN, MONEYN, DATETIMN
            case 0x25: case 0x2D: return new(t, r.U8());                        // legacy VARBINARY, BINARY
            case 0x27: case 0x2F: { int len = r.U8(); r.Bytes(5); return new(t, len); } // legacy VARCHAR, CHAR
            case 0xA5: case 0xAD: return new(t, r.U16());                       // BIGVARBINARY, BIGBINARY
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: { int len = r.U16(); r.Bytes(5); return new(t, len); }
            case 0xF3: return new(t, 0);                                        // TVP (rest read by ReadTvp)
            // Types not listed here, such as xml, sql_variant, text, ntext, image or user-defined
            // types, throw in this stub, while SQL Server accepts them as RPC parameters.
            default: throw new NotSupportedException($"TDS type 0x{t:X2} is not supported by this SQL Server stand-in.");
        }
    }

    /// <summary>Reads one value of the given type; null for SQL NULL.</summary>
    public static object ReadValue(Rd r, TypeInfo t)
    {
        if (t.Type == 0x1F) return null;
        byte[] b;
        if (t.Plp) { b = ReadPlp(r); if (b == null) return null; }
        else if (t.Type is 0xA5 or 0xA7 or 0xAD or 0xAF or 0xE7 or 0xEF)
        { int n = r.U16(); if (n == 0xFFFF) return null; b = r.Bytes(n); }
        else if (t.Type is 0x30 or 0x32 or 0x34 or 0x38 or 0x3A or 0x3B or 0x7A or 0x3C or 0x3D or 0x3E or 0x7F) b = r.Bytes(t.Len);
        else { int n = r.U8(); if (n == 0) return null; b = r.Bytes(n); }

        switch (t.Type)
        {
            case 0xE7: case 0xEF: return Encoding.Unicode.GetString(b);
            case 0xA7: case 0xAF: case 0x27: case 0x2F: return Encoding.Latin1.GetString(b);
            case 0xA5: case 0xAD: case 0x25: case 0x2D: return b;
            case 0x24: return new Guid(b);
            case 0x32: case 0x68: return b[0] != 0;
            case 0x30: case 0x34: case 0x38: case 0x7F: case 0x26:
                return b.Length switch { 1 => (int)b[0], 2 => (int)BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) };
            case 0x3B: case 0x3E: case 0x6D: return b.Length == 4 ? (double)BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
            case 0x3C: case 0x7A: case 0x6E:
                return b.Length == 4 ? BitConverter.ToInt32(b) / 10000m
                    : (((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m;
            case 0x3A: case 0x3D: case 0x6F:
                return b.Length == 4
                    ? Epoch1900.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2))
                    : Epoch1900.AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0)); // as SqlDateTime: whole ms
            case 0x37: case 0x3F: case 0x6A: case 0x6C: return DecimalFrom(b, t.Scale);
            case 0x28: return DateFrom(b, 0);
            case 0x29: return new TimeSpan(TimeTicks(b, b.Length, t.Scale));
            case 0x2A: return DateFrom(b, b.Length - 3).AddTicks(TimeTicks(b, b.Length - 3, t.Scale));
            case 0x2B:
                {
                    var utc = DateFrom(b, b.Length - 5).AddTicks(TimeTicks(b, b.Length - 5, t.Scale));
                    return utc.AddMinutes(BitConverter.ToInt16(b, b.Length - 2)); // wall-clock time, offset dropped
                }
        }
        throw new NotSupportedException($"TDS type 0x{t.Type:X2} is not supported by this SQL Server stand-in.");
    }

    static byte[] ReadPlp(Rd r)
    {
        if (r.U64() == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (uint n; (n = r.U32()) != 0;) ms.Write(r.Bytes((int)n));
        return ms.ToArray();
    }

    static DateTime DateFrom(byte[] b, int off) => DateTime.MinValue.AddDays(b[off] | (b[off + 1] << 8) | (b[off + 2] << 16));

    static long TimeTicks(byte[] b, int len, byte scale)
    {
        long v = 0;
        for (int i = len - 1; i >= 0; i--) v = (v << 8) | b[i];
        for (int s = scale; s < 7; s++) v *= 10;
        return v;
    }

    static object DecimalFrom(byte[] b, byte scale)
    {
        var mag = new BigInteger(b.AsSpan(1), isUnsigned: true);
        if (b[0] == 0) mag = -mag;
        if (BigInteger.Abs(mag) < (BigInteger.One << 96))
        {
            var abs = BigInteger.Abs(mag);
            return new decimal((int)(uint)(abs & uint.MaxValue), (int)(uint)((abs >> 32) & uint.MaxValue),
                (int)(uint)(abs >> 64), mag.Sign < 0, scale);
        }
        var digits = BigInteger.Abs(mag).ToString().PadLeft(scale + 1, '0');
        return (mag.Sign < 0 ? "-" : "") + (scale == 0 ? digits : digits[..^scale] + "." + digits[^scale..]);
    }

    /// <summary>Reads a TVP after its 0xF3 type byte: type name, column metadata, optional tokens, rows.</summary>
    public static Tvp ReadTvp(Rd r)
    {
        var tvp = new Tvp();
        r.BVarChar(); r.BVarChar(); tvp.TypeName = r.BVarChar();
        var skip = new List<bool>();
        int count = r.U16();
        if (count == 0xFFFF) count = 0; // TVP_NULL_TOKEN
        for (int i = 0; i < count; i++)
        {
            r.U32(); int flags = r.U16();
            tvp.Columns.Add(ReadTypeInfo(r));
            r.BVarChar();
            skip.Add((flags & 0x200) != 0); // fDefault: column not sent in rows
        }
        for (byte tok; (tok = r.U8()) != 0;)
        {
            int n = r.U16();
            r.Pos += tok == 0x10 ? n * 3 : n * 2; // TVP_ORDER_UNIQUE / TVP_COLUMN_ORDERING
        }
        for (byte tok; (tok = r.U8()) == 0x01;)
        {
            var row = new object[count];
            // Columns flagged default are given null in this stub, while SQL Server fills them
            // from the table type's default or generated value.
            for (int i = 0; i < count; i++) row[i] = skip[i] ? null : ReadValue(r, tvp.Columns[i]);
            tvp.Rows.Add(row);
        }
        return tvp;
    }

    // ---------- writing results ----------

    public static Sql KindOf(Type t)
    {
        if (t == typeof(string) || t == typeof(char)) return Sql.NVarChar;
        if (t == typeof(int) || t == typeof(short) || t == typeof(ushort) || t == typeof(sbyte) || t == typeof(byte)) return Sql.Int;
        if (t == typeof(long) || t == typeof(uint) || t == typeof(ulong)) return Sql.BigInt;
        if (t == typeof(bool)) return Sql.Bit;
        if (t == typeof(Guid)) return Sql.Guid;
        if (t == typeof(DateTime) || t == typeof(DateTimeOffset)) return Sql.DateTime2;
        if (t == typeof(DateOnly)) return Sql.Date;
        if (t == typeof(TimeSpan) || t == typeof(TimeOnly)) return Sql.Time;
        if (t == typeof(decimal)) return Sql.Decimal;
        if (t == typeof(double) || t == typeof(float)) return Sql.Float;
        if (t == typeof(byte[])) return Sql.VarBinary;
        return Sql.NVarChar;
    }

    public static void WriteTypeInfo(Wire w, OutCol c)
    {
        switch (c.Kind)
        {
            case Sql.NVarChar: w.U8(0xE7); w.U16(0xFFFF); w.Raw(Wire.DefaultCollation); break;
            case Sql.VarBinary: w.U8(0xA5); w.U16(0xFFFF); break;
            case Sql.Int: w.U8(0x26); w.U8(4); break;
            case Sql.BigInt: w.U8(0x26); w.U8(8); break;
            case Sql.Bit: w.U8(0x68); w.U8(1); break;
            case Sql.Guid: w.U8(0x24); w.U8(16); break;
            case Sql.Float: w.U8(0x6D); w.U8(8); break;
            case Sql.DateTime2: w.U8(0x2A); w.U8(7); break;
            case Sql.Date: w.U8(0x28); break;
            case Sql.Time: w.U8(0x29); w.U8(7); break;
            // The decimal length is always 17 in this stub, whereas SQL Server sends 5, 9, 13 or
            // 17 depending on the precision.
            case Sql.Decimal: w.U8(0x6A); w.U8(17); w.U8(c.Prec); w.U8(c.Scale); break;
        }
    }

    public static void WriteValue(Wire w, OutCol c, object v)
    {
        if (v is null or DBNull)
        {
            if (c.Kind is Sql.NVarChar or Sql.VarBinary) w.I64(-1); else w.U8(0);
            return;
        }
        switch (c.Kind)
        {
            case Sql.NVarChar: WritePlp(w, Encoding.Unicode.GetBytes(Text(v))); break;
            case Sql.VarBinary: WritePlp(w, (byte[])v); break;
            case Sql.Int: w.U8(4); w.I32(Convert.ToInt32(v)); break;
            case Sql.BigInt: w.U8(8); w.I64(Convert.ToInt64(v)); break;
            case Sql.Bit: w.U8(1); w.U8(Convert.ToBoolean(v) ? 1 : 0); break;
            case Sql.Guid: w.U8(16); w.Raw(((Guid)v).ToByteArray()); break;
            case Sql.Float: w.U8(8); w.I64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v))); break;
            case Sql.DateTime2:
                {
                    // A DateTimeOffset value is sent as a datetime2 of its wall-clock time and its
                    // offset is dropped, whereas SQL Server returns a datetimeoffset column with
                    // the offset kept.
                    var d = v is DateTimeOffset o ? o.DateTime : (DateTime)v;
                    w.U8(8); WriteTime(w, d.TimeOfDay.Ticks); WriteDate(w, d);
                    break;
                }
            case Sql.Date: w.U8(3); WriteDate(w, v is DateOnly dd ? dd.ToDateTime(TimeOnly.MinValue) : (DateTime)v); break;
            case Sql.Time: w.U8(5); WriteTime(w, v is TimeOnly to ? to.Ticks : ((TimeSpan)v).Ticks); break;
            case Sql.Decimal: WriteDecimal(w, Convert.ToDecimal(v), c.Scale); break;
        }
    }

    public static string Text(object v) => v switch
    {
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF"),
        Guid g => g.ToString("D"),
        IFormattable f => f.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
        _ => v.ToString(),
    };

    static void WritePlp(Wire w, byte[] b)
    {
        w.I64(b.Length);
        if (b.Length > 0) { w.U32((uint)b.Length); w.Raw(b); }
        w.U32(0);
    }

    static void WriteTime(Wire w, long ticks) { for (int i = 0; i < 5; i++) { w.U8((int)(ticks & 0xFF)); ticks >>= 8; } }

    static void WriteDate(Wire w, DateTime d)
    {
        int days = (int)(d.Date.Ticks / TimeSpan.TicksPerDay);
        w.U8(days & 0xFF); w.U8((days >> 8) & 0xFF); w.U8((days >> 16) & 0xFF);
    }

    static void WriteDecimal(Wire w, decimal d, byte scale)
    {
        d = Math.Round(d, Math.Min((int)scale, 28));
        int[] bits = decimal.GetBits(d);
        var mag = ((BigInteger)(uint)bits[2] << 64) | ((BigInteger)(uint)bits[1] << 32) | (uint)bits[0];
        int cur = (bits[3] >> 16) & 0xFF;
        mag *= BigInteger.Pow(10, scale - cur);
        var bytes = new byte[16];
        mag.TryWriteBytes(bytes, out _, isUnsigned: true);
        w.U8(17); w.U8(bits[3] < 0 ? 0 : 1); w.Raw(bytes);
    }
}
