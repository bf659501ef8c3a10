// Stands in for SQL Server on the test/dev machine: TDS 7.4 wire reading and writing, written from the
// public MS-TDS specification (packets 2.2.3, PRELOGIN 2.2.6.5, LOGIN7 2.2.6.4, RPC 2.2.6.6, tokens 2.2.7).
using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>Reads little-endian TDS fields from one message payload.</summary>
sealed class TdsReader(byte[] b)
{
    public int P;
    public bool End => P >= b.Length;
    public byte Peek => b[P];
    public byte U8() => b[P++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(P)); P += 2; return v; }
    public int I32() { var v = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(P)); P += 4; return v; }
    public uint U32() => (uint)I32();
    public long I64() { var v = BinaryPrimitives.ReadInt64LittleEndian(b.AsSpan(P)); P += 8; return v; }
    public byte[] Bytes(int n) { var v = b.AsSpan(P, n).ToArray(); P += n; return v; }
    public string UStr(int chars) { var s = Encoding.Unicode.GetString(b, P, chars * 2); P += chars * 2; return s; }
    public string BVarChar() => UStr(U8());
    public string USVarChar() => UStr(U16());
    public byte[] Slice(int from) => b.AsSpan(from, P - from).ToArray();
    public void SkipAllHeaders() { if (b.Length - P < 4) return; int n = I32(); P += n - 4; }
    /// <summary>Reads ALL_HEADERS; returns the query notification header (NotifyId, SSB deployment) if there is one.</summary>
    public (string Id, string Deploy)? AllHeaders()
    {
        if (b.Length - P < 4) return null;
        int end = P + I32(); (string, string)? qn = null;
        while (P < end)
        {
            int next = P + I32();
            if (U16() == 1) qn = (Encoding.Unicode.GetString(Bytes(U16())), Encoding.Unicode.GetString(Bytes(U16())));
            P = next;
        }
        return qn;
    }
}

/// <summary>A TYPE_INFO as read from the client (RPC parameter or bulk-load column). Raw keeps its bytes.</summary>
sealed class TypeInfo
{
    public byte Type; public int Len; public byte Prec, Scale; public byte[] Raw;
    public readonly List<TypeInfo> Columns = [];
    public bool Plp => Len == 0xFFFF && Type is 0xA5 or 0xA7 or 0xE7 or 0xAD or 0xAF or 0xEF || Type == 0xF1;
    public string Name => Type switch
    {
        0x26 or 0x38 or 0x7F or 0x34 or 0x30 => "int", 0x68 or 0x32 => "bit", 0x6A or 0x6C => "decimal",
        0x6D or 0x3E or 0x3B => "float", 0x6E or 0x3C or 0x7A => "money", 0x6F or 0x3D or 0x3A => "datetime",
        0x28 => "date", 0x29 => "time", 0x2A => "datetime2", 0x2B => "datetimeoffset", 0x24 => "uniqueidentifier",
        0xE7 or 0xEF or 0x63 => "nvarchar", 0xA7 or 0xAF or 0x23 => "varchar", 0xF1 => "xml", 0xF3 => "table", _ => "varbinary"
    };

    public static TypeInfo Read(TdsReader r)
    {
        int start = r.P;
        var t = new TypeInfo { Type = r.U8() };
        switch (t.Type)
        {
            case 0x1F: break;
            case 0x30 or 0x32: t.Len = 1; break;
            case 0x34: t.Len = 2; break;
            case 0x38 or 0x3B or 0x3A or 0x7A: t.Len = 4; break;
            case 0x7F or 0x3E or 0x3C or 0x3D: t.Len = 8; break;
            case 0x24 or 0x26 or 0x68 or 0x6D or 0x6E or 0x6F: t.Len = r.U8(); break;
            case 0x6A or 0x6C: t.Len = r.U8(); t.Prec = r.U8(); t.Scale = r.U8(); break;
            case 0x28: t.Len = 3; break;
            case 0x29 or 0x2A or 0x2B: t.Scale = r.U8(); break;
            case 0xA5 or 0xAD: t.Len = r.U16(); break;
            case 0xA7 or 0xAF or 0xE7 or 0xEF: t.Len = r.U16(); r.Bytes(5); break;
            case 0x23 or 0x63: t.Len = r.I32(); r.Bytes(5); break;
            case 0x22: t.Len = r.I32(); break;
            case 0xF1: if (r.U8() == 1) { r.BVarChar(); r.BVarChar(); r.USVarChar(); } break;
            case 0xF3: // table-valued parameter: type name, columns, then optional order tokens up to 0x00
                r.BVarChar(); r.BVarChar(); r.BVarChar();
                if (r.U16() is var n && n != 0xFFFF) for (int i = 0; i < n; i++) { r.U32(); r.U16(); t.Columns.Add(Read(r)); r.BVarChar(); }
                for (byte tok; (tok = r.U8()) != 0;) r.Bytes(r.U16() * (tok == 0x10 ? 3 : 2));
                break;
            // Types without a case, such as sql_variant or a CLR user-defined type, throw
            // NotSupportedException, which the session turns into error 50000, where SQL Server
            // accepts these types.
            default: throw new NotSupportedException($"TYPE_INFO 0x{t.Type:X2}");
        }
        t.Raw = r.Slice(start);
        return t;
    }

