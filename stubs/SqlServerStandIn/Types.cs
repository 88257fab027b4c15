// SQL Server stand-in: TDS data types - decodes RPC parameter values (TVPs become JSON) and encodes result columns.
using System.Data.SqlTypes;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using MySqlConnector;

namespace SqlServerStandIn;

/// <summary>A TYPE_INFO as read from a request: type byte, length, precision/scale and TVP columns.</summary>
sealed record TypeInfo(byte T, int Len, byte Prec = 0, byte Scale = 0, List<(TypeInfo Type, int Flags)> Cols = null);

static class Params
{
    static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly DateTime Base1900 = new(1900, 1, 1);

    static int FixedLen(byte t) => t switch
    {
        0x1F => 0, 0x30 or 0x32 => 1, 0x34 => 2, 0x38 or 0x3B or 0x3A => 4, 0x3D or 0x3E or 0x7F => 8, _ => -1
    };

    static bool IsUShortLen(byte t) => t is 0xE7 or 0xA7 or 0xEF or 0xAF;

    public static TypeInfo ReadType(Rd r)
    {
        byte t = r.U8();
        if (FixedLen(t) >= 0) return new(t, FixedLen(t));
        switch (t)
        {
            case 0x26 or 0x68 or 0x6D or 0x6F: return new(t, r.U8());        // INTN, BITN, FLTN, DATETIMN
            case 0x6A or 0x6C: return new(t, r.U8(), r.U8(), r.U8());          // DECIMALN, NUMERICN
            case 0x28: return new(t, 3);                                       // DATEN
            case 0x2A: return new(t, 8, 0, r.U8());                            // DATETIME2N
            case var _ when IsUShortLen(t): var len = r.U16(); r.Take(5); return new(t, len); // + collation
            case 0xF3:                                                         // TVP
                r.BVar(); r.BVar(); r.BVar();                                  // db, schema, type name
                var cols = new List<(TypeInfo, int)>();
                int count = r.U16();
                for (int i = 0; count != 0xFFFF && i < count; i++)
                {
                    r.I32();
                    int flags = r.U16();
                    cols.Add((ReadType(r), flags));
                    r.BVar();
                }
                for (byte tok; (tok = r.U8()) != 0;) r.Take(r.U16() * (tok == 0x10 ? 3 : 2)); // ORDER_UNIQUE / COLUMN_ORDERING
                return new(t, 0, Cols: cols);
            // Parameter types outside this switch, such as money, uniqueidentifier or varbinary,
            // end in error 50000 in this stub, whereas SQL Server accepts them in an RPC request.
            default: throw new SqlError(50000, $"Parameter type 0x{t:X2} is not supported.");
        }
    }

    /// <summary>Reads a value of the given type; null for a SQL NULL. A TVP becomes a JSON array of rows.</summary>
    public static object ReadValue(Rd r, TypeInfo ti)
    {
        byte t = ti.T;
        byte[] b;
        // A table-valued parameter reaches the MariaDB command as one JSON text of row arrays in
        // this stub, whereas SQL Server binds it as a table the procedure can query.
        if (t == 0xF3)
        {
            var rows = new List<object[]>();
            while (r.U8() == 0x01) // TVP_ROW_TOKEN; TVP_END_TOKEN ends the rows
                rows.Add(ti.Cols.Select(c => (c.Flags & 0x200) != 0 ? null : ReadValue(r, c.Type)).ToArray()); // 0x200: default column, no data
            return JsonSerializer.Serialize(rows, Json);
        }
        if (FixedLen(t) >= 0) b = r.Take(ti.Len);
        else if (IsUShortLen(t) && ti.Len == 0xFFFF) b = Plp(r);
        else if (IsUShortLen(t)) { int n = r.U16(); b = n == 0xFFFF ? null : r.Take(n); }
        else { int n = r.U8(); b = n == 0 ? null : r.Take(n); }
        if (b == null || t == 0x1F) return null;
        return t switch
        {
            0x32 or 0x68 => b[0] != 0,
            0x30 or 0x34 or 0x38 or 0x7F or 0x26 => b.Length switch
            {
                1 => b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b)
            },
            0x3B or 0x3E or 0x6D => b.Length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b),
            0x6A or 0x6C => Decimal(b, ti),
            0x3A or 0x3D or 0x6F => b.Length == 4
                ? Base1900.AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))
                : Base1900.AddDays(BitConverter.ToInt32(b)).AddMilliseconds((int)(BitConverter.ToUInt32(b, 4) / 0.3 + 0.5)),
            0x28 => Date(b, 0),
            0x2A => Date(b, b.Length - 3).AddTicks(Time(b) * (long)Math.Pow(10, 7 - ti.Scale)),
            0xE7 or 0xEF => Encoding.Unicode.GetString(b),
            _ => Encoding.Latin1.GetString(b), // VARCHAR / CHAR in the 1252 collation we announce
        };
    }

    static byte[] Plp(Rd r)
    {
        if (r.I64() == -1) return null; // PLP_NULL; else a total length (or "unknown") followed by chunks
        var m = new MemoryStream();
        for (int n; (n = r.I32()) != 0;) m.Write(r.Take(n));
        return m.ToArray();
    }

    static decimal Decimal(byte[] b, TypeInfo ti)
    {
        var m = new int[4];
        Buffer.BlockCopy(b, 1, m, 0, b.Length - 1);
        return new SqlDecimal(ti.Prec, ti.Scale, b[0] == 1, m).Value;
    }

    static DateTime Date(byte[] b, int o) => DateTime.MinValue.AddDays(b[o] | b[o + 1] << 8 | b[o + 2] << 16);

    static long Time(byte[] b)
    {
        long v = 0;
        for (int i = b.Length - 4; i >= 0; i--) v = v << 8 | b[i];
        return v;
    }
}

