/*
 * Checks the rules the app's jobs rely on, calling app members directly instead of driving whole
 * pages. Encryption is tested against the service's own routines in both directions, and the row
 * parser is fed hand-made replies. Password checking is reached by reflection because the method
 * is private to the login page. The server call wrapper is tested for off-line replies and for the
 * queueing of failed calls, including against a small web server that replies without the expected
 * form.
 */
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using MaintenanceLog.Views;
using Xunit;

namespace MaintenanceLog.Tests;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests : AppTest
{
    public RuleTests(ServiceFixture service) : base(service)
    {
    }

    [Fact]
    public void EncryptAndDecryptSpeakTheServicesEncoding()
    {
        App app = Start().App;
        string sql = "select DOC_ID, AREASDESCRIPTION from template_1004 where AREASDESCRIPTION='Oak House'";

        // App.Encrypt and the service's Decrypt must round-trip, so both sides share one encoding.
        Assert.Equal(sql, GPSService.Service.Decrypt(App.Encrypt(sql)));
        // A 32-character input checks a length that falls on a block boundary.
        Assert.Equal(new string('x', 32), GPSService.Service.Decrypt(App.Encrypt(new string('x', 32))));
        // Encrypted output is upper-case hex in whole groups of 64 characters.
        Assert.Matches("^([0-9A-F]{64})+$", App.Encrypt(sql));
        // The app's Decrypt pads its result with '\0', which is trimmed before comparing.
        Assert.Equal("1:::Oak House;;;", app.Decrypt(GPSService.Service.Encrypt("1:::Oak House;;;")).TrimEnd('\0'));
        // Input that is not a whole encrypted group decrypts to an empty string rather than
        // throwing.
        Assert.Equal("", app.Decrypt("ABCD"));
    }

    [Fact]
    public void GetReturnedRowsSplitsRowsAndColumnsAndIgnoresWhatFollowsTheLastRow()
    {
        App app = Start().App;

        // Rows end with ";;;" and columns are split on ":::"; an empty last column is kept as "",
        // and the padding after the last row gives no row.
        Assert.Equal(new[] { new[] { "1", "Oak House" }, new[] { "2", "" } }, app.getReturnedRows("1:::Oak House;;;2:::;;;\0\0\0"));
        Assert.Equal(new[] { new[] { "Kitchen" } }, app.getReturnedRows("Kitchen;;;"));
        // An empty reply gives no rows at all.
        Assert.Empty(app.getReturnedRows(""));
    }

    [Fact]
    public void CheckPasswordAcceptsTheChecksumAndTheEncryptedForm()
    {
        Start();
        login page = null;
        Tablet.Run(() => page = new login(false));
        // checkPassword is a private instance method, so it is found with the NonPublic and
        // Instance flags.
        MethodInfo checkPassword = typeof(login).GetMethod("checkPassword", BindingFlags.Instance | BindingFlags.NonPublic);
        bool Check(string typed, string stored) => (bool)checkPassword.Invoke(page, new object[] { typed, stored });
        string encrypted = App.Encrypt("Maintenance1");

        Assert.True(Check("pass1", "1356"));
        // Surrounding spaces in the typed password are ignored.
        Assert.True(Check(" pass1 ", "1356"));
        Assert.False(Check("pass2", "1356"));
        // A null typed password is refused, not thrown on.
        Assert.False(Check(null, "1356"));
        Assert.True(Check("Maintenance1", encrypted));
        Assert.False(Check("Maintenance2", encrypted));
        // A prefix of the right password is refused, so the whole text must match.
        Assert.False(Check("Maint", encrypted));
    }

    [Fact]
    public void CallServerFunctionRetryOffLineAnswersFromTheSavedReplyOnly()
    {
        // The saved address is dead, so a server call that tried the network would fail and raise
        // an alert.
        App app = Start("IPAddress", DeadAddress(), "TSaved", "saved reply").App;
        List<string> replies = new List<string>();
        bool Handle(string reply)
        {
            replies.Add(reply);
            return true;
        }

        Tablet.Run(() =>
        {
            // With the last argument true the reply is read from the property named before it,
            // without calling the server.
            app.CallServerFunctionRetry("GetVersion", false, Handle, true, "TSaved", true);
            app.CallServerFunctionRetry("GetVersion", false, Handle, true, "TMissing", true);
            app.CallServerFunctionRetry("GetVersion", false, Handle, true, null, true);
        });

        // A missing property or a null name gives an empty reply, and the handler is still called
        // each time.
        Assert.Equal(new[] { "saved reply", "", "" }, replies);
        Assert.Empty(Tablet.Alerts);
    }

    [Fact]
    public async Task CallServerFunctionRetryQueuesOnlyAddCallsWhenTheServerFails()
    {
        App app = Start("TSaved", "saved reply").App;
        int replies = 0;
        bool Handle(string reply) => ++replies > 0;

        // An unknown function fails with the plain communications alert.
        Tablet.Run(() => app.CallServerFunctionRetry("NoSuchFunction", false, Handle));
        Assert.Equal(new[] { "Communications: There has been a communications problem [Close]" }, Tablet.Alerts);

        WebApplication unmarked = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0" });
        // This server answers every POST with bare text, a reply that does not have the form the
        // app expects.
        unmarked.MapPost("/{**path}", () => "Service Unavailable");
        await unmarked.StartAsync();
        app.m_szServer = new Uri(unmarked.Urls.First()).Authority;
        Tablet.Run(() => app.CallServerFunctionRetry("GetVersion", false, Handle, true, "TSaved"));
        await unmarked.StopAsync();
        // That reply must not overwrite the saved reply, and it raises a second alert.
        Assert.Equal("saved reply", Prop("TSaved"));
        Assert.Equal(2, Tablet.Alerts.Count);

        app.m_szServer = DeadAddress();
        Tablet.Run(() =>
        {
            // An Add call is queued on failure even with its fourth argument false, while the
            // look-up call after it is not queued.
            app.CallServerFunctionRetry("AddJobSheet?szSQL=AB:::;;;", false, Handle, false);
            app.CallServerFunctionRetry("GetSQLData?TID=1004&szSQL=AB", false, Handle);
        });
        Assert.Equal("AddJobSheet?szSQL=AB:::;;;", Prop("AddIncident"));
        Assert.Single(Tablet.Alerts, a => a.Contains("Data has been saved off-line"));
        // Three plain alerts come from the unknown function, the bare-text reply and the failed
        // look-up; the queued Add call raises the off-line one.
        Assert.Equal(3, Tablet.Alerts.Count(a => a == "Communications: There has been a communications problem [Close]"));
        // The handler counts each reply it gets, so zero shows it was never called for a failed or
        // rejected call.
        Assert.Equal(0, replies);
    }

    [Fact]
    public void AreasAreSavedOnceEachAndThoseTheServerNoLongerListsAreDropped()
    {
        Start("Areas", "Closed Wing;;;Kitchen;;;");
        // At start the saved areas are loaded as they stand, including one the server no longer
        // lists.
        Assert.Equal(new[] { "Closed Wing", "Kitchen" }, Tablet.App.selectedAreas);

        Assert.Contains("row 1: on | Kitchen", Do("tap btnAreas"));
        // Opening the area list drops the area the server no longer lists and saves the rest.
        Assert.Equal("Kitchen;;;", Prop("Areas"));

        Do("row cbAreas 3 on", "row cbAreas 1 off", "row cbAreas 1 on");
        // The areas are saved in the order they were ticked, and ticking an area again after
        // unticking it saves it once.
        Assert.Equal("Willow Lodge;;;Kitchen;;;", Prop("Areas"));
    }
}
