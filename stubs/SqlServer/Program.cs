// Stand-in for SQL Server, so that FunctionClass's plain SqlClient code runs unchanged on machines with
// no SQL Server. It listens on localhost and speaks the part of TDS that Mono's System.Data.SqlClient
// uses (pre-login, login, SQL batches, sp_executesql calls with nvarchar and int parameters), and runs
// each statement on one SQLite file, after rewriting outside string literals the T-SQL forms that
// SQLite lacks. Text columns compare without regard to case, as SQL Server's default collation does.
// Usage: SqlServer DATABASE_FILE [--port N] [SQL_FILE ...]; the SQL files run when the file is created.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

static class Program
{
    /// <summary>
    /// Every client connection shares this one SQLite connection instead of getting its own session
    /// as on SQL Server, so one client's transaction spans all clients, and SCOPE_IDENTITY() may
    /// report another client's insert.
    /// </summary>
    static SqliteConnection db;
    static readonly object dbLock = new object();
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    static int Main(string[] args)
    {
        int port = 1433;
        var sqlFiles = new List<string>();
        for (int i = 1; i < args.Length; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[++i]);
            else sqlFiles.Add(args[i]);
        }
        bool create = !File.Exists(args[0]);
        db = new SqliteConnection("Data Source=" + args[0]);
        db.Open();
        if (create)
        {
            foreach (string file in sqlFiles)
            {
                string error = Run(File.ReadAllText(file), new List<(string, object)>(), new BinaryWriter(Stream.Null));
                if (error != null)
                {
                    Console.Error.WriteLine(file + ": " + error);
                    db.Close();
                    SqliteConnection.ClearAllPools();
                    File.Delete(args[0]);
                    return 1;
                }
            }
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in on localhost:" + port + ", database " + args[0]);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
            try
            {
                while (true)
                {
                    var (type, body) = ReadMessage(stream);
                    if (body == null) return;
                    var reply = new MemoryStream();
                    var w = new BinaryWriter(reply);
                    if (type == 0x12) PreLogin(w);
                    else if (type == 0x10) Login(w);
                    else if (type == 0x01) Run(Encoding.Unicode.GetString(body, BitConverter.ToInt32(body, 0), body.Length - BitConverter.ToInt32(body, 0)), new List<(string, object)>(), w);
                    else if (type == 0x03) Rpc(body, w);
                    else if (type == 0x06) Done(w, 0x20, 0, 0);
                    else Error(w, "TDS message type " + type + " is not supported");
                    Send(stream, reply.ToArray());
                }
            }
            catch (IOException) { }
        }
    }

    static (int, byte[]) ReadMessage(Stream stream)
    {
        var body = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            if (!ReadExactly(stream, header)) return (0, null);
            var data = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadExactly(stream, data)) return (0, null);
            body.Write(data);
            if ((header[1] & 0x01) != 0) return (header[0], body.ToArray());
        }
    }

    static bool ReadExactly(Stream stream, byte[] buffer)
    {
        try { stream.ReadExactly(buffer); return true; }
        catch (EndOfStreamException) { return false; }
    }

    static void Send(Stream stream, byte[] message)
    {
        int packetId = 1;
        for (int offset = 0; offset < message.Length || offset == 0; offset += 4088)
        {
            int count = Math.Min(4088, message.Length - offset);
            bool last = offset + count >= message.Length;
            int length = count + 8;
            stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)(length >> 8), (byte)length, 0, 0, (byte)packetId++, 0 });
            stream.Write(message, offset, count);
            if (last) break;
        }
    }

    static void PreLogin(BinaryWriter w)
    {
        // Options VERSION, ENCRYPTION (2: not supported), INSTOPT, THREADID, MARS: token, offset, length.
        byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            w.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
            offset += options[i].Length;
        }
        w.Write((byte)0xFF);
        foreach (byte[] option in options) w.Write(option);
    }

    /// <summary>
    /// Any login is accepted: the user name, password and database in the login packet go unread,
    /// where SQL Server checks them.
    /// </summary>
    static void Login(BinaryWriter w)
    {
        EnvChange(w, 1, BVarchar("NorteVex"), BVarchar("master"));
        EnvChange(w, 7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });
        EnvChange(w, 4, BVarchar("4096"), BVarchar("4096"));
        byte[] ack = new byte[] { 1, 0x74, 0, 0, 0x04 }.Concat(BVarchar("Microsoft SQL Server")).Concat(new byte[] { 15, 0, 0x07, 0xD0 }).ToArray();
        w.Write((byte)0xAD);
        w.Write((ushort)ack.Length);
        w.Write(ack);
        Done(w, 0, 0, 0);
    }

    static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(1 + newValue.Length + oldValue.Length));
        w.Write(type);
        w.Write(newValue);
        w.Write(oldValue);
    }

    static byte[] BVarchar(string text)
    {
        return new[] { (byte)text.Length }.Concat(Encoding.Unicode.GetBytes(text)).ToArray();
    }

    static void Done(BinaryWriter w, ushort status, ushort command, long rowCount)
    {
        w.Write((byte)0xFD);
        w.Write(status);
        w.Write(command);
        w.Write(rowCount);
    }

    static void Error(BinaryWriter w, string message)
    {
        byte[] text = Encoding.Unicode.GetBytes(message);
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + 1 + 4));
        w.Write(50000);
        w.Write((byte)1);
        w.Write((byte)16);
        w.Write((ushort)message.Length);
        w.Write(text);
        w.Write((byte)0);
        w.Write((byte)0);
        w.Write(1);
        Done(w, 0x02, 0, 0);
    }

    // sp_executesql: the statement, its declarations, then each named value.
    static void Rpc(byte[] body, BinaryWriter w)
    {
        // The procedure name or ID and the option flags are skipped unread, so any RPC runs as
        // sp_executesql would; SQL Server calls the one named.
        int p = BitConverter.ToInt32(body, 0);
        int nameLength = BitConverter.ToUInt16(body, p);
        p += 2 + (nameLength == 0xFFFF ? 2 : nameLength * 2) + 2;
        var parameters = new List<(string, object)>();
        while (p < body.Length)
        {
            int length = body[p++];
            string name = Encoding.Unicode.GetString(body, p, length * 2);
            p += length * 2 + 1;
            parameters.Add((name, ReadValue(body, ref p)));
        }
        Run((string)parameters[0].Item2, parameters.Skip(2).ToList(), w);
    }

    static object ReadValue(byte[] b, ref int p)
    {
        // Only intn and nvarchar parameters are read; any other type throws here, where SQL Server
        // accepts it.
        byte type = b[p++];
        if (type == 0x26)
        {
            int length = b[p + 1];
            p += 2 + length;
            if (length == 0) return null;
            return length == 8 ? BitConverter.ToInt64(b, p - 8) : length == 4 ? BitConverter.ToInt32(b, p - 4) : length == 2 ? BitConverter.ToInt16(b, p - 2) : b[p - 1];
        }
        if (type != 0xE7) throw new NotSupportedException("parameter type " + type);
        int maxLength = BitConverter.ToUInt16(b, p);
        p += 2 + Collation.Length;
        if (maxLength != 0xFFFF)
        {
            int length = BitConverter.ToUInt16(b, p);
            p += 2;
            if (length == 0xFFFF) return null;
            p += length;
            return Encoding.Unicode.GetString(b, p - length, length);
        }
        ulong total = BitConverter.ToUInt64(b, p);
        p += 8;
        if (total == ulong.MaxValue) return null;
        var text = new MemoryStream();
        for (int chunk; (chunk = BitConverter.ToInt32(b, p)) != 0; p += chunk) text.Write(b, p += 4, chunk);
        p += 4;
        return Encoding.Unicode.GetString(text.ToArray());
    }

    // Runs each statement of a batch and writes its results; returns the error text, if any.
    static string Run(string sql, List<(string, object)> parameters, BinaryWriter w)
    {
        List<string> statements = Rewrite(sql);
        lock (dbLock)
        {
            for (int i = 0; i < statements.Count; i++)
            {
                ushort more = (ushort)(i < statements.Count - 1 ? 0x01 : 0x00);
                try
                {
                    using SqliteCommand command = db.CreateCommand();
                    command.CommandText = statements[i];
                    foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value ?? DBNull.Value);
                    using SqliteDataReader reader = command.ExecuteReader();
                    string verb = statements[i].TrimStart().Split(' ', '(', '\r', '\n', '\t')[0].ToUpperInvariant();
                    ushort code = verb switch { "INSERT" => 0xC3, "UPDATE" => 0xC5, "DELETE" => 0xC4, _ => 0 };
                    if (reader.FieldCount > 0) Done(w, (ushort)(0x10 | more), 0xC1, WriteResult(reader, w));
                    else if (code != 0) Done(w, (ushort)(0x10 | more), code, reader.RecordsAffected);
                    else Done(w, more, 0, 0);
                }
                catch (SqliteException ex)
                {
                    // The first failing statement ends the batch, whereas SQL Server goes on after
                    // many statement-level errors.
                    Error(w, ex.Message);
                    return ex.Message;
                }
            }
        }
        return null;
    }

    // Column kinds: 'b' bit, 'i' int (8 bytes when a value needs it), 'f' float, 't' nvarchar(max).
    static int WriteResult(SqliteDataReader reader, BinaryWriter w)
    {
        // Types come from the first row's SQLite values and same-named declared columns, not from
        // SQL Server types: dates arrive as nvarchar text, decimals as float and blobs as hex
        // text, and every column is marked nullable.
        var rows = new List<object[]>();
        var types = Enumerable.Repeat("TEXT", reader.FieldCount).ToArray();
        while (reader.Read())
        {
            if (rows.Count == 0) for (int c = 0; c < types.Length; c++) types[c] = reader.GetDataTypeName(c);
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
        }
        w.Write((byte)0x81);
        w.Write((ushort)reader.FieldCount);
        var kinds = new char[reader.FieldCount];
        var wide = new bool[reader.FieldCount];
        for (int c = 0; c < reader.FieldCount; c++)
        {
            string name = reader.GetName(c);
            kinds[c] = ColumnKind(types[c], name, rows.Select(r => r[c]).Where(v => v is not DBNull).ToList());
            wide[c] = rows.Any(r => r[c] is long v && (v > int.MaxValue || v < int.MinValue));
            w.Write(0);
            w.Write((ushort)0x0001);
            if (kinds[c] == 'i') w.Write(new byte[] { 0x26, (byte)(wide[c] ? 8 : 4) });
            else if (kinds[c] == 'b') w.Write(new byte[] { 0x68, 1 });
            else if (kinds[c] == 'f') w.Write(new byte[] { 0x6D, 8 });
            else { w.Write(new byte[] { 0xE7, 0xFF, 0xFF }); w.Write(Collation); }
            if (name.Length > 128) name = name.Substring(0, 128);
            w.Write(BVarchar(name));
        }
        foreach (object[] row in rows)
        {
            w.Write((byte)0xD1);
            for (int c = 0; c < row.Length; c++)
            {
                object value = row[c];
                if (kinds[c] != 't' && value is DBNull) w.Write((byte)0);
                else if (kinds[c] == 'i' && wide[c]) { w.Write((byte)8); w.Write((long)value); }
                else if (kinds[c] == 'i') { w.Write((byte)4); w.Write((int)(long)value); }
                else if (kinds[c] == 'b') { w.Write((byte)1); w.Write((byte)((long)value != 0 ? 1 : 0)); }
                else if (kinds[c] == 'f') { w.Write((byte)8); w.Write(Convert.ToDouble(value)); }
                else if (value is DBNull) w.Write(ulong.MaxValue);
                else
                {
                    byte[] text = Encoding.Unicode.GetBytes(value is byte[] bytes ? Convert.ToHexString(bytes) : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                    w.Write((ulong)text.Length);
                    if (text.Length > 0) { w.Write(text.Length); w.Write(text); }
                    w.Write(0);
                }
            }
        }
        return rows.Count;
    }

    static char ColumnKind(string type, string name, List<object> values)
    {
        // An expression has no declared type; SQL Server types ISNULL(column, ..) as that column, so
        // an expression named after a column takes the column's type.
        if (type is "INTEGER" or "REAL" or "TEXT" or "BLOB") type = DeclaredType(name) ?? type;
        type = type.ToLowerInvariant();
        char kind = type.Contains("bit") ? 'b' : type.Contains("int") ? 'i' : Regex.IsMatch(type, "real|float|double|decimal|numeric|money") ? 'f' : 't';
        if (kind == 'b' && values.Any(v => v is not long l || l > 1 || l < 0)) kind = 'i';
        if (kind == 'i' && values.Any(v => v is not long)) kind = 'f';
        if (kind == 'f' && values.Any(v => v is not long and not double)) kind = 't';
        return kind;
    }

    /// <summary>
    /// A column of that name in any table counts, compared without regard to case, so tables that
    /// share a column name with different types can give another table's type.
    /// </summary>
    static string DeclaredType(string column)
    {
        using SqliteCommand command = db.CreateCommand();
        command.CommandText = "SELECT p.type FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table' AND p.name = $name COLLATE NOCASE";
        command.Parameters.AddWithValue("$name", column);
        return command.ExecuteScalar() as string;
    }

    // Splits a batch into statements and rewrites, outside string literals and [names], what SQLite lacks.
    static List<string> Rewrite(string sql)
    {
        // Statements are split only at ';' outside literals and brackets, whereas SQL Server also
        // takes statements that follow one another with no ';'.
        var parts = Regex.Matches(sql, @"'(?:[^']|'')*'?|\[[^\]]*\]?|[^'\[]+").Select(m => m.Value).ToList();
        var statements = new List<string>();
        var current = new StringBuilder();
        for (int i = 0; i < parts.Count; i++)
        {
            string part = parts[i];
            bool literalBefore = i > 0 && parts[i - 1][0] == '\'';
            bool literalAfter = i + 1 < parts.Count && parts[i + 1][0] == '\'';
            if (part[0] != '\'' && part[0] != '[')
            {
                if (literalAfter) part = Regex.Replace(part, @"(^|\W)N$", "$1");
                // '+' becomes '||' only beside a string literal; between two text columns or
                // parameters it stays SQLite addition, unlike SQL Server's concatenation.
                if (literalBefore) part = Regex.Replace(part, @"^\s*\+", " ||");
                if (literalAfter) part = Regex.Replace(part, @"\+\s*$", "|| ");
                part = Regex.Replace(part, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
                part = Regex.Replace(part, @"\bGETDATE\s*\(\s*\)", "datetime('now','localtime')", RegexOptions.IgnoreCase);
                part = Regex.Replace(part, @"\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", RegexOptions.IgnoreCase);
                // IDENTITY's seed and increment are dropped, and SQLite gives each new row one
                // more than the largest rowid it has used.
                part = Regex.Replace(part, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "integer primary key autoincrement", RegexOptions.IgnoreCase);
                // The length is dropped and SQLite enforces none, so overlong text is stored
                // whole, where SQL Server refuses it.
                part = Regex.Replace(part, @"\b(n?varchar|n?char|n?text)\b(\s*\(\s*(\d+|max)\s*\))?", "$1 COLLATE NOCASE", RegexOptions.IgnoreCase);
                part = Regex.Replace(part, @"\bINFORMATION_SCHEMA\.TABLES\b", "(SELECT name TABLE_NAME FROM sqlite_master WHERE type = 'table')", RegexOptions.IgnoreCase);
                string[] pieces = part.Split(';');
                for (int k = 0; k < pieces.Length - 1; k++)
                {
                    statements.Add(current.Append(pieces[k]).ToString());
                    current.Clear();
                }
                part = pieces[^1];
            }
            current.Append(part);
        }
        statements.Add(current.ToString());
        return statements.Where(s => s.Trim().Length > 0).ToList();
    }
}
