using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace AnswerCloudKnownObjects.Bayesian
{
    // One category's filter: for each token, the probability that a page holding it belongs to the
    // category, by the token rule of Paul Graham's "A Plan for Spam" (misses good, hits bad).
    public class Filter
    {
        SortedDictionary<string, double> probabilities = new SortedDictionary<string, double>(StringComparer.Ordinal);

        public void Load(Corpus misses, Corpus hits)
        {
            double ng = misses.Tokens.Values.Sum(), nb = hits.Tokens.Values.Sum();
            foreach (string token in misses.Tokens.Keys.Union(hits.Tokens.Keys))
            {
                int gc, bc;
                misses.Tokens.TryGetValue(token, out gc);
                hits.Tokens.TryGetValue(token, out bc);
                double g = 2 * gc, b = bc;
                if (g + b < 5)
                {
                    continue;
                }
                double good = ng == 0 ? 0 : Math.Min(1, g / ng);
                double bad = nb == 0 ? 0 : Math.Min(1, b / nb);
                probabilities[token] = Math.Max(0.01, Math.Min(0.99, bad / (good + bad)));
            }
        }

        public void ToFile(string file)
        {
            using (StreamWriter sw = new StreamWriter(file))
            {
                foreach (KeyValuePair<string, double> kv in probabilities)
                {
                    sw.WriteLine(kv.Key + "\t" + kv.Value.ToString(CultureInfo.InvariantCulture));
                }
            }
        }
    }
}
