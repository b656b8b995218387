/*
 * Shows a draggable dialog where the user picks a province and then one of its cities, from lists
 * filled from a JSON file beside the executable. The constructor loads the provinces into the
 * province list, and choosing a province swaps the city list to that province's cities. Confirming
 * stores both picks in the public properties and closes with a true dialog result, so callers
 * should read them only after ShowDialog returns true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace PrayerWidget
{
    public partial class ManualCityWindow : Window
    {
        /// <summary>
        /// Stays null unless confirm succeeds, for example when the window is closed any other way.
        /// </summary>
        public CityData? SelectedCity { get; private set; }
        public ProvinceData? SelectedProvince { get; private set; }
        private List<ProvinceData> _provinces = new();

        public ManualCityWindow()
        {
            InitializeComponent();
            LoadProvinces();
        }

        private void LoadProvinces()
        {
            // Any read or parse failure is swallowed, and a missing file is skipped too; either
            // way the province list stays empty.
            try
            {
                // Resolved against the application base directory rather than the working
                // directory, so the Data folder must sit next to the executable.
                var jsonPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data", "cities.json");
                
                if (System.IO.File.Exists(jsonPath))
                {
                    string jsonString = System.IO.File.ReadAllText(jsonPath);
                    var options = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    // A JSON null yields an empty list instead of null.
                    _provinces = System.Text.Json.JsonSerializer.Deserialize<List<ProvinceData>>(jsonString, options) ?? new List<ProvinceData>();
                    ProvinceList.ItemsSource = _provinces;
                }
            }
            catch { }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

        private void ProvinceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedProvince = ProvinceList.SelectedItem as ProvinceData;
            if (selectedProvince != null)
            {
                // A cleared selection leaves the previous province's cities showing.
                CityList.ItemsSource = selectedProvince.cities;
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            var selectedProvince = ProvinceList.SelectedItem as ProvinceData;
            var selectedCity = CityList.SelectedItem as CityData;

            // Without both selections a warning box is shown and the window stays open.
            if (selectedProvince != null && selectedCity != null)
            {
                SelectedProvince = selectedProvince;
                SelectedCity = selectedCity;
                DialogResult = true;
                Close();
            }
            else
            {
                System.Windows.MessageBox.Show("لطفاً استان و شهر خود را انتخاب کنید.", "خطا", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
