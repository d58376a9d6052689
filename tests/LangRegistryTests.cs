/*
 * Tests how LangHelper picks its language and texts, and how the registry helper stores plain
 * values, lists, encoded values, the AI account and the action settings. Every test uses
 * GlobalHelper's shared helpers and the current user's registry hive, so each test removes what it
 * writes, either in a finally block or in Dispose. NewLang builds a fresh OutlookHost and makes it
 * the current Outlook application. It can also register a main add-in and an LCIDDec value, and
 * then constructs a LangHelper while these are in place. Tests compare texts between languages
 * rather than against literal translations.
 */
using Microsoft.Win32;
using OutlookStandIn;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZenveRo.Function;
using ZenveRo.ViewModels;

namespace ZenveRo.Tests
{
    /// <summary>
    /// Raw access to Mono's emulated HKCU, to check what the helpers store and to clean up after them.
    /// </summary>
    internal static class TestRegistry
    {
        /// <summary>
        /// Returns the value exactly as the registry holds it, without decoding, or null when the
        /// key or the value does not exist; the key is opened read-only and disposed before
        /// returning.
        /// </summary>
        public static object Raw(string aPath, string aName)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(aPath))
            {
                return key?.GetValue(aName);
            }
        }

        /// <summary>
        /// Removes each named value if it is present; a missing value is ignored because
        /// throwOnMissingValue is false, and a missing key turns the whole call into a no-op
        /// through the null-conditional.
        /// </summary>
        public static void DeleteValues(string aPath, params string[] aNames)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(aPath, true))
            {
                foreach (var name in aNames)
                {
                    key?.DeleteValue(name, false);
                }
            }
        }
    }

    /// <summary>
    /// Outlook's language: the registry's LCIDDec, else Outlook's UI language, else English;
    /// the main add-in's own texts first, the language files when it has none or fails.
    /// </summary>
    public class LangHelperTests
    {
        /// <summary>
        /// Answers GetLanguageDataFromMainDLL from Texts and returns null for an unknown ID; with
        /// Texts set to null the lookup throws instead, which the failing case below relies on.
        /// </summary>
        public class MainAddIn
        {
            public Dictionary<string, string> Texts = new Dictionary<string, string>();

            public string GetLanguageDataFromMainDLL(string aID)
            {
                return Texts.TryGetValue(aID, out string text) ? text : null;
            }
        }

        /// <summary>
        /// Builds a LangHelper for an Outlook whose UI language is aUILanguage, optionally with an
        /// LCIDDec registry value and a main add-in object. The LCIDDec value exists only while the
        /// constructor runs, and the finally block removes it so later helpers see Outlook's
        /// language again; the tests therefore rely on the language being chosen by the time the
        /// constructor returns.
        /// </summary>
        internal static LangHelper NewLang(int aUILanguage, int? aLCIDDec = null, object aMainAddIn = null)
        {
            var host = new OutlookHost { UILanguageID = aUILanguage };
            GlobalHelper.CurrentOutlook.OutlookApplication = host;
            var registry = GlobalHelper.CurrentRegistry;
            // The add-in entry is added when either option is given, with a null object when only
            // LCIDDec is set.
            if (aLCIDDec.HasValue || aMainAddIn != null)
            {
                host.AddCOMAddIn("OutlookJalbetor.Connect", aMainAddIn);
            }
            if (aLCIDDec.HasValue)
            {
                // LCIDDec goes under the registry helper's own RegistryPath; for example
                // NewLang(1033, 2052) writes 2052 there, and the resulting helper reports 2052
                // although Outlook says 1033.
                registry.WriteValueToRegistry(registry.RegistryPath, "LCIDDec", aLCIDDec.Value);
            }
            try
            {
                return new LangHelper();
            }
            finally
            {
                TestRegistry.DeleteValues(registry.RegistryPath, "LCIDDec");
            }
        }

        [Fact]
        public void RegistryLanguageWinsOverOutlooks()
        {
            var english = NewLang(1033);
            var chinese = NewLang(1033, 2052);

            Assert.Equal(1033, english.CurrentLangID);
            Assert.Equal(2052, chinese.CurrentLangID);
            Assert.True(chinese.IsChineseLangID);
            Assert.False(string.IsNullOrEmpty(chinese.BtnOK));
            // Comparing against the English helper instead of fixed strings keeps the test
            // independent of the exact translations, while still proving that another language
            // file was loaded.
            Assert.NotEqual(english.BtnOK, chinese.BtnOK);
            Assert.False(string.IsNullOrEmpty(chinese.GetXMLText("tbtnAIMailAction")));
            Assert.NotEqual(english.GetXMLText("tbtnAIMailAction"), chinese.GetXMLText("tbtnAIMailAction"));
        }

        [Fact]
        public void UnknownLanguagesFallBackToOutlooksThenEnglish()
        {
            // The registry asks for 9999, which has no texts, so the choice falls back to
            // Outlook's 2052, and the texts must match those of a helper made with no registry
            // value at all.
            var chinese = NewLang(2052, 9999);
            Assert.Equal(2052, chinese.CurrentLangID);
            Assert.Equal(NewLang(2052).BtnOK, chinese.BtnOK);

            // Japanese is a known LCID without a language file
            var english = NewLang(1041, 9999);
            // Outlook's 1041 has no file either, so the last fallback applies and the helper
            // reports English, 1033.
            Assert.Equal(1033, english.CurrentLangID);
            Assert.Equal(NewLang(1033).BtnOK, english.BtnOK);
        }

        [Fact]
        public void FormatTextFillsThePlaceholder()
        {
            // FormatText looks up the text by ID and puts the argument in place of its {0}
            // placeholder.
            var text = NewLang(1033).FormatText("HintActionTagTip", "Reply to Ann");

            Assert.Contains("Reply to Ann", text);
            Assert.DoesNotContain("{0}", text);
        }

        [Fact]
        public void FeatureTextDropsEllipsisAndLineBreaks()
        {
            var lang = NewLang(1033);
            var preparing = lang.GetXMLText("ProgressPreparing");
            var guide = lang.GetXMLText("tbtnAIMailActionGuide");
            Assert.Contains("...", preparing);
            Assert.Contains("\n", guide);

            // Passing true gives the feature form of a text: every "..." is removed, and so is
            // every CR and LF, exactly as the two Replace chains compute it.
            Assert.Equal(preparing.Replace("...", ""), lang.GetXMLText("ProgressPreparing", true));
            Assert.Equal(guide.Replace("\r", "").Replace("\n", ""), lang.GetXMLText("tbtnAIMailActionGuide", true));
        }

        [Fact]
        public void MainAddInTextsComeFirstAndListsStopAtTheFirstGap()
        {
            // the shared LangHelper (GetXMLTextList reads it) is made before this main add-in shows up
            _ = GlobalHelper.CurrentLang;
            var main = new MainAddIn();
            main.Texts["BtnOK"] = "Okay!";
            main.Texts["DemoList0"] = "first";
            main.Texts["DemoList1"] = "second";
            // DemoList2 is missing, so GetXMLTextList("Demo") stops after DemoList1 and never
            // reaches DemoList3.
            main.Texts["DemoList3"] = "after the gap";
            // aLCIDDec is null here, but the add-in is still registered because aMainAddIn is set.
            var lang = NewLang(1033, null, main);

            Assert.Equal("Okay!", lang.BtnOK);
            // BtnCancel is not in Texts, so it comes from the language file, the same as for a
            // helper with no main add-in.
            Assert.Equal(NewLang(1033).BtnCancel, lang.BtnCancel);
            Assert.Equal(new[] { "first", "second" }, lang.GetXMLTextList("Demo"));
            // A prefix with no entry 0 gives an empty list, not null.
            Assert.Empty(lang.GetXMLTextList("NoSuchText"));

            // With Texts null the main add-in's lookup throws, and LangHelper falls back to the
            // language files instead of failing.
            var failing = NewLang(1033, null, new MainAddIn { Texts = null });
            Assert.Equal(NewLang(1033).BtnOK, failing.BtnOK);
        }
    }

    /// <summary>
    /// Settings kept in the registry: values, lists, the encoded API key, the AI account and the actions.
    /// </summary>
    public class RegistryTests : IDisposable
    {
        /// <summary>
        /// Every test writes under this test-only key. xUnit creates a new instance for each test
        /// and calls Dispose afterwards, so the tree is removed after every test.
        /// </summary>
        private const string TestPath = @"software\ZenveRoTests\Registry\";

        public void Dispose()
        {
            // throwOnMissingSubKey is false, so tests that never created the key still dispose
            // without error.
            Registry.CurrentUser.DeleteSubKeyTree(@"software\ZenveRoTests", false);
        }

        [Fact]
        public void ValuesRoundTripAndMissingOrUnreadableGiveTheDefault()
        {
            var registry = GlobalHelper.CurrentRegistry;
            registry.WriteValueToRegistry(TestPath, "Width", 420);
            registry.WriteValueToRegistry(TestPath, "Text", "hello");
            registry.WriteValueToRegistry(TestPath, "Flag", true);

            Assert.Equal(420, registry.ReadValueFromRegistry(TestPath, "Width", 0));
            Assert.Equal("hello", registry.ReadValueFromRegistry(TestPath, "Text", ""));
            Assert.True(registry.ReadValueFromRegistry(TestPath, "Flag", false));
            Assert.Equal(7, registry.ReadValueFromRegistry(TestPath, "Missing", 7));
            // Text holds a string, so reading it as an int gives the default 7 instead of
            // throwing.
            Assert.Equal(7, registry.ReadValueFromRegistry(TestPath, "Text", 7));
            // A missing key gives the default just as a missing value does.
            Assert.Equal(7, registry.ReadValueFromRegistry(TestPath + "NoKey", "Width", 7));
        }

        [Fact]
        public void ListsComeBackWholeAndAreReplacedWhole()
        {
            // The order of the values is the registry's own (Windows keeps it, Mono's emulation does not).
            var registry = GlobalHelper.CurrentRegistry;
            var list = new List<string> { "Alpha", "Bravo", "Charlie", "Delta" };
            registry.WriteListToRegistry(TestPath, "Parts", list);
            Assert.Equal(list, registry.ReadListFromRegistry<string>(TestPath, "Parts").OrderBy(value => value));

            // After rewriting with one item, only Echo is read back, so no entry of the earlier
            // four-item list survives the rewrite.
            registry.WriteListToRegistry(TestPath, "Parts", new List<string> { "Echo" });
            Assert.Equal(new[] { "Echo" }, registry.ReadListFromRegistry<string>(TestPath, "Parts"));

            // Writing an empty list leaves nothing to read, and the read gives an empty sequence
            // rather than null.
            registry.WriteListToRegistry(TestPath, "Parts", new List<string>());
            Assert.Empty(registry.ReadListFromRegistry<string>(TestPath, "Parts"));
        }

        [Fact]
        public void EncodedValuesAreStoredEncodedAndReadDecoded()
        {
            var registry = GlobalHelper.CurrentRegistry;
            // The trailing true asks for the value to be stored encoded; the read below passes
            // true to decode it.
            registry.WriteValueToRegistry(TestPath, "Key", "sk-secret-1", true);

            var raw = (string)TestRegistry.Raw(TestPath, "Key");
            Assert.False(string.IsNullOrEmpty(raw));
            Assert.DoesNotContain("secret", raw);
            Assert.Equal("sk-secret-1", registry.ReadValueFromRegistry(TestPath, "Key", "", true));
            // The stored text differs from what Encode gives with only the plain text as argument,
            // so the encoded write does not produce that form.
            Assert.NotEqual(registry.Encode("sk-secret-1"), raw);

            // a value stored before by the fixed key is still read
            registry.WriteValueToRegistry(TestPath, "OldKey", registry.Encode("sk-secret-0", "CHANGEME"));
            Assert.Equal("sk-secret-0", registry.ReadValueFromRegistry(TestPath, "OldKey", "", true));
            // Input that is not a valid encoded value decodes to an empty string instead of
            // throwing, both for text that is not Base64 and for nine arbitrary bytes.
            Assert.Equal("", registry.Decode("not an encoded value"));
            Assert.Equal("", registry.Decode(Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 })));
        }

        [Fact]
        public void AIAccountIsSavedWithItsKeyEncoded()
        {
            GlobalHelper.CurrentOutlook.OutlookApplication = new OutlookHost();
            var path = GlobalHelper.CurrentRegistry.RegistryCommonPath;
            var names = new[] { "AIServiceType", "AIKey", "AIAddress", "AIModel" };
            // The four values are cleared before the test and again in finally, so the first check
            // sees no account and later tests find none.
            TestRegistry.DeleteValues(path, names);
            try
            {
                // With none of the values stored, a new helper reports that it is not initialized.
                Assert.False(new AIConfigurationHelper().IsInitialized);

                new AIConfigurationHelper { AIKey = "sk-test-key", AIAddress = "http://127.0.0.1:9/v1", AIModel = "model-x" }.SaveConfig();

                // The stored AIKey is not the plain key, yet a newly constructed helper loads and
                // decodes it, reads AIModel back as ModelName, and counts as initialized.
                Assert.NotEqual("sk-test-key", TestRegistry.Raw(path, "AIKey"));
                var loaded = new AIConfigurationHelper();
                Assert.Equal("sk-test-key", loaded.AIKey);
                Assert.Equal("model-x", loaded.ModelName);
                Assert.True(loaded.IsInitialized);
            }
            finally
            {
                TestRegistry.DeleteValues(path, names);
            }
        }

        [Fact]
        public void ActionsAreNamedFromTheLanguageAndKeepTheirSavedRole()
        {
            GlobalHelper.CurrentOutlook.OutlookApplication = new OutlookHost();
            var lang = GlobalHelper.CurrentLang;
            var path = GlobalHelper.CurrentRegistry.RegistryCommonPath;
            // Each action type has a Role value and a Command value under the common path;
            // building the names from the enum lets the cleanup cover every type.
            var names = Enum.GetNames(typeof(ActionViewModel.AIActionType))
                .SelectMany(type => new[] { "Action" + type + "Role", "Action" + type + "Command" }).ToArray();
            try
            {
                var actions = new ActionViewModel();
                // The action names must be four distinct values.
                Assert.Equal(4, actions.ActionList.Select(action => action.Name).Distinct().Count());
                foreach (var action in actions.ActionList)
                {
                    Assert.False(string.IsNullOrEmpty(action.Name), action.Type.ToString());
                    // With nothing saved, Name and Role are the language texts Action<Type>Name
                    // and Action<Type>Role.
                    Assert.Equal(lang.GetXMLText("Action" + action.Type + "Name"), action.Name);
                    Assert.Equal(lang.GetXMLText("Action" + action.Type + "Role"), action.Role);
                }

                // ActionList is indexed by the enum's integer value, so Polish sits at
                // (int)AIActionType.Polish.
                actions.ActionList[(int)ActionViewModel.AIActionType.Polish].Role = "You polish mail tersely.";
                actions.SaveConfig();

                // A new view model reads the saved role back, and setting ActionIndex selects the
                // entry that Action returns.
                var reloaded = new ActionViewModel();
                reloaded.ActionIndex = (int)ActionViewModel.AIActionType.Polish;
                Assert.Equal("You polish mail tersely.", reloaded.Action.Role);
            }
            finally
            {
                TestRegistry.DeleteValues(path, names);
            }
        }
    }
}
