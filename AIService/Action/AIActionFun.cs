/*
 * Builds and sends chat and embedding requests to an HTTP service described by an
 * ActionConfiguration parsed in the constructor, and looks after a line-based knowledge file
 * through KnowledgeTable. ActionChatStream builds the message list in a fixed order: role,
 * history, the nearest knowledge rows found by embedding the message, then command plus message.
 * It posts that list as a streamed request and passes each text delta to a callback.
 * AddKnowledgeRow embeds a prompt, optionally joined with its completion, and appends it to the
 * table. Every request goes through Post on one shared HttpClient, and Post turns a non-success
 * response into a ServiceException that carries an error code. The public methods catch
 * exceptions, log them and report failure through their return values.
 */
using AIService.Embedding;
using AIService.Model;
using AIService.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace AIService.Action
{
    /// <summary>
    /// One AI action over an OpenAI-style API (chat completions and embeddings at Configuration.Address),
    /// and the knowledge DB file the reply action searches.
    /// </summary>
    public class AIActionFun
    {
        /// <summary>
        /// Both the query in ActionChatStream and every row added by AddKnowledgeRow are embedded
        /// with this one model, so stored and query vectors come from the same model.
        /// </summary>
        public const string EmbeddingModel = "text-embedding-3-small";
        /// <summary>
        /// At most this many knowledge rows are added to a chat request.
        /// </summary>
        public const int EmbeddingSearchCount = 3;
        /// <summary>
        /// Static, so all instances share one client and its connections.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };

        public ActionConfiguration Configuration { get; }

        public AIActionFun(JObject aConfigurationJson)
        {
            // LoggerService.LogPath is static, so the last instance built with a non-empty LogPath
            // decides where every instance logs.
            Configuration = new ActionConfiguration(aConfigurationJson);
            if (!string.IsNullOrEmpty(Configuration.LogPath))
            {
                LoggerService.LogPath = Configuration.LogPath;
            }
        }

        #region Chat

        /// <summary>
        /// Sends the role, the history, the found knowledge rows (reply action) and command + message;
        /// each answer piece goes to aReceived until aStop() is true.
        /// </summary>
        public async Task<ChatResult> ActionChatStream(string aMessage, List<string> aHistoryMessageList, Action<string> aReceived, Func<bool> aStop)
        {
            // ErrorCode is set only in the catch, so an empty code also covers a stream that aStop
            // cut short.
            var result = new ChatResult();
            try
            {
                var messages = new JArray();
                if (!string.IsNullOrEmpty(Configuration.Role))
                {
                    messages.Add(ChatMessage("system", Configuration.Role));
                }
                // Each history entry goes out as a "user" message, in list order; a null list adds
                // nothing.
                foreach (string history in aHistoryMessageList ?? new List<string>())
                {
                    messages.Add(ChatMessage("user", history));
                }

                // Each call builds a new table object and rereads the file; with no DB name the
                // search and its embedding request are skipped.
                KnowledgeTable table = GetKnowledgeTable();
                if (table != null && table.Count() > 0)
                {
                    // The embedding request is made only when the table has rows. The found rows
                    // are kept on Configuration, replaced on each search and left unchanged when
                    // the table is unset or empty.
                    Configuration.EmbeddedMailList = table.Search(await GetEmbedding(aMessage), EmbeddingSearchCount);
                    // Only Prompt and Completion are sent, as an indented JSON array placed after
                    // EmbeddingPrompt and a blank line; the similarity score is dropped.
                    string rows = JsonConvert.SerializeObject(Configuration.EmbeddedMailList.Select(row => new { row.Prompt, row.Completion }), Formatting.Indented);
                    messages.Add(ChatMessage("system", Configuration.EmbeddingPrompt + "\n\n" + rows));
                }
                // For example, Command "Reply briefly" and message "Hi" give "Reply
                // briefly\n\nHi".
                messages.Add(ChatMessage("user", string.IsNullOrEmpty(Configuration.Command) ? aMessage : Configuration.Command + "\n\n" + aMessage));

                var body = new JObject
                {
                    ["model"] = Configuration.Model,
                    ["messages"] = messages,
                    ["temperature"] = Configuration.Temperature,
                    ["stream"] = true
                };
                // Passing true makes Post return once the headers arrive, so pieces can be read as
                // they stream in. The using blocks dispose the response and stream on break, on
                // stop and on exceptions.
                using (HttpResponseMessage response = await Post("/chat/completions", body, true))
                {
                    using (var reader = new StreamReader(await response.Content.ReadAsStreamAsync(), Encoding.UTF8))
                    {
                        string line;
                        // aStop is checked before each line is read, so stopping takes effect at
                        // the next line boundary.
                        while (!aStop() && (line = await reader.ReadLineAsync()) != null)
                        {
                            // Server-sent event lines without the "data:" prefix, such as blank
                            // separators, are skipped.
                            if (!line.StartsWith("data:"))
                            {
                                continue;
                            }
                            // For example, "data: {...}" becomes "{...}".
                            string data = line.Substring(5).Trim();
                            if (data == "[DONE]")
                            {
                                break;
                            }
                            // A chunk that is not valid JSON throws here; the catch below records
                            // the parser's message as ErrorCode.
                            JObject chunk = JObject.Parse(data);
                            if (chunk["error"] != null)
                            {
                                // Some errors arrive inside the stream after a success status.
                                // error.code is preferred, otherwise the whole error object's text
                                // is used.
                                throw new ServiceException(chunk.SelectToken("error.code")?.ToString() ?? chunk["error"].ToString());
                            }
                            string content = chunk.SelectToken("choices[0].delta.content")?.ToString();
                            // aStop is checked again, so a piece that arrives after stopping is
                            // not delivered.
                            if (!string.IsNullOrEmpty(content) && !aStop())
                            {
                                aReceived(content);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A ServiceException's message is already an error code and is kept as it is. For
                // any other exception the innermost exception's message is used.
                result.ErrorCode = ex is ServiceException ? ex.Message : ex.GetBaseException().Message;
                LoggerService.LogError("ActionChatStream: " + result.ErrorCode);
            }
            return result;
        }

        public StatusType GetOpenAIDetailsType(string aErrorCode)
        {
            // "invalid_api_key" comes from a response body and "401" from Post's numeric status
            // fallback; any other code, including empty, maps to Normal.
            switch (aErrorCode)
            {
                case "invalid_api_key":
                case "401":
                    return StatusType.Unauthorized;
                case "insufficient_quota":
                    return StatusType.NotBalance;
                default:
                    return StatusType.Normal;
            }
        }

        /// <summary>
        /// The language text ID of the status' message.
        /// </summary>
        public string GetOpenAIDetailID(StatusType aStatusType)
        {
            switch (aStatusType)
            {
                case StatusType.Unauthorized:
                    return "HintOpenAIUnauthorized";
                case StatusType.NotBalance:
                    return "HintOpenAINotBalance";
                default:
                    return string.Empty;
            }
        }

        #endregion

        #region Knowledge

        /// <summary>
        /// aMessage: JSON { EmbeddingPrompt, EmbeddingCompletion, EmbeddingCombine }.
        /// </summary>
        public async Task<KnowledgeRowResult> AddKnowledgeRow(string aMessage)
        {
            // Response stays false when the table is unset, the prompt is blank or any exception
            // occurs.
            var result = new KnowledgeRowResult();
            try
            {
                JObject row = JObject.Parse(aMessage);
                string prompt = row["EmbeddingPrompt"]?.ToString() ?? string.Empty;
                string completion = row["EmbeddingCompletion"]?.ToString() ?? string.Empty;
                KnowledgeTable table = GetKnowledgeTable();
                // Returns before any service call when there is no DB name or the prompt is blank.
                if (table == null || string.IsNullOrWhiteSpace(prompt))
                {
                    return result;
                }
                // Compared case-insensitively with "True", so "true", "TRUE" and a JSON true
                // (whose text is "True") all turn combining on; anything else leaves it off.
                bool combine = string.Equals(row["EmbeddingCombine"]?.ToString(), bool.TrueString, StringComparison.OrdinalIgnoreCase);
                // When combining, the prompt and completion are embedded together with a blank
                // line between them, but they are still stored as separate fields.
                double[] embedding = await GetEmbedding(combine ? prompt + "\n\n" + completion : prompt);
                // The row is written only after the embedding succeeds, so a failed request adds
                // nothing.
                table.AddRow(prompt, completion, embedding);
                result.Response = true;
            }
            catch (Exception ex)
            {
                LoggerService.LogError("AddKnowledgeRow: " + ex.GetBaseException().Message);
            }
            return result;
        }

        public int GetKnowledgeRowCount()
        {
            try
            {
                // Gives 0 when there is no DB name or no file, and also on errors, so a failure
                // looks the same as an empty table.
                return GetKnowledgeTable()?.Count() ?? 0;
            }
            catch (Exception ex)
            {
                LoggerService.LogError("GetKnowledgeRowCount: " + ex.Message);
            }
            return 0;
        }

        public bool ClearKnowledgeTable()
        {
            try
            {
                // With no DB name nothing is cleared, and the method still returns true.
                GetKnowledgeTable()?.Clear();
                return true;
            }
            catch (Exception ex)
            {
                LoggerService.LogError("ClearKnowledgeTable: " + ex.Message);
            }
            return false;
        }

        #endregion

        #region Service

        private KnowledgeTable GetKnowledgeTable()
        {
            // KnowledgeTable resolves the name to a full path, so a relative name depends on the
            // current directory.
            return string.IsNullOrEmpty(Configuration.EmbeddingDBName) ? null : new KnowledgeTable(Configuration.EmbeddingDBName);
        }

        private static JObject ChatMessage(string aRole, string aContent)
        {
            return new JObject { ["role"] = aRole, ["content"] = aContent };
        }

        private async Task<double[]> GetEmbedding(string aText)
        {
            var body = new JObject { ["model"] = EmbeddingModel, ["input"] = aText };
            using (HttpResponseMessage response = await Post("/embeddings", body, false))
            {
                // Only the first item of data is used. If the response has none, SelectToken gives
                // null and the dereference throws to the caller's catch.
                return JObject.Parse(await response.Content.ReadAsStringAsync()).SelectToken("data[0].embedding").ToObject<double[]>();
            }
        }

        /// <summary>
        /// Posts to the service; an HTTP error throws its error code (or status).
        /// </summary>
        private async Task<HttpResponseMessage> Post(string aPath, JObject aBody, bool aStream)
        {
            // ActionConfiguration trims the trailing '/' from Address, so an address ending in
            // "/v1/" becomes ".../v1/chat/completions".
            var request = new HttpRequestMessage(HttpMethod.Post, Configuration.Address + aPath)
            {
                Content = new StringContent(aBody.ToString(Formatting.None), Encoding.UTF8, "application/json")
            };
            // Without a key no Authorization header is sent.
            if (!string.IsNullOrEmpty(Configuration.Key))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Configuration.Key);
            }
            // Streaming returns once the headers arrive; otherwise the whole body is buffered
            // before returning.
            HttpResponseMessage response = await Client.SendAsync(request, aStream ? HttpCompletionOption.ResponseHeadersRead : HttpCompletionOption.ResponseContentRead);
            if (response.IsSuccessStatusCode)
            {
                return response;
            }

            // The default code is the numeric status, for example 401 gives "401", which
            // GetOpenAIDetailsType also recognizes.
            string errorCode = ((int)response.StatusCode).ToString();
            try
            {
                // An error.code in a JSON body replaces the status. A body that isn't JSON throws,
                // the empty catch ignores it, and the status is kept.
                string code = JObject.Parse(await response.Content.ReadAsStringAsync()).SelectToken("error.code")?.ToString();
                if (!string.IsNullOrEmpty(code))
                {
                    errorCode = code;
                }
            }
            catch
            {
            }
            // The caller never receives this response, so it is disposed here before throwing.
            response.Dispose();
            throw new ServiceException(errorCode);
        }

        /// <summary>
        /// Its Message is an error code, not prose; ActionChatStream checks for this type to decide
        /// whether to report Message unchanged.
        /// </summary>
        private class ServiceException : Exception
        {
            public ServiceException(string aErrorCode) : base(aErrorCode)
            {
            }
        }

        #endregion
    }
}
