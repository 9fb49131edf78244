// Stands in for Microsoft SQL Server's network side: the TDS 7.4 protocol (PRELOGIN, LOGIN7, SQLBatch,
// RPC, transaction manager requests, ATTENTION) as System.Data.SqlClient speaks it, on loopback.
// The statements are handed on to PostgreSQL (see Session.cs / Translator.cs).
using System.Net;
using System.Net.Sockets;
using System.Text;

/// <summary>
/// Accepts TDS connections on the loopback interface only, running each one on its own background
/// thread with a Session. With the load argument it instead runs a GO-separated script through one
/// Session and stops at the first batch that reports errors. SQL Server itself listens on its
/// configured network addresses, not on loopback alone.
/// </summary>
static class Program
{
    public static string PgBase = "Host=127.0.0.1;Port=54329;Username=postgres;Pooling=true;Timeout=30;Command Timeout=300";

    static int Main(string[] args)
    {
        if (args.Length > 1 && args[0] == "load")
        {   // load <catalog> <file> [pgconn]: run a T-SQL script (batches split by GO lines) into PostgreSQL
            if (args.Length > 3) PgBase = args[3];
            var s = new Session(null);
            s.Open(args[1]);
            foreach (var batch in System.Text.RegularExpressions.Regex.Split(File.ReadAllText(args[2]), @"^\s*GO\s*$",
                         System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                if (batch.Trim().Length == 0) continue;
                var w = new TokenWriter();
                s.RunBatch(batch, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), w, false);
                if (w.Errors.Count > 0) { Console.Error.WriteLine(string.Join("\n", w.Errors) + "\nin: " + batch); return 1; }
            }
            return 0;
        }
        int port = args.Length > 0 ? int.Parse(args[0]) : 14330;
        if (args.Length > 1) PgBase = args[1];
        var l = new TcpListener(IPAddress.Loopback, port);
        l.Start();
        Console.WriteLine("listening on 127.0.0.1:" + port);
        while (true)
        {
            var c = l.AcceptTcpClient();
            new Thread(() => { try { new Session(c).Run(); } catch (Exception e) { Console.Error.WriteLine(e.Message); } finally { c.Close(); } }) { IsBackground = true }.Start();
        }
    }
}

// A TDS column/parameter type.
class ColType
{
    public byte Tds; public int Len; public byte Prec, Scale; public bool Plp;
    public static ColType Int(int n) => new ColType { Tds = 0x26, Len = n };
    public static ColType Bit() => new ColType { Tds = 0x68, Len = 1 };
    public static ColType Float(int n) => new ColType { Tds = 0x6D, Len = n };
    public static ColType DateTime() => new ColType { Tds = 0x6F, Len = 8 };
    public static ColType Guid() => new ColType { Tds = 0x24, Len = 16 };
    public static ColType Decimal(byte s) => new ColType { Tds = 0x6A, Len = 17, Prec = 38, Scale = s };
    public static ColType NVarChar(int chars) => chars > 0 && chars <= 4000 ? new ColType { Tds = 0xE7, Len = chars * 2 } : new ColType { Tds = 0xE7, Len = 0xFFFF, Plp = true };
    public static ColType VarBinary() => new ColType { Tds = 0xA5, Len = 0xFFFF, Plp = true };

    /// <summary>
    /// The type comes from the runtime value alone. Every decimal is sent as decimal(38,4), so
    /// Value rounds it to four places. Any value that matches no case is sent as nvarchar(4000).
    /// SQL Server instead reports each column's declared type.
    /// </summary>
    public static ColType For(object v) => v switch
    {
        int => Int(4), long => Int(8), short => Int(2), byte => Int(1), bool => Bit(), double => Float(8), float => Float(4),
        System.DateTime => DateTime(), System.Guid => Guid(), decimal => Decimal(4), byte[] => VarBinary(), _ => NVarChar(4000)
    };
}

