/*
 * Drives the maintenance app end to end through its pages, one job per test, against a shared
 * service fixture whose database the tests read and seed directly. Each test starts or restarts
 * the app with saved properties, runs scripted touches with Do and checks the text each screen
 * renders, the alerts raised and the rows written on the server. In the rendered text, square
 * brackets mark the selected tab or picker item and "(disabled)" marks a locked control. Tests
 * that swap the server address, a table name or the default web proxy put it back so that later
 * tests find it unchanged.
 */
using System.Net;
using MaintenanceLog.Views;
using Xamarin.Forms;
using Xunit;

namespace MaintenanceLog.Tests;

/// <summary>One short test a job of the app, through the pages as a person uses them.</summary>
public class JobTests : AppTest
{
    public JobTests(ServiceFixture service) : base(service)
    {
    }

    [Fact]
    public void J01_StartShowsHomeAndAboutBrandedWithTheSavedNameAndColour()
    {
        string home = Start("Name", "Acme Care", "Colour", "#123456").Do("show");

        // The saved colour "#123456" must come back with an opaque alpha byte as "#FF123456" on
        // the tab bar, and the Home tab must be the selected one.
        Assert.Contains("tabs: [Home] | About  bar #FF123456", home);
        Assert.Contains("label lblCompany: Acme Care", home);
        // The login button takes the same saved colour, so the branding reaches controls as well
        // as the bar.
        Assert.Equal(Color.FromHex("#123456"), ((home)Tablet.Page).FindByName<Button>("btnLogin").BackgroundColor);
        // Switching to the About tab must show the same saved company name.
        Assert.Contains("label lblCompany: Acme Care", Do("tab 1"));
        Assert.IsType<AboutPage>(Tablet.Page);
    }

    [Fact]
    public void J02_AreasComeFromTheServerAndTheChoiceIsSavedAndShownAgain()
    {
        Start();
        string areas = Do("tap btnAreas");
        // The area list is built from the server's rows, so its first and last rows pin the order
        // the server supplies.
        Assert.Contains("row 0: off | Elm Court", areas);
        Assert.Contains("row 3: off | Willow Lodge", areas);

        Do("row cbAreas 2 on");
        // Each chosen area is saved as its name followed by ";;;", so ticking row 2 alone gives
        // "Oak House;;;".
        Assert.Equal("Oak House;;;", Prop("Areas"));

        Restart();
        // After a restart the saved choice must tick the same row again, which shows the setting
        // is read back and not just held in memory.
        Assert.Contains("row 2: on | Oak House", Do("tap btnAreas"));
        Do("row cbAreas 2 off");
        // Unticking the only chosen area leaves an empty string rather than a lone separator.
        Assert.Equal("", Prop("Areas"));
    }

    [Fact]
    public void J03_LogInOpensMainWithTheChosenAreasAndAWrongPasswordIsRefused()
    {
        Start("Areas", "Oak House;;;Willow Lodge;;;");
        // A wrong password must raise the refusal alert and leave the login controls enabled, so
        // the user can try again.
        string login = Do("tap btnLogin", "type tbName jsmith", "type tbPassword wrong", "tap btnLogin");
        Assert.Contains("Password Authority: Either your username or password has not been recognised - Please check your details are correct and try again [OK]", Tablet.Alerts);
        Assert.DoesNotContain("(disabled)", login);
        // A second refused attempt with another user must keep the login page open.
        Do("type tbName akhan", "type tbPassword Maintenanc", "tap btnLogin");
        Assert.IsType<login>(Tablet.Page);

        // The login page still holds the previous entries, so typing replaces them before the
        // accepted attempt.
        string main = Do("type tbName jsmith", "type tbPassword pass1", "tap btnLogin");
        Assert.IsType<main>(Tablet.Page);
        // The main page lists only the areas saved in "Areas", in their saved order.
        Assert.Contains("row 0: Oak House", main);
        Assert.Contains("row 1: Willow Lodge", main);
        // Logging in must also record the log ID that the server returns for this user.
        Assert.Equal("1", Tablet.App.szLogID);
    }

