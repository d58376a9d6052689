// Stand-in for the OpenAI-style AI service (the real one can't be reached here): streamed (SSE)
// chat completions and embeddings, all computed from the request's own text; a wrong or
// missing API key gets 401. Usage: dotnet AIServer.dll PORT API_KEY
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace AIServer
{
    internal static class Program
    {
        private const int EmbeddingDimension = 64;
        private static string ApiKey;

        private static int Main(string[] aArgs)
        {
            if (aArgs.Length < 2 || !int.TryParse(aArgs[0], out int port))
            {
                Console.Error.WriteLine("usage: dotnet AIServer.dll PORT API_KEY");
                return 2;
            }
            ApiKey = aArgs[1];
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"AI stand-in server listening on http://127.0.0.1:{port}/v1");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Task.Run(() => Handle(context));
            }
        }

        private static async Task Handle(HttpListenerContext aContext)
        {
            HttpListenerResponse response = aContext.Response;
            try
            {
                string body = await new StreamReader(aContext.Request.InputStream, Encoding.UTF8).ReadToEndAsync();
                if (aContext.Request.Headers["Authorization"] != "Bearer " + ApiKey)
                {
                    await Error(response, 401, "Incorrect API key provided", "invalid_api_key");
                    return;
                }
                JsonNode request = aContext.Request.HttpMethod == "POST" ? JsonNode.Parse(body) : null;
                switch (request == null ? string.Empty : aContext.Request.Url.AbsolutePath.TrimEnd('/'))
                {
                    case "/v1/chat/completions":
                        await Chat(response, request);
                        break;
                    case "/v1/embeddings":
                        await Embeddings(response, request);
                        break;
                    default:
                        await Error(response, 404, "Unknown request", "not_found");
                        break;
                }
            }
            catch (Exception ex)
            {
                try
                {
                    await Error(response, 400, ex.Message, "invalid_request");
                }
                catch
                {
                }
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The answer is built from the words of the last user message; streamed word by word.
        /// </summary>
        private static async Task Chat(HttpListenerResponse aResponse, JsonNode aRequest)
        {
            JsonArray messages = aRequest["messages"].AsArray();
            string last = messages.LastOrDefault(message => (string)message["role"] == "user")?["content"]?.ToString() ?? string.Empty;
            // Unlike the real service, no model is run: the reply only repeats the last user
            // message's distinct lowercased words and counts them, e.g. "Hi hi there" gives the
            // words hi and there and a count of 3.
            List<string> words = Words(last).Distinct().ToList();
            string answer = words.Count == 0
                ? $"I read {messages.Count} messages but the last one has no words."
                : $"Thank you for your message about {string.Join(" ", words.Take(3))}. "
                  + $"You wrote {Words(last).Count()} words: {string.Join(", ", words.Take(12))}. "
                  + $"I read {messages.Count} messages.";

            // Replies are always streamed as server-sent events, even when the request does not
            // set stream, where the real service sends one JSON object; each chunk holds only
            // choices, not the id, model or other fields the real chunks carry.
            aResponse.ContentType = "text/event-stream";
            aResponse.SendChunked = true;
            string[] pieces = answer.Split(' ');
            for (int i = 0; i < pieces.Length; i++)
            {
                var delta = new JsonObject { ["content"] = pieces[i] + (i < pieces.Length - 1 ? " " : string.Empty) };
                var chunk = new JsonObject { ["choices"] = new JsonArray(new JsonObject { ["index"] = 0, ["delta"] = delta }) };
                await Write(aResponse, "data: " + chunk.ToJsonString() + "\n\n");
                await Task.Delay(20);
            }
            await Write(aResponse, "data: [DONE]\n\n");
        }

        /// <summary>
        /// Each input's vector is its normalized hashed bag of words, so texts sharing words are alike.
        /// </summary>
        private static async Task Embeddings(HttpListenerResponse aResponse, JsonNode aRequest)
        {
            JsonNode input = aRequest["input"];
            List<string> texts = input is JsonArray array ? array.Select(item => item.ToString()).ToList() : new List<string> { input?.ToString() ?? string.Empty };
            var data = new JsonArray();
            for (int i = 0; i < texts.Count; i++)
            {
                // Vectors have 64 entries built from hashed word counts, so texts are alike only
                // by shared words, not by meaning as with real embedding models.
                double[] vector = new double[EmbeddingDimension];
                foreach (string word in Words(texts[i]))
                {
                    uint hash = 2166136261;
                    foreach (char letter in word)
                    {
                        hash = (hash ^ letter) * 16777619;
                    }
                    vector[hash % EmbeddingDimension] += 1;
                }
                double norm = Math.Sqrt(vector.Sum(value => value * value));
                var embedding = new JsonArray(vector.Select(value => (JsonNode)(norm == 0 ? 0 : value / norm)).ToArray());
                data.Add(new JsonObject { ["object"] = "embedding", ["index"] = i, ["embedding"] = embedding });
            }
            // No usage field is returned, unlike the real service.
            await Json(aResponse, 200, new JsonObject { ["object"] = "list", ["data"] = data, ["model"] = aRequest["model"]?.ToString() });
        }

        private static IEnumerable<string> Words(string aText)
        {
            return Regex.Matches(aText.ToLowerInvariant(), @"[\p{L}\p{N}']+").Select(match => match.Value);
        }

        private static Task Error(HttpListenerResponse aResponse, int aStatus, string aMessage, string aCode)
        {
            var error = new JsonObject { ["message"] = aMessage, ["type"] = "invalid_request_error", ["code"] = aCode };
            return Json(aResponse, aStatus, new JsonObject { ["error"] = error });
        }

        private static Task Json(HttpListenerResponse aResponse, int aStatus, JsonNode aBody)
        {
            aResponse.StatusCode = aStatus;
            aResponse.ContentType = "application/json";
            aResponse.ContentLength64 = Encoding.UTF8.GetByteCount(aBody.ToJsonString());
            return Write(aResponse, aBody.ToJsonString());
        }

        private static async Task Write(HttpListenerResponse aResponse, string aText)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(aText);
            await aResponse.OutputStream.WriteAsync(bytes, 0, bytes.Length);
            await aResponse.OutputStream.FlushAsync();
        }
    }
}
