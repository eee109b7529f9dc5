// Stand-in for the tablet: installs the platform services, starts new App() as an Android activity's
// LoadApplication would, shows the page on screen as text, answers alerts and takes typed touches.
using System.Globalization;
using System.Reflection;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using MaintenanceLog;

namespace DeviceStandIn;

public class Tablet
{
    static Tablet current;
    static bool installed;

    /// <summary>Each alert shown, as "Title: message [button]".</summary>
    public readonly List<string> Alerts = new List<string>();

    public App App { get; private set; }

    public Tablet(string propertiesPath)
    {
        PropertiesStore.Path = propertiesPath;
        current = this;
        MainLoop.Instance.Invoke(() =>
        {
            if (!installed)
            {
                installed = true;
                Device.PlatformServices = new PlatformServices();
                DependencyService.Register<IDeserializer, PropertiesStore>();
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Tablet), Page.AlertSignalName, (page, alert) =>
                {
                    string text = alert.Title + ": " + alert.Message + " [" + (alert.Accept ?? alert.Cancel) + "]";
                    Console.WriteLine("ALERT " + text);
                    current.Alerts.Add(text);
                    // Answers every alert at once with false, as if its cancel button were tapped;
                    // on a device the user's tap decides what DisplayAlert returns.
                    alert.SetResult(false);
                });
            }
            App = new App();
        });
        MainLoop.Instance.Invoke(EnablePages);
    }

    /// <summary>The top of the visible tab's navigation stack.</summary>
    public Page Page
    {
        get
        {
            Page page = Application.Current.MainPage;
            while (page is IPageContainer<Page> container)
                page = container.CurrentPage;
            return page;
        }
    }

    /// <summary>Does one typed touch, waits until the main loop has nothing left to run, and returns the screen.</summary>
    public string Do(string command)
    {
        string[] words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length > 0 && words[0] != "show")
        {
            MainLoop.Instance.Invoke(() =>
            {
                MaintenanceLog.Views.home.ip.ActivityOccurred();
                Touch(words);
            });
            MainLoop.Instance.Invoke(EnablePages);
        }
        string screen = null;
        MainLoop.Instance.Invoke(() => screen = Screen());
        return screen;
    }

    /// <summary>Runs code on the main thread, as the app's own callbacks run, and waits until it is idle.</summary>
    public void Run(Action action)
    {
        MainLoop.Instance.Invoke(action);
    }

    /// <summary>Waits for pending replies, then saves the properties, as the tablet does when the app sleeps.</summary>
    public void Quit()
    {
        MainLoop.Instance.Invoke(() => Application.Current.SavePropertiesAsync());
    }

    /// <summary>Pages in the tabs' navigation stacks can show alerts, as pages on a real screen can.</summary>
    void EnablePages()
    {
        // On a device the platform sets IsPlatformEnabled when it renders each page; here it is
        // set by hand after start and after each touch, or Page.DisplayAlert holds the alert back
        // instead of sending it.
        foreach (NavigationPage tab in ((TabbedPage)Application.Current.MainPage).Children.OfType<NavigationPage>())
            foreach (Page page in tab.Navigation.NavigationStack)
                page.IsPlatformEnabled = true;
    }

    void Touch(string[] words)
    {
        if (words[0] == "tab")
        {
            TabbedPage tabs = (TabbedPage)Application.Current.MainPage;
            tabs.CurrentPage = tabs.Children[int.Parse(words[1])];
            return;
        }
        string name = words.Length > 1 ? words[1] : "";
        string value = words.Length > 2 ? words[2] : "";
        object view = Names(Page).FirstOrDefault(n => n.Value == name).Key;
        if (view == null)
        {
            Console.WriteLine("(no view " + name + " on " + Page.GetType().Name + ")");
            return;
        }
        if (view is VisualElement element && !element.IsEnabled)
        {
            Console.WriteLine("(" + name + " is disabled)");
            return;
        }
        switch (words[0])
        {
            case "tap":
                if (view is ToolbarItem item)
                    ((IMenuItemController)item).Activate();
                else
                    ((IButtonController)view).SendClicked();
                break;
            case "type":
                ((InputView)view).Text = value;
                break;
            case "enter":
                ((IEntryController)view).SendCompleted();
                break;
            case "pick":
                ((Picker)view).SelectedIndex = int.Parse(value);
                break;
            case "switch":
                ((Switch)view).IsToggled = value == "on";
                break;
            case "date":
                ((DatePicker)view).Date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                break;
            case "time":
                ((TimePicker)view).Time = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
                break;
            case "row":
                ListView list = (ListView)view;
                string[] row = value.Split(' ');
                int index = int.Parse(row[0]);
                Cell cell = list.TemplatedItems[index];
                if (row.Length > 1)
                    Views(((ViewCell)cell).View).OfType<Switch>().First().IsToggled = row[1] == "on";
                else
                    list.NotifyRowTapped(index, cell);
                break;
            default:
                Console.WriteLine("(unknown touch " + words[0] + ")");
                break;
        }
    }

    /// <summary>The page's x:Name fields.</summary>
    static Dictionary<object, string> Names(Page page)
    {
        Dictionary<object, string> names = new Dictionary<object, string>();
        foreach (FieldInfo field in page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
        {
            object value = field.GetValue(page);
            if (value is Element && !names.ContainsKey(value))
                names[value] = field.Name;
        }
        return names;
    }

    static IEnumerable<Element> Views(Element element)
    {
        yield return element;
        if (element is ListView)
            yield break;
        foreach (Element child in ((IElementController)element).LogicalChildren)
            foreach (Element view in Views(child))
                yield return view;
    }

    public string Screen()
    {
        TabbedPage tabs = (TabbedPage)Application.Current.MainPage;
        Page page = Page;
        Dictionary<object, string> names = Names(page);
        StringBuilder screen = new StringBuilder();
        screen.AppendLine("tabs: " + string.Join(" | ", tabs.Children.Select(t => t == tabs.CurrentPage ? "[" + t.Title + "]" : t.Title))
            + "  bar " + tabs.BarBackgroundColor.ToHex());
        screen.AppendLine("== " + page.GetType().Name + " ==");
        foreach (ToolbarItem item in page.ToolbarItems)
            screen.AppendLine("toolbar " + names.GetValueOrDefault(item) + " \"" + item.Text + "\"");
        foreach (Element view in Views(page))
        {
            string text = Describe(view);
            if (text == null)
                continue;
            string name = names.GetValueOrDefault(view);
            screen.Append(name == null ? text : text.Insert(text.IndexOf(':'), " " + name));
            if (view is VisualElement element && !element.IsEnabled)
                screen.Append("  (disabled)");
            screen.AppendLine();
            if (view is ListView list)
            {
                int index = 0;
                foreach (Cell cell in list.TemplatedItems)
                    screen.AppendLine("    row " + index++ + ": " + string.Join(" | ",
                        cell is ViewCell viewCell ? Views(viewCell.View).Select(Describe).Where(t => t != null).Select(t => t.Substring(t.IndexOf(':') + 2)) : new[] { cell.ToString() }));
            }
        }
        return screen.ToString();
    }

    /// <summary>One view as a line of the text screen; null for layouts and hidden labels.</summary>
    static string Describe(Element view)
    {
        switch (view)
        {
            case Label label:
                if (label.TextColor == label.BackgroundColor && label.TextColor != Color.Default)
                    return null;
                return "label: " + label.Text + (label.TextColor == Color.Red ? "  (red)" : "");
            case Button button:
                return "button: " + button.Text;
            case Entry entry:
                return "entry: " + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text);
            case Editor editor:
                return "editor: " + editor.Text;
            case Picker picker:
                return "picker: " + string.Join(" | ", picker.Items.Select((t, i) => i == picker.SelectedIndex ? "[" + t + "]" : t));
            case Switch toggle:
                return "switch: " + (toggle.IsToggled ? "on" : "off");
            case DatePicker date:
                return "date: " + date.Date.ToString("yyyy-MM-dd");
            case TimePicker time:
                return "time: " + time.Time.ToString(@"hh\:mm");
            case Image image:
                return "image: " + (image.Source as FileImageSource)?.File + (image.Source as UriImageSource)?.Uri;
            case ListView:
                return "list:";
        }
        return null;
    }
}
