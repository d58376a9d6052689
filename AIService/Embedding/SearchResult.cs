/*
 * One ranked knowledge row with its similarity to the query.
 */
namespace AIService.Embedding
{
    public class SearchResult
    {
        public string Prompt { get; set; }

        public string Completion { get; set; }

        public double Similarity { get; set; }
    }
}
