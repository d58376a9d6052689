namespace AIService.Model
{
    public class ChatResult
    {
        /// <summary>
        /// Empty on success, else the service's error code (or HTTP status, or the exception's message).
        /// </summary>
        public string ErrorCode { get; set; } = string.Empty;
    }

    public class KnowledgeRowResult
    {
        public bool Response { get; set; }
    }
}
