/*
 * Holds the AI account (service type, key, address, model), read from the current user's common
 * registry path on construction and written back by SaveConfig. It also supplies the fixed JSON
 * key names that requests are built with. AIConfigurationJSON packs the four account values into a
 * JObject on each read. IsInitialized tells whether key, address and model are all non-empty.
 * GetAppRegistration reads a separate Registration subkey as plain name/value pairs. Registry
 * errors are swallowed, so after a failure the account keeps its earlier values.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using ZenveRo.ViewModels;

namespace ZenveRo.Function
{
    /// <summary>
    /// The AI account kept in the registry, and the JSON keys shared with AIService:
    /// every key string is the name of the member that holds it.
    /// </summary>
    internal class AIConfigurationHelper : IRegistryBase
    {
        #region JSON keys
        /// <summary>
        /// Each key equals its member name; for example, AITemperature is "AITemperature", the same
        /// string ActionConfiguration reads the temperature from.
        /// </summary>
        public readonly string LogPath = nameof(LogPath);
        public readonly string Login = nameof(Login);
        public readonly string AIMessageRole = nameof(AIMessageRole);
        public readonly string AIMessageCommand = nameof(AIMessageCommand);
        public readonly string AITemperature = nameof(AITemperature);
        public readonly string AIStream = nameof(AIStream);
        public readonly string AIAction = nameof(AIAction);
        public readonly string AIEntryID = nameof(AIEntryID);
        public readonly string AIMessage = nameof(AIMessage);
        public readonly string AIPrefixMessage = nameof(AIPrefixMessage);
        public readonly string AIHistoryMessageList = nameof(AIHistoryMessageList);
        public readonly string AIAnswer = nameof(AIAnswer);
        public readonly string EmbeddingPrompt = nameof(EmbeddingPrompt);
        public readonly string EmbeddingCompletion = nameof(EmbeddingCompletion);
        public readonly string EmbeddingCombine = nameof(EmbeddingCombine);
        public readonly string AIEmbeddingDBName = nameof(AIEmbeddingDBName);
        public readonly string AIEmbeddingPrompt = nameof(AIEmbeddingPrompt);
        #endregion

        /// <summary>
        /// The subkey name that GetAppRegistration appends to the registry root path.
        /// </summary>
        public readonly string RegistrationPath = "Registration";

        #region AI account
        public string AIServiceType { get; set; }
        public string AIKey { get; set; }
        public string AIAddress { get; set; }
        public string AIModel { get; set; }
        #endregion

        public string ModelName => AIModel;

        /// <summary>
        /// The service type is not checked: an account with key, address and model set counts as
        /// ready even if the type is empty.
        /// </summary>
        public bool IsInitialized => !string.IsNullOrEmpty(AIKey) && !string.IsNullOrEmpty(AIAddress) && !string.IsNullOrEmpty(AIModel);

        /// <summary>
        /// A new object on every read, so changes made to it never reach these properties.
        /// </summary>
        public JObject AIConfigurationJSON => new JObject
        {
            [nameof(AIServiceType)] = AIServiceType,
            [nameof(AIKey)] = AIKey,
            [nameof(AIAddress)] = AIAddress,
            [nameof(AIModel)] = AIModel
        };

        public AIConfigurationHelper()
        {
            InitializeConfig();
        }

        /// <summary>
        /// The registration the registry holds, or null where nothing is there.
        /// </summary>
        public Dictionary<string, string> GetAppRegistration()
        {
            try
            {
                using (RegistryKey rKey = Registry.CurrentUser.OpenSubKey(GlobalHelper.CurrentRegistry.RegistryPath + RegistrationPath))
                {
                    // A missing key and a key with no values both give null, so callers see no
                    // registration rather than an empty one.
                    if (rKey == null || rKey.ValueCount == 0)
                    {
                        return null;
                    }
                    var registration = new Dictionary<string, string>();
                    foreach (var valueName in rKey.GetValueNames())
                    {
                        // A value stored as null gives a null entry; numeric values come back as
                        // their ToString text.
                        registration[valueName] = rKey.GetValue(valueName)?.ToString();
                    }
                    return registration;
                }
            }
            catch
            {
            }
            return null;
        }

        #region IRegistryBase member
        public string RegConfigPath { get; set; }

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
                RegistryHelper registry = GlobalHelper.CurrentRegistry;
                // Defaults apply only where a value is absent. The type, address and model have
                // built-in defaults, while the key falls back to the registry helper's default
                // string.
                AIServiceType = registry.ReadValueFromRegistry(RegConfigPath, nameof(AIServiceType), "OpenAI");
                // The extra true argument is passed for the key alone, here and again when
                // SaveConfig writes it, so reading and writing treat the key alike.
                AIKey = registry.ReadValueFromRegistry(RegConfigPath, nameof(AIKey), registry.DefaultString, true);
                AIAddress = registry.ReadValueFromRegistry(RegConfigPath, nameof(AIAddress), "https://api.openai.com/v1");
                AIModel = registry.ReadValueFromRegistry(RegConfigPath, nameof(AIModel), "gpt-4o-mini");
            }
            catch
            {
            }
        }

        public void SaveConfig()
        {
            try
            {
                RegistryHelper registry = GlobalHelper.CurrentRegistry;
                // Writes to RegConfigPath as set by InitializeConfig. One catch covers all four
                // writes, so a failed write skips the ones after it.
                registry.WriteValueToRegistry(RegConfigPath, nameof(AIServiceType), AIServiceType);
                registry.WriteValueToRegistry(RegConfigPath, nameof(AIKey), AIKey, true);
                registry.WriteValueToRegistry(RegConfigPath, nameof(AIAddress), AIAddress);
                registry.WriteValueToRegistry(RegConfigPath, nameof(AIModel), AIModel);
            }
            catch
            {
            }
        }
        #endregion
    }
}
