using System.ComponentModel;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Media;

namespace PrayerWidget;

/// <summary>
/// Bindable state for one prayer row: name, time text, key, and the ticked, mosque, availability,
/// check-visibility and colour values a view shows. Every setter except ForeColor raises
/// PropertyChanged only when the value actually changes.
/// </summary>
public class PrayerItem : INotifyPropertyChanged
{
    public string Name { get; set; } = "";
    public string Time { get; set; } = "";
    public string Key { get; set; } = "";

    private bool _isTicked = false;
    public bool IsTicked
    {
        get => _isTicked;
        set { if (_isTicked != value) { _isTicked = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsTicked))); } }
    }

    private System.Windows.Visibility _checkVisibility = System.Windows.Visibility.Collapsed;
    public System.Windows.Visibility CheckVisibility
    {
        get => _checkVisibility;
        set { if (_checkVisibility != value) { _checkVisibility = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CheckVisibility))); } }
    }

    private bool _isMosque = false;
    public bool IsMosque
    {
        get => _isMosque;
        set { if (_isMosque != value) { _isMosque = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsMosque))); } }
    }

    private bool _isAvailable = true;
    public bool IsAvailable
    {
        get => _isAvailable;
        // CheckTooltip and MosqueTooltip are computed from IsAvailable and have no setters, so
        // their change is announced here. While the item is unavailable, both return the same
        // text.
        set { if (_isAvailable != value) { _isAvailable = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAvailable))); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CheckTooltip))); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MosqueTooltip))); } }
    }

    public string CheckTooltip => IsAvailable ? "انجام شد؟ کلیک کنید" : "هنوز وقت این نماز نرسیده است";
    public string MosqueTooltip => IsAvailable ? "در مسجد (جماعت) خوانده شد" : "هنوز وقت این نماز نرسیده است";

    private System.Windows.Media.Brush _foreColor = System.Windows.Media.Brushes.White;
    public System.Windows.Media.Brush ForeColor
    {
        get => _foreColor;
        // Raises PropertyChanged on every assignment, even when the same brush is set again.
        set { _foreColor = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ForeColor))); }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}
