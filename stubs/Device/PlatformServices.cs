// Stand-in for the tablet: the Xamarin.Forms platform services that an Android device would install, the
// Properties store (a JSON file) and the system resources.
using System.Reflection;
using System.Text.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DeviceStandIn;

class PlatformServices : IPlatformServices
{
    public bool IsInvokeRequired => !MainLoop.Instance.IsMainThread;

    public string RuntimePlatform => Xamarin.Forms.Device.Android;

    public OSAppTheme RequestedTheme => OSAppTheme.Light;

    public void BeginInvokeOnMainThread(Action action)
    {
        MainLoop.Instance.Post(_ => action(), null);
    }

    public Assembly[] GetAssemblies()
    {
        return AppDomain.CurrentDomain.GetAssemblies();
    }

    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
    {
        return size switch { NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Medium => 17, NamedSize.Large => 22, _ => 14 };
    }

    public Color GetNamedColor(string name)
    {
        return Color.Default;
    }

    /// <summary>
    /// Every view measures zero by zero here, whereas Android measures the native view.
    /// </summary>
    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
    {
        return new SizeRequest(new Size(0, 0));
    }

    /// <summary>
    /// Throws here, so animations fail; Android supplies a ticker that drives them.
    /// </summary>
    public Ticker CreateTicker() => throw new NotSupportedException("no animations on the stand-in");
    public string GetHash(string input) => throw new NotSupportedException();
    public string GetMD5Hash(string input) => throw new NotSupportedException();
    public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
    public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
    public void OpenUriAction(Uri uri) => throw new NotSupportedException();
    public void QuitApplication() => throw new NotSupportedException();
    public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
}

/// <summary>Application.Properties kept in a file, strings only, as the app stores them.</summary>
class PropertiesStore : IDeserializer
{
    public static string Path;

    public Task<IDictionary<string, object>> DeserializePropertiesAsync()
    {
        IDictionary<string, object> properties = new Dictionary<string, object>();
        if (File.Exists(Path))
        {
            foreach (KeyValuePair<string, string> p in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path)))
                properties[p.Key] = p.Value;
        }
        return Task.FromResult(properties);
    }

    public Task SerializePropertiesAsync(IDictionary<string, object> properties)
    {
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path)));
        // Only strings survive: other values are saved as null, whereas Xamarin.Forms keeps
        // serializable values of other types.
        File.WriteAllText(Path, JsonSerializer.Serialize(properties.ToDictionary(p => p.Key, p => p.Value as string)));
        return Task.CompletedTask;
    }
}

class SystemResources : ISystemResourcesProvider
{
    public IResourceDictionary GetSystemResources()
    {
        return new ResourceDictionary();
    }
}
