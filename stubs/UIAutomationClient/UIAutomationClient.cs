// Stand-in for Windows' UIAutomationClient assembly: the focused element is the "focus" line of the
// desktop file that STUB_DESKTOP names, read again at each call. Holds only the members that
// CaretProbe calls.
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Automation.Text;

namespace System.Windows.Automation
{
    public class AutomationElement
    {
        // PID KEYBOARDFOCUS OFFSCREEN [X Y CHARWIDTH HEIGHT [START END]...]
        private readonly double[] focus;

        private AutomationElement(double[] focus) { this.focus = focus; }

        public static AutomationElement FocusedElement
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("STUB_DESKTOP");
                string line = File.Exists(path) ? File.ReadLines(path).LastOrDefault(l => l.StartsWith("focus ")) : null;
                return line == null ? null : new AutomationElement(line.Split().Skip(1).Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray());
            }
        }

        public AutomationElementInformation Current { get { return new AutomationElementInformation(focus); } }

        public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject)
        {
            patternObject = pattern == TextPattern.Pattern && focus.Length >= 7 ? new TextPattern(focus) : null;
            return patternObject != null;
        }

        /// <summary>
        /// This compares references, and each FocusedElement read builds a new object, so two reads
        /// never match; the real class compares elements by runtime identity.
        /// </summary>
        public static bool operator ==(AutomationElement left, AutomationElement right) { return ReferenceEquals(left, right); }

        public static bool operator !=(AutomationElement left, AutomationElement right) { return !ReferenceEquals(left, right); }

        public struct AutomationElementInformation
        {
            private readonly double[] focus;

            internal AutomationElementInformation(double[] focus) { this.focus = focus; }

            public int ProcessId { get { return (int)focus[0]; } }
            public bool HasKeyboardFocus { get { return focus[1] != 0; } }
            public bool IsOffscreen { get { return focus[2] != 0; } }
        }
    }

    public class TextPattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern();
        private readonly double[] focus;

        internal TextPattern(double[] focus) { this.focus = focus; }

        public TextPatternRange[] GetSelection()
        {
            return Enumerable.Range(0, (focus.Length - 7) / 2)
                .Select(i => new TextPatternRange(focus, (int)focus[7 + 2 * i], (int)focus[8 + 2 * i])).ToArray();
        }
    }
}

namespace System.Windows.Automation.Text
{
    /// <summary>Characters START to END of the focused element's one line of text.</summary>
    public class TextPatternRange
    {
        private readonly double[] focus;
        private int start, end;

        internal TextPatternRange(double[] focus, int start, int end) { this.focus = focus; this.start = start; this.end = end; }

        public TextPatternRange Clone() { return new TextPatternRange(focus, start, end); }

        public void MoveEndpointByRange(TextPatternRangeEndpoint endpoint, TextPatternRange targetRange, TextPatternRangeEndpoint targetEndpoint)
        {
            int point = targetEndpoint == TextPatternRangeEndpoint.Start ? targetRange.start : targetRange.end;
            if (endpoint == TextPatternRangeEndpoint.Start) start = point; else end = point;
        }

        public Rect[] GetBoundingRectangles()
        {
            return start == end ? new Rect[0] : new[] { new Rect(focus[3] + start * focus[5], focus[4], (end - start) * focus[5], focus[6]) };
        }

        /// <summary>
        /// The unit is ignored and only an empty range changes, growing by one character; the real
        /// method expands to the enclosing unit of the given kind.
        /// </summary>
        public void ExpandToEnclosingUnit(TextUnit unit) { if (start == end) end++; }
    }
}
