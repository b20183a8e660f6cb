/*
 * Starts the tray app with a driver context and the macros.json file beside the executable, unless
 * another instance already exists.
 */
namespace MacroKeyboard;

internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        // Opening succeeds only if another process made the event; setting it signals that
        // instance, and this process exits with 0.
        if (EventWaitHandle.TryOpenExisting("Local\\MacroKeyboard.OpenEditor", out var running))
        {
            running.Set();
            return 0;
        }
        nint context = Interception.CreateContext();
        int exitCode = Tray.RunTray(context, AppDomain.CurrentDomain.BaseDirectory + "macros.json", args.Contains("--edit"));
        Interception.DestroyContext(context);
        return exitCode;
    }
}

internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
