// Stand-in for the tablet: starts the app and reads typed touches, one a line, from standard input.
// The argument is the file that keeps Application.Current.Properties between starts.
using DeviceStandIn;

string path = args.Length > 0 ? args[0]
    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MaintenanceLog", "properties.json");
Tablet tablet = new Tablet(path);
Console.Write(tablet.Do("show"));
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (line.Trim().Length == 0)
        continue;
    Console.WriteLine("> " + line);
    Console.Write(tablet.Do(line));
}
tablet.Quit();