    [Fact]
    public void J04_SynchroniseSavesTheSevenLookUps()
    {
        Start();
        // One tap fetches every look-up and saves each one under its own property before the
        // completion alert.
        Do("tap btnSynchronise");

        Assert.Contains("Synchronisation: Synchronisation Complete [OK]", Tablet.Alerts);
        Assert.StartsWith(";;;1.0.0.0;;;", Prop("TGetVersion"));
        Assert.Contains("<USER NAME=\"akhan\"", Prop("TW8NFCUsersByName"));
        Assert.Contains("Oak House", Prop("T1004"));
        // The staff look-up must be stored in surname order (Jones, Khan, Smith), with "::: "
        // separating columns and ";;;" ending each row.
        Assert.StartsWith("4:::Jones:::Mary:::1;;;2:::Khan:::Aisha:::1;;;1:::Smith:::John:::1;;;", Prop("T1006"));
        Assert.Contains("Boiler Room", Prop("T20021"));
        Assert.Contains("High", Prop("T60135"));
        Assert.Contains("5::::::Oak House:::estates@example.com;;;", Prop("TSetting"));
    }

    [Fact]
    public void J05_AfterSynchronisingLoginOffLineWorksWithNoServer()
    {
        Start("Areas", "Oak House;;;");
        // Before any synchronisation the off-line login is expected to leave the login controls
        // enabled, so the page opens without saved look-ups.
        Assert.DoesNotContain("(disabled)", Do("tap btnLoginOffline", "type tbName jsmith", "type tbPassword pass1", "tap btnLogin"));
        Do("tap btnBack", "tap btnSynchronise");
        // Pointing the saved address at a dead server and restarting makes the app load it, so any
        // later server call would fail.
        SetProp("IPAddress", DeadAddress());
        Restart();

        // The second off-line login must succeed from the look-ups saved by the synchronisation
        // alone.
        string main = Do("tap btnLoginOffline", "type tbName jsmith", "type tbPassword pass1", "tap btnLogin");
        Assert.IsType<main>(Tablet.Page);
        Assert.Contains("label lblOffline: OFF-LINE", main);
        Assert.Contains("label lblOffline: OFF-LINE", Do("row cbClients 0"));
        string details = Do("tap btnAdd");
        Assert.Contains("label lblOffline: OFF-LINE", details);
        // The service picker on the new-request page is filled from the saved areas look-up, with
        // the chosen area preselected.
        Assert.Contains("picker cbServiceName: Elm Court | Kitchen | [Oak House] | Willow Lodge", details);
        // No alert means no screen in this path tried to reach the dead server.
        Assert.Empty(Tablet.Alerts);
    }

    [Fact]
    public void J06_ServicesListsTheAreasRequestsButNotTheArchivedOnes()
    {
        // Request seeds a maintenance request on the server and returns its ID, which the list
        // shows between "|" separators.
        string open = Request("Kitchen", "2026-03-04 09:15", "Jones, Mary", "J6 open");
        string archived = Request("Kitchen", "2026-03-05 10:00", "Smith, John", "J6 archived");
        // A signing row marked archived for a request is what must hide that request from the
        // list.
        Insert("insert into template_60137 (SpSigningRefId, SpSigningArchived) values (" + archived + ", 1)");
        string other = Request("Elm Court", "2026-03-06 10:00", "Smith, John", "J6 other area");

        LogIn("Kitchen;;;");
        // The services list shows the stored date and time day first, with the reporting staff
        // after the ID.
        string services = Do("row cbClients 0");

        Assert.Contains("label lblClient: Kitchen", services);
        Assert.Contains("04/03/2026 09:15 | " + open + " | Jones, Mary", services);
        Assert.DoesNotContain("| " + archived + " |", services);
        // Requests for an area not chosen at login must not appear either.
        Assert.DoesNotContain("| " + other + " |", services);
    }