    /// <summary>Reads one value of this type; returns DBNull, long, double, decimal, bool, string, byte[], Guid or DateTime.</summary>
    public object ReadValue(TdsReader r)
    {
        if (Type == 0x1F) return DBNull.Value;
        if (Plp) return ReadPlp(r);
        // The other columns of each row are read and then dropped, so SQL sees only the first
        // column, where SQL Server exposes the whole table to the statement.
        if (Type == 0xF3)
        {
            // A table-valued parameter arrives as a JSON array of its first column (json_each in SQL).
            var first = new List<string>();
            while (r.U8() == 0x01) first.Add(System.Text.Json.JsonSerializer.Serialize(Columns.Select(c => c.ReadValue(r)).First()));
            return "[" + string.Join(",", first) + "]";
        }
        int n = Type switch
        {
            0x30 or 0x32 or 0x34 or 0x38 or 0x3B or 0x3A or 0x7A or 0x7F or 0x3E or 0x3C or 0x3D => Len,
            0xA5 or 0xAD or 0xA7 or 0xAF or 0xE7 or 0xEF => r.U16() is var u && u == 0xFFFF ? -1 : u,
            0x23 or 0x63 or 0x22 => r.I32(),
            _ => r.U8() is var l && l == 0 ? -1 : l
        };
        if (n < 0 || (n == 0 && Type is 0x24 or 0x26 or 0x68 or 0x6A or 0x6C or 0x6D or 0x6E or 0x6F or 0x29 or 0x2A or 0x2B))
            return DBNull.Value;
        return Decode(r.Bytes(n));
    }

    object ReadPlp(TdsReader r)
    {
        if ((ulong)r.I64() == ulong.MaxValue) return DBNull.Value;
        var ms = new MemoryStream();
        for (int chunk; (chunk = r.I32()) > 0;) ms.Write(r.Bytes(chunk));
        return Decode(ms.ToArray());
    }

    object Decode(byte[] v)
    {
        var s = v.AsSpan();
        switch (Type)
        {
            case 0x30 or 0x34 or 0x38 or 0x7F or 0x26:
                return v.Length switch { 1 => (long)v[0], 2 => (long)BinaryPrimitives.ReadInt16LittleEndian(s), 4 => (long)BinaryPrimitives.ReadInt32LittleEndian(s), _ => BinaryPrimitives.ReadInt64LittleEndian(s) };
            case 0x32 or 0x68: return v[0] != 0;
            case 0x3B or 0x3E or 0x6D: return v.Length == 4 ? BinaryPrimitives.ReadSingleLittleEndian(s) : BinaryPrimitives.ReadDoubleLittleEndian(s);
            case 0x3C or 0x7A or 0x6E:
                return v.Length == 4 ? BinaryPrimitives.ReadInt32LittleEndian(s) / 10000m
                    : (((long)BinaryPrimitives.ReadInt32LittleEndian(s) << 32) | BinaryPrimitives.ReadUInt32LittleEndian(s[4..])) / 10000m;
            case 0x6A or 0x6C:
                var mag = (decimal)new BigInteger(s[1..], isUnsigned: true);
                for (int i = 0; i < Scale; i++) mag /= 10;
                return v[0] == 1 ? mag : -mag;
            case 0x3D or 0x3A or 0x6F:
                if (v.Length == 4) return new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadUInt16LittleEndian(s)).AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(s[2..]));
                return new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadInt32LittleEndian(s)).AddMilliseconds(Math.Round(BinaryPrimitives.ReadUInt32LittleEndian(s[4..]) / 0.3));
            case 0x24: return new Guid(v);
            case 0x28: return DateFromDays(s);
            case 0x29: return TimeOf(s, Scale).ToString();
            case 0x2A or 0x2B:
                int tl = Type == 0x2A ? v.Length - 3 : v.Length - 5;
                return DateFromDays(s.Slice(tl, 3)) + TimeOf(s[..tl], Scale);
            case 0xE7 or 0xEF or 0x63 or 0xF1: return Encoding.Unicode.GetString(v);
            case 0xA7 or 0xAF or 0x23: return Encoding.Latin1.GetString(v);
            default: return v;
        }
    }

    static DateTime DateFromDays(ReadOnlySpan<byte> s) => DateTime.MinValue.AddDays(s[0] | s[1] << 8 | s[2] << 16);
    static TimeSpan TimeOf(ReadOnlySpan<byte> s, int scale)
    {
        long t = 0;
        for (int i = s.Length - 1; i >= 0; i--) t = t << 8 | s[i];
        for (int i = scale; i < 7; i++) t *= 10;
        return new TimeSpan(t);
    }

    /// <summary>Writes this type's NULL (for RETURNVALUE of an output parameter).</summary>
    public void WriteNull(TdsWriter w)
    {
        if (Plp) w.I64(-1);
        else if (Type is 0xA5 or 0xAD or 0xA7 or 0xAF or 0xE7 or 0xEF) w.U16(0xFFFF);
        else if (Type is 0x30 or 0x32 or 0x34 or 0x38 or 0x3B or 0x3A or 0x7A or 0x7F or 0x3E or 0x3C or 0x3D) w.Bytes(new byte[Len]);
        else w.U8(0);
    }
}

