/*
 * Runs a worker thread that takes strokes from the pad device, plays the active profile's macro
 * when a mapped key is pressed, and resends strokes of unmapped keys unchanged. Start installs the
 * device filter before the loop begins; Stop clears the flag and waits for the thread. SwitchTo
 * and ReloadConfig replace the active profile and report its name through events.
 */
namespace MacroKeyboard;

internal sealed class MacroEngine(nint context, string configPath, Config config, int device)
{
    private Profile active = config.Profiles.FirstOrDefault() ?? new Profile();
    // Kept in a field while the driver holds it.
    private readonly Interception.Predicate isPad = d => d == device ? 1 : 0;
    private Thread? thread;
    private volatile bool running;

    public event Action<string>? ProfileChanged;
    public event Action<string>? ConfigReloaded;
    public string ActiveProfileName => active.Name;
    public IEnumerable<string> ProfileNames => config.Profiles.Select(p => p.Name);

    /// <summary>
    /// Checks devices 1 to 10 in order and returns the first whose hardware id matches, or -1; a
    /// null id matches none.
    /// </summary>
    public static int ResolveDevice(nint context, string? hardwareId) =>
        Enumerable.Range(1, 10).Where(d => Interception.HardwareId(context, d) == hardwareId).DefaultIfEmpty(-1).First();

    public void Start()
    {
        // isPad reads device on each call, so a device changed by ReloadConfig applies once the
        // filter is set here again.
        Interception.SetFilter(context, isPad, 0xFFFF);
        running = true;
        thread = new Thread(Run);
        thread.Start();
    }

    public void Stop()
    {
        running = false;
        thread?.Join();
    }

    public void SwitchTo(string name)
    {
        // Throws when no profile has this name, which leaves the active profile unchanged.
        active = config.Profiles.First(p => p.Name == name);
        ProfileChanged?.Invoke(name);
    }

    public void ReloadConfig()
    {
        config = Config.Load(configPath);
        device = ResolveDevice(context, config.MacroDeviceHardwareId);
        // Keeps the same profile by name across reloads, falls back to the first profile if that
        // name is gone, and uses an empty profile if there are none.
        active = config.Profiles.Find(p => p.Name == active.Name) ?? config.Profiles.FirstOrDefault() ?? new Profile();
        ConfigReloaded?.Invoke(active.Name);
    }

    private void Run()
    {
        var stroke = new Interception.KeyStroke();
        while (running)
        {
            // The 100 ms timeout lets the loop notice that running has turned false; any result of
            // zero or less is skipped.
            int pad = Interception.WaitWithTimeout(context, 100);
            if (pad <= 0 || Interception.Receive(context, pad, ref stroke, 1) <= 0)
            {
                continue;
            }
            var macro = active.Macros.Find(m => m.Key == stroke.Code);
            if (macro is null)
            {
                Interception.Send(context, pad, ref stroke, 1);
            }
            else if ((stroke.State & Interception.KeyUp) == 0)
            {
                // Downs in order, ups in reverse; words that are no scan code are skipped.
                var codes = macro.Keys.Split(' ').Where(w => ushort.TryParse(w, out _)).Select(ushort.Parse).ToList();
                // For example, Keys "56 x 62" gives codes 56 and 62 and sends 56 down, 62 down, 62
                // up, 56 up; releases of the macro key itself are dropped.
                var strokes = codes.Select(c => new Interception.KeyStroke { Code = c }).Concat(
                    Enumerable.Reverse(codes).Select(c => new Interception.KeyStroke { Code = c, State = Interception.KeyUp })).ToArray();
                for (int i = 0; i < strokes.Length; i++)
                {
                    Interception.Send(context, pad, ref strokes[i], 1);
                }
            }
        }
    }
}
