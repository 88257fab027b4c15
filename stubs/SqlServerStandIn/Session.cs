// SQL Server stand-in: one client connection - pre-login, login, then SQL batches, RPCs and attentions run on its own MariaDB session.
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

namespace SqlServerStandIn;

sealed class Session(TcpClient client, string mariadb)
{
    Packets _io;
    MySqlConnection _db;

    public async Task Run()
    {
        try
        {
            client.NoDelay = true;
            _io = new Packets(client.GetStream());
            while (await _io.Read() is { } m)
            {
                switch (m.Type)
                {
                    case 0x12: await _io.Send(PreLogin()); break;
                    case 0x10: if (!await Login(m.Data)) return; break;
                    case 0x01: await Batch(m.Data); break;
                    case 0x03: await Rpc(m.Data); break;
                    case 0x06: var w = new Wr(); w.Done(0xFD, 0x20, 0); await _io.Send(w.Bytes()); break; // attention
                    default: await Respond(0xFD, "", _ => throw new SqlError(50000, $"TDS message type {m.Type} is not supported.")); break;
                }
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        finally
        {
            if (_db != null) await _db.DisposeAsync();
            client.Dispose();
        }
    }

    /// <summary>PRELOGIN reply: VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS off.</summary>
    static byte[] PreLogin()
    {
        byte[] data = [0x0F, 0x00, 0x07, 0xD0, 0, 0, /*enc*/ 2, /*instopt*/ 0, /*thread*/ 0, 0, 0, 0, /*mars*/ 0];
        (byte Token, int Len)[] opts = [(0, 6), (1, 1), (2, 1), (3, 4), (4, 1)];
        var o = new List<byte>();
        int off = opts.Length * 5 + 1;
        foreach (var (tok, len) in opts)
        {
            o.AddRange([tok, (byte)(off >> 8), (byte)off, 0, (byte)len]);
            off += len;
        }
        o.Add(0xFF);
        o.AddRange(data);
        return o.ToArray();
    }

    /// <summary>LOGIN7: opens the MariaDB session on the login's database; credentials are not checked.</summary>
    async Task<bool> Login(byte[] d)
    {
        int size = BitConverter.ToInt32(d, 8);
        size = size is >= 512 and <= 32767 ? size : 4096;
        string database = Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, 68), BitConverter.ToUInt16(d, 70) * 2);
        var w = new Wr();
        try
        {
            var cs = new MySqlConnectionStringBuilder(mariadb) { Database = database, AllowUserVariables = true, Pooling = false };
            _db = new MySqlConnection(cs.ConnectionString);
            await _db.OpenAsync();
        }
        catch (Exception e)
        {
            w.Error(4060, 11, $"Cannot open database \"{database}\" requested by the login. The login failed. {e.Message}", "");
            w.Done(0xFD, 2, 0);
            await _io.Send(w.Bytes());
            return false;
        }
        w.Tok(0xE3, x => { x.B(1); x.BVar(database); x.BVar("master"); });
        w.Tok(0xE3, x => { x.B(7); x.B(5); x.Write(Wr.Collation); x.B(0); });
        w.Tok(0xAD, x => { x.B(1); x.Write([0x74, 0, 0, 4]); x.BVar("SQL Server stand-in"); x.Write([15, 0, 0x07, 0xD0]); });
        w.Tok(0xE3, x => { x.B(4); x.BVar(size.ToString()); x.BVar("4096"); });
        w.Done(0xFD, 0, 0);
        await _io.Send(w.Bytes());
        _io.Size = size;
        return true;
    }

    /// <summary>SQL_BATCH: the text runs on MariaDB as it is.</summary>
    Task Batch(byte[] d)
    {
        var r = new Rd(d, BitConverter.ToInt32(d, 0)); // skip ALL_HEADERS
        string sql = r.Uni((d.Length - r.P) / 2);
        return Respond(0xFD, "", async w =>
        {
            await using var cmd = new MySqlCommand(sql, _db);
            return await Results.Write(cmd, w, 0xFD);
        });
    }

