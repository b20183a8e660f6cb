/*
 * Shows two linked grids for editing profiles and their macros, with a toolbar to pick the macro
 * keyboard and language and to save. It edits its own copy of the config read from configPath, so
 * changes reach disk only through Save. The engine supplies only the active profile name, which
 * UpdateActiveProfile can refresh later.
 */
namespace MacroKeyboard;

internal sealed class EditorWindow : Form
{
    private readonly ToolStripLabel activeLabel = new();
    private readonly bool turkish;

    public EditorWindow(nint context, string configPath, int device, MacroEngine engine)
    {
        var config = Config.Load(configPath);
        // Any language other than tr shows English text.
        turkish = config.Language == "tr";
        Text = L("Hotpad — Makrolar", "Hotpad — Macros");
        Icon = AppIcons.Load(taskbarSized: false);
        Width = 820;
        UpdateActiveProfile(engine.ActiveProfileName);

        var ids = Enumerable.Range(1, 10).Select(d => Interception.HardwareId(context, d)).ToList();
        var pad = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        pad.Items.AddRange(ids.Where(id => id != "").ToArray<object>());
        // device is 1-based, so device 1 selects ids[0]; zero or below leaves no pad chosen.
        pad.SelectedItem = device > 0 ? ids[device - 1] : null;
        var language = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 40, Items = { "tr", "en" } };
        language.SelectedItem = config.Language;

        // Under Mono a child BindingSource ignores its parent, and user-added rows crash.
        var macroGrid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false };
        var profiles = new BindingSource();
        var profileGrid = new DataGridView { Dock = DockStyle.Left, AllowUserToAddRows = false, DataSource = profiles };
        // Ends the pending cell edit before the list is swapped, so the edit commits to the
        // profile being left; each profile's Macros gets a fresh BindingSource.
        profiles.CurrentChanged += (_, _) =>
        {
            macroGrid.EndEdit();
            macroGrid.DataSource = profiles.Current is Profile p ? new BindingSource { DataSource = p.Macros } : null;
            profileGrid.Focus();
        };
        // Set after the handler is attached so that the first profile's macros load too.
        profiles.DataSource = config.Profiles;

        var bar = new ToolStrip();
        bar.Items.AddRange(new ToolStripItem[] { new ToolStripLabel(L("Makro klavyesi:", "Macro keyboard:")), pad, language });
        bar.Items.Add(L("Profil ekle", "Add profile"), null, (_, _) => profiles.AddNew());
        bar.Items.Add(L("Makro ekle", "Add macro"), null, (_, _) => (macroGrid.DataSource as BindingSource)?.AddNew());
        bar.Items.Add(L("Kaydet", "Save"), null, (_, _) =>
        {
            profileGrid.EndEdit();
            macroGrid.EndEdit();
            // When no pad is chosen, the stored hardware id is kept.
            config.MacroDeviceHardwareId = pad.SelectedItem as string ?? config.MacroDeviceHardwareId;
            config.Language = (string)language.SelectedItem;
            config.Save(configPath);
        });
        bar.Items.Add(activeLabel);
        // The fill grid comes first so it takes only the space the bar and left grid leave; the
        // tests reach controls and toolbar items by these positions.
        Controls.AddRange(new Control[] { macroGrid, profileGrid, bar });
    }

    public void UpdateActiveProfile(string name) => activeLabel.Text = L("Aktif profil: ", "Active profile: ") + name;

    private string L(string tr, string en) => turkish ? tr : en;
}
