/*
 * Keeps knowledge rows as JSON lines in one file and ranks them by cosine similarity to a query
 * embedding. Every instance whose name resolves to the same full path, compared
 * case-insensitively, shares one lock object from a static dictionary. As a result, appends,
 * clears and reads of one file from different instances never interleave within the process. Count
 * and Search both go through ReadLines, which reloads the whole file on every call and skips blank
 * lines.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace AIService.Embedding
{
    /// <summary>
    /// A knowledge DB file: one JSON row { Prompt, Completion, Embedding } a line.
    /// </summary>
    internal class KnowledgeTable
    {
        /// <summary>
        /// One entry per distinct file path; entries are never removed.
        /// </summary>
        private static readonly Dictionary<string, object> FileLocks = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly string FileName;
        private readonly object FileLock;

        public KnowledgeTable(string aFileName)
        {
            // Resolving to a full path makes "k.db" and "./k.db" share one lock.
            FileName = Path.GetFullPath(aFileName);
            lock (FileLocks)
            {
                // Holding the dictionary lock stops two constructors from creating two different
                // locks for the same file.
                if (!FileLocks.TryGetValue(FileName, out FileLock))
                {
                    FileLock = new object();
                    FileLocks[FileName] = FileLock;
                }
            }
        }

        public void AddRow(string aPrompt, string aCompletion, double[] aEmbedding)
        {
            string row = new JObject
            {
                ["Prompt"] = aPrompt,
                ["Completion"] = aCompletion,
                ["Embedding"] = new JArray(aEmbedding)
            }.ToString(Formatting.None);
            lock (FileLock)
            {
                // Creates the parent folder first, so the first row can go to a folder that does
                // not exist yet.
                Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                // Formatting.None keeps each row on one line, and newlines inside a prompt are
                // escaped in the JSON, so a row never spans lines.
                File.AppendAllText(FileName, row + "\n", Encoding.UTF8);
            }
        }

        public int Count()
        {
            // Counts every non-blank line, including lines that Search cannot parse.
            return ReadLines().Count;
        }

        public void Clear()
        {
            lock (FileLock)
            {
                // Truncates the file instead of deleting it; a missing file stays missing.
                if (File.Exists(FileName))
                {
                    File.WriteAllText(FileName, string.Empty);
                }
            }
        }

        /// <summary>
        /// The rows most like the embedding, highest cosine similarity first.
        /// </summary>
        public SearchResult[] Search(double[] aEmbedding, int aTop)
        {
            var results = new List<SearchResult>();
            foreach (string line in ReadLines())
            {
                try
                {
                    // A line that isn't valid JSON, or has no Embedding, throws, and the empty
                    // catch skips that row.
                    JObject row = JObject.Parse(line);
                    results.Add(new SearchResult
                    {
                        Prompt = row["Prompt"]?.ToString(),
                        Completion = row["Completion"]?.ToString(),
                        Similarity = CosineSimilarity(aEmbedding, row["Embedding"].ToObject<double[]>())
                    });
                }
                catch
                {
                }
            }
            // Ties keep file order because OrderByDescending is a stable sort. Take returns fewer
            // rows when fewer exist, for example 2 rows with aTop 3 give 2.
            return results.OrderByDescending(result => result.Similarity).Take(aTop).ToArray();
        }

        private List<string> ReadLines()
        {
            lock (FileLock)
            {
                if (!File.Exists(FileName))
                {
                    return new List<string>();
                }
                // Only the file read runs under the lock; the returned list is parsed outside it.
                return File.ReadAllLines(FileName, Encoding.UTF8).Where(line => !string.IsNullOrWhiteSpace(line)).ToList();
            }
        }

        private static double CosineSimilarity(double[] aFirst, double[] aSecond)
        {
            double dot = 0, firstNorm = 0, secondNorm = 0;
            // Only the common-length prefix is compared, so vectors of different lengths still get
            // a score.
            for (int i = 0; i < Math.Min(aFirst.Length, aSecond.Length); i++)
            {
                dot += aFirst[i] * aSecond[i];
                firstNorm += aFirst[i] * aFirst[i];
                secondNorm += aSecond[i] * aSecond[i];
            }
            // A zero vector scores 0 instead of dividing by zero. For example, [1,0] and [1,1]
            // give dot 1 and norms 1 and 2, so the score is 1/√2 ≈ 0.707.
            return firstNorm == 0 || secondNorm == 0 ? 0 : dot / Math.Sqrt(firstNorm * secondNorm);
        }
    }
}
