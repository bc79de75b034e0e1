using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace Toolbar.Tests
{
    /// <summary>The control libraries' rules (FlyoutControl, ToolbarControls), inside the toolbar instance the host started.</summary>
    [Collection("probe")]
    public class ControlsTests
    {
        private readonly ProbeHost probe;

        public ControlsTests(ProbeHost probe)
        {
            this.probe = probe;
        }

        [Fact]
        public void TextIsFittedWithAnEllipsis()
        {
            // Width 60 at 5 pixels a character; two rows of 10 characters; the truncated block keeps the full text as tooltip.
            Assert.Equal("Hello won...|True|Short|False|aaaa bbbb cccc dd...|True|26|Hello won...|Hello wonderful world|Visible", Call("FitText"));
        }

        [Fact]
        public void FlowWrapsTextAndLinksOverLines()
        {
            // The link that does not fit moves whole to line 2; the text wrapped onto the last line keeps its rest and font.
            Assert.Equal("'aaaa bbbb cccc'+[]G | [read more]G+'dddd 'G | 'eeee ffff gggg'G", Call("FlowText"));
            string clicked = probe.Host.Execute("click toolbar flowLinkMore");
            Assert.Single(Regex.Matches(clicked, "navigated to http://news.example/more"));
            Assert.Equal("link clicked", Call("TakeEvents"));
            Call("Clear");
        }

        [Fact]
        public void HolsterPlacesButtonsAndReportsOverflow()
        {
            Assert.Equal("b0@0,b1@42,b2@84|3|b3,b4|overflow@126", Call("Holster", 150.0));
            Assert.Equal("b0@0,b1@42,b2@84,b3@126,b4@168|5||overflow hidden", Call("Holster", 300.0));
            Call("Clear");
        }

        [Fact]
        public void VerticalTabsSelectTheChosenTab()
        {
            Call("ShowTabs");
            Assert.Contains("\"3\"", probe.Host.Execute("tree toolbar"));
            probe.Host.Execute("select toolbar verticalTabsListBox Sports");
            probe.Host.Execute("select toolbar verticalTabsListBox 2");
            Assert.Equal("selected Sports 1;selected Weather 2", Call("TakeEvents"));
            Call("Clear");
        }

        [Fact]
        public void DialogReportsOkOrCancelAndTurnsBlackInHighContrast()
        {
            Assert.Equal("#FF000000,#FF000000|#FFFFFFFF", Call("ShowDialog", "whiteBlack"));
            Assert.Equal("#FFFFFFFF,#FFE8EEF5|#FF000000", Call("ShowDialog", new object[] { null }));
            Assert.Contains("\"Proceed?\"", probe.Host.Execute("tree toolbar"));
            probe.Host.Execute("click toolbar OkButton");
            probe.Host.Execute("click toolbar CancelButton");
            Assert.Equal("OK;Cancel", Call("TakeEvents"));
            Call("Clear");
        }

        [Fact]
        public void FlyoutManagerRefusesAnOpenWhileTheFlyoutIsBeingCreated()
        {
            // Rendering refuses (and keeps the flyout); Rendered and Destroying close and drop it; Destroyed drops it.
            Assert.Equal("0:refused kept,open refused,Close,1:ready dropped,Close,2:ready dropped,3:ready dropped", Call("FlyoutStates", new object[] { new[] { 0, 1, 2, 3 } }));
        }

        private object Call(string method, params object[] args)
        {
            System.Type type = probe.Host.Instance("toolbar").GetType("Toolbar.Tests", "Toolbar.Tests.ControlsProbe");
            try
            {
                return type.GetMethod(method).Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }
}
