/*
 * Shows one day's prayer times for the saved place, lets the user tick each of the five prayers
 * and mark it as prayed in a mosque, and reminds at each adhan minute. RefreshDay rebuilds the
 * rows from the calculator, the shared log and the hadith list. A 30-second timer rebuilds them
 * when the date has changed, and otherwise only recolours them through UpdateClock. Each tick
 * writes to the shared PrayerLogStore, saves at once, and then rereads the row from the store.
 */
using System.Globalization;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace PrayerWidget;

/// <summary>
/// The widget: today's prayer times with the log's ticks, and the tracking, dua and zakat tabs.
/// </summary>
public partial class MainWindow : Window
{
    private readonly SavedLocation _location;
    private readonly PrayerLogStore _store = PrayerLogStore.Shared;
    private readonly PrayerTimesCalculator _calculator;
    /// <summary>
    /// Holds the keys already reminded on the shown day, so the timer ticks within one adhan minute
    /// give only one message box. It is emptied when the date changes.
    /// </summary>
    private readonly HashSet<string> _reminded = new();
    private List<PrayerItem> _items = new();
    private DateTime _shownDate;

    public MainWindow(SavedLocation location)
    {
        InitializeComponent();
        _location = location;
        Topmost = location.IsTopmostEnabled;
        _calculator = new PrayerTimesCalculator { Latitude = location.Latitude, Longitude = location.Longitude };

        MethodCombo.ItemsSource = PrayerTimesCalculator.Methods.Values
            .OrderBy(m => m.Id).Select(m => new CalcOption(m.Name, m.Id)).ToList();
        AsrCombo.ItemsSource = new[] { new AsrOption("شافعی", PrayTime.Shafii), new AsrOption("حنفی", PrayTime.Hanafi) };
        // The selections are set before the handlers are attached, so they do not run RefreshDay.
        // The explicit call below builds the first page, and RefreshDay's int casts need both
        // selections set.
        MethodCombo.SelectedValue = PrayTime.Karachi;
        AsrCombo.SelectedValue = PrayTime.Hanafi;
        MethodCombo.SelectionChanged += (_, _) => RefreshDay();
        AsrCombo.SelectionChanged += (_, _) => RefreshDay();
        RefreshDay();

        // Thirty seconds is under a minute, so every adhan minute gets at least one tick for the
        // reminder's minute match.
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
        timer.Tick += Timer_Tick;
        timer.Start();
    }

    /// <summary>Builds the whole day page for today.</summary>
    private void RefreshDay()
    {
        _shownDate = DateTime.Today;
        var pc = new PersianCalendar();
        DateText.Text = PersianText.ToFa($"{pc.GetYear(_shownDate)}/{pc.GetMonth(_shownDate):00}/{pc.GetDayOfMonth(_shownDate):00}");
        EventsText.Text = string.Join("\n", EventManager.GetEventsForDate(_shownDate));

        int method = (int)MethodCombo.SelectedValue, asr = (int)AsrCombo.SelectedValue;
        _items = _calculator.GetPrayerTimesForDate(_shownDate, method, asr)
            .Select(t => new PrayerItem { Name = t.Key, Time = t.Value, Key = PrayerKeys.FromAdhan(t.Key) }).ToList();
        foreach (var item in _items)
        {
            // Only the five prayers have a key, and only they are ticked.
            item.CheckVisibility = item.Key == "" ? Visibility.Collapsed : Visibility.Visible;
            ShowLogged(item);
        }
        PrayerList.ItemsSource = _items;
        TomorrowFajrText.Text = "اذان صبح فردا: " + _calculator.GetTomorrowFajr(method, asr);

        // Only today's hadith is shown. An empty or missing list hides the panel.
        var (hadith, _) = HadithManager.GetTodayHadiths();
        HadithPanel.Visibility = hadith == null ? Visibility.Collapsed : Visibility.Visible;
        HadithArabicText.Text = hadith?.arabic;
        HadithPersianText.Text = hadith?.persian;
        UpdateClock();
    }

    /// <summary>Sets a row's tick and mosque mark from what the log holds for the shown day.</summary>
    private void ShowLogged(PrayerItem item)
    {
        var day = _store.FindDay(_shownDate);
        // With no record for the day, both comparisons are false, so the row shows unticked and
        // with no mosque mark.
        item.IsTicked = day?.Get(item.Key) == (int)PrayerStatus.Done;
        item.IsMosque = day?.IsMosque(item.Key) == true;
    }

    private void Timer_Tick(object? sender, EventArgs e)
    {
        if (DateTime.Today != _shownDate)
        {
            _reminded.Clear();
            RefreshDay();
        }
        else
            UpdateClock();
    }

    /// <summary>
    /// Opens the prayers whose time has come, colours the next one, and reminds once of a prayer
    /// whose adhan minute it is.
    /// </summary>
    private void UpdateClock()
    {
        var now = DateTime.Now;
        PrayerItem? next = null;
        foreach (var item in _items.Where(i => i.Key != ""))
        {
            var time = TimeOfDay(item.Time);
            item.IsAvailable = time <= now.TimeOfDay;
            // Rows come in the calculator's order, so the first prayer still to come is the next
            // one. A time that fails to parse is null, counts as not yet come, and may become
            // next.
            if (!item.IsAvailable && next == null) next = item;
            item.ForeColor = item == next ? Brushes.Gold : Brushes.White;

            // Both sides are "HH:mm" text, e.g. 12:12 for a Dhuhr of ۱۲:۱۲. _reminded.Add is
            // checked last, so a key is recorded only when the other conditions hold.
            if (_location.IsReminderMasterEnabled && time?.ToString(@"hh\:mm") == now.ToString("HH:mm") && _reminded.Add(item.Key))
            {
                if (_location.IsAudioEnabled) SystemSounds.Exclamation.Play();
                MessageBox.Show(this, "وقت " + PrayerKeys.FullLabel(item.Key) + " فرا رسید.", "یادآوری", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }

    /// <summary>Reads a Persian-digit "HH:mm" of the calculator as a time of day.</summary>
    private static TimeSpan? TimeOfDay(string faTime)
    {
        // Maps each Persian digit ۰–۹ to its Latin digit by code-point offset and keeps every
        // other character, so ۰۴:۴۴ becomes 04:44.
        var latin = new string(faTime.Select(c => c >= '۰' && c <= '۹' ? (char)('0' + c - '۰') : c).ToArray());
        return TimeSpan.TryParseExact(latin, @"hh\:mm", CultureInfo.InvariantCulture, out var t) ? t : null;
    }

    private void Tick_Click(object sender, RoutedEventArgs e)
    {
        var box = (CheckBox)sender;
        var item = (PrayerItem)box.DataContext;
        _store.SetStatus(_shownDate, item.Key, box.IsChecked == true ? PrayerStatus.Done : PrayerStatus.Unset);
        _store.Save();
        ShowLogged(item);
    }

    private void Mosque_Click(object sender, RoutedEventArgs e)
    {
        var box = (CheckBox)sender;
        var item = (PrayerItem)box.DataContext;
        _store.SetMosque(_shownDate, item.Key, box.IsChecked == true);
        _store.Save();
        // The store records a prayer marked at the mosque as done, so rereading updates the tick
        // box as well.
        ShowLogged(item);
    }

    private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selections inside the tabs bubble up here too; only the tab strip's own change counts.
        if (e.Source == Tabs && TrackTab.IsSelected)
            TrackView.ReloadFromOutside();
    }

    private void FridayDeeds_Click(object sender, RoutedEventArgs e)
    {
        new FridayDeedsWindow { Owner = this }.ShowDialog();
    }
}
