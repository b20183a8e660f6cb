/*
 * Holds the JSON settings: the UI language, the macro keyboard's hardware id, and named profiles
 * that each map a scan code to a space-separated key list.
 */
using System.ComponentModel;
using System.Text.Json;

namespace MacroKeyboard;

internal sealed class Config
{
    public string Language { get; set; } = "tr";
    public string? MacroDeviceHardwareId { get; set; }
    public List<Profile> Profiles { get; set; } = new();

    /// <summary>
    /// A file holding only null makes this return null.
    /// </summary>
    public static Config Load(string path) => JsonSerializer.Deserialize<Config>(File.ReadAllText(path))!;

    public void Save(string path) =>
        File.WriteAllText(path, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
}

internal sealed class Profile
{
    public string Name { get; set; } = "";
    /// <summary>
    /// Hidden so that the editor's profile grid shows no Macros column.
    /// </summary>
    [Browsable(false)]
    public List<Macro> Macros { get; set; } = new();
}

internal sealed class Macro
{
    public ushort Key { get; set; }
    public string Keys { get; set; } = "";
}
