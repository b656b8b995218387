using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls;

namespace PrayerWidget;

/// <summary>
/// The "Prayer Tracking" tab: the qada editor, two weekly/monthly performance
/// stat cards, a prayer streak, and the mosque-attendance breakdown
/// (this week / this month per prayer).
/// </summary>
public partial class PrayerTrackView : UserControl
{
    private readonly PrayerLogStore _store = PrayerLogStore.Shared;
    private readonly ObservableCollection<QadaRow> _qadaRows = new();
    private readonly ObservableCollection<MosqueRow> _mosqueRows = new();

    public PrayerTrackView()
    {
        InitializeComponent();
        // Each prayer key gets one qada row and one mosque row, in PrayerKeys.All order. The ±
        // buttons find their prayer through the Key bound to the button's Tag.
        foreach (var key in PrayerKeys.All)
        {
            _qadaRows.Add(new QadaRow { Key = key, Name = PrayerKeys.FullLabel(key) });
            _mosqueRows.Add(new MosqueRow { Key = key, Name = PrayerKeys.FullLabel(key) });
        }
        QadaList.ItemsSource = _qadaRows;
        MosqueList.ItemsSource = _mosqueRows;
        // Loaded fires again whenever the control re-enters the visual tree, so the tab re-reads
        // the store each time it is shown.
        Loaded += (_, _) => Reload();
    }

    /// <summary>Re-renders qada, performance and mosque stats from the log.</summary>
    private void Reload()
    {
        RefreshQada();
        RefreshStats();
        RefreshMosque();
    }

    /// <summary>Called by the dashboard when the user switches to this tab.</summary>
    public void ReloadFromOutside() => Reload();

    private void RefreshQada()
    {
        foreach (var row in _qadaRows)
        {
            var c = _store.GetQada(row.Key);
            row.CountText = PersianText.ToFa(c);
            // A zero count shows the "cleared" hint. Any other count, including negative ones,
            // shows the "outstanding" hint.
            row.Hint = c == 0 ? "تسویه" : "باقی‌مانده در ذمه";
        }
        int total = _store.TotalQada;
        QadaTotalText.Text = total == 0 ? "همه تسویه است" : "مجموع: " + PersianText.ToFa(total);
    }

    private void RefreshStats()
    {
        var (weekStart, monthStart, end) = CurrentRanges();

        var weekly = _store.Stats(weekStart, end);
        var monthly = _store.Stats(monthStart, end);
        SetStat(WeekStatText, WeekDetailText, weekly);
        SetStat(MonthStatText, MonthDetailText, monthly);

        int streak = _store.CurrentStreak();
        StreakText.Text = streak == 0 ? "۰" : PersianText.ToFa(streak);
    }

    /// <summary>Shared "today" boundaries for the performance stats and mosque breakdown.</summary>
    private static (DateTime weekStart, DateTime monthStart, DateTime end) CurrentRanges()
    {
        var now = DateTime.Today;
        // Week starts Saturday (Shamsi week) — .NET's Saturday == 6.
        int daysSinceSat = ((int)now.DayOfWeek + 1) % 7;
        DateTime weekStart = now.AddDays(-daysSinceSat);
        // Current Shamsi month start: 1st of this month in the Persian calendar.
        PersianCalendar pc = new PersianCalendar();
        // The result is midnight on the 1st of the current Persian month, expressed as an ordinary
        // DateTime. The store queries can then compare it with Gregorian dates.
        DateTime monthStart = pc.ToDateTime(pc.GetYear(now), pc.GetMonth(now), 1, 0, 0, 0, 0);
        return (weekStart, monthStart, now);
    }

    // ─── Mosque attendance breakdown ────────────────────────────────────
    private void RefreshMosque()
    {
        // The ranges are computed again here, so a refresh that crosses midnight can give this
        // section different bounds from the stats cards.
        var (weekStart, monthStart, end) = CurrentRanges();

        foreach (var row in _mosqueRows)
        {
            row.WeekText = PersianText.ToFa(_store.MosqueCount(row.Key, weekStart, end));
            row.MonthText = PersianText.ToFa(_store.MosqueCount(row.Key, monthStart, end));
        }

        int weekTotal = _store.MosqueTotal(weekStart, end);
        int monthTotal = _store.MosqueTotal(monthStart, end);
        MosqueTotalText.Text = "مجموع: این هفته " + PersianText.ToFa(weekTotal)
                             + " · این ماه " + PersianText.ToFa(monthTotal);
    }

    /// <summary>Show "X٪ (X از Y)" in a card, or a dash when there are no logged prayers.</summary>
    private static void SetStat(TextBlock percentText, TextBlock detailText, (int done, int total) stat)
    {
        // A zero total would divide by zero below, so the card shows a dash and an empty detail
        // line instead.
        if (stat.total == 0)
        {
            percentText.Text = "—";
            detailText.Text = "";
            return;
        }
        // Math.Round rounds halves to even. For example, 7 of 9 gives 77.78, shown as 78, and 1 of
        // 8 gives 12.5, shown as 12.
        int pct = (int)Math.Round(stat.done * 100.0 / stat.total);
        percentText.Text = PersianText.ToFa(pct) + "٪";
        // The whole interpolated string is converted, so "7 از 9" becomes "۷ از ۹".
        detailText.Text = PersianText.ToFa($"{stat.done} از {stat.total}");
    }

    // ── qada ± handlers (key carried in the button's Tag) ────────────────
    private static string? KeyOf(object sender) =>
        (sender as System.Windows.FrameworkElement)?.Tag as string;

    private void QadaPlus_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        var key = KeyOf(sender); if (key == null) return;
        // The row is redrawn from the store, not from its own text. It therefore shows whatever
        // count AdjustQada actually kept.
        _store.AdjustQada(key, 1); _store.Save(); RefreshQada();
    }

    private void QadaMinus_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        var key = KeyOf(sender); if (key == null) return;
        // The store decides what happens below zero. The view only shows the value read back from
        // the store.
        _store.AdjustQada(key, -1); _store.Save(); RefreshQada();
    }


}

/// <summary>One mosque-breakdown row for the tab: a prayer name and its this-week /
/// this-month attendance counts, both pre-converted to Persian digits.</summary>
public class MosqueRow : INotifyPropertyChanged
{
    public string Key { get; init; } = "";   // prayer key
    public string Name { get; init; } = "";  // display label

    /// <summary>
    /// The initial value is a Persian zero, so rows read "۰" before the first Reload fills them.
    /// </summary>
    private string _weekText = "۰";
    public string WeekText { get => _weekText; set { _weekText = value; OnPropertyChanged(nameof(WeekText)); } }

    private string _monthText = "۰";
    public string MonthText { get => _monthText; set { _monthText = value; OnPropertyChanged(nameof(MonthText)); } }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged(string name) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}

/// <summary>One row of the qada editor in the tab: a prayer name plus its count and
/// "cleared / outstanding" hint, both pre-converted to Persian digits.</summary>
public class QadaRow : INotifyPropertyChanged
{
    public string Key { get; init; } = "";   // prayer key, for qada ± operations
    public string Name { get; init; } = "";  // display label

    /// <summary>
    /// The initial value is a Persian zero, so rows read "۰" before the first Reload fills them.
    /// </summary>
    private string _countText = "۰";
    public string CountText { get => _countText; set { _countText = value; OnPropertyChanged(nameof(CountText)); } }

    private string _hint = "";
    public string Hint { get => _hint; set { _hint = value; OnPropertyChanged(nameof(Hint)); } }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged(string name) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
