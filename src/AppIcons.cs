/*
 * Loads the embedded icon at small icon size when taskbarSized, otherwise at the system's standard
 * icon size.
 */
namespace MacroKeyboard;

internal static class AppIcons
{
    public static Icon Load(bool taskbarSized) =>
        new(typeof(AppIcons).Assembly.GetManifestResourceStream("MacroKeyboard.Hotpad.ico"),
            taskbarSized ? SystemInformation.SmallIconSize : SystemInformation.IconSize);
}
