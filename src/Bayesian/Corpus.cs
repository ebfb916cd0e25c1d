/*
 * Counts case-sensitive tokens into the public Tokens dictionary, either from a page's text or
 * from a tab-separated counts file. Merge sums another corpus into this one, and SaveTokenCounts
 * writes lines that the two-argument constructor reads back.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AnswerCloudKnownObjects.Bayesian
{
    // Token counts of a text: a token is a run of letters, digits, apostrophes, dashes and dollar signs.
    public class Corpus
    {
        public Dictionary<string, int> Tokens = new Dictionary<string, int>();

        public Corpus()
        {
        }

        // Reads a page's text and counts its tokens.
        public Corpus(string pageFile)
        {
            StringBuilder token = new StringBuilder();
            // The appended space puts a separator at the end of the text, so a token that ends the
            // file is still counted; any other character, tab and newline included, closes the
            // current token.
            foreach (char c in File.ReadAllText(pageFile) + " ")
            {
                if (char.IsLetterOrDigit(c) || c == '\'' || c == '-' || c == '$')
                {
                    token.Append(c);
                }
                else if (token.Length > 0)
                {
                    Add(token.ToString(), 1);
                    token.Clear();
                }
            }
        }

        // Reads back the counts that SaveTokenCounts wrote.
        public Corpus(string countsFile, bool processed)
        {
            foreach (string line in File.ReadAllLines(countsFile))
            {
                string[] parts = line.Split('\t');
                // Lines without exactly one tab are skipped, a count that is not an integer makes
                // int.Parse throw, and a token listed twice is summed.
                if (parts.Length == 2)
                {
                    Add(parts[0], int.Parse(parts[1]));
                }
            }
        }

        void Add(string token, int count)
        {
            int old;
            // A missing token leaves old at zero, so its first count becomes the stored value.
            Tokens.TryGetValue(token, out old);
            Tokens[token] = old + count;
        }

        public void Merge(Corpus other)
        {
            foreach (KeyValuePair<string, int> kv in other.Tokens)
            {
                Add(kv.Key, kv.Value);
            }
        }

        public void SaveTokenCounts(string file)
        {
            using (StreamWriter sw = new StreamWriter(file))
            {
                foreach (KeyValuePair<string, int> kv in Tokens)
                {
                    sw.WriteLine(kv.Key + "\t" + kv.Value);
                }
            }
        }
    }
}
