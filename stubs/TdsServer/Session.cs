// Stands in for SQL Server (TDS) over MariaDB: one client connection (PRELOGIN, LOGIN7, RPC, transactions).
using System.Data;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace TdsServer;

sealed class RpcParam
{
    public string Name;
    public byte Status;
    public TypeInfo Type;
    public object Value;
    public Tvp Tvp;
    public bool Output => (Status & 0x01) != 0;
}

sealed class RpcCall
{
    public string Name;
    public readonly List<RpcParam> Params = new();
}

sealed class Session
{
    const string DmlCounter = "(SELECT SUM(VARIABLE_VALUE) FROM information_schema.SESSION_STATUS WHERE VARIABLE_NAME IN " +
        "('COM_INSERT','COM_INSERT_SELECT','COM_UPDATE','COM_UPDATE_MULTI','COM_DELETE','COM_DELETE_MULTI','COM_REPLACE','COM_REPLACE_SELECT'))";
    static long txSeq;

    readonly TcpClient client;
    readonly Settings cfg;
    readonly Wire w;
    MySqlConnection db;
    ulong tx; // descriptor of the open MariaDB transaction, 0 if none

    public Session(TcpClient client, Settings cfg, ushort spid)
    {
        this.client = client;
        this.cfg = cfg;
        w = new Wire(client.GetStream()) { Spid = spid };
    }

    void Log(string s) { if (cfg.Verbose) Console.WriteLine($"[{w.Spid}] {s}"); }

