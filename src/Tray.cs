/*
 * Runs the app as a tray icon around the macro engine. It creates a config file if none exists,
 * reads the language and pad device from it, builds the tray menu, starts the engine, and then
 * runs a message loop with no window. Engine events arrive on another thread and are passed
 * through a hidden control's BeginInvoke, which updates the tooltip, the profile checkmarks and
 * the balloon tips. The editor can be opened from the menu, by double-clicking the icon, at
 * startup, or through a named event that is checked on a timer, and one window is reused while it
 * stays open.
 */
namespace MacroKeyboard;

/// <summary>
/// Notification-area front end for the macro pad. It opens the device, runs the
/// macro engine and offers profile switching, the editor and autostart from the
/// tray menu.
/// </summary>
internal static class Tray
{
    /// <summary>
    /// Blocks inside Application.Run until Exit is clicked, then returns 0. A pad that cannot be
    /// resolved forces openEditor to true.
    /// </summary>
    public static int RunTray(nint context, string configPath, bool openEditor = false)
    {
        ApplicationConfiguration.Initialize();

        if (!File.Exists(configPath))
        {
            // Seed an empty profile so the editor has something to show on first run.
            var seed = new Config { Profiles = { new Profile { Name = "Genel" } } };
            seed.Save(configPath);
        }

        var bootConfig = Config.Load(configPath);
        // Only the exact value "tr" selects Turkish, and any other value gives English. L reads
        // the captured turkish variable, so reassigning it later changes all text built after that
        // point.
        bool turkish = bootConfig.Language == "tr";
        string L(string tr, string en) => turkish ? tr : en;

        int index = MacroEngine.ResolveDevice(context, bootConfig.MacroDeviceHardwareId);
        // A negative index means the configured pad was not found. The engine is still created
        // with that index.
        if (index < 0)
        {
            openEditor = true; // no pad to observe — send the user to the editor
        }

        var engine = new MacroEngine(context, configPath, bootConfig, index);

        // WinForms requires a handle for BeginInvoke. The engine calls back from
        // another thread, so all UI work is pushed through this control first.
        using var marshal = new Control();
        // Reading Handle creates the window handle on this thread. Without it, BeginInvoke would
        // throw when the first engine event or the deferred editor open arrives.
        _ = marshal.Handle;

        using var notify = new NotifyIcon
        {
            Icon = AppIcons.Load(taskbarSized: true),
            Visible = true,
            Text = "Hotpad — " + engine.ActiveProfileName,
        };

        var menu = new ContextMenuStrip();
        var profileMenu = new ToolStripMenuItem(L("Profil", "Profile"));
        // Clears and rebuilds the submenu from the engine's current profile list. Each click
        // handler captures its own name.
        void RebuildProfileMenu()
        {
            profileMenu.DropDownItems.Clear();
            foreach (var name in engine.ProfileNames)
            {
                var item = new ToolStripMenuItem(name)
                {
                    Checked = name == engine.ActiveProfileName,
                };
                item.Click += (_, _) => engine.SwitchTo(name);
                profileMenu.DropDownItems.Add(item);
            }
        }
        RebuildProfileMenu();
        var editItem = new ToolStripMenuItem(L("Makroları Düzenle…", "Edit macros…"));
        var autostartItem = new ToolStripMenuItem(L("Windows ile başlat", "Start with Windows"))
        {
            Checked = AutoStart.IsEnabled(),
        };
        var exitItem = new ToolStripMenuItem(L("Çıkış", "Exit"));

        menu.Items.Add(new ToolStripMenuItem("Hotpad") { Enabled = false });
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add(profileMenu);
        menu.Items.Add(editItem);
        menu.Items.Add(autostartItem);
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add(exitItem);
        notify.ContextMenuStrip = menu;

        EditorWindow? editorWindow = null;

        void OpenEditor()
        {
            // If a window is still alive, it is restored and brought forward instead of creating a
            // second one.
            if (editorWindow is not null && !editorWindow.IsDisposed)
            {
                editorWindow.WindowState = FormWindowState.Normal;
                editorWindow.Show();
                editorWindow.Activate();
                return;
            }

            // Reads the config from disk again, so the device index follows the latest saved
            // hardware id rather than bootConfig.
            var cfg = Config.Load(configPath);
            int idx = MacroEngine.ResolveDevice(context, cfg.MacroDeviceHardwareId);
            editorWindow = new EditorWindow(context, configPath, idx, engine);
            // Closing the editor makes the engine reload its config and refreshes the menu and
            // tooltip. Clearing the reference means the next open builds a new window.
            editorWindow.FormClosed += (_, _) =>
            {
                engine.ReloadConfig();
                RebuildProfileMenu();
                notify.Text = "Hotpad — " + engine.ActiveProfileName;
                editorWindow = null;
            };
            editorWindow.Show();
            editorWindow.Activate();
        }

        // Another instance sets this event to ask for the editor; it is polled on
        // the UI thread so the editor is always opened here.
        using var openSignal = new EventWaitHandle(false, EventResetMode.AutoReset, "Local\\MacroKeyboard.OpenEditor");
        using var openPoll = new System.Windows.Forms.Timer { Interval = 250 };
        // WaitOne(0) does not block the UI thread. Because the event is auto-reset, each signal
        // opens the editor only once.
        openPoll.Tick += (_, _) => { if (openSignal.WaitOne(0)) OpenEditor(); };
        openPoll.Start();

        editItem.Click += (_, _) => OpenEditor();
        notify.DoubleClick += (_, _) => OpenEditor();

        autostartItem.Click += (_, _) =>
        {
            // Toggles based on the real registry state rather than the checkmark, then reads that
            // state back so a failed change shows correctly.
            if (AutoStart.IsEnabled())
            {
                AutoStart.Disable();
            }
            else
            {
                AutoStart.Enable();
            }
            autostartItem.Checked = AutoStart.IsEnabled();
        };

        exitItem.Click += (_, _) =>
        {
            engine.Stop();
            notify.Visible = false;
            Application.Exit();
        };

        engine.ProfileChanged += name => marshal.BeginInvoke(() =>
        {
            notify.Text = "Hotpad — " + name;
            editorWindow?.UpdateActiveProfile(name);
            foreach (ToolStripMenuItem item in profileMenu.DropDownItems)
            {
                // Matches items by their text, so every item whose text equals the name gets
                // checked.
                item.Checked = item.Text == name;
            }
            notify.BalloonTipTitle = L("Profil değişti", "Profile changed");
            notify.BalloonTipText = name;
            notify.ShowBalloonTip(1000);
        });

        engine.ConfigReloaded += name => marshal.BeginInvoke(() =>
        {
            // Reloads the file to pick up a language change, then relabels each menu item through
            // L.
            turkish = Config.Load(configPath).Language == "tr";
            profileMenu.Text = L("Profil", "Profile");
            editItem.Text = L("Makroları Düzenle…", "Edit macros…");
            autostartItem.Text = L("Windows ile başlat", "Start with Windows");
            autostartItem.Checked = AutoStart.IsEnabled();
            exitItem.Text = L("Çıkış", "Exit");
            RebuildProfileMenu();

            notify.Text = "Hotpad — " + name;
            notify.BalloonTipTitle = L("Makrolar güncellendi", "Macros updated");
            notify.BalloonTipText = L("macros.json yeniden yüklendi.", "Reloaded macros.json.");
            notify.ShowBalloonTip(1000);
        });

        engine.Start();

        if (openEditor)
        {
            // Queued so it runs once Application.Run starts handling messages.
            marshal.BeginInvoke(OpenEditor);
        }

        notify.BalloonTipTitle = L("Hotpad çalışıyor", "Hotpad is running");
        notify.BalloonTipText = L("Aktif profil: ", "Active profile: ") + engine.ActiveProfileName;
        notify.ShowBalloonTip(1500);

        // With no main form, this loop ends only when Application.Exit is called.
        Application.Run();

        // Runs on every graceful exit path (the tray has no Form).
        engine.Stop();
        return 0;
    }
}

/// <summary>
/// Each member has an explicit value of 0, 1 or 2.
/// </summary>
internal enum CaptionGlyph
{
    Minimize = 0,
    Maximize = 1,
    Close = 2,
}
