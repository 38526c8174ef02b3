/*
 * Answers caret-location queries over standard input and output. Main reads lines until "exit" or
 * end of input, and each "poll" line makes Read print one JSON object of caret bounds, or "null".
 * Read first asks Win32 for the foreground thread's caret and converts it to physical screen
 * pixels. If that yields nothing usable, it falls back to the focused UI Automation text element's
 * selection. Both paths pass their numbers through Bounds.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Text;

/// <summary>Reports the screen bounds of the foreground window's text caret on request.</summary>
internal class CaretProbe
{
    [DllImport("user32.dll")] private static extern IntPtr GetForegroundWindow();
    [DllImport("user32.dll")] private static extern uint GetWindowThreadProcessId(IntPtr window, out uint pid);
    [DllImport("user32.dll")] private static extern bool GetGUIThreadInfo(uint thread, ref GUITHREADINFO info);
    [DllImport("user32.dll")] private static extern bool ClientToScreen(IntPtr window, ref POINT point);
    [DllImport("user32.dll")] private static extern bool LogicalToPhysicalPointForPerMonitorDPI(IntPtr window, ref POINT point);
    [DllImport("user32.dll")] private static extern IntPtr GetWindowDpiAwarenessContext(IntPtr window);
    [DllImport("user32.dll")] private static extern IntPtr SetThreadDpiAwarenessContext(IntPtr context);
    [DllImport("user32.dll")] private static extern bool SetProcessDpiAwarenessContext(IntPtr context);

    /// <summary>
    /// Returns "null" for a non-finite position, or for a width outside 0–160 or a height outside
    /// 3–180. Invariant culture keeps a dot as the decimal separator in any locale. Width is raised
    /// to at least 2, so a width-0, height-18 caret reports width 2.
    /// </summary>
    private static string Bounds(double x, double y, double width, double height)
    {
        return double.IsNaN(x) || double.IsInfinity(x) || double.IsNaN(y) || double.IsInfinity(y)
            || width < 0 || width > 160 || height < 3 || height > 180 ? "null"
            : string.Format(CultureInfo.InvariantCulture, "{{\"x\":{0},\"y\":{1},\"width\":{2},\"height\":{3}}}", x, y, Math.Max(2.0, width), height);
    }

    private static string Read(uint ignorePid)
    {
        IntPtr window = GetForegroundWindow();
        uint pid;
        uint thread = GetWindowThreadProcessId(window, out pid);
        // Windows owned by the process whose id was passed on the command line are skipped.
        if (window == IntPtr.Zero || pid == ignorePid) return "null";

        GUITHREADINFO gui = new GUITHREADINFO();
        // GetGUIThreadInfo requires cbSize to hold the structure's size before the call.
        gui.cbSize = Marshal.SizeOf(gui);
        if (GetGUIThreadInfo(thread, ref gui) && gui.hwndCaret != IntPtr.Zero && gui.rcCaret.Bottom > gui.rcCaret.Top)
        {
            // The thread adopts the caret window's DPI awareness so its coordinates are converted
            // on that window's terms. The finally block restores the previous context even when
            // the method returns early.
            IntPtr originalDpi = SetThreadDpiAwarenessContext(GetWindowDpiAwarenessContext(gui.hwndCaret));
            try
            {
                POINT topLeft = new POINT { X = gui.rcCaret.Left, Y = gui.rcCaret.Top };
                POINT bottomRight = new POINT { X = gui.rcCaret.Right, Y = gui.rcCaret.Bottom };
                if (ClientToScreen(gui.hwndCaret, ref topLeft) && ClientToScreen(gui.hwndCaret, ref bottomRight)
                    && LogicalToPhysicalPointForPerMonitorDPI(gui.hwndCaret, ref topLeft)
                    && LogicalToPhysicalPointForPerMonitorDPI(gui.hwndCaret, ref bottomRight))
                {
                    // For example, corners (100,200) and (102,220) give width 2 and height 20.
                    string physicalBounds = Bounds(topLeft.X, topLeft.Y, bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y);
                    // If the foreground window changed during the query, the result is dropped and
                    // the automation path is tried instead.
                    if (physicalBounds != "null" && GetForegroundWindow() == window) return physicalBounds;
                }
            }
            finally { SetThreadDpiAwarenessContext(originalDpi); }
        }

        AutomationElement focused = AutomationElement.FocusedElement;
        if (focused == null || !focused.Current.HasKeyboardFocus || focused.Current.ProcessId == ignorePid
            || focused.Current.IsOffscreen) return "null";
        object patternValue;
        if (!focused.TryGetCurrentPattern(TextPattern.Pattern, out patternValue)) return "null";
        TextPatternRange[] selections = ((TextPattern)patternValue).GetSelection();
        // With zero or several selections there is no single caret position.
        if (selections == null || selections.Length != 1) return "null";
        TextPatternRange caret = selections[0].Clone();
        // Moving the start endpoint to the end collapses the selection to an empty range at its
        // end.
        caret.MoveEndpointByRange(TextPatternRangeEndpoint.Start, caret, TextPatternRangeEndpoint.End);
        Rect[] rectangles = caret.GetBoundingRectangles();
        if (rectangles.Length == 0)
        {
            // An empty range may report no rectangles, so it is widened to the surrounding
            // character and that box is measured.
            caret.ExpandToEnclosingUnit(TextUnit.Character);
            rectangles = caret.GetBoundingRectangles();
        }
        if (rectangles.Length == 0 || GetForegroundWindow() != window) return "null";
        Rect bounds = rectangles[0];
        return Bounds(bounds.X, bounds.Y, bounds.Width, bounds.Height);
    }

    private struct RECT { public int Left; public int Top; public int Right; public int Bottom; }
    private struct POINT { public int X; public int Y; }
    /// <summary>
    /// Field order mirrors the native structure, because it is marshalled by position.
    /// </summary>
    private struct GUITHREADINFO { public int cbSize; public uint flags; public IntPtr hwndActive; public IntPtr hwndFocus; public IntPtr hwndCapture; public IntPtr hwndMenuOwner; public IntPtr hwndMoveSize; public IntPtr hwndCaret; public RECT rcCaret; }

    [MTAThread]
    private static void Main(string[] args)
    {
        // Screen coordinates are measured in physical display pixels. Without
        // per-monitor awareness, the unmarked UIA process reports logical
        // coordinates on a scaled monitor and the overlay lands above the caret.
        SetProcessDpiAwarenessContext(new IntPtr(-4)); // DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2
        uint ignorePid = 0;
        // A missing or unparsable argument leaves ignorePid at 0.
        if (args.Length > 0) uint.TryParse(args[0], out ignorePid);
        string line;
        while ((line = Console.ReadLine()) != null && line != "exit")
        {
            if (line != "poll") continue;
            // Any exception is reported as "null", so each poll still gets exactly one reply line.
            try { Console.WriteLine(Read(ignorePid)); }
            catch { Console.WriteLine("null"); }
            // Flushing delivers the reply right away rather than leaving it in the buffer.
            Console.Out.Flush();
        }
    }
}