    [Fact]
    public void J07_NewRequestIsStoredWithItsEmailsAndListed()
    {
        LogIn("Oak House;;;");
        // Saving with the required fields empty must be refused and keep the details page open.
        Do("row cbClients 0", "tap btnAdd", "tap btnSave");
        Assert.Contains("Unable to save: All red fields must be completed [OK]", Tablet.Alerts);
        Assert.IsType<details>(Tablet.Page);

        Do("type tbDescription J7 boiler noise", "pick cbLocation 1");
        string queued = null;
        // SendMaintenanceEmails is run on the UI thread and returns the queued email calls as one
        // string without sending them.
        Tablet.Run(() => queued = ((details)Tablet.Page).SendMaintenanceEmails("", "", "Maintenance Request"));
        // Each queued email follows the marker ":::60119szSQL=" and is encrypted, so the text
        // before the first marker is dropped and the rest decrypted.
        string[] sent = queued.Split(":::60119szSQL=").Skip(1).Select(GPSService.Service.Decrypt).ToArray();
        // Each of the two emails must name exactly one recipient, so the split on
        // "EmailQueueTo:::" gives two pieces each.
        Assert.Equal(new[] { 1, 1 }, sent.Select(e => e.Split("EmailQueueTo:::").Length - 1));
        string services = Do("tap btnSave");

        // The stored request takes the logged-in user as reporting staff and the chosen area and
        // location.
        string[] request = Service.Query("select DOC_ID, SpMaintenanceReportingStaff, SpMaintenanceNameOfService, SpMaintenanceLocation from template_60132 where SpMaintenanceDescription='J7 boiler noise'").Single();
        Assert.Equal(new[] { "Smith, John", "Oak House", "Boiler Room" }, request.Skip(1));
        // The emails are matched by description and by the request ID in the body, which proves
        // the ID is filled in after the insert.
        string[][] emails = Service.Query("select EmailQueueTo, EmailQueueSubject from template_60119 where EmailQueueBody like '%J7 boiler noise%' and EmailQueueBody like '%<td>" + request[0] + "</td>%' order by DOC_ID");
        // Ordering by DOC_ID fixes the order in which the two recipients were queued.
        Assert.Equal(new[] { new[] { "estates@example.com", "Maintenance Request" }, new[] { "manager@example.com", "Maintenance Request" } }, emails);
        Assert.IsType<services>(Tablet.Page);
        Assert.Contains("| " + request[0] + " | Smith, John", services);

        // Renaming the settings table away checks that a save still stores the request when the
        // settings cannot be read.
        Service.Query("alter table template_60029 rename to settings_away");
        try
        {
            Do("tap btnAdd", "type tbDescription J7 no settings", "tap btnSave");
        }
        finally
        {
            // The table is renamed back in finally so that a failed save cannot leave the shared
            // database without its settings.
            Service.Query("alter table settings_away rename to template_60029");
        }
        Assert.Single(Service.Query("select DOC_ID from template_60132 where SpMaintenanceDescription='J7 no settings'"));
    }

    [Fact]
    public void J08_NewRequestOffLineIsQueued()
    {
        Start("Areas", "Oak House;;;");
        // Synchronising first gives the off-line login the look-ups it needs.
        Do("tap btnSynchronise", "tap btnLoginOffline", "type tbName jsmith", "type tbPassword pass1", "tap btnLogin");
        Do("row cbClients 0", "tap btnAdd", "type tbDescription J8 offline", "tap btnSave");

        // Off-line saves are kept in "AddIncident" as the call text the server would have
        // received.
        string queued = Prop("AddIncident");
        Assert.StartsWith("AddMaintenanceEx?szSQL=", queued);
        Assert.EndsWith(":::;;;", queued);
        // The prefix "AddMaintenanceEx?szSQL=" is 23 characters, so the encrypted fields run from
        // index 23 to the first ":::".
        Assert.Contains("SpMaintenanceDescription:::J8 offline;;;", GPSService.Service.Decrypt(queued.Substring(23, queued.IndexOf(":::") - 23)));
        // Nothing may reach the server until the queue is uploaded.
        Assert.Empty(Service.Query("select DOC_ID from template_60132 where SpMaintenanceDescription='J8 offline'"));
    }

