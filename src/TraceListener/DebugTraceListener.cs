using System.Diagnostics;

namespace ZalbeLio.TraceListener;

/// <summary>
/// A TraceListener that breaks into the debugger when a trace line is written.
/// </summary>
public class DebugTraceListener : System.Diagnostics.TraceListener
{
    public override void Write(string? message)
    {
        // Do nothing.
    }

    public override void WriteLine(string? message)
    {
        // Only complete lines break; Write alone never pauses, and with no debugger attached the
        // runtime may offer to launch one.
        Debugger.Break();
    }
}
