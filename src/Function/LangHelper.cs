/*
 * Resolves user-interface text: the language ID comes from a registry value, and each lookup asks
 * a late-bound COM add-in object first and falls back to an embedded XML resource. The constructor
 * runs its steps in a fixed order. The XML fallback needs LangDic and CurrentLangID before
 * RefreshCurrentLangNode can pick a node, and the cached common strings need that node. Other code
 * then reads text through GetXMLText, FormatText and GetXMLTextList, or through the cached string
 * properties. Almost every step swallows its exceptions, so a failure shows up as empty or null
 * text rather than as an error.
 */
using ZenveRo.ViewModels;
using System;
using System.Collections.Generic;
using System.Xml;

namespace ZenveRo.Function
{
    internal class LangHelper : IRegistryBase
    {
        /// <summary>
        /// Maps each language ID (an ERegistryEntry value cast to int) to its display names and XML
        /// resource. Only the EN and PRC entries carry a resource, so every other ID falls back
        /// when the node is loaded.
        /// </summary>
        public Dictionary<int, LanguageInfo> LangDic;
        /// <summary>
        /// First child of the loaded resource's root element, whose data elements GetXMLText
        /// searches. It stays null until RefreshCurrentLangNode succeeds, and while it is null
        /// every XML lookup yields empty text.
        /// </summary>
        public XmlNode CurrentLangNode;
        /// <summary>
        /// Starts as the raw registry value and is replaced by the ID actually loaded once
        /// RefreshCurrentLangNode finishes.
        /// </summary>
        public int CurrentLangID = 0;
        public LanguageInfo CurrentLanguageInfo;

        /// <summary>
        /// True for PRC or Taiwan. The Taiwan entry has no resource, so a completed refresh always
        /// replaces it; Taiwan is seen here only when the refresh failed before updating
        /// CurrentLangID.
        /// </summary>
        public bool IsChineseLangID
        {
            get
            {
                return CurrentLangID == (int)ERegistryEntry.PRC || CurrentLangID == (int)ERegistryEntry.Taiwan;
            }
        }

        /// <summary>
        /// Cached common strings filled by InitializeCommonString through reflection. Each property
        /// name must stay identical to its entry in that method's array, which is also the resource
        /// ID it is looked up by.
        /// </summary>
        public string JalbetorAITitle { get; set; }
        public string Hours { get; set; }
        public string Minutes { get; set; }
        public string Seconds { get; set; }
        public string BtnOK { get; set; }
        public string BtnCancel { get; set; }
        public string BtnYes { get; set; }
        public string BtnNo { get; set; }
        public string BtnHelp { get; set; }
        public string AllAccount { get; set; }

        /// <summary>
        /// Name of the root element every language resource must have; RefreshCurrentLangNode
        /// selects it by this name.
        /// </summary>
        public readonly string LangRoot = "languages";
        public readonly string SuperTip = "_Supertip";
        public readonly string Screentip = "_Screentip";
        /// <summary>
        /// Inserted between a base ID and a zero-based counter by GetXMLTextList, so "Units"
        /// becomes "UnitsList0", "UnitsList1" and so on.
        /// </summary>
        public readonly string ControlList = "List";
        public readonly string SeparatorChar = "-";

        public static readonly string TgbLang;

        public static readonly string LangDefault = "Outlook";

        /// <summary>
        /// Late-bound object exposed by a COM add-in found through Outlook. It is null when the
        /// add-in is not loaded or the lookup failed, and then only the XML resource is used.
        /// </summary>
        public dynamic MainCOMAddInObject;

