using AIService;
using AIService.Action;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace ZenveRo.Tests
{
    /// <summary>
    /// AIService against the AI stand-in server that tests/run.sh starts
    /// (ZENVERO_AI_ADDRESS, ZENVERO_AI_KEY).
    /// </summary>
    public class AIServiceTests : IDisposable
    {
        private readonly string TempFolder = Path.Combine(Path.GetTempPath(), "AIServiceTests" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try
            {
                Directory.Delete(TempFolder, true);
            }
            catch
            {
            }
        }

        public static JObject Configuration(string aKey = null, string aDBName = null)
        {
            string address = Environment.GetEnvironmentVariable("ZENVERO_AI_ADDRESS");
            Assert.False(string.IsNullOrEmpty(address), "ZENVERO_AI_ADDRESS is not set: run bash tests/run.sh");
            var json = new JObject
            {
                ["AIServiceType"] = "OpenAI",
                ["AIKey"] = aKey ?? Environment.GetEnvironmentVariable("ZENVERO_AI_KEY"),
                ["AIAddress"] = address,
                ["AIModel"] = "gpt-4o-mini",
                ["AIMessageRole"] = "You are a mail assistant.",
                ["AIMessageCommand"] = "Reply to this mail.",
                ["AITemperature"] = "0.2",
                ["AIEmbeddingPrompt"] = "Earlier mails and their replies:",
                ["LogPath"] = Path.GetTempPath()
            };
            if (aDBName != null)
            {
                json["AIEmbeddingDBName"] = aDBName;
            }
            return json;
        }

        private static async Task<List<string>> Chat(JObject aConfiguration, string aMessage, int aStopAfter = int.MaxValue)
        {
            var pieces = new List<string>();
            string errorCode = (await new AIActionFun(aConfiguration).ActionChatStream(aMessage, new List<string> { "An earlier mail." },
                aPiece => pieces.Add(aPiece), () => pieces.Count >= aStopAfter)).ErrorCode;
            Assert.Equal(string.Empty, errorCode);
            return pieces;
        }

        private static string Row(string aPrompt, string aCompletion)
        {
            return new JObject { ["EmbeddingPrompt"] = aPrompt, ["EmbeddingCompletion"] = aCompletion, ["EmbeddingCombine"] = "True" }.ToString();
        }

        [Fact]
        public async Task StreamedPiecesJoinIntoTheAnswer()
        {
            List<string> streamed = await Chat(Configuration(), "Could we move the budget meeting to Friday?");

            Assert.True(streamed.Count > 5);
            Assert.Contains("could, we, move, the, budget, meeting, friday", string.Concat(streamed));
        }

        [Fact]
        public async Task StopEndsTheAnswerEarly()
        {
            List<string> whole = await Chat(Configuration(), "Please send the signed contract back by Tuesday.");
            List<string> stopped = await Chat(Configuration(), "Please send the signed contract back by Tuesday.", 3);

            Assert.Equal(3, stopped.Count);
            Assert.True(whole.Count > stopped.Count);
        }

        [Fact]
        public async Task RefusedKeyIsUnauthorized()
        {
            var aiAction = new AIActionFun(Configuration(aKey: "sk-wrong"));
            var received = new List<string>();
            string errorCode = (await aiAction.ActionChatStream("Hello", null, aPiece => received.Add(aPiece), () => false)).ErrorCode;

            Assert.Equal("invalid_api_key", errorCode);
            Assert.Equal(StatusType.Unauthorized, aiAction.GetOpenAIDetailsType(errorCode));
            Assert.Equal("HintOpenAIUnauthorized", aiAction.GetOpenAIDetailID(StatusType.Unauthorized));
            Assert.Empty(received);
        }

        [Fact]
        public async Task KnowledgeRowsAreAddedCountedCleared()
        {
            var aiAction = new AIActionFun(Configuration(aDBName: Path.Combine(TempFolder, "reply_openai_embedding.db")));
            Assert.Equal(0, aiAction.GetKnowledgeRowCount());

            var results = await Task.WhenAll(Enumerable.Range(1, 5).Select(i => aiAction.AddKnowledgeRow(Row("Mail number " + i, "Reply number " + i))));

            Assert.All(results, result => Assert.True(result.Response));
            Assert.Equal(5, aiAction.GetKnowledgeRowCount());
            Assert.True(aiAction.ClearKnowledgeTable());
            Assert.Equal(0, aiAction.GetKnowledgeRowCount());
        }

        [Fact]
        public async Task ReplyGetsTheMostSimilarRowsFirst()
        {
            JObject configuration = Configuration(aDBName: Path.Combine(TempFolder, "reply_openai_embedding.db"));
            var aiAction = new AIActionFun(configuration);
            await aiAction.AddKnowledgeRow(Row("Our holiday trip to the beach starts in July.", "Enjoy the sun!"));
            await aiAction.AddKnowledgeRow(Row("When will the invoice payment for March arrive?", "The invoice payment leaves on Monday."));
            await aiAction.AddKnowledgeRow(Row("The printer on floor two is broken.", "I will call the technician."));
            await aiAction.AddKnowledgeRow(Row("Is the invoice for the March order ready?", "Yes, attached."));

            var reply = new AIActionFun(configuration);
            string errorCode = (await reply.ActionChatStream("Has the invoice payment for March been sent?", null, aPiece => { }, () => false)).ErrorCode;

            Assert.Equal(string.Empty, errorCode);
            var found = reply.Configuration.EmbeddedMailList;
            Assert.Equal(3, found.Length);
            Assert.Equal("When will the invoice payment for March arrive?", found[0].Prompt);
            Assert.Equal("Is the invoice for the March order ready?", found[1].Prompt);
            Assert.True(found[0].Similarity >= found[1].Similarity && found[1].Similarity >= found[2].Similarity);
        }
    }
}
