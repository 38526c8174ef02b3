// Stand-in for Windows' UIAutomationTypes assembly: only the types that CaretProbe uses.
namespace System.Windows.Automation
{
    public class AutomationPattern { }
}

namespace System.Windows.Automation.Text
{
    public enum TextPatternRangeEndpoint { Start, End }

    public enum TextUnit { Character }
}
