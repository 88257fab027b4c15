// SQL Server stand-in: TDS wire helpers - packet framing, a reader for request bytes and a writer for response tokens.
using System.Buffers.Binary;
using System.Text;

namespace SqlServerStandIn;

/// <summary>A SQL error to send back as an ERROR token with this number.</summary>
sealed class SqlError(int number, string message) : Exception(message)
{
    public int Number { get; } = number;
}

/// <summary>Reads whole TDS messages (packets up to the EOM bit) and sends messages split into packets.</summary>
sealed class Packets(Stream stream)
{
    public int Size = 4096; // negotiated packet size, header included
    byte _id;

    public async Task<(byte Type, byte[] Data)?> Read()
    {
        var body = new MemoryStream();
        var h = new byte[8];
        do
        {
            if (!await Fill(h)) return null;
            var data = new byte[BinaryPrimitives.ReadUInt16BigEndian(h.AsSpan(2)) - 8];
            if (!await Fill(data)) return null;
            body.Write(data);
        } while ((h[1] & 1) == 0); // status bit 0x01 = end of message; 0x08/0x10 (reset connection) are ignored
        return (h[0], body.ToArray());
    }

    async Task<bool> Fill(byte[] b)
    {
        try { await stream.ReadExactlyAsync(b); return true; }
        catch (EndOfStreamException) { return false; }
    }

    public async Task Send(byte[] data, byte type = 4)
    {
        var o = new MemoryStream();
        int max = Size - 8, off = 0;
        do
        {
            int n = Math.Min(max, data.Length - off);
            bool last = off + n >= data.Length;
            o.Write([type, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, ++_id, 0]);
            o.Write(data, off, n);
            off += n;
        } while (off < data.Length);
        await stream.WriteAsync(o.GetBuffer().AsMemory(0, (int)o.Length));
        await stream.FlushAsync();
    }
}

/// <summary>Little-endian reader over one request message.</summary>
sealed class Rd(byte[] b, int p = 0)
{
    public int P = p;
    public bool More => P < b.Length;
    public byte U8() => b[P++];
    public ushort U16() { P += 2; return BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(P - 2)); }
    public int I32() { P += 4; return BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(P - 4)); }
    public long I64() { P += 8; return BinaryPrimitives.ReadInt64LittleEndian(b.AsSpan(P - 8)); }
    public byte[] Take(int n) { P += n; return b.AsSpan(P - n, n).ToArray(); }
    public string Uni(int chars) => Encoding.Unicode.GetString(Take(chars * 2));
    public string BVar() => Uni(U8());
}

/// <summary>Builds a response token stream.</summary>
sealed class Wr() : BinaryWriter(new MemoryStream())
{
    public const string Server = "standin";
    // LCID 0x0409, flags 0xD0 (case/kana/width insensitive), sort id 52: SQL_Latin1_General_CP1_CI_AS
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];

    public void B(int v) => Write((byte)v);
    public void S(int v) => Write((ushort)v);
    public void BVar(string s) { s = s.Length > 255 ? s[..255] : s; B(s.Length); Write(Encoding.Unicode.GetBytes(s)); }
    public void UsVar(string s) { s = s.Length > 4000 ? s[..4000] : s; S(s.Length); Write(Encoding.Unicode.GetBytes(s)); }
    public byte[] Bytes() { Flush(); return ((MemoryStream)BaseStream).ToArray(); }

    /// <summary>A token with a USHORT length prefix.</summary>
    public void Tok(byte token, Action<Wr> body)
    {
        var w = new Wr();
        body(w);
        var b = w.Bytes();
        B(token); S(b.Length); Write(b);
    }

    /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF); status 1 more, 2 error, 0x10 count, 0x20 attention.</summary>
    public void Done(byte token, int status, long count) { B(token); S(status); S(0); Write(count); }

    public void Error(int number, int cls, string message, string proc) => Tok(0xAA, w =>
    {
        w.Write(number); w.B(1); w.B(cls); w.UsVar(message); w.BVar(Server); w.BVar(proc ?? ""); w.Write(1);
    });
}