// Builds a reply message from tokens.
class TokenWriter
{
    public MemoryStream M = new MemoryStream();
    public List<string> Errors = new List<string>();
    public BinaryWriter W;
    public TokenWriter() { W = new BinaryWriter(M, Encoding.Unicode); }
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public void BVarChar(string s) { s ??= ""; W.Write((byte)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { s ??= ""; W.Write((ushort)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }

    public void EnvChange(byte type, string nv, string ov)
    {
        var b = Encoding.Unicode.GetBytes(nv); var o = Encoding.Unicode.GetBytes(ov);
        W.Write((byte)0xE3); W.Write((ushort)(3 + b.Length + o.Length)); W.Write(type);
        W.Write((byte)nv.Length); W.Write(b); W.Write((byte)ov.Length); W.Write(o);
    }
    public void EnvChangeBytes(byte type, byte[] nv, byte[] ov)
    {
        W.Write((byte)0xE3); W.Write((ushort)(3 + nv.Length + ov.Length)); W.Write(type);
        W.Write((byte)nv.Length); W.Write(nv); W.Write((byte)ov.Length); W.Write(ov);
    }
    public void CollationEnv() => EnvChangeBytes(7, Collation, new byte[0]);

    public void LoginAck()
    {
        var name = Encoding.Unicode.GetBytes("Microsoft SQL Server");
        W.Write((byte)0xAD); W.Write((ushort)(1 + 4 + 1 + name.Length + 4));
        W.Write((byte)1); W.Write(new byte[] { 0x74, 0, 0, 4 });
        W.Write((byte)(name.Length / 2)); W.Write(name); W.Write(new byte[] { 12, 0, 0x0F, 0xA0 });
    }

    public void Done(byte token, ushort status, long count, ushort cmd)
    {
        W.Write(token); W.Write(status); W.Write(cmd); W.Write(count);
    }
    /// <summary>
    /// The state is always 1, the server name is the fixed PGSTANDIN, the procedure name is empty
    /// and the line number is always 1. SQL Server reports the real state, its own instance name,
    /// and the procedure and line of the failing statement.
    /// </summary>
    public void Error(int number, string msg, byte cls = 16)
    {
        Errors.Add(msg);
        var m = Encoding.Unicode.GetBytes(msg); var srv = Encoding.Unicode.GetBytes("PGSTANDIN");
        W.Write((byte)0xAA); W.Write((ushort)(4 + 1 + 1 + 2 + m.Length + 1 + srv.Length + 1 + 4));
        W.Write(number); W.Write((byte)1); W.Write(cls); W.Write((ushort)msg.Length); W.Write(m);
        W.Write((byte)(srv.Length / 2)); W.Write(srv); W.Write((byte)0); W.Write(1);
    }
    public void ReturnStatus(int v) { W.Write((byte)0x79); W.Write(v); }

    public void TypeInfo(ColType t)
    {
        W.Write(t.Tds);
        switch (t.Tds)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24: W.Write((byte)t.Len); break;
            case 0x6A: W.Write((byte)t.Len); W.Write(t.Prec); W.Write(t.Scale); break;
            case 0xE7: W.Write((ushort)t.Len); W.Write(Collation); break;
            case 0xA5: W.Write((ushort)t.Len); break;
        }
    }
    /// <summary>
    /// Every column gets user type 0 and the same flags, so nullability is not reported column by
    /// column as SQL Server does.
    /// </summary>
    public void ColMetadata(IList<(string name, ColType type)> cols)
    {
        W.Write((byte)0x81); W.Write((ushort)cols.Count);
        foreach (var c in cols) { W.Write(0); W.Write((ushort)0x09); TypeInfo(c.type); BVarChar(c.name); }
    }

    public void Value(ColType t, object v)
    {
        bool isNull = v == null || v is DBNull;
        if (t.Plp)
        {
            if (isNull) { W.Write(ulong.MaxValue); return; }
            byte[] b = v as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
            W.Write((ulong)b.Length); if (b.Length > 0) { W.Write(b.Length); W.Write(b); } W.Write(0); return;
        }
        if (t.Tds == 0xE7)
        {
            if (isNull) { W.Write((ushort)0xFFFF); return; }
            var b = Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
            W.Write((ushort)b.Length); W.Write(b); return;
        }
        if (isNull) { W.Write((byte)0); return; }
        switch (t.Tds)
        {
            case 0x26:
                W.Write((byte)t.Len);
                if (t.Len == 1) W.Write(Convert.ToByte(v)); else if (t.Len == 2) W.Write(Convert.ToInt16(v));
                else if (t.Len == 4) W.Write(Convert.ToInt32(v)); else W.Write(Convert.ToInt64(v));
                break;
            case 0x68: W.Write((byte)1); W.Write((byte)(Convert.ToBoolean(v) ? 1 : 0)); break;
            case 0x6D: W.Write((byte)t.Len); if (t.Len == 4) W.Write(Convert.ToSingle(v)); else W.Write(Convert.ToDouble(v)); break;
            case 0x24: W.Write((byte)16); W.Write(((Guid)v).ToByteArray()); break;
            case 0x6F:
                {
                    var d = v is DateTimeOffset o ? o.DateTime : (DateTime)v;
                    var days = (d.Date - new DateTime(1900, 1, 1)).Days;
                    var ticks = (uint)Math.Round((d - d.Date).Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    W.Write((byte)8); W.Write(days); W.Write(ticks); break;
                }
            case 0x6A:
                {
                    decimal m = Math.Round(Convert.ToDecimal(v), t.Scale);
                    var big = new System.Numerics.BigInteger(decimal.Truncate(Math.Abs(m) * (decimal)Math.Pow(10, t.Scale)));
                    var mag = big.ToByteArray(); var outb = new byte[16]; Array.Copy(mag, outb, Math.Min(16, mag.Length));
                    W.Write((byte)17); W.Write((byte)(m < 0 ? 0 : 1)); W.Write(outb); break;
                }
        }
    }

    // Splits the buffered message into packets of type 4 (tabular result).
    public void Flush(Stream s, int packetSize)
    {
        var data = M.ToArray(); int off = 0; int max = packetSize - 8; byte id = 1;
        do
        {
            int n = Math.Min(max, data.Length - off); bool last = off + n >= data.Length;
            // Bytes 4 and 5 of the header hold the session id, and here they are always zero. SQL
            // Server sends the connection's SPID in them.
            var hdr = new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 };
            s.Write(hdr); s.Write(data, off, n); off += n;
        } while (off < data.Length);
        s.Flush();
        M.SetLength(0); Errors.Clear();
    }
}

// Reads request values (RPC parameters).
class TdsReader
{
    public byte[] B; public int P;
    public TdsReader(byte[] b, int p) { B = b; P = p; }
    public byte U8() => B[P++];
    public ushort U16() { var v = BitConverter.ToUInt16(B, P); P += 2; return v; }
    public int I32() { var v = BitConverter.ToInt32(B, P); P += 4; return v; }
    public long I64() { var v = BitConverter.ToInt64(B, P); P += 8; return v; }
    public byte[] Bytes(int n) { var r = new byte[n]; Array.Copy(B, P, r, 0, n); P += n; return r; }
    public string Str(int chars) { var s = Encoding.Unicode.GetString(B, P, chars * 2); P += chars * 2; return s; }

    public ColType TypeInfo()
    {
        var t = new ColType { Tds = U8() };
        switch (t.Tds)
        {
            case 0x30: t.Len = 1; break; case 0x32: t.Len = 1; break; case 0x34: t.Len = 2; break; case 0x38: t.Len = 4; break;
            case 0x3A: t.Len = 4; break; case 0x3B: t.Len = 4; break; case 0x3C: t.Len = 8; break; case 0x3D: t.Len = 8; break;
            case 0x3E: t.Len = 8; break; case 0x7A: t.Len = 4; break; case 0x7F: t.Len = 8; break; case 0x1F: break;
            case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: t.Len = U8(); break;
            case 0x6A: case 0x6C: t.Len = U8(); t.Prec = U8(); t.Scale = U8(); break;
            case 0x28: break;
            case 0x29: case 0x2A: case 0x2B: t.Scale = U8(); break;
            case 0xA5: case 0xAD: t.Len = U16(); t.Plp = t.Len == 0xFFFF; break;
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: t.Len = U16(); t.Plp = t.Len == 0xFFFF; P += 5; break;
            case 0x23: case 0x63: t.Len = I32(); P += 5; break;
            case 0x22: t.Len = I32(); break;
            case 0xF1: t.Plp = true; if (U8() != 0) { Str(U8()); Str(U8()); Str(U16()); } break;
            default: throw new NotSupportedException("TDS type 0x" + t.Tds.ToString("X2"));
        }
        return t;
    }

    byte[] Plp()
    {
        long total = I64(); if (total == -1) return null;
        var ms = new MemoryStream();
        while (true) { int n = I32(); if (n == 0) break; ms.Write(B, P, n); P += n; }
        return ms.ToArray();
    }

    public object Value(ColType t)
    {
        byte[] raw;
        bool chars = t.Tds is 0xE7 or 0xEF or 0x63, ansi = t.Tds is 0xA7 or 0xAF or 0x23;
        if (t.Plp) raw = Plp();
        else if (t.Tds is 0xA5 or 0xAD or 0xA7 or 0xAF or 0xE7 or 0xEF) { int n = U16(); raw = n == 0xFFFF ? null : Bytes(n); }
        else if (t.Tds is 0x23 or 0x63 or 0x22) { int n = I32(); raw = n == -1 ? null : Bytes(n); }
        else if (t.Tds is 0x30 or 0x32 or 0x34 or 0x38 or 0x3A or 0x3B or 0x3C or 0x3D or 0x3E or 0x7A or 0x7F) raw = Bytes(t.Len);
        else if (t.Tds == 0x1F) raw = null;
        else { int n = U8(); raw = n == 0 ? null : Bytes(n); }
        if (raw == null) return DBNull.Value;
        if (t.Tds == 0xF1 || chars) return Encoding.Unicode.GetString(raw);
        if (ansi) return Encoding.Latin1.GetString(raw);
        if (t.Tds is 0xA5 or 0xAD or 0x22) return raw;
        switch (t.Tds)
        {
            case 0x24: return new Guid(raw);
            case 0x30: case 0x34: case 0x38: case 0x7F: case 0x26:
                return raw.Length switch { 1 => (int)raw[0], 2 => (int)BitConverter.ToInt16(raw), 4 => BitConverter.ToInt32(raw), _ => (object)BitConverter.ToInt64(raw) };
            case 0x32: case 0x68: return raw[0] != 0;
            case 0x3B: case 0x3E: case 0x6D: return raw.Length == 4 ? BitConverter.ToSingle(raw) : BitConverter.ToDouble(raw);
            case 0x3C: case 0x7A: case 0x6E:
                return raw.Length == 4 ? BitConverter.ToInt32(raw) / 10000m : ((long)BitConverter.ToInt32(raw) << 32 | BitConverter.ToUInt32(raw, 4)) / 10000m;
            case 0x3A: case 0x3D: case 0x6F:
                if (raw.Length == 4) return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(raw)).AddMinutes(BitConverter.ToUInt16(raw, 2));
                return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(raw)).AddTicks((long)Math.Round(BitConverter.ToUInt32(raw, 4) * (TimeSpan.TicksPerSecond / 300.0)));
            case 0x6A: case 0x6C:
                {
                    var mag = new System.Numerics.BigInteger(raw.AsSpan(1), isUnsigned: true);
                    var d = decimal.Parse(mag.ToString()) / (decimal)Math.Pow(10, t.Scale);
                    return raw[0] == 1 ? d : -d;
                }
            case 0x28: return Date3(raw, 0);
            case 0x29: return new TimeSpan(Time(raw, raw.Length, t.Scale));
            case 0x2A: return Date3(raw, raw.Length - 3).AddTicks(Time(raw, raw.Length - 3, t.Scale));
            case 0x2B: return new DateTimeOffset(Date3(raw, raw.Length - 5).AddTicks(Time(raw, raw.Length - 5, t.Scale)), TimeSpan.Zero)
                           .ToOffset(TimeSpan.FromMinutes(BitConverter.ToInt16(raw, raw.Length - 2)));
        }
        throw new NotSupportedException("TDS value 0x" + t.Tds.ToString("X2"));
    }
    static DateTime Date3(byte[] r, int o) => new DateTime(1, 1, 1).AddDays(r[o] | r[o + 1] << 8 | r[o + 2] << 16);
    static long Time(byte[] r, int n, int scale)
    {
        long v = 0; for (int i = n - 1; i >= 0; i--) v = v << 8 | r[i];
        for (int i = scale; i < 7; i++) v *= 10;
        return v;
    }
}
