/*
 * Named glyph strings for the UI to show as icons, plus three properties that choose a direction
 * glyph on each read from the current value of DrariDor.Data.L.Ar.
 */
using System.Windows.Controls;

namespace DrariDor.UI;

/// <summary>Segoe MDL2 Assets iconography.</summary>
public static class Ic
{
	/// <summary>
	/// Each constant is a single UTF-16 character; being const, its value is copied into calling
	/// code at compile time, so changing one needs dependent assemblies rebuilt.
	/// </summary>
	public const string Home = "\uE80F", Courses = "\uE7BE", Library = "\uE8F1", Chat = "\uE8BD", Settings = "\uE713";
	public const string Search = "\uE721", Clock = "\uE823", Play = "\uE768", Lock = "\uE72E", Check = "\uE73E";
	public const string Completed = "\uE930", Star = "\uE735", StarEmpty = "\uE734", Mail = "\uE715", Phone = "\uE717";
	public const string Globe = "\uE774", People = "\uE716", Document = "\uE8A5", Help = "\uE897", Info = "\uE946";
	public const string Refresh = "\uE72C", Share = "\uE72D", Send = "\uE724", Sun = "\uE706", Moon = "\uE708";
	public const string ChevronDown = "\uE70D", ChevronLeft = "\uE76B", ChevronRight = "\uE76C";
	public const string Download = "\uE896", Attach = "\uE723", Video = "\uE714", Cancel = "\uE711", Certificate = "\uEB95";
	public const string Timer = "\uE916", Pictures = "\uE8B9", Contact = "\uE77B", More = "\uE712";
	public const string Back = "\uE72B", Forward = "\uE72A", OpenOut = "\uE8A7";
	public const string Shield = "\uEA18", MapPin = "\uE707", Health = "\uE95E", Soccer = "\uE805", Fitness = "\uE7C1";

	/// <summary>
	/// Evaluated on every access, so a change to Ar affects only later reads; a string already
	/// taken keeps its old glyph.
	/// </summary>
	public static string Next => DrariDor.Data.L.Ar ? Back : Forward;   // "next" points away from reading direction
	public static string Prev => DrariDor.Data.L.Ar ? Forward : Back;
	/// <summary>
	/// With Ar true this yields ChevronLeft, in step with Next yielding Back.
	/// </summary>
	public static string ChevronNext => DrariDor.Data.L.Ar ? ChevronLeft : ChevronRight;
}