        /// <summary>
        /// Order matters: the language ID and COM object come first, LangDic must exist before
        /// RefreshCurrentLangNode reads it, and the common strings need CurrentLangNode. This outer
        /// catch only matters for GetLangResources, which has no handler of its own; if it throws,
        /// the later steps are skipped and LangDic stays null.
        /// </summary>
        public LangHelper()
        {
            try
            {
                GetMainCOMAddInObject();
                LangDic = GetLangResources();
                RefreshCurrentLangNode();
                InitializeCommonString();
                InitializeConfig();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Resets the COM object and language ID before the try, so any failure leaves null and 0
        /// rather than values from an earlier call. The ID is read from the LCIDDec value under
        /// RegistryPath and defaults to DefaultIndex.
        /// </summary>
        public void GetMainCOMAddInObject()
        {
            MainCOMAddInObject = null;
            CurrentLangID = 0;
            try
            {
                CurrentLangID = GlobalHelper.CurrentRegistry.ReadValueFromRegistry<int>(GlobalHelper.CurrentRegistry.RegistryPath, "LCIDDec", GlobalHelper.CurrentRegistry.DefaultIndex);

                var comAddIns = GlobalHelper.CurrentOutlook.OutlookApplication.COMAddIns;

                // Item on the COMAddIns collection looks the add-in up by its ProgID, and its
                // Object property is what that add-in exposes to other code. Using dynamic defers
                // member binding to run time.
                MainCOMAddInObject = (comAddIns as dynamic).Item("OutlookJalbetor.Connect").Object;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Fills each cached string with the text of the resource ID of the same name. GetProperty
        /// returns null for a name with no matching property, and the resulting exception ends the
        /// loop, leaving that property and every later one unset.
        /// </summary>
        void InitializeCommonString()
        {
            try
            {
                var propertyNames = new string[] { "JalbetorAITitle", "Hours", "Minutes", "Seconds", "BtnOK", "BtnCancel", "BtnYes", "BtnNo", "BtnHelp", "AllAccount"};

                foreach (var propertyName in propertyNames)
                {
                    typeof(LangHelper).GetProperty(propertyName).SetValue(this, GetXMLText(propertyName));
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// string.Format runs outside any catch, so a format error, such as {1} with only one
        /// argument, reaches the caller. A missing ID formats an empty string.
        /// </summary>
        public string FormatText(string aID, params object[] args)
        {
            return string.Format(GetXMLText(aID), args);
        }

        /// <summary>
        /// Tries the COM object's GetLanguageDataFromMainDLL first and the XML node only if that
        /// gives nothing. Any failure returns an empty string, never null.
        /// </summary>
        public string GetXMLText(string aSource, bool aFeatureName = false)
        {
            var result = "";
            try
            {
                if (MainCOMAddInObject != null)
                {
                    try
                    {
                        // Assigning the dynamic result to a string converts at run time. A
                        // non-string return throws, is caught, and leaves the result empty.
                        result = MainCOMAddInObject.GetLanguageDataFromMainDLL(aSource);
                    }
                    catch
                    {

                    }

                    // Normalises a null result from the COM call to empty.
                    if (string.IsNullOrEmpty(result))
                        result = string.Empty;
                }
                if (string.IsNullOrEmpty(result))
                {
                    // The ID is embedded between apostrophes, so an ID containing an apostrophe
                    // makes the XPath invalid; the exception is caught and empty text is returned.
                    // A null CurrentLangNode ends the same way.
                    var valueNode = CurrentLangNode.SelectSingleNode("data[@name='" + aSource + "']/value");
                    // InnerXml keeps markup, so escaped characters such as &amp; come back escaped
                    // rather than decoded.
                    if (valueNode != null)
                        result = valueNode.InnerXml;
                }

                // Feature names are cleaned only when text was found.
                if (aFeatureName && !string.IsNullOrEmpty(result))
                    result = HandlerFeatureText(result);
            }
            catch
            {

            }

            return result;
        }

        /// <summary>
        /// Removes every ellipsis and the carriage-return and newline strings held by
        /// GlobalHelper.CurrentString; for example "Options..." becomes "Options".
        /// </summary>
        public string HandlerFeatureText(string aFeatureText)
        {
            return aFeatureText.Replace("...", "").Replace(GlobalHelper.CurrentString.CarriageReturn, "").Replace(GlobalHelper.CurrentString.NewLine, "");
        }

        /// <summary>
        /// Reads numbered entries until the first ID with no text, so a gap ends the list. With
        /// "UnitsList0" and "UnitsList2" present but "UnitsList1" missing, only the first is
        /// returned. A missing first entry gives an empty list.
        /// </summary>
        public List<string> GetXMLTextList(string aSource)
        {
            var resultList = new List<string>();
            try
            {
                var count = 0;
                while(true)
                {
                    var itemID = aSource + ControlList + count.ToString();
                    count++;

                    var itemString = GetXMLText(itemID);
                    if (string.IsNullOrEmpty(itemString))
                        break;

                    resultList.Add(itemString);
                }
            }
            catch
            {

            }

            return resultList;
        }

        /// <summary>
        /// Describes one language. Resource is the XML text loaded by RefreshCurrentLangNode (null
        /// when none is bundled), Code is the culture name, Title is the English name and
        /// NativeTitle is the name in that language.
        /// </summary>
        public struct LanguageInfo
        {
            public string Resource;
            public string Code;
            public string Title;
            public string NativeTitle;

            public LanguageInfo(string aResource, string aCode, string aTitle, string aNativeTitle)
            {
                Resource = aResource;
                Code = aCode;
                Title = aTitle;
                NativeTitle = aNativeTitle;
            }
        }

        /// <summary>
        /// Builds a new dictionary on each call. A collection initializer throws on a repeated key,
        /// so two enum members with the same value would make this throw.
        /// </summary>
        public Dictionary<int, LanguageInfo> GetLangResources()
        {
            return new Dictionary<int, LanguageInfo>()
            {
                { (int)ERegistryEntry.EN, new LanguageInfo(Properties.Resources.English__United_States_, "en-US", "English (United States)", "English (United States)") },
                { (int)ERegistryEntry.EN_UK, new LanguageInfo(null, null, "English (United Kingdom)", "English (United Kingdom)") },
                { (int)ERegistryEntry.FR, new LanguageInfo(null, null, "French (France)", "Français (France)") },
                { (int)ERegistryEntry.FR_CA, new LanguageInfo(null, null, "French (Canada)", "Français (Canada)") },
                { (int)ERegistryEntry.DEU, new LanguageInfo(null, null, "German", "Deutsch") },
                { (int)ERegistryEntry.NL, new LanguageInfo(null, null, "Dutch", "Nederlands") },
                { (int)ERegistryEntry.IT, new LanguageInfo(null, null, "Italian", "Italiano") },
                { (int)ERegistryEntry.HE, new LanguageInfo(null, null, "Hebrew", "עברית") },
                { (int)ERegistryEntry.AR, new LanguageInfo(null, null, "Arabic", "العربية") },
                { (int)ERegistryEntry.ES_MEX, new LanguageInfo(null, null, "Spanish (Mexico)", "Español (México)") },
                { (int)ERegistryEntry.ES, new LanguageInfo(null, null, "Spanish (Spain)", "Español (España)") },
                { (int)ERegistryEntry.ES2, new LanguageInfo(null, null, "Spanish (Spain)", "Español (España)") },
                { (int)ERegistryEntry.PRC, new LanguageInfo(Properties.Resources.Simplified_Chinese, "zh-CN","Simplified Chinese", "简体中文") },
                { (int)ERegistryEntry.Taiwan, new LanguageInfo(null, null, "Traditional Chinese", "繁體中文") },
                { (int)ERegistryEntry.BG, new LanguageInfo(null, null, "Bulgarian", "български") },
                { (int)ERegistryEntry.CA, new LanguageInfo(null, null, "Catalan", "Català") },
                { (int)ERegistryEntry.CS, new LanguageInfo(null, null, "Czech", "Čeština") },
                { (int)ERegistryEntry.DA, new LanguageInfo(null, null, "Danish", "Dansk") },
                { (int)ERegistryEntry.ET, new LanguageInfo(null, null, "Estonian", "Eesti") },
                { (int)ERegistryEntry.FI, new LanguageInfo(null, null, "Finnish", "Suomi") },
                { (int)ERegistryEntry.EL, new LanguageInfo(null, null, "Greek", "Ελληνικά") },
                { (int)ERegistryEntry.HU, new LanguageInfo(null, null, "Hungarian", "Magyar") },
                { (int)ERegistryEntry.HI, new LanguageInfo(null, null, "Hindi", "हिन्दी") },
                { (int)ERegistryEntry.GA, new LanguageInfo(null, null, "Irish", "Gaeilge") },
                { (int)ERegistryEntry.JA, new LanguageInfo(null, null, "Japanese", "日本語") },
                { (int)ERegistryEntry.KK, new LanguageInfo(null, null, "Kazakh", "Қазақ тілі") },
                { (int)ERegistryEntry.KO, new LanguageInfo(null, null, "Korean", "한국어") },
                { (int)ERegistryEntry.LV, new LanguageInfo(null, null, "Latvian", "Latviešu") },
                { (int)ERegistryEntry.LT, new LanguageInfo(null, null, "Lithuanian", "Lietuvių") },
                { (int)ERegistryEntry.MS, new LanguageInfo(null, null, "Malay", "Bahasa Melayu") },
                { (int)ERegistryEntry.PL, new LanguageInfo(null, null, "Polish", "Polski") },
                { (int)ERegistryEntry.PT_BR, new LanguageInfo(null, null, "Portuguese (Brazil)", "Português (Brasil)") },
                { (int)ERegistryEntry.PT_PT, new LanguageInfo(null, null, "Portuguese (Portugal)", "Português (Portugal)") },
                { (int)ERegistryEntry.RU, new LanguageInfo(null, null, "Russian", "Русский") },
                { (int)ERegistryEntry.sr_Latn, new LanguageInfo(null, null, "Serbian (Latin)", "Srpski (latinica)") },
                { (int)ERegistryEntry.SK, new LanguageInfo(null, null, "Slovak", "Slovenčina") },
                { (int)ERegistryEntry.SL, new LanguageInfo(null, null, "Slovenian", "Slovenščina") },
                { (int)ERegistryEntry.SV, new LanguageInfo(null, null, "Swedish", "Svenska") },
                { (int)ERegistryEntry.TH, new LanguageInfo(null, null, "Thai", "ไทย") },
                { (int)ERegistryEntry.TR, new LanguageInfo(null, null, "Turkish", "Türkçe") },
                { (int)ERegistryEntry.UK, new LanguageInfo(null, null, "Ukrainian", "Українська") },
                { (int)ERegistryEntry.VI, new LanguageInfo(null, null, "Vietnamese", "Tiếng Việt") },
                { (int)ERegistryEntry.ID, new LanguageInfo(null, null, "Indonesian", "Bahasa Indonesia") },
                { (int)ERegistryEntry.RO, new LanguageInfo(null, null, "Romanian", "Română") },
                { (int)ERegistryEntry.HR, new LanguageInfo(null, null, "Croatian", "Hrvatski") },
                { (int)ERegistryEntry.NO, new LanguageInfo(null, null, "Norwegian", "Norsk") }
            };
        }

        /// <summary>
        /// Chooses the language to load: the stored ID if it has a resource, otherwise Outlook's UI
        /// language ID, otherwise EN. Example: a stored German ID has no resource, so Outlook's ID
        /// is tried, and if that also lacks a resource the English XML is parsed.
        /// </summary>
        public void RefreshCurrentLangNode()
        {
            try
            {
                var langId = CurrentLangID;
                if (!LangDic.ContainsKey(langId) || LangDic[langId].Resource == null)
                {
                    langId = GlobalHelper.CurrentOutlook.LangID;
                    if (!LangDic.ContainsKey(langId) || LangDic[langId].Resource == null)
                    {
                        langId = (int)ERegistryEntry.EN;
                    }
                }

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(LangDic[langId].Resource);
                // A resource without a languages root makes SelectSingleNode return null. The
                // resulting exception skips the remaining updates, leaving the previous node, info
                // and ID in place.
                var languageNodes = xmlDocument.SelectSingleNode(LangRoot).ChildNodes;
                // With an empty root, CurrentLangNode keeps its previous value.
                if (languageNodes.Count > 0)
                {
                    CurrentLangNode = languageNodes.Item(0);
                }
                if (LangDic.ContainsKey(langId))
                {
                    CurrentLanguageInfo = LangDic[langId];
                }

                // Stored last so the ID matches the resource actually loaded.
                CurrentLangID = langId;
            }
            catch
            {

            }
        }

        public string RegConfigPath { get; set; }

        /// <summary>
        /// Does nothing when CurrentRegistry is null, leaving RegConfigPath unchanged.
        /// </summary>
        public void SetRegConfigPath()
        {
            if (GlobalHelper.CurrentRegistry != null)
            {
                RegConfigPath = GlobalHelper.CurrentRegistry.RegistryCommonPath;
            }
        }

        public void InitializeConfig()
        {
            try
            {
                SetRegConfigPath();
            }
            catch
            {

            }
        }

        public void SaveConfig()
        {

        }
    }
}
