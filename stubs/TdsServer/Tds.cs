// Stands in for SQL Server (TDS) over MariaDB: TDS packet framing, a request reader and a token writer.
using System.Buffers.Binary;
using System.Text;

namespace TdsServer;

/// <summary>Sequential little-endian reader over one reassembled TDS request message.</summary>
sealed class Rd
{
    public readonly byte[] Buf;
    public int Pos;
    public Rd(byte[] buf, int pos = 0) { Buf = buf; Pos = pos; }
    public bool End => Pos >= Buf.Length;
    public byte U8() => Buf[Pos++];
    public byte Peek() => Buf[Pos];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(Buf.AsSpan(Pos)); Pos += 2; return v; }
    public uint U32() { var v = BinaryPrimitives.ReadUInt32LittleEndian(Buf.AsSpan(Pos)); Pos += 4; return v; }
    public ulong U64() { var v = BinaryPrimitives.ReadUInt64LittleEndian(Buf.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { var v = Buf.AsSpan(Pos, n).ToArray(); Pos += n; return v; }
    public string Utf16(int chars) { var s = Encoding.Unicode.GetString(Buf, Pos, chars * 2); Pos += chars * 2; return s; }
    public string BVarChar() => Utf16(U8());
    public string UsVarChar() => Utf16(U16());

    /// <summary>Skips ALL_HEADERS (TDS 7.2+) and returns the transaction descriptor it carries (0 if none).</summary>
    public ulong AllHeaders()
    {
        int start = Pos, total = (int)U32();
        ulong descriptor = 0;
        while (Pos < start + total)
        {
            int hstart = Pos, hlen = (int)U32();
            // Only the transaction descriptor header (type 2) is kept, and any other header, such
            // as a query notification request, is skipped here, while SQL Server acts on it.
            if (U16() == 2) descriptor = U64();
            Pos = hstart + hlen;
        }
        Pos = start + total;
        return descriptor;
    }
}

/// <summary>One client connection's byte stream: reads whole messages, writes response tokens in packets.</summary>
sealed class Wire
{
    public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    public const ushort More = 0x1, Error = 0x2, Count = 0x10, Attn = 0x20;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    public static ReadOnlySpan<byte> DefaultCollation => Collation;

    readonly Stream s;
    readonly MemoryStream m = new();
    byte packetId = 1;
    public int PacketSize = 4096;
    public ushort Spid;
    public Wire(Stream stream) { s = stream; }

    /// <summary>Reads packets up to END OF MESSAGE; returns null when the client has gone.</summary>
    public async Task<(byte Type, byte Status, byte[] Data)?> ReadMessageAsync()
    {
        var hdr = new byte[8];
        var body = new MemoryStream();
        byte type = 0, status = 0;
        for (bool first = true; ; first = false)
        {
            if (!await ReadExactAsync(hdr)) return null;
            int len = (hdr[2] << 8) | hdr[3];
            if (len < 8) return null;
            if (first) { type = hdr[0]; status = hdr[1]; }
            var part = new byte[len - 8];
            if (!await ReadExactAsync(part)) return null;
            body.Write(part);
            if ((hdr[1] & 1) != 0) return (type, status, body.ToArray());
        }
    }

    async Task<bool> ReadExactAsync(byte[] b)
    {
        for (int n = 0; n < b.Length;)
        {
            int r = await s.ReadAsync(b.AsMemory(n));
            if (r == 0) return false;
            n += r;
        }
        return true;
    }

    /// <summary>Sends full packets of what was written; with eom also the rest, ending the message.</summary>
    public async Task FlushAsync(bool eom)
    {
        byte[] data = m.GetBuffer();
        int len = (int)m.Length, off = 0, max = PacketSize - 8;
        while (len - off > max || eom)
        {
            int n = Math.Min(max, len - off);
            bool last = eom && off + n == len;
            var pkt = new byte[n + 8];
            pkt[0] = 0x04; pkt[1] = (byte)(last ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(pkt.AsSpan(2), (ushort)(n + 8));
            BinaryPrimitives.WriteUInt16BigEndian(pkt.AsSpan(4), Spid);
            pkt[6] = packetId++;
            Buffer.BlockCopy(data, off, pkt, 8, n);
            await s.WriteAsync(pkt);
            off += n;
            if (last) break;
        }
        var rest = data.AsSpan(off, len - off).ToArray();
        m.SetLength(0);
        m.Write(rest);
        if (eom) { packetId = 1; await s.FlushAsync(); }
    }

    public Task MaybeFlushAsync() => m.Length > PacketSize * 4 ? FlushAsync(false) : Task.CompletedTask;

    // ---- primitive writers ----
    public void U8(int v) => m.WriteByte((byte)v);
    public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); m.Write(b); }
    public void U32(uint v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(b, v); m.Write(b); }
    public void I32(int v) => U32((uint)v);
    public void I64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); m.Write(b); }
    public void Raw(ReadOnlySpan<byte> b) => m.Write(b);
    public void BVarChar(string v) { v ??= ""; if (v.Length > 255) v = v[..255]; U8(v.Length); Raw(Encoding.Unicode.GetBytes(v)); }
    public void UsVarChar(string v) { v ??= ""; U16(v.Length); Raw(Encoding.Unicode.GetBytes(v)); }

    // ---- tokens ----
    public void DoneToken(byte token, int status, int curCmd, long count)
    { U8(token); U16(status); U16(curCmd); I64(count); }

    /// <summary>ERROR (0xAA) or INFO (0xAB) token.</summary>
    public void Message(int number, byte cls, string msg, string proc = "", byte token = 0xAA)
    {
        msg ??= ""; if (msg.Length > 4000) msg = msg[..4000];
        const string server = "TdsServer";
        U8(token);
        U16(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + server.Length * 2 + 1 + proc.Length * 2 + 4);
        // The state byte is always 1, the server name always TdsServer and the line number always
        // 1 in this stub, whereas SQL Server reports its own server name and the batch line where
        // the message arose.
        I32(number); U8(1); U8(cls); UsVarChar(msg); BVarChar(server); BVarChar(proc); I32(1);
    }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        U8(0xE3); U16(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2);
        U8(type); BVarChar(newValue); BVarChar(oldValue);
    }

    public void EnvChangeBin(byte type, ReadOnlySpan<byte> newValue, ReadOnlySpan<byte> oldValue)
    {
        U8(0xE3); U16(1 + 1 + newValue.Length + 1 + oldValue.Length);
        U8(type); U8(newValue.Length); Raw(newValue); U8(oldValue.Length); Raw(oldValue);
    }

    public void LoginAck()
    {
        const string prog = "Microsoft SQL Server";
        U8(0xAD); U16(1 + 4 + 1 + prog.Length * 2 + 4);
        // The TDS and server version bytes are fixed here, whereas SQL Server answers with the TDS
        // version it negotiates from the client's login request and with its own build.
        U8(1); Raw(new byte[] { 0x74, 0x00, 0x00, 0x04 }); BVarChar(prog); Raw(new byte[] { 16, 0, 0x03, 0xE8 });
    }
}