/// <summary>Column kinds sent back in COLMETADATA, chosen from the SQLite declared type or the values.</summary>
enum Kind { Int1, Int2, Int4, Int8, Bit, Dec, Real, Float, Str, StrMax, Bin, BinMax, DateTime, DateTime2, Date, Guid, Xml }

sealed class Col
{
    public string Name; public Kind Kind; public byte Prec = 18, Scale = 4;
    public Col(string name, Kind kind) { Name = name; Kind = kind; }
}

/// <summary>Builds a token stream and sends it as TDS packets of type 0x04 (tabular result).</summary>
sealed class TdsWriter
{
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34]; // Latin1_General_CI_AS
    readonly MemoryStream ms = new();
    public void U8(int v) => ms.WriteByte((byte)v);
    public void U16(int v) { Span<byte> s = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(s, (ushort)v); ms.Write(s); }
    public void I32(int v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(s, v); ms.Write(s); }
    public void I64(long v) { Span<byte> s = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(s, v); ms.Write(s); }
    public void Bytes(ReadOnlySpan<byte> b) => ms.Write(b);
    public void BVarChar(string s) { U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void USVarChar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public int Length => (int)ms.Length;

    public async Task SendAsync(Stream net, int packetSize, byte type = 0x04, byte spid = 0)
    {
        var data = ms.ToArray();
        ms.SetLength(0);
        int max = packetSize - 8, off = 0, id = 1;
        do
        {
            int n = Math.Min(max, data.Length - off);
            var pkt = new byte[n + 8];
            pkt[0] = type; pkt[1] = (byte)(off + n >= data.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(pkt.AsSpan(2), (ushort)(n + 8));
            pkt[5] = spid; pkt[6] = (byte)id++;
            Array.Copy(data, off, pkt, 8, n);
            await net.WriteAsync(pkt);
            off += n;
        } while (off < data.Length);
        await net.FlushAsync();
    }

    // ---- tokens ----
    public void Done(byte token, int status, int curCmd, long count) { U8(token); U16(status); U16(curCmd); I64(count); }
    public void EnvChange(int type, string nv, string ov)
    {
        U8(0xE3); U16(3 + 2 * (nv.Length + ov.Length)); U8(type); BVarChar(nv); BVarChar(ov);
    }
    public void EnvChangeBin(int type, byte[] nv, byte[] ov)
    {
        U8(0xE3); U16(3 + nv.Length + ov.Length); U8(type); U8(nv.Length); Bytes(nv); U8(ov.Length); Bytes(ov);
    }
    public void LoginAck()
    {
        const string prog = "Microsoft SQL Server";
        U8(0xAD); U16(1 + 4 + 1 + prog.Length * 2 + 4); U8(1);
        Bytes([0x74, 0x00, 0x00, 0x04]); BVarChar(prog); Bytes([16, 0, 0x10, 0x00]);
    }
    public void Error(int number, string msg, byte cls = 16)
    {
        U8(0xAA); U16(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + 2 * "StandIn".Length + 1 + 4);
        I32(number); U8(1); U8(cls); USVarChar(msg); BVarChar("StandIn"); BVarChar(""); I32(1);
    }
    public void ReturnStatus(int v) { U8(0x79); I32(v); }
    public void ReturnValue(int ordinal, string name, TypeInfo t, Action<TdsWriter> value)
    {
        U8(0xAC); U16(ordinal); BVarChar(name); U8(1); I32(0); U16(0); Bytes(t.Raw); value(this);
    }

    public void ColMetadata(IList<Col> cols)
    {
        U8(0x81); U16(cols.Count);
        foreach (var c in cols)
        {
            // Every column is reported as nullable and updatable here, where SQL Server reports
            // each column's real nullability and updatability.
            I32(0); U16(0x0005); // nullable, read/write
            switch (c.Kind)
            {
                case Kind.Int1: Bytes([0x26, 1]); break;
                case Kind.Int2: Bytes([0x26, 2]); break;
                case Kind.Int4: Bytes([0x26, 4]); break;
                case Kind.Int8: Bytes([0x26, 8]); break;
                case Kind.Bit: Bytes([0x68, 1]); break;
                case Kind.Dec: Bytes([0x6A, 17, c.Prec, c.Scale]); break;
                case Kind.Real: Bytes([0x6D, 4]); break;
                case Kind.Float: Bytes([0x6D, 8]); break;
                // Every string column carries the single fixed collation, where SQL Server sends
                // each column's own collation.
                case Kind.Str: U8(0xE7); U16(8000); Bytes(Collation); break;
                case Kind.StrMax: U8(0xE7); U16(0xFFFF); Bytes(Collation); break;
                case Kind.Bin: U8(0xA5); U16(8000); break;
                case Kind.BinMax: U8(0xA5); U16(0xFFFF); break;
                case Kind.DateTime: Bytes([0x6F, 8]); break;
                // Every datetime2 column goes out with scale 7, where SQL Server uses the scale
                // declared for each column.
                case Kind.DateTime2: Bytes([0x2A, 7]); break;
                case Kind.Date: U8(0x28); break;
                case Kind.Guid: Bytes([0x24, 16]); break;
                case Kind.Xml: Bytes([0xF1, 0]); break;
            }
            BVarChar(c.Name.Length > 128 ? c.Name[..128] : c.Name);
        }
    }

    /// <summary>Writes one ROW token; values are already converted for their column kind (see Engine.Convert).</summary>
    public void Row(IList<Col> cols, object[] vals)
    {
        U8(0xD1);
        for (int i = 0; i < cols.Count; i++) Value(cols[i], vals[i]);
    }

    void Value(Col c, object v)
    {
        bool isNull = v is null or DBNull;
        switch (c.Kind)
        {
            case Kind.Str or Kind.Bin:
                if (isNull) { U16(0xFFFF); return; }
                var b = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                U16(b.Length); Bytes(b); return;
            case Kind.StrMax or Kind.BinMax or Kind.Xml:
                if (isNull) { I64(-1); return; }
                var p = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                I64(p.Length); if (p.Length > 0) { I32(p.Length); Bytes(p); } I32(0); return;
        }
        if (isNull) { U8(0); return; }
        switch (c.Kind)
        {
            case Kind.Int1: U8(1); U8((int)(long)v); break;
            case Kind.Int2: U8(2); U16((int)(long)v); break;
            case Kind.Int4: U8(4); I32((int)(long)v); break;
            case Kind.Int8: U8(8); I64((long)v); break;
            case Kind.Bit: U8(1); U8((bool)v ? 1 : 0); break;
            case Kind.Real: U8(4); Span<byte> f = stackalloc byte[4]; BinaryPrimitives.WriteSingleLittleEndian(f, (float)(double)v); Bytes(f); break;
            case Kind.Float: U8(8); I64(BitConverter.DoubleToInt64Bits((double)v)); break;
            case Kind.Dec:
                var d = Math.Round((decimal)v, c.Scale);
                var mag = BigInteger.Abs(new BigInteger(d * (decimal)Math.Pow(10, c.Scale)));
                var mb = new byte[16]; mag.TryWriteBytes(mb, out _, isUnsigned: true);
                U8(17); U8(d < 0 ? 0 : 1); Bytes(mb); break;
            case Kind.DateTime:
                var dt = (DateTime)v;
                var ticks = (long)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3);
                U8(8); I32((dt.Date - new DateTime(1900, 1, 1)).Days); I32((int)Math.Min(ticks, 25919999)); break;
            case Kind.DateTime2:
                var t2 = (DateTime)v;
                U8(8); Bytes(BitConverter.GetBytes(t2.TimeOfDay.Ticks).AsSpan(0, 5)); Days3(t2); break;
            case Kind.Date: U8(3); Days3((DateTime)v); break;
            case Kind.Guid: U8(16); Bytes(((Guid)v).ToByteArray()); break;
        }
    }

    void Days3(DateTime d) { int days = (int)(d.Date.Ticks / TimeSpan.TicksPerDay); Bytes([(byte)days, (byte)(days >> 8), (byte)(days >> 16)]); }

    public static string Show(object v) => v switch
    {
        null or DBNull => "NULL",
        string s => "'" + (s.Length > 200 ? s[..200] + "…" : s) + "'",
        byte[] b => "0x" + Convert.ToHexString(b.Length > 32 ? b[..32] : b),
        DateTime d => "'" + d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => v.ToString()
    };
}
