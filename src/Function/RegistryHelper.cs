/*
 * Persists settings under HKEY_CURRENT_USER, writes string lists to files, picks files through an
 * open-file dialog, and encrypts or decrypts strings. Reads and writes are paired.
 * ReadValueFromRegistry with aDecrypt undoes WriteValueToRegistry with aEncrypt through Decode and
 * Encode, and ReadListFromRegistry reads the numbered values that WriteListToRegistry writes. The
 * file dialog remembers its last folder through the same read and write methods and takes its
 * title from GlobalHelper.CurrentLang. Most methods swallow exceptions and report failure as a
 * default, an empty string or false; the two list methods let exceptions through.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ZenveRo.ViewModels;
using System.Windows.Forms;

namespace ZenveRo.Function
{
    internal class RegistryHelper
    {
        /// <summary>
        /// Fallbacks passed to ReadValueFromRegistry, such as DefaultString for the dialog's folder
        /// and DefaultIndex for the language ID.
        /// </summary>
        public readonly string DefaultString = "";
        public readonly string DefaultDateTimeString = "0";

        public readonly string DefaultDictionary = "{}";
        public readonly string DefaultJson = "{}";

        public readonly int DefaultIndex = 0;
        public readonly int DefaultInteger = 0;
        public readonly int DefaultIntegerNegative = -1;
        public readonly bool DefaultBoolTrue = true;
        public readonly bool DefaultBoolFalse = false;

        public readonly string AppNamePath = @"\ExtendOffice\Jalbetor for Outlook\";
        /// <summary>
        /// Key paths are relative to HKEY_CURRENT_USER; RegistryCommonPath and RegistryWindowPath
        /// sit under RegistryAppRootPath.
        /// </summary>
        public readonly string RegistryPath = @"software\ZallaRix\Jalbetor for Outlook\";
        public readonly string RegistryAppRootPath = @"software\ZallaRix\Jalbetor for Outlook\JalbetorAI";
        public readonly string RegistryCommonPath = @"software\ZallaRix\Jalbetor for Outlook\JalbetorAI\Common\";
        public readonly string RegistryWindowPath = @"software\ZallaRix\Jalbetor for Outlook\JalbetorAI\Window\";
        public readonly string RegistryJalbetorConfig = @"software\ZallaRix\Jalbetor for Outlook\OutlookToolsConfig\";
        public readonly string RegistryJalbetorLocalAIConfig = @"software\JalbetorForExcel\DlgConfig\LocalAI\";

        public readonly string SelectPathTitle;
        public readonly string SelectFileTitle;

        public readonly string RegistryWindowWidth = "WindowWidth";
        public readonly string RegistryWindowHeight = "WindowHeight";

        public readonly string RegistryTextKey = "Text";
        public readonly string RegistryParts = "Parts";
        public readonly string RegistryIndex = "Index";
        public readonly string RegistrySelectedKey = "Selected";
        public readonly string RegistryValueKey = "Value";
        public readonly string RegistryVisibilityKey = "Visibility";

        /// <summary>
        /// OpenFileDialog filter: the text before the bar is shown to the user, and the
        /// semicolon-separated patterns after it are matched.
        /// </summary>
        public readonly string AudioFileFilter = "Audio Files (*.flac;*.mp3;*.mp4;*.mpeg;*.mpga;*.m4a;*.ogg;*.wav;*.webm)|*.flac;*.mp3;*.mp4;*.mpeg;*.mpga;*.m4a;*.ogg;*.wav;*.webm";

        /// <summary>
        /// OpenSubKey returns null when the key is absent; the using disposes the handle when it
        /// exists.
        /// </summary>
        public bool DoesRegistryPathExist(string aRegistryPath)
        {
            using (RegistryKey rKey = Registry.CurrentUser.OpenSubKey(aRegistryPath))
            {
                return rKey != null;
            }
        }

        /// <summary>
        /// Returns aDefaultValue when the key or value is missing or anything fails, and GetValue
        /// itself returns that default for a missing value name. Without aDecrypt the raw value
        /// goes through Convert.ChangeType with the current culture: a DWORD 5 read as int gives 5,
        /// while a string "abc" read as int throws and yields the default.
        /// </summary>
        public T ReadValueFromRegistry<T>(string aRegistryPath, string aRegistryKey, T aDefaultValue, bool aDecrypt = false)
        {
            object result = aDefaultValue;

            try
            {
                // The key is opened writable, so a key the user can only read makes OpenSubKey
                // throw and the default is returned.
                using (RegistryKey rKey = Registry.CurrentUser.OpenSubKey(aRegistryPath, true))
                {
                    if (rKey != null)
                    {
                        var registryValue = rKey.GetValue(aRegistryKey, aDefaultValue);
                        if (registryValue != null)
                        {
                            if (aDecrypt)
                            {
                                // An empty key makes Decode use DPAPI, matching what
                                // WriteValueToRegistry stores with aEncrypt; the result is a
                                // string.
                                result = Decode(registryValue.ToString(), "");
                            }
                            else
                            {
                                result = (T)Convert.ChangeType(registryValue, typeof(T));
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return (T)result;
        }

        /// <summary>
        /// Returns the subkey's values in the order GetValueNames reports them, without sorting by
        /// name. Null values are skipped, and each value is converted with the invariant culture; a
        /// failed conversion throws to the caller. A missing subkey gives an empty list.
        /// </summary>
        public List<T> ReadListFromRegistry<T>(string aRegistryPath, string aSubKeyName)
        {
            var resultList = new List<T>();
            // Path.Combine joins with a backslash unless aRegistryPath already ends with one, as
            // the path fields here do.
            string fullPath = Path.Combine(aRegistryPath, aSubKeyName);

            using (RegistryKey userKey = Registry.CurrentUser.OpenSubKey(fullPath))
            {
                if (userKey != null)
                {
                    string[] valueNames = userKey.GetValueNames();

                    foreach (var valueName in valueNames)
                    {
                        object value = userKey.GetValue(valueName);
                        if (value != null)
                        {
                            T actualValue = (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                            resultList.Add(actualValue);
                        }
                    }
                }
            }
            return resultList;
        }

        /// <summary>
        /// CreateSubKey opens the key or creates any missing parts of the path. With aEncrypt, the
        /// value's ToString is DPAPI-protected and stored as Base64 text; otherwise SetValue picks
        /// the kind from the runtime type, so an int becomes a DWORD and a string a REG_SZ. A null
        /// value throws inside the try and nothing is written.
        /// </summary>
        public void WriteValueToRegistry<T>(string aRegistryPath, string aRegistryKey, T aRegistryValue, bool aEncrypt = false)
        {
            try
            {
                using (RegistryKey rKey = Registry.CurrentUser.CreateSubKey(aRegistryPath))
                {
                    if (aEncrypt)
                    {
                        rKey?.SetValue(aRegistryKey, Encode(aRegistryValue.ToString(), ""));
                    }
                    else
                    {
                        rKey?.SetValue(aRegistryKey, aRegistryValue);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Replaces a whole list: every existing value in the subkey is deleted first, then items
        /// are written under the names "1", "2" and so on. Example: ["a", "b"] gives 1=a and 2=b,
        /// and writing a shorter list later leaves no stale entries.
        /// </summary>
        public void WriteListToRegistry<T>(string aRegistryPath, string aSubKeyName, List<T> aRegistryValue)
        {
            string fullPath = Path.Combine(aRegistryPath, aSubKeyName);

            using (RegistryKey userKey = Registry.CurrentUser.OpenSubKey(fullPath, true))
            {
                if (userKey != null)
                {
                    string[] valueNames = userKey.GetValueNames();
                    foreach (var valueName in valueNames)
                    {
                        userKey.DeleteValue(valueName, false);
                    }
                }
            }

            // An empty list stops after clearing, so an existing subkey stays but holds no values,
            // and a missing one is not created.
            if (aRegistryValue.Count == 0)
                return;

            using (RegistryKey userKey = Registry.CurrentUser.CreateSubKey(fullPath))
            {
                for (int index = 0; index < aRegistryValue.Count; index++)
                {
                    userKey.SetValue((index + 1).ToString(System.Globalization.CultureInfo.InvariantCulture), aRegistryValue[index]);
                }
            }
        }

        /// <summary>
        /// Creates the containing folder when needed and writes one line per item. Without an
        /// encoding, Encoding.UTF8 is used, which writes a byte-order mark. Errors are swallowed.
        /// </summary>
        public void SaveListToFile(string aFilePath, List<string> aList, Encoding aEncoding = null)
        {
            try
            {
                if (aEncoding == null)
                    aEncoding = Encoding.UTF8;

                var folderPath = Path.GetDirectoryName(aFilePath);
                if (!string.IsNullOrEmpty(folderPath) && !Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                File.WriteAllLines(aFilePath, aList, aEncoding);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Clears aFileName first, so it stays empty whenever false is returned. On success it
        /// receives the first selected file from the list overload.
        /// </summary>
        public bool GetFileNameFromDialog(ref string aFileName, string aFileFilter, bool allowMultiSelect = true, string aName = " ", string aTitleId= "")
        {
            try
            {
                aFileName = string.Empty;
                var fileList = new List<string>();
                var isGetFile = GetFileNameFromDialog(fileList, aFileFilter, allowMultiSelect, aName, aTitleId);
                if (!isGetFile)
                    return false;

                aFileName = fileList[0];
                return true;
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Appends selected paths to aFileList without clearing it. aName names the registry value
        /// under RegistryAppRootPath that holds the last-used folder: it is read as the dialog's
        /// starting folder and, after OK, overwritten with the folder of the first selected file.
        /// Cancel returns false and changes nothing.
        /// </summary>
        public bool GetFileNameFromDialog(List<string> aFileList, string aFileFilter, bool allowMultiSelect = true, string aName = " ", string aTitleId = "")
        {
            try
            {
                using (System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog())
                {
                    openFileDialog.InitialDirectory = ReadValueFromRegistry(RegistryAppRootPath, aName, DefaultString);
                    // An empty aTitleId uses the SelectFileTitle text; otherwise aTitleId is
                    // itself the resource ID to look up.
                    openFileDialog.Title = aTitleId == string.Empty ? GlobalHelper.CurrentLang.GetXMLText("SelectFileTitle") : GlobalHelper.CurrentLang.GetXMLText(aTitleId);
                    openFileDialog.Filter = aFileFilter;
                    openFileDialog.Multiselect = allowMultiSelect;
                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        foreach (var fileName in openFileDialog.FileNames)
                        {
                            aFileList.Add(fileName);
                        }

                        string lastDirectory = Path.GetDirectoryName(openFileDialog.FileName);
                        WriteValueToRegistry(RegistryAppRootPath, aName, lastDirectory);
                        return true;
                    }
                }
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// aKey为8位的字符串 number and character; 没有 aKey 时用当前用户的 DPAPI
        /// 加密
        /// </summary>
        public string Encode(string aSource, string aKey="")
        {
            var resultString = "";

            try
            {
                // An empty key uses DPAPI with CurrentUser scope, so only the same Windows user
                // can decode the Base64 output.
                if (string.IsNullOrEmpty(aKey))
                {
                    return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(aSource), null, DataProtectionScope.CurrentUser));
                }

                // Otherwise DES in CBC mode, with the key's ASCII bytes as both key and IV. DES
                // needs exactly 8 bytes, so a key of any other length throws when assigned and the
                // method returns an empty string.
                StringBuilder sb = new StringBuilder();
                using (var desProvider = new DESCryptoServiceProvider())
                {

                    byte[] keyBytes = System.Text.Encoding.ASCII.GetBytes(aKey);
                    byte[] ivBytes = System.Text.Encoding.ASCII.GetBytes(aKey);
                    byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(aSource);
                    desProvider.Mode = CipherMode.CBC;
                    desProvider.Key = keyBytes;
                    desProvider.IV = ivBytes;

                    using (var memoryStream = new System.IO.MemoryStream())
                    {
                        using (var cryptoStream = new CryptoStream(memoryStream, desProvider.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(inputBytes, 0, inputBytes.Length);
                            // FlushFinalBlock writes the last padded block; without it ToArray
                            // would miss the tail of the ciphertext.
                            cryptoStream.FlushFinalBlock();

                            resultString = Convert.ToBase64String(memoryStream.ToArray());
                        }
                    }
                }
            }
            catch
            {

            }

            return resultString;
        }

        /// <summary>
        /// aKey为8位的字符串 number and character; 没有 aKey 时用当前用户的 DPAPI, 旧版本存的值仍用固定密钥
        /// 解密
        /// </summary>
        public string Decode(string aSource, string aKey = "")
        {
            var resultString = "";
            try
            {
                // First tries DPAPI, as Encode does with an empty key. If the input is not valid
                // Base64 or was not protected for this user, it retries with DES and a fixed
                // built-in key.
                if (string.IsNullOrEmpty(aKey))
                {
                    try
                    {
                        return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(aSource), null, DataProtectionScope.CurrentUser));
                    }
                    catch
                    {

                    }
                    aKey = "CHANGEME";
                }

                // Any failure from here on, including a wrong key or bad padding, returns an empty
                // string.
                var sourceBytes = Convert.FromBase64String(aSource);

                using (var desProvider = new DESCryptoServiceProvider())
                {
                    // Mode is left at the provider default, which is CBC, matching Encode.
                    desProvider.Key = Encoding.ASCII.GetBytes(aKey);
                    desProvider.IV = Encoding.ASCII.GetBytes(aKey);

                    var memoryStream = new MemoryStream();
                    using (var cryptoStream = new CryptoStream(memoryStream, desProvider.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(sourceBytes, 0, sourceBytes.Length);
                        cryptoStream.FlushFinalBlock();
                        cryptoStream.Close();
                    }

                    resultString = Encoding.UTF8.GetString(memoryStream.ToArray());

                    memoryStream.Close();
                }
            }
            catch
            {

            }

            return resultString;
        }
    }
}