    /// <summary>RPC: a MariaDB procedure (result sets, return status 0) or function (its value is the return status).</summary>
    async Task Rpc(byte[] d)
    {
        var r = new Rd(d, BitConverter.ToInt32(d, 0)); // skip ALL_HEADERS
        int nameLen = r.U16();
        string name = nameLen == 0xFFFF ? null : r.Uni(nameLen);
        int procId = nameLen == 0xFFFF ? r.U16() : 0;
        r.U16(); // option flags
        var ps = new List<(string Name, int Status, object Value)>();
        Exception bad = null;
        try
        {
            while (r.More)
            {
                string n = r.BVar();
                int status = r.U8();
                ps.Add((n, status, Params.ReadValue(r, Params.ReadType(r))));
            }
        }
        catch (Exception e) { bad = e; }
        string proc = name?.Replace("[", "").Replace("]", "") ?? $"procedure id {procId}";

        await Respond(0xFE, proc, async w =>
        {
            if (bad != null) throw bad;
            long affected;
            int ret = 0;
            if (name == null) throw new SqlError(2812, $"Could not find stored procedure '{proc}'.");
            var (type, routine, names) = await Routine(proc);
            var args = Enumerable.Repeat<object>(DBNull.Value, names.Count).ToArray();
            for (int i = 0; i < ps.Count; i++)
            {
                var p = ps[i];
                int ix = p.Name == "" ? i : names.FindIndex(x => string.Equals(x, p.Name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
                if (ix >= 0 && ix < names.Count) args[ix] = p.Value ?? DBNull.Value;
                else if ((p.Status & 1) == 0) // an output parameter the routine lacks is skipped
                    throw new SqlError(8145, $"{p.Name} is not a parameter for procedure {proc}.");
            }
            bool function = type == "FUNCTION";
            var sql = $"{(function ? "SELECT" : "CALL")} `{routine.Replace("`", "``")}`({string.Join(",", args.Select((_, i) => "@p" + i))})";
            await using var cmd = new MySqlCommand(sql, _db);
            for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
            if (function)
            {
                var v = await cmd.ExecuteScalarAsync();
                ret = v is null or DBNull ? 0 : Convert.ToInt32(v);
                affected = -1;
            }
            else affected = await Results.Write(cmd, w, 0xFF);
            w.B(0x79); w.Write(ret); // RETURNSTATUS
            return affected;
        });
    }

    /// <summary>Finds the routine in the current database and its parameter names in order.</summary>
    async Task<(string Type, string Name, List<string> Params)> Routine(string name)
    {
        const string sql = "SELECT ROUTINE_TYPE, ROUTINE_NAME FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = DATABASE() AND ROUTINE_NAME = @n ORDER BY ROUTINE_TYPE DESC LIMIT 1";
        await using var cmd = new MySqlCommand(sql, _db);
        cmd.Parameters.AddWithValue("@n", name);
        string type = null, routine = null;
        await using (var rd = await cmd.ExecuteReaderAsync())
            if (await rd.ReadAsync()) (type, routine) = (rd.GetString(0), rd.GetString(1));
        if (type == null) throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
        cmd.CommandText = "SELECT PARAMETER_NAME FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @n AND ROUTINE_TYPE = @t AND ORDINAL_POSITION > 0 ORDER BY ORDINAL_POSITION";
        cmd.Parameters.AddWithValue("@t", type);
        var names = new List<string>();
        await using (var rd = await cmd.ExecuteReaderAsync())
            while (await rd.ReadAsync()) names.Add(rd.GetString(0));
        return (type, routine, names);
    }

    /// <summary>Builds a reply: the body's tokens then a final done token, or an ERROR token and a done token with the error flag.</summary>
    async Task Respond(byte done, string proc, Func<Wr, Task<long>> body)
    {
        var w = new Wr();
        try
        {
            long affected = await body(w);
            w.Done(done, affected >= 0 ? 0x10 : 0, Math.Max(affected, 0));
        }
        catch (Exception e) when (e is not IOException)
        {
            w = new Wr();
            w.Error(e is MySqlException me ? me.Number : e is SqlError se ? se.Number : 50000, 16, e.Message, proc);
            w.Done(done, 2, 0);
        }
        await _io.Send(w.Bytes());
    }
}