/// <summary>Writes MariaDB result sets as COLMETADATA + ROW tokens.</summary>
static class Results
{
    enum K { Bit, I4, I8, Dec, F8, Dt, Str, Max }

    sealed record Col(string Name, K Kind, byte Prec, byte Scale)
    {
        public K Kind { get; set; } = Kind;
    }

    static Col Column(MySqlDataReader rd, System.Data.Common.DbColumn c, int i)
    {
        var t = rd.GetFieldType(i);
        // Each result column is narrowed here to bit, int, bigint, decimal, float, datetime2(7) or
        // nvarchar, so a tinyint or date column from MariaDB goes out as int or datetime2; SQL
        // Server sends each column with its own declared type.
        K k = t == typeof(bool) ? K.Bit
            : t == typeof(sbyte) || t == typeof(byte) || t == typeof(short) || t == typeof(int) || t == typeof(ushort) ? K.I4
            : t == typeof(long) || t == typeof(uint) || t == typeof(ulong) ? K.I8
            : t == typeof(decimal) ? K.Dec
            : t == typeof(double) || t == typeof(float) ? K.F8
            : t == typeof(DateTime) ? K.Dt
            : c.ColumnSize > 4000 ? K.Max : K.Str;
        int p = c.NumericPrecision ?? 38, s = c.NumericScale ?? 0;
        if (p > 38) (p, s) = (38, Math.Min(s, 9)); // SUM() widens to e.g. DECIMAL(40,2); 29 integer digits hold any .NET decimal
        p = Math.Max(p, 1);
        return new(c.ColumnName, k, (byte)p, (byte)Math.Min(s, p));
    }

    /// <summary>Runs the command and writes every result set, each closed by a done token (DONE or DONEINPROC).
    /// Returns the records affected (-1 when none).</summary>
    public static async Task<long> Write(MySqlCommand cmd, Wr w, byte done)
    {
        await using var rd = await cmd.ExecuteReaderAsync();
        do
        {
            if (rd.FieldCount == 0) continue;
            var schema = rd.GetColumnSchema();
            var cols = schema.Select((c, i) => Column(rd, c, i)).ToArray();
            var rows = new List<object[]>();
            while (await rd.ReadAsync())
            {
                var v = new object[rd.FieldCount];
                rd.GetValues(v);
                rows.Add(v);
            }
            for (int i = 0; i < cols.Length; i++)
                if (cols[i].Kind == K.Str && rows.Any(r => r[i] is not DBNull && Text(r[i]).Length > 4000)) cols[i].Kind = K.Max;
            Meta(w, cols);
            foreach (var row in rows)
            {
                w.B(0xD1);
                for (int i = 0; i < cols.Length; i++) Value(w, cols[i], row[i]);
            }
            w.Done(done, 0x11, rows.Count);
        } while (await rd.NextResultAsync());
        return rd.RecordsAffected;
    }

    static string Text(object v) => v as string ?? Convert.ToString(v, CultureInfo.InvariantCulture);

    static void Meta(Wr w, Col[] cols)
    {
        w.B(0x81); w.S(cols.Length);
        foreach (var c in cols)
        {
            // Every column is flagged nullable in this stub, whereas SQL Server sets the flag from
            // the column's definition.
            w.Write(0); w.S(1); // user type, flags: nullable
            switch (c.Kind)
            {
                case K.Bit: w.B(0x68); w.B(1); break;
                case K.I4: w.B(0x26); w.B(4); break;
                case K.I8: w.B(0x26); w.B(8); break;
                case K.Dec: w.B(0x6A); w.B(17); w.B(c.Prec); w.B(c.Scale); break;
                case K.F8: w.B(0x6D); w.B(8); break;
                case K.Dt: w.B(0x2A); w.B(7); break;
                default: w.B(0xE7); w.S(c.Kind == K.Max ? 0xFFFF : 8000); w.Write(Wr.Collation); break;
            }
            w.BVar(c.Name);
        }
    }

    static void Value(Wr w, Col c, object v)
    {
        if (v is DBNull or null)
        {
            if (c.Kind == K.Max) w.Write(-1L); else if (c.Kind == K.Str) w.S(0xFFFF); else w.B(0);
            return;
        }
        switch (c.Kind)
        {
            case K.Bit: w.B(1); w.B(Convert.ToBoolean(v) ? 1 : 0); break;
            case K.I4: w.B(4); w.Write(Convert.ToInt32(v)); break;
            case K.I8: w.B(8); w.Write(v is ulong u ? unchecked((long)u) : Convert.ToInt64(v)); break;
            case K.F8: w.B(8); w.Write(Convert.ToDouble(v)); break;
            case K.Dec:
                var d = SqlDecimal.ConvertToPrecScale(new SqlDecimal(Convert.ToDecimal(v)), c.Prec, c.Scale);
                w.B(17); w.B(d.IsPositive ? 1 : 0);
                foreach (var x in d.Data) w.Write(x);
                break;
            case K.Dt:
                var t = Convert.ToDateTime(v);
                long ticks = t.TimeOfDay.Ticks, days = t.Date.Ticks / TimeSpan.TicksPerDay;
                w.B(8);
                for (int i = 0; i < 5; i++) w.B((int)(ticks >> 8 * i));
                for (int i = 0; i < 3; i++) w.B((int)(days >> 8 * i));
                break;
            default:
                var b = Encoding.Unicode.GetBytes(Text(v));
                if (c.Kind == K.Str) { w.S(b.Length); w.Write(b); break; }
                w.Write((long)b.Length);
                if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
                w.Write(0);
                break;
        }
    }
}
