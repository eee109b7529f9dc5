// Stand-in for the customer's GPSService web service and the registration service, as the app speaks
// to them: form POSTs, the payload between ";;;" markers, Get* payloads encrypted with the app's
// AES-256-ECB encoding. Data lives in SQLite, made from schema.sql on first start.
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.Data.Sqlite;

namespace GPSService;

public static class Service
{
    const string Key = "REPLACE_WITH_32_CHAR_SECRET_KEY!";

    public static void Main(string[] args)
    {
        Create(args).Run();
    }

    /// <summary>Builds the service; the database is the "db" setting (--db PATH).</summary>
    public static WebApplication Create(string[] args)
    {
        WebApplication app = WebApplication.CreateBuilder(args).Build();
        string db = app.Configuration["db"] ?? Path.Combine(AppContext.BaseDirectory, "gpsservice.db");
        if (!File.Exists(db))
        {
            using SqliteConnection c = Open(db);
            new SqliteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")), c).ExecuteNonQuery();
        }
        app.MapPost("/GPSService/Service1.asmx/{function}", async (string function, HttpRequest request) =>
            Reply(Call(db, function.Replace("IncludeProject", ""), await request.ReadFormAsync())));
        app.MapPost("/RegistrationService/Customer.asmx/GetTabletSetupEx", async (HttpRequest request) =>
        {
            using SqliteConnection c = Open(db);
            string[][] rows = Query(c, "select IPADDRESS, PROJECT, TIMEOUT, METHOD, NAME, COLOUR, IMAGE from customers where ID=@p0",
                (await request.ReadFormAsync())["ID"].ToString());
            return Reply(rows.Length == 0 ? "" : string.Join(":::", rows[0]));
        });
        return app;
    }

    static IResult Reply(string payload)
    {
        return payload == null ? Results.NotFound() : Results.Text(";;;" + payload + ";;;", "text/xml");
    }

    static string Call(string db, string function, IFormCollection form)
    {
        using SqliteConnection c = Open(db);
        switch (function)
        {
            case "GetVersion":
                return Encrypt(";;;" + typeof(Service).Assembly.GetName().Version + ";;;");
            case "W8NFCUsersByName":
                return Encrypt(Users(c, Decrypt(form["szName"])));
            case "GetSQLData":
                return Encrypt(Rows(Query(c, Decrypt(form["szSQL"]))));
            case "GetAreas":
                return Encrypt(Rows(Query(c, "select AREASDESCRIPTION from template_1004 order by AREASDESCRIPTION")));
            case "AddMaintenanceEx":
                return Add(c, "template_60132", form["szSQL"]);
            case "AddAuthorisation":
                return Add(c, "template_60133", form["szSQL"]);
            case "AddJobSheet":
                return Add(c, "template_60136", form["szSQL"]);
            case "AddMaintenanceSigning":
                return Add(c, "template_60137", form["szSQL"]);
        }
        return null;
    }

    static SqliteConnection Open(string db)
    {
        SqliteConnection c = new SqliteConnection("Data Source=" + db);
        c.Open();
        return c;
    }

    /// <summary>Runs SQL with its values as parameters @p0, @p1, ...; NULL reads as "".</summary>
    static string[][] Query(SqliteConnection c, string sql, params string[] values)
    {
        SqliteCommand cmd = new SqliteCommand(sql, c);
        for (int i = 0; i < values.Length; i++)
            cmd.Parameters.AddWithValue("@p" + i, values[i]);
        List<string[]> rows = new List<string[]>();
        using SqliteDataReader r = cmd.ExecuteReader();
        while (r.Read())
            rows.Add(Enumerable.Range(0, r.FieldCount).Select(i => r.IsDBNull(i) ? "" : Convert.ToString(r.GetValue(i))).ToArray());
        return rows.ToArray();
    }

    static string Rows(string[][] rows)
    {
        return string.Concat(rows.Select(row => string.Join(":::", row) + ";;;"));
    }