    [Fact]
    public void J09_SendOffLineDataSendsEachQueuedCallThenEmptiesTheQueue()
    {
        // Each queued call has the same shape as one written by an off-line save: prefix,
        // encrypted fields, ":::;;;".
        string first = "AddMaintenanceEx?szSQL=" + App.Encrypt("SpMaintenanceDescription:::J9 first;;;") + ":::;;;";
        string second = "AddMaintenanceEx?szSQL=" + App.Encrypt("SpMaintenanceDescription:::J9 second;;;") + ":::;;;";
        Start("AddIncident", first + second);

        Do("tap btnSendOfflineData");
        Assert.Contains("Maintenance Upload: Upload Complete [OK]", Tablet.Alerts);
        // After a full upload the queue is emptied, and both requests are stored.
        Assert.Equal("", Prop("AddIncident"));
        Assert.Equal(2, Service.Query("select DOC_ID from template_60132 where SpMaintenanceDescription like 'J9 %'").Length);

        Do("tap btnSendOfflineData");
        // A second upload with an empty queue gives a different alert from the completion one.
        Assert.Contains("Upload: There is no data to upload [Close]", Tablet.Alerts);

        SetProp("AddIncident", first + second);
        // Changing m_szServer rather than the saved address affects only this running app.
        Tablet.App.m_szServer = DeadAddress();
        Do("tap btnSendOfflineData");
        // When the upload fails the calls stay queued; either order is accepted because the queue
        // may be rebuilt in a different order.
        Assert.Contains(Prop("AddIncident"), new[] { first + second, second + first });
    }

    [Fact]
    public void J10_WithTheServerDownAddCallsAreQueuedAndOthersAlert()
    {
        LogIn("Oak House;;;");
        Do("row cbClients 0", "tap btnAdd", "type tbDescription J10 server down");
        Tablet.App.m_szServer = DeadAddress();

        Do("tap btnSave");
        // A failed save of a new request is queued off-line and says so, rather than being lost.
        Assert.Contains("Communications: There has been a communications problem. Data has been saved off-line. Please upload data when communications are restored. [Close]", Tablet.Alerts);
        Assert.StartsWith("AddMaintenanceEx?szSQL=", Prop("AddIncident"));

        Tablet.Alerts.Clear();
        Do("tap btnAdd");
        // The Add button's look-up call fails with the plain communications alert and is not
        // queued.
        Assert.Contains("Communications: There has been a communications problem [Close]", Tablet.Alerts);
        Assert.DoesNotContain("GetSQLData", Prop("AddIncident"));

        // The queue is captured here to check that later successful saves neither send nor change
        // it.
        string queued = Prop("AddIncident");
        Do("tap btnCancel", "tap btnBack", "row cbClients 0");
        Tablet.App.m_szServer = Service.Address;
        // With the server restored, a new request goes straight to the server.
        string services = Do("tap btnAdd", "type tbDescription J10 list down", "tap btnSave");
        string id = Service.Query("select DOC_ID from template_60132 where SpMaintenanceDescription='J10 list down'").Single()[0];
        Assert.Contains("| " + id + " | Smith, John", services);
        // The earlier queued call stays as it was until the user uploads it.
        Assert.Equal(queued, Prop("AddIncident"));
    }

