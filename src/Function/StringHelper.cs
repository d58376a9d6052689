/*
 * Text utilities for the rest of the code: joining, splitting into string, int or double lists,
 * fixed-width slicing, trimming, pulling text out from between two markers, copying to the
 * clipboard, rewriting XML data elements and merging JSON objects. The typed splits all go through
 * the private Split<T>. SplitAndRemoveExtraDelimiter collapses repeated delimiters and then reuses
 * the string Split. The file, XML and substring methods swallow exceptions, while parse errors
 * from the typed splits reach the caller. WriteListToFile and MergeJsonObjects read shared paths
 * and configuration from GlobalHelper.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AIService.Service;

namespace ZenveRo.Function
{
    internal class StringHelper
    {
        public readonly string Separator = @"\";
        public readonly string NewLine = "\n";
        public readonly string CarriageReturn = "\r";
        public readonly string NewLineBreak = "\r\n";
        public readonly string DoubleNewLineBreak = "\r\n\r\n";
        /// <summary>
        /// Character forms of the line endings, used as trim characters by TrimInvisibleChars.
        /// </summary>
        public readonly char CharNewLine = '\n';
        public readonly char CharCarriageReturn = '\r';
        public readonly string StringConnect = ", ";

        public string Join<T>(IEnumerable<T> aCollection, string aSeparator = "")
        {
            // A null collection yields an empty string, and string.Join writes null elements as
            // empty text.
            if (aCollection != null)
            {
                return string.Join(aSeparator, aCollection);
            }
            return string.Empty;
        }

        public string JoinCharacters(string aSource, string aSeparator = "")
        {
            // A null aSource passes null to Join, which returns an empty string; "abc" with "-"
            // gives "a-b-c".
            return Join(aSource?.ToCharArray(), aSeparator);
        }

        public List<string> Split(string aSource, string aDelimiter = ",")
        {
            if (!string.IsNullOrEmpty(aSource))
            {
                // StringSplitOptions.None keeps empty pieces, so "a,,b" gives three items and a
                // trailing delimiter adds an empty last item.
                return aSource.Split(new[] { aDelimiter }, StringSplitOptions.None).ToList();
            }
            return new List<string>();
        }

        private List<T> Split<T>(string aSource, string aDelimiter = ",", Func<string, T> converter = null)
        {
            if (string.IsNullOrEmpty(aSource) || converter == null)
            {
                return new List<T>();
            }
            // Every piece is converted, so with int.Parse the empty piece in "1,,2" throws
            // FormatException to the caller. A null converter or an empty source returns an empty
            // list.
            return aSource.Split(new[] { aDelimiter }, StringSplitOptions.None).Select(item => converter(item)).ToList();
        }

        public List<int> SplitToInt(string aSource, string aDelimiter = ",")
        {
            return Split(aSource, aDelimiter, int.Parse);
        }

        public List<double> SplitToDouble(string aSource, string aDelimiter = ",")
        {
            return Split(aSource, aDelimiter, double.Parse);
        }

        public List<string> SplitByCharacterAndNumber(string aSource)
        {
            if (!string.IsNullOrEmpty(aSource))
            {
                // The first entry keeps every non-digit and the second keeps only digits, each in
                // their original order: "ab12c3" gives ["abc", "123"].
                return new List<string>
                {
                    Regex.Replace(aSource, @"\d", ""),
                    Regex.Replace(aSource, @"[^\d]*", "")
                };
            }
            return new List<string>();
        }

        public List<string> SplitByCount(string aSource, int aCount = 1)
        {
            if (string.IsNullOrEmpty(aSource) || aCount <= 0)
            {
                return new List<string>();
            }
            // The chunk count is the ceiling of Length / aCount and the last chunk takes the
            // remainder: "abcde" with 2 gives (5 + 1) / 2 = 3 chunks, "ab", "cd" and "e".
            return Enumerable.Range(0, (aSource.Length + aCount - 1) / aCount)
                .Select(i => aSource.Substring(i * aCount, Math.Min(aCount, aSource.Length - i * aCount)))
                .ToList();
        }

        public List<string> SplitAndRemoveExtraDelimiter(string aSource, string aDelimiter = " ")
        {
            if (string.IsNullOrEmpty(aSource))
            {
                return new List<string>();
            }
            // Each pass halves runs of doubled delimiters until none remain, so "a   b" becomes "a
            // b" and splits into ["a", "b"]. A leading or trailing delimiter still yields an empty
            // first or last item.
            while (aSource.Contains(aDelimiter + aDelimiter))
            {
                aSource = aSource.Replace(aDelimiter + aDelimiter, aDelimiter);
            }
            return Split(aSource, aDelimiter);
        }

        public void WriteListToFile(string aFilePath, List<string> aList, bool aCombine = true)
        {
            try
            {
                if (aCombine)
                {
                    // A relative aFilePath lands under the application path, and Path.Combine
                    // returns a rooted aFilePath unchanged.
                    aFilePath = Path.Combine(GlobalHelper.CurrentOutlook.AppPath, aFilePath);
                }
                File.WriteAllLines(aFilePath, aList);
                // The list is emptied only after a successful write; a swallowed failure leaves it
                // intact.
                aList.Clear();
            }
            catch
            {
            }
        }

        public string TrimInvisibleChars(string aSource)
        {
            if (string.IsNullOrEmpty(aSource))
            {
                return aSource;
            }
            // Only spaces, carriage returns and line feeds are stripped from both ends; tabs stay.
            return aSource.Trim(' ', CharCarriageReturn, CharNewLine);
        }

        public string GetIndexString(string aSource, string aFind1, string aFind2, int aIndex = 0)
        {
            string result = "";
            try
            {
                if (!string.IsNullOrEmpty(aSource) && aSource.IndexOf(aFind1, aIndex) != -1)
                {
                    // Each replacement swaps one character for one, so findLength equals
                    // aFind1.Length.
                    int findLength = aFind1.Replace("\"", "-").Replace("\\", "-").Length;
                    int startIndex = aSource.IndexOf(aFind1, aIndex) + findLength;
                    // For example, aSource "id=\"42\";" with aFind1 "id=\"" gives startIndex 4,
                    // and aFind2 "\"" is found at 6, so the result is "42". An empty aFind2 means
                    // the result runs to the end of aSource.
                    int endIndex = aSource.IndexOf(aFind2, startIndex);
                    if (aFind2 == "")
                    {
                        endIndex = aSource.Length;
                    }
                    // If aFind2 is absent, endIndex is -1, Substring throws and the catch returns
                    // an empty string; a null marker ends the same way.
                    result = aSource.Substring(startIndex, endIndex - startIndex);
                }
            }
            catch
            {
            }
            return result;
        }

        public void CopyText(string aText)
        {
            // WPF clipboard calls need an STA thread, which ThreadHelper.STAThreadRun can provide.
            System.Windows.Clipboard.Clear();
            System.Windows.Clipboard.SetDataObject(aText);
        }

        public void TransformXml(string inputFilePath, string outputFilePath)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(inputFilePath);

                // Every language element at any depth is handled, and each of its direct data
                // children is replaced in place by a label carrying the data's id attribute and
                // its inner text as value.
                XmlNodeList languageNodes = xmlDoc.SelectNodes("//language");
                foreach (XmlNode languageNode in languageNodes)
                {
                    // The children are copied to a list first, because replacing nodes while
                    // walking a live XmlNodeList would disturb the iteration.
                    List<XmlNode> dataNodes = languageNode.SelectNodes("data").Cast<XmlNode>().ToList();
                    foreach (XmlNode dataNode in dataNodes)
                    {
                        XmlElement translation = xmlDoc.CreateElement("label");
                        XmlAttribute idAttribute = xmlDoc.CreateAttribute("id");
                        // A data element without an id attribute throws here, and the catch then
                        // skips Save, so no output file is written.
                        idAttribute.Value = dataNode.Attributes["id"].Value;
                        translation.Attributes.Append(idAttribute);

                        XmlAttribute valueAttribute = xmlDoc.CreateAttribute("value");
                        valueAttribute.Value = dataNode.InnerText;
                        translation.Attributes.Append(valueAttribute);

                        languageNode.ReplaceChild(translation, dataNode);
                    }
                }
                xmlDoc.Save(outputFilePath);
            }
            catch
            {
            }
        }

        public JObject MergeJsonObjects(JObject aFirst, JObject aSecond)
        {
            // The result starts as a copy of aFirst, and each property of aSecond adds or
            // overwrites a key: {a:1,b:2} merged with {b:3} gives {a:1,b:3}.
            JObject result = new JObject(aFirst);

            foreach (var item in aSecond)
            {
                result[item.Key] = item.Value;
            }

            // The key is the value of the configuration's LogPath property, not a fixed name; this
            // entry and the login entry overwrite any same-named key from either input.
            result[GlobalHelper.CurrentAIConfiguration.LogPath] = GlobalHelper.CurrentOutlook.ApplicationDataPath;
            var login = GlobalHelper.CurrentAIConfiguration.GetAppRegistration();
            if (login != null)
            {
                // The registration is serialized and reparsed so it is stored as a JSON object;
                // with no registration, no login key is added.
                result[GlobalHelper.CurrentAIConfiguration.Login] = JObject.Parse(JsonConvert.SerializeObject(login));
            }
     
            return result;
        }
    }
}
