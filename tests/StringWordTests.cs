/*
 * Tests StringHelper's substring and trimming helpers and its merging of two JSON request objects,
 * then WordHelper and OutlookHelper reading and writing mail through an OutlookHost.
 * OutlookWordTests installs a new host with one account in its constructor, which xUnit runs
 * before each test. Every test therefore starts with no selection and no open inspector. Registry
 * values a test writes are removed in finally blocks.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using OutlookStandIn;
using System;
using Xunit;
using ZenveRo.Function;

namespace ZenveRo.Tests
{
    /// <summary>
    /// StringHelper's parsing, and the AI request JSON that MergeJsonObjects builds.
    /// </summary>
    public class StringHelperTests
    {
        [Fact]
        public void GetIndexStringTakesTheTextBetweenMarkers()
        {
            var text = GlobalHelper.CurrentString;

            // The result starts right after the start marker and ends before the end marker, so
            // the rest of the opening tag stays in it.
            Assert.Equal(" lang=\"en\">Hi", text.GetIndexString("<html><body lang=\"en\">Hi</body></html>", "<body", "</body>"));
            // An empty end marker takes everything after the first DoubleNewLineBreak up to the
            // end of the text.
            Assert.Equal("  Second mail\r\n", text.GetIndexString("First\r\n\r\n  Second mail\r\n", text.DoubleNewLineBreak, ""));
            // When either marker is missing, including an unclosed start, the result is an empty
            // string.
            Assert.Equal("", text.GetIndexString("no markers here", "<body", "</body>"));
            Assert.Equal("", text.GetIndexString("<body>never closed", "<body", "</body>"));
            // Leading and trailing line breaks and spaces are removed, inner text is kept.
            Assert.Equal("Second mail", text.TrimInvisibleChars("\r\n  Second mail\r\n\n"));
        }

        [Fact]
        public void MergeJsonObjectsLetsTheSecondWinAndAddsLogPathAndLogin()
        {
            GlobalHelper.CurrentOutlook.OutlookApplication = new OutlookHost();
            var configuration = GlobalHelper.CurrentAIConfiguration;
            // The login data is read from RegistrationPath under the helper's RegistryPath; the
            // test creates that key itself and removes it afterwards.
            var registrationPath = GlobalHelper.CurrentRegistry.RegistryPath + configuration.RegistrationPath;
            var first = new JObject { ["AIModel"] = "model-a", ["AIKey"] = "sk-1" };
            var second = new JObject { ["AIModel"] = "model-b", ["AIMessage"] = "Hello" };

            var merged = GlobalHelper.CurrentString.MergeJsonObjects(first, second);
            // A key present in both objects takes the second object's value, and keys present in
            // only one are kept.
            Assert.Equal("model-b", (string)merged["AIModel"]);
            Assert.Equal("sk-1", (string)merged["AIKey"]);
            Assert.Equal("Hello", (string)merged["AIMessage"]);
            // The first object still holds model-a, so the merge does not write into it.
            Assert.Equal("model-a", (string)first["AIModel"]);
            // The merge also adds LogPath set to Outlook's ApplicationDataPath, but adds Login
            // only when a User value is registered.
            Assert.Equal(GlobalHelper.CurrentOutlook.ApplicationDataPath, (string)merged[configuration.LogPath]);
            Assert.Null(merged[configuration.Login]);

            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(registrationPath))
                {
                    key.SetValue("User", "ann@example.com");
                }
                merged = GlobalHelper.CurrentString.MergeJsonObjects(first, second);
                // Once the User value exists, Login becomes an object that holds it.
                Assert.Equal("ann@example.com", (string)merged[configuration.Login]["User"]);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(registrationPath, false);
            }
        }
    }

    /// <summary>
    /// Reading and writing mail through Outlook's Word editor (the stand-in's), and the mail the add-in works on.
    /// </summary>
    public class OutlookWordTests
    {
        private readonly OutlookHost Host = new OutlookHost();
        private readonly HostAccount Account;

        public OutlookWordTests()
        {
            GlobalHelper.CurrentOutlook.OutlookApplication = Host;
            Account = Host.AddAccount("Ann", "ann@example.com");
        }

        private HostMailItem SentMail(string aBody)
        {
            // Adds a mail sent now from the account, with the given body.
            return Account.AddSentMail("Plan", aBody, DateTime.Now, "Bob");
        }

        [Fact]
        public void SelectedMailIsReadFromItsWordDocument()
        {
            var mail = SentMail("Hello Bob, the plan is ready.");
            Host.Explorer.SetSelection(mail);
            // SetRange(6, 9) covers characters 6 to 8, the word after "Hello ", which
            // GetSelectionText returns.
            mail.Document.Selection.SetRange(6, 9);
            var word = GlobalHelper.CurrentWord;

            // A selected mail with no inspector open makes the explorer the active window.
            Assert.Equal(WordHelper.EWinType.eExplorer, word.ActiveWindowType());
            Assert.Equal("Hello Bob, the plan is ready.", word.GetDocumentText());
            Assert.Equal("Bob", word.GetSelectionText());
        }

        [Fact]
        public void ReplyGetsTheTextAtTheCaretSelected()
        {
            var mail = SentMail("Can we meet?");
            Host.Explorer.SetSelection(mail);
            var reply = (HostMailItem)mail.Reply();
            reply.Body = "Hi Bob,\n\nAnn";
            reply.Display();
            // An empty range at 9 puts the caret after the two line breaks.
            reply.Document.Selection.SetRange(9, 9);
            var word = GlobalHelper.CurrentWord;

            Assert.Equal(WordHelper.EWinType.eInspector, word.ActiveWindowType());
            // The text is inserted at the caret and then selected: it is 13 characters long, so
            // the selection runs from 9 to 22.
            Assert.True(word.SelectionInsertText("Yes, Monday.\n"));
            Assert.Equal("Hi Bob,\n\nYes, Monday.\nAnn", reply.Body);
            Assert.Equal(9, reply.Document.Selection.Start);
            Assert.Equal(22, reply.Document.Selection.End);
            // Writing into the reply leaves the original mail's body unchanged.
            Assert.Equal("Can we meet?", mail.Body);
        }

        [Fact]
        public void WithNothingSelectedNothingIsInserted()
        {
            // With no selection and no inspector there is nothing to write into, so the call
            // returns false and the document text is empty.
            Assert.False(GlobalHelper.CurrentWord.SelectionInsertText("lost"));
            Assert.Equal("", GlobalHelper.CurrentWord.GetDocumentText());
        }

        [Fact]
        public void CurrentMailIsTheInspectorsElseTheFirstSelected()
        {
            var outlook = GlobalHelper.CurrentOutlook;
            var first = SentMail("one");
            var second = SentMail("two");
            // With no inspector and no selection, there is no current mail.
            Assert.Null(outlook.GetCurrentMailItem());

            Host.Explorer.SetSelection(first, second);
            Assert.Same(first, outlook.GetCurrentMailItem());

            var reply = second.Reply();
            reply.Display();
            // A displayed inspector's item wins over the explorer selection.
            Assert.Same(reply, outlook.GetCurrentMailItem());

            Host.CloseInspector();
            // Once the inspector closes, the first selected mail is current again.
            Assert.Same(first, outlook.GetCurrentMailItem());
        }

        [Fact]
        public void SenderAddressIsTheSendingAccountsElseTheSenders()
        {
            var mail = SentMail("hi");
            mail.SenderEmailAddress = "alias@example.com";
            // The address of SendUsingAccount wins over SenderEmailAddress.
            Assert.Equal("ann@example.com", GlobalHelper.CurrentOutlook.GetSenderSmtpAddress(mail));

            mail.SendUsingAccount = null;
            // With no sending account set, SenderEmailAddress is used.
            Assert.Equal("alias@example.com", GlobalHelper.CurrentOutlook.GetSenderSmtpAddress(mail));
        }

        [Fact]
        public void DarkThemeFollowsOfficeAndWindows()
        {
            const string office = @"Software\Microsoft\Office\16.0\Common";
            const string windows = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
            var registry = GlobalHelper.CurrentRegistry;
            var outlook = GlobalHelper.CurrentOutlook;
            try
            {
                // UI Theme 4 gives dark and 0 gives light; with 6 the result follows
                // AppsUseLightTheme, dark for 0 and light for 1.
                registry.WriteValueToRegistry(office, "UI Theme", 4);
                Assert.True(outlook.IsOutlookDarkTheme());
                registry.WriteValueToRegistry(office, "UI Theme", 0);
                Assert.False(outlook.IsOutlookDarkTheme());

                registry.WriteValueToRegistry(office, "UI Theme", 6);
                registry.WriteValueToRegistry(windows, "AppsUseLightTheme", 0);
                Assert.True(outlook.IsOutlookDarkTheme());
                registry.WriteValueToRegistry(windows, "AppsUseLightTheme", 1);
                Assert.False(outlook.IsOutlookDarkTheme());
            }
            finally
            {
                // Both values are removed so that later tests read no theme settings.
                TestRegistry.DeleteValues(office, "UI Theme");
                TestRegistry.DeleteValues(windows, "AppsUseLightTheme");
            }
        }
    }
}