    /// <summary>The users as login.GetData reads them, with the permission sets that they name.</summary>
    static string Users(SqliteConnection c, string name)
    {
        string[][] users = name == "AllUsers"
            ? Query(c, "select NAME, PASSWORD, ID, DID, SETID, ONLINE from users order by NAME")
            : Query(c, "select NAME, PASSWORD, ID, DID, SETID, ONLINE from users where lower(NAME)=lower(@p0)", name);
        XElement root = new XElement("USERS", users.Select(u => new XElement("USER",
            new XAttribute("NAME", u[0]), new XAttribute("PASSWORD", u[1]), new XAttribute("ID", u[2]),
            new XAttribute("DID", u[3]), new XAttribute("SETID", u[4]), new XAttribute("Online", u[5]))));
        foreach (string set in users.SelectMany(u => u[4].Split(',')).Distinct())
        {
            XElement setElement = new XElement("SET", new XAttribute("ID", set));
            foreach (IGrouping<string, string[]> section in Query(c, "select SECTION, NAME, VALUE, ID from permissions where SETID=@p0", set).GroupBy(p => p[0]))
                setElement.Add(new XElement(section.Key, section.Select(p => new XElement("PERMISSION",
                    new XAttribute("NAME", p[1]), new XAttribute("VALUE", p[2]), new XAttribute("ID", p[3])))));
            root.Add(setElement);
        }
        return root.ToString(SaveOptions.DisableFormatting);
    }

    /// <summary>
    /// szSQL is HEX(record fields), then ":::60119szSQL=HEX(e-mail fields)" for each e-mail, then ":::;;;".
    /// The e-mails' "%%%" becomes the request's ID. Returns the new record's DOC_ID.
    /// </summary>
    static string Add(SqliteConnection c, string table, string szSQL)
    {
        string[] parts = szSQL.Split(":::");
        Dictionary<string, string> fields = Fields(Decrypt(parts[0]));
        string id = Insert(c, table, fields);
        string requestId = fields.FirstOrDefault(f => f.Key.EndsWith("RefId")).Value ?? id;
        foreach (string part in parts.Skip(1).Where(p => p.StartsWith("60119szSQL=")))
        {
            Dictionary<string, string> email = Fields(Decrypt(part.Substring("60119szSQL=".Length)));
            Insert(c, "template_60119", email.ToDictionary(f => f.Key, f => f.Value.Replace("%%%", requestId)));
        }
        return id;
    }

    static Dictionary<string, string> Fields(string text)
    {
        Dictionary<string, string> fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (string field in text.Split(";;;"))
        {
            int n = field.IndexOf(":::");
            if (n > 0)
                fields[field.Substring(0, n)] = field.Substring(n + 3);
        }
        return fields;
    }

    /// <summary>Inserts the fields whose names are columns of the table.</summary>
    static string Insert(SqliteConnection c, string table, Dictionary<string, string> fields)
    {
        HashSet<string> columns = Query(c, "select name from pragma_table_info(@p0)", table).Select(r => r[0]).ToHashSet(StringComparer.OrdinalIgnoreCase);
        string[] names = fields.Keys.Where(columns.Contains).ToArray();
        string sql = names.Length == 0 ? "insert into " + table + " default values"
            : "insert into " + table + " (" + string.Join(", ", names) + ") values (" + string.Join(", ", names.Select((_, i) => "@p" + i)) + ")";
        Query(c, sql, names.Select(n => fields[n]).ToArray());
        return Query(c, "select last_insert_rowid()")[0][0];
    }

    static Aes Cipher()
    {
        Aes aes = Aes.Create();
        aes.Key = Encoding.UTF8.GetBytes(Key);
        return aes;
    }

    /// <summary>As App.Decrypt expects: zero-filled to a multiple of 32 bytes, AES-256-ECB, upper-case hex.</summary>
    public static string Encrypt(string text)
    {
        byte[] data = Encoding.UTF8.GetBytes(text);
        Array.Resize(ref data, data.Length / 32 * 32 + 32);
        return Convert.ToHexString(Cipher().EncryptEcb(data, PaddingMode.None));
    }

    /// <summary>Reads what App.Encrypt wrote: one byte a character, zero-filled.</summary>
    public static string Decrypt(string hex)
    {
        return Encoding.Latin1.GetString(Cipher().DecryptEcb(Convert.FromHexString(hex), PaddingMode.None)).TrimEnd('\0');
    }
}
