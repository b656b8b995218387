/*
 * Exercises PrayerLogStore against a fresh JSON file in the temp folder for each test. The tests
 * cover ticks and mosque marks, a broken file, the automatic and manual qada counts, range stats
 * and the streak. A second Store() on the same path reads what Save wrote. Dispose deletes the
 * file together with any backups named after it.
 */
using Xunit;

namespace PrayerWidget.Tests;

public class PrayerLogStoreTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so the GUID gives each test its own file.
    /// </summary>
    private readonly string _path = Path.Combine(Path.GetTempPath(), "prayer_log_" + Guid.NewGuid() + ".json");
    private static readonly DateTime Today = DateTime.Today;

    public void Dispose()
    {
        foreach (var file in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(_path) + "*"))
            File.Delete(file);
    }

    private PrayerLogStore Store() => new(_path);

    private static void Complete(PrayerLogStore store, DateTime day)
    {
        foreach (var key in PrayerKeys.All)
            store.SetStatus(day, key, PrayerStatus.Done);
    }

    [Fact]
    public void TickAndMosqueAreKeptThroughSave()
    {
        var store = Store();
        store.SetStatus(Today, PrayerKeys.Fajr, PrayerStatus.Done);
        // Only the mosque mark is set for Dhuhr, yet the reload below shows Dhuhr done as well.
        store.SetMosque(Today, PrayerKeys.Dhuhr, true);
        store.Save();

        var day = Store().FindDay(Today)!;
        Assert.Equal((int)PrayerStatus.Done, day.Get(PrayerKeys.Fajr));
        Assert.Equal((int)PrayerStatus.Done, day.Get(PrayerKeys.Dhuhr));
        Assert.True(day.IsMosque(PrayerKeys.Dhuhr));
        Assert.False(day.IsMosque(PrayerKeys.Fajr));
    }

    [Fact]
    public void UntickClearsTheMosqueMarkAndDropsAnEmptyDay()
    {
        var store = Store();
        store.SetStatus(Today, PrayerKeys.Fajr, PrayerStatus.Done);
        store.SetMosque(Today, PrayerKeys.Asr, true);

        store.SetStatus(Today, PrayerKeys.Asr, PrayerStatus.Unset);
        Assert.False(store.FindDay(Today)!.IsMosque(PrayerKeys.Asr));

        store.SetStatus(Today, PrayerKeys.Fajr, PrayerStatus.Unset);
        Assert.Null(store.FindDay(Today));
    }

    [Fact]
    public void BrokenFileLoadsEmptyAndIsKeptAsideFromTheNextSave()
    {
        const string broken = "{ \"Days\": [ not json";
        File.WriteAllText(_path, broken);
        var store = Store();
        Assert.Empty(store.Data.Days);
        Assert.Equal(0, store.TotalQada);
        Assert.All(PrayerKeys.All, k => Assert.Equal(0, store.Data.Qada[k]));

        store.Save();
        // Save leaves a .bak file next to the log that holds the unreadable text.
        Assert.Contains(Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(_path) + ".*.bak"), f => File.ReadAllText(f) == broken);
    }

    [Fact]
    public void QadaCountsDaysUpToYesterdayWithoutDoneOrQada()
    {
        var store = Store();
        store.SetStatus(Today.AddDays(-3), PrayerKeys.Fajr, PrayerStatus.Done);
        store.SetStatus(Today.AddDays(-1), PrayerKeys.Fajr, PrayerStatus.AsQada);
        store.SetStatus(Today.AddDays(-1), PrayerKeys.Asr, PrayerStatus.Missed);

        // The range runs from the first record, three days back, to yesterday. Fajr lacks Done or
        // AsQada only two days back, which gives 1. Asr lacks it on all three days, since Missed
        // is not counted as prayed.
        Assert.Equal(1, store.AutoQada(PrayerKeys.Fajr));
        Assert.Equal(3, store.AutoQada(PrayerKeys.Asr));
        Assert.Equal(3, store.AutoQada(PrayerKeys.Isha)); // today, unrecorded, is not counted
        // This is 1 for Fajr plus 3 each for Dhuhr, Asr, Maghrib and Isha.
        Assert.Equal(1 + 3 * 4, store.TotalQada);
    }

    [Fact]
    public void AdjustQadaMovesTheManualPartAndNeverGoesBelowZero()
    {
        var store = Store();
        store.SetStatus(Today.AddDays(-2), PrayerKeys.Fajr, PrayerStatus.Done);
        Assert.Equal(2, store.GetQada(PrayerKeys.Dhuhr));

        store.AdjustQada(PrayerKeys.Dhuhr, 5);
        Assert.Equal(7, store.GetQada(PrayerKeys.Dhuhr));

        store.AdjustQada(PrayerKeys.Dhuhr, -20);
        Assert.Equal(0, store.GetQada(PrayerKeys.Dhuhr));
        // Subtracting 20 from 7 stops the total at 0, so the manual part is held at -2, just
        // cancelling the automatic 2. Adding 1 then gives 1.
        Assert.Equal(-2, store.GetManualQada(PrayerKeys.Dhuhr));

        store.AdjustQada(PrayerKeys.Dhuhr, 1);
        Assert.Equal(1, store.GetQada(PrayerKeys.Dhuhr));
    }

    [Fact]
    public void StatsClampAtTheFirstRecordAndCountFiveChancesADay()
    {
        var store = Store();
        Assert.Equal((0, 0), store.Stats(Today.AddDays(-30), Today));

        Complete(store, Today.AddDays(-2));
        store.SetMosque(Today.AddDays(-1), PrayerKeys.Isha, true);
        store.SetStatus(Today, PrayerKeys.Fajr, PrayerStatus.AsQada);

        // The range is cut to the first record two days back, so 3 days give 15 chances. The 5
        // completed prayers, the mosque mark and the AsQada Fajr make 7.
        Assert.Equal((7, 15), store.Stats(Today.AddDays(-30), Today));
        Assert.Equal((1, 5), store.Stats(Today, Today));
        Assert.Equal(1, store.MosqueCount(PrayerKeys.Isha, Today.AddDays(-30), Today));
        Assert.Equal(0, store.MosqueCount(PrayerKeys.Isha, Today, Today));
        Assert.Equal(0, store.MosqueCount(PrayerKeys.Isha, Today, Today.AddDays(-1)));
    }

    [Fact]
    public void StreakCountsBackFromYesterdayUntilADayWithQada()
    {
        var store = Store();
        for (int i = 1; i <= 3; i++)
            Complete(store, Today.AddDays(-i));
        store.SetStatus(Today, PrayerKeys.Fajr, PrayerStatus.Done);
        // Today's unfinished day neither counts nor breaks the streak, which is counted from
        // yesterday.
        Assert.Equal(3, store.CurrentStreak());

        Complete(store, Today);
        Assert.Equal(4, store.CurrentStreak());

        store.SetStatus(Today.AddDays(-2), PrayerKeys.Asr, PrayerStatus.AsQada);
        // An AsQada prayer two days back ends the run, which leaves yesterday and today, now
        // complete.
        Assert.Equal(2, store.CurrentStreak());
    }
}
