/*
 * Turns launch at sign-in on and off with a Hotpad value under the current user's Run key; any
 * value there counts as enabled.
 */
using Microsoft.Win32;

namespace MacroKeyboard;

internal static class AutoStart
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

    public static bool IsEnabled() => Registry.GetValue(@"HKEY_CURRENT_USER\" + RunKey, "Hotpad", null) is not null;

    /// <summary>
    /// The path is quoted so that a path with spaces runs as one command.
    /// </summary>
    public static void Enable() =>
        Registry.SetValue(@"HKEY_CURRENT_USER\" + RunKey, "Hotpad", "\"" + Application.ExecutablePath + "\"");

    public static void Disable()
    {
        using var key = Registry.CurrentUser.OpenSubKey(RunKey, writable: true);
        key?.DeleteValue("Hotpad", throwOnMissingValue: false);
    }
}
