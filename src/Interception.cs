/*
 * Declares the interception driver calls used to filter, receive and resend key strokes by device
 * number, and turns a device's hardware id into text.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace MacroKeyboard;

// The Interception driver's C API; x64 has one calling convention.
internal static class Interception
{
    private const string Dll = "interception.dll";
    /// <summary>
    /// This bit in KeyStroke.State marks a key release; when it is clear, the stroke is a press.
    /// </summary>
    public const ushort KeyUp = 1;

    public struct KeyStroke
    {
        public ushort Code, State;
        public uint Information;
    }

    /// <summary>
    /// MacroEngine's isPad returns 1 for the pad device and 0 for all others.
    /// </summary>
    public delegate int Predicate(int device);

    [DllImport(Dll, EntryPoint = "interception_create_context")]
    public static extern nint CreateContext();
    [DllImport(Dll, EntryPoint = "interception_destroy_context")]
    public static extern void DestroyContext(nint context);
    [DllImport(Dll, EntryPoint = "interception_set_filter")]
    public static extern void SetFilter(nint context, Predicate predicate, ushort filter);
    [DllImport(Dll, EntryPoint = "interception_wait_with_timeout")]
    public static extern int WaitWithTimeout(nint context, uint milliseconds);
    [DllImport(Dll, EntryPoint = "interception_receive")]
    public static extern int Receive(nint context, int device, ref KeyStroke stroke, uint count);
    [DllImport(Dll, EntryPoint = "interception_send")]
    public static extern int Send(nint context, int device, ref KeyStroke stroke, uint count);
    [DllImport(Dll, EntryPoint = "interception_get_hardware_id")]
    private static extern int GetHardwareId(nint context, int device, byte[] buffer, int size);

    public static string HardwareId(nint context, int device)
    {
        // The returned count is used as the number of bytes to decode as UTF-16, so a count of
        // zero gives an empty string, which the editor drops from its list.
        var buffer = new byte[512];
        return Encoding.Unicode.GetString(buffer, 0, GetHardwareId(context, device, buffer, buffer.Length));
    }
}
