/*
 * Loads Connect into an OutlookHost the way Outlook loads a COM add-in, then checks three things:
 * the add-in attaches to the host's application, every ribbon feature gets a label and a screentip
 * from the language texts, and clicking the toggle button invalidates it.
 */
using OutlookStandIn;
using System;
using Xunit;
using ZenveRo.Function;

// GlobalHelper's helpers are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenveRo.Tests
{
    /// <summary>
    /// The add-in's start as Outlook runs it (through the stand-in's LoadAddIn), up to where WPF begins.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void LoadedAddInJoinsOutlooksApplicationRibbonAndEvents()
        {
            var host = new OutlookHost();
            var connect = new Connect();
            // Connect is loaded under its own ProgId, and UnloadAddIn in the finally block runs
            // even if an assertion fails.
            host.LoadAddIn(connect, Connect.ProgId);
            try
            {
                Assert.Same(host, GlobalHelper.CurrentOutlook.OutlookApplication);
                var lang = GlobalHelper.CurrentLang;
                foreach (RibbonHelper.RibbonFeature feature in Enum.GetValues(typeof(RibbonHelper.RibbonFeature)))
                {
                    var id = feature.ToString();
                    var label = host.Ribbon.GetLabel(id);
                    Assert.False(string.IsNullOrEmpty(label), id);
                    // Labels use the feature form of a text (GetXMLText with true), while
                    // screentips use the plain text stored under the ID followed by
                    // lang.Screentip.
                    Assert.Equal(lang.GetXMLText(id, true), label);
                    var screentip = connect.GetScreentip(new HostRibbonControl(id));
                    Assert.False(string.IsNullOrEmpty(screentip), id);
                    Assert.Equal(lang.GetXMLText(id + lang.Screentip), screentip);
                }

                var toggle = RibbonHelper.RibbonFeature.tbtnAIMailAction.ToString();
                host.Ribbon.Click(toggle);
                // The click must make the ribbon refresh that control, which the host records in
                // InvalidatedControls.
                Assert.Contains(toggle, host.Ribbon.RibbonUI.InvalidatedControls);
            }
            finally
            {
                host.UnloadAddIn();
            }
        }
    }
}