    public async Task RunAsync()
    {
        try
        {
            while (await w.ReadMessageAsync() is { } msg)
                if (!await HandleAsync(msg.Type, msg.Status, msg.Data)) break;
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { Log("connection lost: " + e.Message); }
        catch (Exception e) { Console.Error.WriteLine($"[{w.Spid}] {e}"); }
        finally
        {
            if (db != null && tx != 0 && db.State == ConnectionState.Open)
                try { await ExecAsync("ROLLBACK"); } catch { /* connection is going anyway */ }
            db?.Dispose();
            client.Dispose();
        }
    }

    async Task<bool> HandleAsync(byte type, byte status, byte[] data)
    {
        if (db == null && type is not (0x12 or 0x10)) return false;
        // A reset here only rolls back an open transaction, and only for RESETCONNECTION (0x08),
        // then acknowledges it. SQL Server also resets session state, but user variables and other
        // MariaDB session state persist here.
        if ((status & 0x18) != 0) // RESETCONNECTION / RESETCONNECTIONSKIPTRAN
        {
            if ((status & 0x08) != 0 && tx != 0) { await ExecAsync("ROLLBACK"); tx = 0; }
            w.EnvChangeBin(18, default, default);
        }
        switch (type)
        {
            case 0x12: Prelogin(); break;
            case 0x10:
                bool ok = await LoginAsync(data);
                await w.FlushAsync(true);
                return ok;
            case 0x03: await RpcAsync(new Rd(data)); break;
            case 0x0E: await TransactionAsync(new Rd(data)); break;
            // Attention only gets a DONE with the attention bit. Each request has run to its end
            // before the next message is read, so there is nothing to cancel.
            case 0x06: w.DoneToken(Wire.Done, Wire.Attn, 0, 0); break;
            // Plain SQL batches (type 0x01) end up here with error 40000, so only procedure calls
            // reach MariaDB, whereas SQL Server runs batches.
            default:
                w.Message(40000, 16, $"TDS message type 0x{type:X2} is not supported by this SQL Server stand-in.");
                w.DoneToken(Wire.Done, Wire.Error, 0, 0);
                break;
        }
        await w.FlushAsync(true);
        return db == null || db.State == ConnectionState.Open;
    }

    // ---------------- PRELOGIN / LOGIN7 ----------------

    void Prelogin()
    {
        // VERSION @26 (6), ENCRYPTION @32 (1) = ENCRYPT_NOT_SUP, INSTOPT @33 (1), THREADID @34 (4), MARS @38 (1)
        w.Raw(new byte[] { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 4, 4, 0, 38, 0, 1, 0xFF });
        w.Raw(new byte[] { 16, 0, 0x03, 0xE8, 0, 0 });
        w.U8(2); w.U8(0); w.U32(0); w.U8(0);
    }

    async Task<bool> LoginAsync(byte[] d)
    {
        int U16(int p) => BitConverter.ToUInt16(d, p);
        string Str(int p) => Encoding.Unicode.GetString(d, U16(p), U16(p + 2) * 2);
        var pwd = d.AsSpan(U16(44), U16(46) * 2).ToArray();
        for (int i = 0; i < pwd.Length; i++) { int b = pwd[i] ^ 0xA5; pwd[i] = (byte)((b << 4 | b >> 4) & 0xFF); }
        string user = Str(40), database = Str(68), password = Encoding.Unicode.GetString(pwd);
        Log($"login user={user} db={database} app={Str(48)}");
        // Only the one configured SQL login passes. Integrated (SSPI) logins send no user name and
        // password here, so they fail with 18456.
        if (!string.Equals(user, cfg.User, StringComparison.OrdinalIgnoreCase) || password != cfg.Password)
        {
            w.Message(18456, 14, $"Login failed for user '{user}'.");
            w.DoneToken(Wire.Done, Wire.Error, 0, 0);
            return false;
        }
        try
        {
            db = new MySqlConnection(cfg.MariaDb);
            await db.OpenAsync();
        }
        catch (Exception e)
        {
            db = null;
            w.Message(4060, 16, $"Cannot open the MariaDB database behind this SQL Server stand-in: {e.Message}");
            w.DoneToken(Wire.Done, Wire.Error, 0, 0);
            return false;
        }
        int packetSize = Math.Clamp(BitConverter.ToInt32(d, 8), 512, 32767);
        // The requested database is only echoed back, and queries still run in the connection
        // string's MariaDB database. SQL Server would switch to that database or refuse the login.
        w.EnvChange(1, database.Length > 0 ? database : db.Database, "master");
        w.EnvChangeBin(7, Wire.DefaultCollation, default);
        w.EnvChange(2, "us_english", "");
        w.LoginAck();
        w.EnvChange(4, packetSize.ToString(), "4096");
        if ((d[27] & 0x10) != 0) { w.U8(0xAE); w.U8(0xFF); } // FEATUREEXTACK acknowledging no feature
        w.DoneToken(Wire.Done, 0, 0, 0);
        w.PacketSize = packetSize;
        return true;
    }

    // ---------------- transaction manager ----------------

    static string TmName(Rd r) => Encoding.Unicode.GetString(r.Bytes(r.U8()));

    async Task TransactionAsync(Rd r)
    {
        ulong descriptor = r.AllHeaders();
        int kind = r.U16();
        Log($"transaction request {kind} (descriptor {descriptor}, open {tx})");
        try
        {
            switch (kind)
            {
                case 5: // TM_BEGIN_XACT
                    { byte iso = r.U8(); TmName(r); await BeginAsync(iso); break; }
                case 7: // TM_COMMIT_XACT
                case 8: // TM_ROLLBACK_XACT
                    {
                        TmName(r);
                        await ExecAsync(kind == 7 ? "COMMIT" : "ROLLBACK");
                        var old = BitConverter.GetBytes(tx);
                        tx = 0;
                        w.EnvChangeBin((byte)(kind == 7 ? 9 : 10), default, old);
                        break;
                    }
                // Save points (request 9) and distributed-transaction requests end here with error
                // 8501. Only begin, commit and rollback are carried out.
                default:
                    throw new NotSupportedException($"Transaction manager request {kind} (distributed transactions) is not supported by this SQL Server stand-in.");
            }
            w.DoneToken(Wire.Done, 0, 0, 0);
        }
        catch (Exception e) when (e is MySqlException or NotSupportedException)
        {
            w.Message(e is MySqlException m ? m.Number : 8501, 16, e.Message);
            w.DoneToken(Wire.Done, Wire.Error, 0, 0);
        }
    }

    async Task BeginAsync(byte iso)
    {
        // Snapshot (5) runs as REPEATABLE READ, and 0 sends no SET, which keeps MariaDB's current
        // level.
        string level = iso switch { 1 => "READ UNCOMMITTED", 2 => "READ COMMITTED", 3 or 5 => "REPEATABLE READ", 4 => "SERIALIZABLE", _ => null };
        await ExecAsync((level != null ? $"SET TRANSACTION ISOLATION LEVEL {level}; " : "") + "START TRANSACTION");
        tx = (ulong)Interlocked.Increment(ref txSeq);
        w.EnvChangeBin(8, BitConverter.GetBytes(tx), default);
    }

    async Task ExecAsync(string sql)
    {
        await using var cmd = new MySqlCommand(sql, db);
        await cmd.ExecuteNonQueryAsync();
    }

    // ---------------- RPC ----------------

    async Task RpcAsync(Rd r)
    {
        r.AllHeaders();
        var calls = new List<RpcCall>();
        try
        {
            while (!r.End)
            {
                var call = new RpcCall();
                int len = r.U16();
                call.Name = r.Utf16(len);
                r.U16(); // option flags
                while (!r.End && r.Peek() is not (0xFF or 0xFE or 0x80))
                {
                    var p = new RpcParam { Name = r.BVarChar(), Status = r.U8() };
                    p.Type = TdsTypes.ReadTypeInfo(r);
                    if (p.Type.Type == 0xF3) p.Tvp = TdsTypes.ReadTvp(r); else p.Value = TdsTypes.ReadValue(r, p.Type);
                    call.Params.Add(p);
                }
                calls.Add(call);
                if (!r.End) r.U8(); // batch separator
            }
        }
        catch (NotSupportedException e)
        {
            w.Message(8016, 16, e.Message);
            w.DoneToken(Wire.DoneProc, Wire.Error, 0xE0, 0);
            return;
        }
        for (int i = 0; i < calls.Count; i++)
            await CallAsync(calls[i], i == calls.Count - 1);
    }

    /// <summary>Bare procedure name of "[dbo].[UspX]", "dbo.UspX" or "UspX".</summary>
    static string ProcName(string name)
    {
        // Only the last name part is kept, so any schema or database prefix is ignored and the
        // lookup runs in the current MariaDB database.
        var m = Regex.Match(name.Trim(), @"(?:\[(?<n>[^\]]+)\]|""(?<n>[^""]+)""|`(?<n>[^`]+)`|(?<n>[^.\[\]""`]+))\s*;?\s*$");
        return m.Success ? m.Groups["n"].Value.Trim() : name;
    }

    void Fail(Exception e, bool last)
    {
        int number = e is MySqlException m ? (m.SqlState == "45000" ? 50000 : m.Number) : 50000;
        w.Message(number, 16, e.Message);
        w.DoneToken(Wire.DoneProc, Wire.Error | (last ? 0 : Wire.More), 0xE0, 0);
    }

    async Task CallAsync(RpcCall call, bool last)
    {
        string proc = ProcName(call.Name);
        Log($"rpc {proc}({string.Join(", ", call.Params.Select(p => p.Name + (p.Output ? " out" : "") + "=" + (Show(p))))})");
        try
        {
            // The procedure's parameters, in order.
            var pars = new List<(string Name, string Mode)>();
            string routine = null;
            await using (var q = new MySqlCommand(
                "SELECT r.ROUTINE_NAME, p.PARAMETER_NAME, p.PARAMETER_MODE FROM information_schema.ROUTINES r " +
                "LEFT JOIN information_schema.PARAMETERS p ON p.SPECIFIC_SCHEMA = r.ROUTINE_SCHEMA AND p.SPECIFIC_NAME = r.ROUTINE_NAME " +
                "AND p.ROUTINE_TYPE = 'PROCEDURE' AND p.ORDINAL_POSITION > 0 " +
                "WHERE r.ROUTINE_SCHEMA = DATABASE() AND r.ROUTINE_TYPE = 'PROCEDURE' AND r.ROUTINE_NAME = @n ORDER BY p.ORDINAL_POSITION", db))
            {
                q.Parameters.AddWithValue("@n", proc);
                await using var rd = await q.ExecuteReaderAsync();
                while (await rd.ReadAsync())
                {
                    routine = rd.GetString(0);
                    if (!rd.IsDBNull(1)) pars.Add((rd.GetString(1), rd.GetString(2)));
                }
            }
            if (routine == null)
            {
                w.Message(2812, 16, $"Could not find stored procedure '{proc}'.", proc);
                w.DoneToken(Wire.DoneProc, Wire.Error | (last ? 0 : Wire.More), 0xE0, 0);
                return;
            }

            // Bind what the client sent by name (case-insensitive, without '@'); the rest is NULL.
            var args = new object[pars.Count];
            // Unsent parameters get NULL even when the procedure has no default. SQL Server fails
            // with error 201 in that case.
            var sentBy = new RpcParam[pars.Count];
            for (int i = 0; i < call.Params.Count; i++)
            {
                var p = call.Params[i];
                string n = p.Name.TrimStart('@');
                int k = n.Length == 0 ? i : pars.FindIndex(x => string.Equals(x.Name, n, StringComparison.OrdinalIgnoreCase));
                if (k < 0 || k >= pars.Count)
                {
                    w.Message(8145, 16, $"{p.Name} is not a parameter for procedure {proc}.", proc);
                    w.DoneToken(Wire.DoneProc, Wire.Error | (last ? 0 : Wire.More), 0xE0, 0);
                    return;
                }
                sentBy[k] = p;
                // A table-valued parameter reaches the MariaDB procedure as one JSON text argument
                // rather than as a table.
                args[k] = p.Tvp != null ? await TvpJsonAsync(p.Tvp, proc, pars[k].Name) : ToDb(p.Value);
            }

            // SET @tds_dml = <counter>, @tds_oK = <in value>; CALL proc(@pK | @tds_oK, ...)
            await using var cmd = new MySqlCommand { Connection = db };
            var sets = new StringBuilder("SET @tds_dml = " + DmlCounter);
            var callArgs = new List<string>();
            var outs = new List<int>();
            for (int k = 0; k < pars.Count; k++)
            {
                cmd.Parameters.AddWithValue("@p" + k, args[k] ?? DBNull.Value);
                if (pars[k].Mode == "IN") { callArgs.Add("@p" + k); continue; }
                sets.Append($", @tds_o{k} = @p{k}");
                callArgs.Add($"@tds_o{k}");
                outs.Add(k);
            }
            cmd.CommandText = $"{sets}; CALL `{routine}`({string.Join(", ", callArgs)})";
            await using (var rd = await cmd.ExecuteReaderAsync())
            {
                do { if (rd.FieldCount > 0) await WriteResultSetAsync(rd); } while (await rd.NextResultAsync());
            }

            // Affected rows (of the last DML statement; none if no DML ran) and OUT parameter values.
            var outValues = new Dictionary<int, object>();
            // Only one count is sent, that of the last DML statement, in the closing DONEPROC. SQL
            // Server reports a count per statement unless NOCOUNT is on.
            long count;
            await using (var q = new MySqlCommand($"SELECT ROW_COUNT(), {DmlCounter} - @tds_dml" + string.Concat(outs.Select(k => $", @tds_o{k}")), db))
            await using (var rd = await q.ExecuteReaderAsync())
            {
                await rd.ReadAsync();
                count = Convert.ToInt64(rd.GetValue(1)) > 0 ? Math.Max(rd.GetInt64(0), 0) : -1;
                for (int j = 0; j < outs.Count; j++) outValues[outs[j]] = rd.IsDBNull(2 + j) ? null : rd.GetValue(2 + j);
            }

            int ret = 0;
            // The return status comes from an OUT or INOUT parameter named ReturnValue, else it is
            // 0, since MariaDB procedures have no RETURN value.
            int retIndex = pars.FindIndex(x => x.Mode != "IN" && string.Equals(x.Name, "ReturnValue", StringComparison.OrdinalIgnoreCase));
            if (retIndex >= 0 && outValues.TryGetValue(retIndex, out var rv) && rv != null) ret = Convert.ToInt32(rv);
            w.U8(0x79); w.I32(ret); // RETURNSTATUS

            for (int i = 0; i < call.Params.Count; i++)
            {
                var p = call.Params[i];
                if (!p.Output) continue;
                int k = Array.IndexOf(sentBy, p);
                object v = outValues.TryGetValue(k, out var ov) ? ov : p.Value;
                if (v is byte[] bytes && p.Type.IsText) v = Encoding.UTF8.GetString(bytes);
                var col = new OutCol(p.Name, p.Type.IsText ? Sql.NVarChar : v == null ? Sql.NVarChar : TdsTypes.KindOf(v.GetType()), 38,
                    v is decimal dv ? (byte)((decimal.GetBits(dv)[3] >> 16) & 0xFF) : (byte)0);
                w.U8(0xAC); w.U16(i); w.BVarChar(p.Name); w.U8(1); w.U32(0); w.U16(1);
                TdsTypes.WriteTypeInfo(w, col);
                TdsTypes.WriteValue(w, col, v);
            }
            w.DoneToken(Wire.DoneProc, (last ? 0 : Wire.More) | (count >= 0 ? Wire.Count : 0), 0xE0, Math.Max(count, 0));
        }
        catch (Exception e) when (e is not (IOException or SocketException))
        {
            Log($"rpc {proc} failed: {e.Message}");
            Fail(e, last);
        }
    }

    static string Show(RpcParam p) => p.Tvp != null ? $"<{p.Tvp.Rows.Count} rows>"
        : p.Value == null ? "NULL" : TdsTypes.Text(p.Value) is var t && t.Length > 80 ? t[..80] + "..." : TdsTypes.Text(p.Value);

    static object ToDb(object v) => v switch
    {
        null => DBNull.Value,
        Guid g => g.ToString("D"),
        _ => v,
    };

    /// <summary>A TVP as a JSON array of row objects. Column names come from a MariaDB table that stands in for
    /// the table type: the type name if the client sent one, else tvp_&lt;Procedure&gt;_&lt;Parameter&gt; or tvp_&lt;Parameter&gt;
    /// (its columns in order); without one the keys are Column1, Column2, ...</summary>
    async Task<string> TvpJsonAsync(Tvp tvp, string proc, string param)
    {
        var candidates = new[] { tvp.TypeName, $"tvp_{proc}_{param}", $"tvp_{param}" }.Where(c => c.Length > 0).ToList();
        var found = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        await using (var q = new MySqlCommand("SELECT TABLE_NAME, COLUMN_NAME FROM information_schema.COLUMNS " +
            "WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME IN (@a, @b, @c) ORDER BY ORDINAL_POSITION", db))
        {
            for (int i = 0; i < 3; i++) q.Parameters.AddWithValue("@" + (char)('a' + i), i < candidates.Count ? candidates[i] : "");
            await using var rd = await q.ExecuteReaderAsync();
            while (await rd.ReadAsync())
            {
                if (!found.TryGetValue(rd.GetString(0), out var list)) found[rd.GetString(0)] = list = new List<string>();
                list.Add(rd.GetString(1));
            }
        }
        var names = candidates.Select(c => found.GetValueOrDefault(c)).FirstOrDefault(l => l != null) ?? new List<string>();
        var ms = new MemoryStream();
        using (var j = new Utf8JsonWriter(ms))
        {
            j.WriteStartArray();
            foreach (var row in tvp.Rows)
            {
                j.WriteStartObject();
                for (int i = 0; i < row.Length; i++)
                {
                    j.WritePropertyName(i < names.Count ? names[i] : $"Column{i + 1}");
                    switch (row[i])
                    {
                        case null: j.WriteNullValue(); break;
                        case bool b: j.WriteBooleanValue(b); break;
                        case int n: j.WriteNumberValue(n); break;
                        case long n: j.WriteNumberValue(n); break;
                        case double n: j.WriteNumberValue(n); break;
                        case decimal n: j.WriteNumberValue(n); break;
                        case byte[] b: j.WriteBase64StringValue(b); break;
                        case DateTime d: j.WriteStringValue(d.ToString("yyyy-MM-dd HH:mm:ss.ffffff")); break;
                        case TimeSpan t: j.WriteStringValue(t.ToString(@"hh\:mm\:ss\.ffffff")); break;
                        default: j.WriteStringValue(TdsTypes.Text(row[i])); break;
                    }
                }
                j.WriteEndObject();
            }
            j.WriteEndArray();
        }
        return Encoding.UTF8.GetString(ms.ToArray());
    }

    // ---------------- results ----------------

    async Task WriteResultSetAsync(MySqlDataReader rd)
    {
        var schema = rd.GetColumnSchema();
        var cols = schema.Select(c =>
        {
            var kind = c.DataTypeName == "BIT" && c.ColumnSize == 1 ? Sql.Bit : TdsTypes.KindOf(c.DataType ?? typeof(string));
            byte prec = (byte)Math.Clamp(c.NumericPrecision ?? 38, 1, 38);
            byte scale = (byte)Math.Clamp(c.NumericScale ?? 0, 0, prec);
            return new OutCol(c.ColumnName.Length > 128 ? c.ColumnName[..128] : c.ColumnName, kind, prec, scale);
        }).ToArray();
        w.U8(0x81); w.U16(cols.Length);
        foreach (var c in cols)
        {
            // Every column is declared nullable, whatever MariaDB allows, unlike SQL Server, which
            // sends each column's real nullability.
            w.U32(0); w.U16(0x0001); // nullable
            TdsTypes.WriteTypeInfo(w, c);
            w.BVarChar(c.Name);
        }
        var values = new object[cols.Length];
        long rows = 0;
        while (await rd.ReadAsync())
        {
            rd.GetValues(values);
            w.U8(0xD1);
            for (int i = 0; i < cols.Length; i++) TdsTypes.WriteValue(w, cols[i], values[i]);
            rows++;
            await w.MaybeFlushAsync();
        }
        w.DoneToken(Wire.DoneInProc, Wire.More | Wire.Count, 0xC1, rows);
    }
}
