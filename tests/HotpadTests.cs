/*
 * Tests the engine, editor and autostart against a driver context set up through environment
 * variables with two keyboards, KBD and PAD. Strokes are read from and written to temp files as
 * lines of device, code and state. Each test builds a fresh engine from a config file in which
 * profile A has no macros and profile B maps key 30 to "56 x 62".
 */
using Xunit;

namespace MacroKeyboard;

public class HotpadTests
{
    private readonly string files = Path.GetTempPath() + "hotpad-";
    private readonly nint context;
    private readonly MacroEngine engine;
    /// <summary>
    /// Collects the names reported by both ProfileChanged and ConfigReloaded.
    /// </summary>
    private string events = "";

    public HotpadTests()
    {
        Environment.SetEnvironmentVariable("INTERCEPTION_KEYBOARDS", "KBD,PAD");
        Environment.SetEnvironmentVariable("INTERCEPTION_INPUT", files + "in");
        Environment.SetEnvironmentVariable("INTERCEPTION_OUTPUT", files + "out");
        File.WriteAllText(files + "in", "");
        context = Interception.CreateContext();
        Save("PAD");
        engine = new MacroEngine(context, files + "json", Config.Load(files + "json"), MacroEngine.ResolveDevice(context, "PAD"));
        engine.ProfileChanged += name => events += name;
        engine.ConfigReloaded += name => events += name;
    }

    private void Save(string pad) => File.WriteAllText(files + "json", ("{'MacroDeviceHardwareId':'" + pad + "','Profiles':[" +
        "{'Name':'A'},{'Name':'B','Macros':[{'Key':30,'Keys':'56 x 62'}]}]}").Replace('\'', '"'));

    private string Run(string strokes)
    {
        File.WriteAllText(files + "in", strokes);
        engine.Start();
        // This gives the worker, which wakes every 100 ms at most, time to consume the input
        // before Stop.
        Thread.Sleep(700);
        engine.Stop();
        return File.ReadAllText(files + "out");
    }

    [Fact]
    public void PadKeysPlayTheSwitchedProfilesMacrosAndOtherKeysPass()
    {
        engine.SwitchTo("B");
        // PAD is device 2. Its key 30 press plays the macro with x skipped and its release is
        // dropped, while key 31 and device 1's key pass through unchanged.
        Assert.Equal(("B", "2 56 0\n2 62 0\n2 62 1\n2 56 1\n2 31 0\n1 30 0\n"), (events, Run("2 30 0\n2 30 1\n2 31 0\n1 30 0\n")));
    }

    [Fact]
    public void ReloadAfterSaveFindsThePadAgainAndKeepsTheProfile()
    {
        engine.SwitchTo("B");
        Save("KBD");
        engine.ReloadConfig();
        // After KBD is saved and the config reloaded, device 1 plays the macro while profile B is
        // kept, so both events report B.
        Assert.Equal(("BB", -1, "1 56 0\n1 62 0\n1 62 1\n1 56 1\n2 30 0\n"), (events, MacroEngine.ResolveDevice(context, "NONE"), Run("1 30 0\n2 30 0\n")));
    }

    [Fact]
    public void AutoStartTogglesTheRunValue()
    {
        AutoStart.Enable();
        Assert.True(AutoStart.IsEnabled());
        AutoStart.Disable();
        Assert.False(AutoStart.IsEnabled());
    }

    [Fact]
    public void EditorSaveWritesWhatItShows()
    {
        using var editor = new EditorWindow(context, files + "json", 1, engine);
        editor.Show();
        var bar = ((ToolStrip)editor.Controls[2]).Items;
        // Adds a macro to the first profile, A, and then fills its Keys column.
        bar[4].PerformClick();
        ((DataGridView)editor.Controls[0]).Rows[0].Cells[1].Value = "29 47";
        ((ToolStripComboBox)bar[2]).SelectedItem = "en";
        bar[5].PerformClick();
        var saved = Config.Load(files + "json");
        Assert.Equal(("KBD", "en", "29 47"), (saved.MacroDeviceHardwareId, saved.Language, saved.Profiles[0].Macros[0].Keys));
    }
}
