/*
 * Holds name and integer value pairs for option lists; the parameterless constructors allow
 * creation without arguments, and Name defaults to empty rather than null.
 */
namespace PrayerWidget;

public class CalcOption
{
    public string Name { get; set; } = "";
    public int Value { get; set; }
    public CalcOption() { }
    public CalcOption(string name, int value) { Name = name; Value = value; }
}

public class AsrOption
{
    public string Name { get; set; } = "";
    public int Value { get; set; }
    public AsrOption() { }
    public AsrOption(string name, int value) { Name = name; Value = value; }
}
