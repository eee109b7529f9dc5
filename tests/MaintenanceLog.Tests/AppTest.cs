using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using DeviceStandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.Sqlite;
using Xamarin.Forms;
using Xunit;

namespace MaintenanceLog.Tests;

/// <summary>The service stand-in on a free loopback port with a fresh database, for the whole run.</summary>
public sealed class ServiceFixture : IDisposable
{
    readonly WebApplication service;
    readonly string db = Path.Combine(Path.GetTempPath(), "maintenancelog-" + Guid.NewGuid() + ".db");

    public ServiceFixture()
    {
        service = GPSService.Service.Create(new[] { "--urls", "http://127.0.0.1:0", "--db", db });
        service.StartAsync().Wait();
        Address = new Uri(service.Urls.First()).Authority;
    }

    /// <summary>host:port, as the IPAddress setting holds it.</summary>
    public string Address { get; }

    public string[][] Query(string sql)
    {
        using SqliteConnection c = new SqliteConnection("Data Source=" + db);
        c.Open();
        using SqliteDataReader r = new SqliteCommand(sql, c).ExecuteReader();
        List<string[]> rows = new List<string[]>();
        while (r.Read())
            rows.Add(Enumerable.Range(0, r.FieldCount).Select(i => Convert.ToString(r.GetValue(i))).ToArray());
        return rows.ToArray();
    }

    public void Dispose()
    {
        service.StopAsync().Wait();
        SqliteConnection.ClearAllPools();
        File.Delete(db);
    }
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<ServiceFixture>
{
}

/// <summary>App is one static App.mp, so every test runs in one collection, one after another.</summary>
[Collection("app")]
public abstract class AppTest
{
    protected readonly ServiceFixture Service;
    protected Tablet Tablet;
    string propertiesPath;

    protected AppTest(ServiceFixture service)
    {
        Service = service;
    }

    /// <summary>Starts the app on a tablet whose saved properties point at the service, plus the given key, value pairs.</summary>
    protected Tablet Start(params string[] properties)
    {
        Dictionary<string, string> saved = new Dictionary<string, string> { ["IPAddress"] = Service.Address };
        for (int i = 0; i < properties.Length; i += 2)
            saved[properties[i]] = properties[i + 1];
        propertiesPath = Path.Combine(Path.GetTempPath(), "maintenancelog-" + Guid.NewGuid() + ".json");
        File.WriteAllText(propertiesPath, JsonSerializer.Serialize(saved));
        return Tablet = new Tablet(propertiesPath);
    }

    /// <summary>Quits the app, then starts it again with the properties it saved.</summary>
    protected void Restart()
    {
        Tablet.Quit();
        Tablet = new Tablet(propertiesPath);
    }

    /// <summary>Types the touches one after another; returns the last screen.</summary>
    protected string Do(params string[] touches)
    {
        string screen = null;
        foreach (string touch in touches)
            screen = Tablet.Do(touch);
        return screen;
    }

    protected static string Prop(string key)
    {
        return Application.Current.Properties.TryGetValue(key, out object value) ? value as string : null;
    }

    protected static void SetProp(string key, string value)
    {
        Application.Current.Properties[key] = value;
    }

    /// <summary>A loopback port that nothing listens on: the server is down.</summary>
    protected static string DeadAddress()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        string address = listener.LocalEndpoint.ToString();
        listener.Stop();
        return address;
    }

    protected string LogIn(string areas, string user = "jsmith", string password = "pass1")
    {
        Start("Areas", areas);
        return Do("tap btnLogin", "type tbName " + user, "type tbPassword " + password, "tap btnLogin");
    }

    protected string Insert(string sql)
    {
        return Service.Query(sql + "; select last_insert_rowid()")[0][0];
    }

    /// <summary>Stores a maintenance request as the service holds them; returns its DOC_ID.</summary>
    protected string Request(string area, string date, string staff, string description, string location = "")
    {
        return Insert("insert into template_60132 (SpMaintenanceNameOfService, SpMaintenanceDate, SpMaintenanceReportingStaff, SpMaintenanceDescription, SpMaintenanceLocation) values ('"
            + area + "', '" + date + "', '" + staff + "', '" + description + "', '" + location + "')");
    }

    /// <summary>Logs in, taps the area and views the request with that ID.</summary>
    protected string View(string area, string id)
    {
        LogIn(area + ";;;");
        string services = Do("row cbClients 0");
        string row = services.Split('\n').First(l => l.Contains("| " + id + " |")).Trim();
        return Do("row cbServices " + row.Split(' ')[1].TrimEnd(':'), "tap btnView");
    }
}