    [Fact]
    public void J11_ViewShowsTheRequestLocked()
    {
        string id = Request("Willow Lodge", "2026-05-06 14:30", "Jones, Mary", "J11 broken window", "Garden");

        // View opens an existing request from the services list of the given area.
        string details = View("Willow Lodge", id);

        // Every field of a viewed request is disabled so the stored values cannot be changed.
        Assert.Contains("editor tbDescription: J11 broken window  (disabled)", details);
        Assert.Contains("picker cbLocation: Bedroom 4 | Boiler Room | [Garden] | Lounge  (disabled)", details);
        Assert.Contains("picker cbReportingStaff: [Jones, Mary] | Khan, Aisha | Smith, John  (disabled)", details);
        Assert.Contains("date DateOccurred: 2026-05-06  (disabled)", details);
        Assert.Contains("time TimeOccurred: 14:30  (disabled)", details);
        Assert.Contains("button btnSave: Save  (disabled)", details);
        // The trailing newline with no "(disabled)" shows that the follow-up buttons stay enabled
        // while the request is locked.
        Assert.Contains("button btnAuthorisation: Authorisation\n", details);
        Assert.Contains("button btnJobSheet: Job Sheet\n", details);
        Assert.Contains("button btnSigning: Signing\n", details);
    }

    [Fact]
    public void J12_AuthorisationListsAndStoresAuthorisationsWithTheirEmails()
    {
        string id = Request("Oak House", "2026-05-07 08:00", "Jones, Mary", "J12 request");
        // An earlier authorisation is seeded so the page must list stored entries as well as
        // accept a new one.
        Insert("insert into template_60133 (SpAuthorisationDate, SpAuthorisationStaffName, SpAuthorisationComments, SpAuthorisationRefId) values ('2026-05-07 09:00', 'Khan, Aisha', 'J12 earlier', " + id + ")");
        View("Oak House", id);

        Assert.Contains("J12 earlier", Do("tap btnAuthorisation"));
        Do("type tbComments J12 approved", "tap btnSave");

        Assert.IsType<details>(Tablet.Page);
        // The new entry takes the logged-in user's name and the role "Maintenance Officer", not
        // values typed on the page.
        Assert.Equal(new[] { new[] { "Smith, John", "Maintenance Officer" } },
            Service.Query("select SpAuthorisationStaffName, SpAuthorisationRole from template_60133 where SpAuthorisationRefId=" + id + " and SpAuthorisationComments='J12 approved'"));
        // Saving an authorisation queues two emails under their own subject, found by the new
        // comment in the body.
        Assert.Equal(2, Service.Query("select DOC_ID from template_60119 where EmailQueueSubject='Maintenance Request - Authorisation' and EmailQueueBody like '%J12 approved%'").Length);
    }

    [Fact]
    public void J13_JobSheetStoresCompletesShowsAndClears()
    {
        string id = Request("Oak House", "2026-05-08 08:00", "Jones, Mary", "J13 request");
        Insert("insert into template_60136 (SpJobSheetDate, SpJobSheetStart, SpJobSheetFinish, SpJobSheetStaffName, SpJobSheetWorkCompleted, SpJobSheetRefId) values ('2026-05-08 00:00:00', '2026-05-08 09:00', '2026-05-08 10:30', 'Khan, Aisha', 'J13 earlier', " + id + ")");
        View("Oak House", id);

        Assert.Contains("J13 earlier", Do("tap btnJobSheet"));
        // Turning on the completion switch stores 1 in SpJobSheetComplete and sends the completion
        // emails.
        Do("type tbCompleted J13 fixed", "switch swJobComplete on", "tap btnSave");
        Assert.IsType<details>(Tablet.Page);
        Assert.Equal("1", Service.Query("select SpJobSheetComplete from template_60136 where SpJobSheetRefId=" + id + " and SpJobSheetWorkCompleted='J13 fixed'").Single()[0]);
        // The completion emails are matched by the request ID cell in the body.
        Assert.Equal(2, Service.Query("select DOC_ID from template_60119 where EmailQueueSubject='Maintenance Request - Completion' and EmailQueueBody like '%ID:</td><td>" + id + "</td>%'").Length);

        Do("tap btnJobSheet");
        // Choosing an earlier job sheet row shows its stored values read-only, with Save locked.
        string shown = Do("row cbFollow 0");
        Assert.Contains("editor tbCompleted: J13 earlier", shown);
        Assert.Contains("time TimeEnd: 10:30", shown);
        Assert.Contains("button btnSave: Save  (disabled)", shown);
        string cleared = Do("tap btnClear");
        // Clear empties the fields and unlocks Save, so a new entry can follow one being viewed.
        Assert.Contains("editor tbCompleted: \n", cleared);
        Assert.Contains("button btnSave: Save\n", cleared);
    }

