/*
 * First-run dialog that gets a location either from Windows geolocation or from ManualCityWindow,
 * plus starting reminder, audio and topmost choices. Both paths fill ResultLatitude and
 * ResultLongitude and set _selectedMethod. ConfirmButton_Click accepts only when all three are
 * set, writes location.json under LocalApplicationData/PrayerWidget and closes with DialogResult
 * true. Closing in any other way shuts the application down.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using Windows.Devices.Geolocation;
using System.Text.Json;

namespace PrayerWidget;

public partial class LocationSetupWindow : Window
{
    public double? ResultLatitude { get; private set; }
    public double? ResultLongitude { get; private set; }

    private string _selectedProvince = "";
    private string _selectedCity = "";
    private int _selectedMethod = -1; // -1: none, 0: auto, 1: manual

    public LocationSetupWindow()
    {
        InitializeComponent();
        // Matches the reminder options panel to the checkbox's initial state.
        UpdateReminderOptionsVisibility();
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ButtonState == MouseButtonState.Pressed)
            DragMove();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        System.Windows.Application.Current.Shutdown();
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // Confirm sets DialogResult to true before closing, so only that path keeps the
        // application running.
        if (DialogResult != true)
            System.Windows.Application.Current.Shutdown();
    }

    private void InitialReminderMasterCheckBox_Changed(object sender, RoutedEventArgs e)
    {
        UpdateReminderOptionsVisibility();
    }

    private void UpdateReminderOptionsVisibility()
    {
        // The Changed handler can fire while InitializeComponent is still connecting named
        // elements, when these fields may be null.
        if (ReminderOptionsStackPanel != null && InitialReminderMasterCheckBox != null)
        {
            ReminderOptionsStackPanel.Visibility = InitialReminderMasterCheckBox.IsChecked == true ? 
                System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
    }

    private async void RetryLocationButton_Click(object sender, RoutedEventArgs e)
    {
        // Stays disabled until the finally block, so a second click cannot start an overlapping
        // request.
        RetryLocationButton.IsEnabled = false;
        StatusText.Text = "⏳ در حال دریافت موقعیت، لطفاً صبر کنید...";
        StatusText.Foreground = Brushes.Orange;

        try
        {
            // After a refusal or an exception, results from an earlier successful attempt are left
            // as they were.
            var accessStatus = await Geolocator.RequestAccessAsync();
            if (accessStatus == GeolocationAccessStatus.Allowed)
            {
                var locator = new Geolocator { DesiredAccuracyInMeters = 5000 };
                var pos = await locator.GetGeopositionAsync();
                
                ResultLatitude = pos.Coordinate.Point.Position.Latitude;
                ResultLongitude = pos.Coordinate.Point.Position.Longitude;
                // Clears the manual selection, since the coordinates now come from the device.
                _selectedProvince = "";
                _selectedCity = "";
                _selectedMethod = 0;

                StatusText.Text = "✅ موقعیت با موفقیت دریافت شد. حالا تنظیمات را بررسی کرده و دکمه تایید را بزنید.";
                StatusText.Foreground = Brushes.LightGreen;
            }
            else
            {
                StatusText.Text = "❌ دسترسی رد شد. لطفاً از تنظیمات ویندوز اجازه دهید یا شهر را دستی انتخاب کنید.";
                StatusText.Foreground = Brushes.Red;
            }
        }
        catch
        {
            StatusText.Text = "❌ خطا در دریافت موقعیت. اینترنت خود را بررسی کنید یا شهر را دستی انتخاب کنید.";
            StatusText.Foreground = Brushes.Red;
        }
        finally
        {
            RetryLocationButton.IsEnabled = true;
        }
    }

    private void ShowManualButton_Click(object sender, RoutedEventArgs e)
    {
        var wnd = new ManualCityWindow
        {
            Owner = this
        };
        if (wnd.ShowDialog() == true)
        {
            // A city with a null latitude or longitude leaves the result without a value, so
            // Confirm then refuses with the warning.
            ResultLatitude = wnd.SelectedCity!.latitude;
            ResultLongitude = wnd.SelectedCity!.longitude;
            _selectedProvince = wnd.SelectedProvince!.province;
            _selectedCity = wnd.SelectedCity!.name;
            _selectedMethod = 1;

            StatusText.Text = $"✅ شهر {wnd.SelectedCity.name} انتخاب شد. حالا تنظیمات را بررسی کرده و دکمه تایید را بزنید.";
            StatusText.Foreground = Brushes.LightGreen;
        }
    }

    private void ConfirmButton_Click(object sender, RoutedEventArgs e)
    {
        if (ResultLatitude.HasValue && ResultLongitude.HasValue && _selectedMethod != -1)
        {
            SaveLocation(ResultLatitude.Value, ResultLongitude.Value, _selectedProvince, _selectedCity, _selectedMethod);
            DialogResult = true;
            Close();
        }
        else
        {
            System.Windows.MessageBox.Show("لطفاً ابتدا موقعیت مکانی خود را (به صورت خودکار یا دستی) انتخاب کنید.", "خطا", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    /// <summary>
    /// Serializes the coordinates, names, method and the three checkbox states. The folder is
    /// created if needed, and any I/O or serialization error is ignored, so the dialog still closes
    /// as confirmed.
    /// </summary>
    private void SaveLocation(double lat, double lng, string province, string city, int method)
    {
        try
        {
            string appFolder = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PrayerWidget");
            string locationPath = System.IO.Path.Combine(appFolder, "location.json");

            var settings = new SavedLocation
            {
                Latitude = lat,
                Longitude = lng,
                ProvinceName = province,
                CityName = city,
                LocationMethod = method,
                IsReminderMasterEnabled = InitialReminderMasterCheckBox.IsChecked == true,
                IsAudioEnabled = InitialAudioCheckBox.IsChecked == true,
                IsTopmostEnabled = InitialTopmostCheckBox.IsChecked == true
            };

            System.IO.Directory.CreateDirectory(appFolder);
            System.IO.File.WriteAllText(locationPath, JsonSerializer.Serialize(settings));
        }
        catch { }
    }
}

public class CityData
{
    public string name { get; set; } = "";
    public double? latitude { get; set; }
    public double? longitude { get; set; }
    public string slug { get; set; } = "";
    /// <summary>
    /// Returns the name, so a list that displays items through ToString shows the city.
    /// </summary>
    public override string ToString() => name;
}

public class ProvinceData
{
    public string province { get; set; } = "";
    public List<CityData> cities { get; set; } = new();
    /// <summary>
    /// Returns the province name for the same kind of display.
    /// </summary>
    public override string ToString() => province;
}
