using AIService.Embedding;
using Newtonsoft.Json.Linq;
using System.Globalization;

namespace AIService.Model
{
    /// <summary>
    /// The settings an AIActionFun is built from; the JSON keys are the names of the add-in's
    /// AI configuration members.
    /// </summary>
    public class ActionConfiguration
    {
        public string Key { get; set; }
        public string Address { get; set; }
        public string Model { get; set; }
        public string Role { get; set; }
        public string Command { get; set; }
        public double Temperature { get; set; } = 0.2;
        public string EmbeddingDBName { get; set; }
        public string EmbeddingPrompt { get; set; }
        public string LogPath { get; set; }

        /// <summary>
        /// The knowledge rows given to the service with the last reply.
        /// </summary>
        public SearchResult[] EmbeddedMailList { get; set; }

        public ActionConfiguration(JObject aJson)
        {
            Key = Text(aJson, "AIKey");
            Address = Text(aJson, "AIAddress").TrimEnd('/');
            Model = Text(aJson, "AIModel");
            Role = Text(aJson, "AIMessageRole");
            Command = Text(aJson, "AIMessageCommand");
            if (double.TryParse(Text(aJson, "AITemperature"), NumberStyles.Float, CultureInfo.InvariantCulture, out double temperature))
            {
                Temperature = temperature;
            }
            EmbeddingDBName = Text(aJson, "AIEmbeddingDBName");
            EmbeddingPrompt = Text(aJson, "AIEmbeddingPrompt");
            LogPath = Text(aJson, "LogPath");
        }

        private static string Text(JObject aJson, string aKey)
        {
            JToken token = aJson?[aKey];
            return token == null || token.Type == JTokenType.Null ? string.Empty : token.ToString();
        }
    }
}