    [Fact]
    public void J14_ArchivedSigningTakesTheRequestOffTheList()
    {
        string id = Request("Willow Lodge", "2026-05-09 08:00", "Jones, Mary", "J14 request");
        // A signing row is seeded so the page has an entry to list before the new one.
        Insert("insert into template_60137 (SpSigningDate, SpSigningStaffName, SpSigningRole, SpSigningRefId) values ('2026-05-09 09:00', 'Khan, Aisha', 'Manager', " + id + ")");
        View("Willow Lodge", id);

        Assert.Contains("2026-05-09 09:00 | Khan, Aisha | Manager", Do("tap btnSigning"));
        Do("switch swArchived on", "tap btnSave");
        Assert.IsType<details>(Tablet.Page);
        // The archiving signing row takes the logged-in user's name and stores the switch as 1.
        Assert.Equal(new[] { new[] { "Smith, John", "1" } },
            Service.Query("select SpSigningStaffName, SpSigningArchived from template_60137 where SpSigningRefId=" + id + " and SpSigningArchived=1"));

        // Back on the services list, the archived request must no longer appear.
        Assert.DoesNotContain("| " + id + " |", Do("tap btnCancel", "tap btnBack", "row cbClients 0"));
    }

    [Fact]
    public void J15_SettingsBehindThePinAreSavedAndKeptAfterARestart()
    {
        Start();
        // A wrong PIN is refused and keeps the About page, so settings stay hidden.
        Do("tab 1", "tap btnSettings", "type tbPIN 9999", "tap btnLogin");
        Assert.Contains("PIN Authority: PIN incorrect [OK]", Tablet.Alerts);
        Assert.IsType<AboutPage>(Tablet.Page);

        string settings = Do("tap btnSettings", "type tbPIN 0000", "tap btnLogin");
        // The settings page starts with the server address the app is using.
        Assert.Contains("editor tbIP: " + Service.Address, settings);
        // Leaving with Back is expected to save the typed values, since no save button is tapped.
        Do("type tbIP 127.0.0.1:5999", "type tbProduct 7", "type tbTimeOut 120", "type tbPIN 4321", "tap btnBack");

        Restart();
        // After a restart the app reloads each setting into its runtime fields, including the new
        // PIN.
        Assert.Equal("127.0.0.1:5999", Tablet.App.m_szServer);
        Assert.Equal(7, Tablet.App.m_nProject);
        Assert.Equal(120, Tablet.App.m_nTimeOut);
        Assert.Equal("4321", Tablet.App.m_szPIN);
    }

