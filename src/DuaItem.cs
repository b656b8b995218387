namespace PrayerWidget;

/// <summary>
/// One dua of the list: a text dua read from doa.json (names match its keys), or a built-in
/// picture shown from ImagePath.
/// </summary>
public class DuaItem
{
    public string title { get; set; } = "";
    public string arabic_text { get; set; } = "";
    public string persian_text { get; set; } = "";
    public bool IsImage { get; set; }
    public string ImagePath { get; set; } = "";
}
