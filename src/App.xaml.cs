using System.IO;
using System.Text.Json;
using System.Windows;

namespace PrayerWidget;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // The path that LocationSetupWindow.SaveLocation writes.
        string path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PrayerWidget", "location.json");

        // The app stays alive across the setup dialog; the dialog shuts it down itself when no
        // place was confirmed.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
        if (!File.Exists(path) && new LocationSetupWindow().ShowDialog() != true)
            return;

        var location = JsonSerializer.Deserialize<SavedLocation>(File.ReadAllText(path)) ?? new SavedLocation();
        MainWindow = new MainWindow(location);
        ShutdownMode = ShutdownMode.OnMainWindowClose;
        MainWindow.Show();
    }
}