    [Fact]
    public void J16_ImportSetsAndBrandsAKnownCustomerOnly()
    {
        // The default proxy is process-wide, so it is saved here and put back in finally for the
        // other tests.
        IWebProxy proxy = WebRequest.DefaultWebProxy;
        try
        {
            // Routing all web requests through the test service makes the customer-ID lookup reach
            // it.
            WebRequest.DefaultWebProxy = new WebProxy("http://" + Service.Address);
            Start();
            // An unknown customer ID is refused and nothing is imported.
            Do("tab 1", "tap btnImport", "type tbID NOPE", "tap btnSave");
            Assert.Contains("Customer ID: This customer ID is not recognised [Close]", Tablet.Alerts);

            string about = Do("tap btnImport", "type tbID RIVER01", "tap btnSave");
            Assert.Contains("Customer ID: Customer settings imported successfully [Close]", Tablet.Alerts);
            // The import brands at once: the bar colour gains an opaque alpha byte and the About
            // tab stays selected.
            Assert.Contains("tabs: Home | [About]  bar #FF1F5F8B", about);
            Assert.Contains("label lblCompany: Riverside Care", about);
            Assert.Contains("image imgLogo: riverside.png", about);
            Assert.Contains("label lblCompany: Riverside Care", Do("tab 0"));
            // The imported values are also saved, so they last past a restart.
            Assert.Equal(new[] { "127.0.0.1:5080", "2", "600", "Riverside Care", "#1F5F8B" },
                new[] { Prop("IPAddress"), Prop("Project"), Prop("TimeOut"), Prop("Name"), Prop("Colour") });

            // A proxy at a dead address makes the lookup fail with its own communications alert.
            WebRequest.DefaultWebProxy = new WebProxy("http://" + DeadAddress());
            Do("tab 1", "tap btnImport", "type tbID RIVER01", "tap btnSave");
            Assert.Contains("Communications Problem: Customer server not found [Close]", Tablet.Alerts);
        }
        finally
        {
            WebRequest.DefaultWebProxy = proxy;
        }
    }

    [Fact]
    public void J17_AfterTheTimeOutTheNextTouchReturnsHome()
    {
        // The time-out is set to 1 so that a short wait passes it.
        Start("Areas", "Oak House;;;", "TimeOut", "1");
        Do("tap btnLogin", "type tbName jsmith", "type tbPassword pass1", "tap btnLogin");
        Assert.IsType<main>(Tablet.Page);

        // The wait must outlast the time-out so the next touch finds the session expired.
        Thread.Sleep(3000);
        // The time-out is checked on the next touch, which sends the app back to the home page.
        Do("tab 0");
        Assert.IsType<home>(Tablet.Page);
    }

    [Fact]
    public void J18_LogOutReturnsHome()
    {
        LogIn("Oak House;;;");
        Assert.IsType<main>(Tablet.Page);

        Do("tap btnLogOut");
        Assert.IsType<home>(Tablet.Page);
    }

    [Fact]
    public void J19_NewItemIsListedStoredReloadedAndShown()
    {
        Start();
        ItemsViewModel items = null;
        // The view model is made on the UI thread before the new-item page is pushed, so it can
        // receive the added item.
        Tablet.Run(() =>
        {
            items = new ItemsViewModel();
            Tablet.Page.Navigation.PushAsync(new NewItemPage());
        });
        Do("type tbText Fix the gate", "type tbDescription Hinge broken", "tap btnSave");
        Assert.IsType<home>(Tablet.Page);
        // The saved item reaches the existing view model's list without a reload.
        Assert.Contains(items.Items, i => i.Text == "Fix the gate");

        Tablet.Run(() =>
        {
            items.Items.Clear();
            // Clearing the list and reloading it from the store proves the item was stored, not
            // only added to memory.
            items.LoadItemsCommand.Execute(null);
        });
        // Assert.Single also shows the reload did not add a duplicate.
        Item item = Assert.Single(items.Items, i => i.Text == "Fix the gate" && i.Description == "Hinge broken");

        Tablet.Run(() => Tablet.Page.Navigation.PushAsync(new ItemDetailPage(new ItemDetailViewModel(item))));
        string detail = Do("show");
        Assert.Contains("label lblText: Fix the gate", detail);
        Assert.Contains("label lblDescription: Hinge broken", detail);
    }
}
