/*
 * Checks how Corpus splits text into tokens, its save and read-back round trip, Merge, and which
 * tokens Filter keeps and with what probabilities. Counts builds a corpus from token and count
 * pairs through a temporary counts file.
 */
using System;
using System.IO;
using AnswerCloudKnownObjects.Bayesian;
using Xunit;

namespace CatgoryCorpusBuilder.Tests
{
    public class BayesianTests
    {
        static string TempFile(string text)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            return file;
        }

        static Corpus Counts(params object[] tokenCounts)
        {
            string text = "";
            for (int i = 0; i < tokenCounts.Length; i += 2)
            {
                // Arguments alternate token and count, so an odd number of them runs past the end
                // of the array.
                text += tokenCounts[i] + "\t" + tokenCounts[i + 1] + "\n";
            }
            return new Corpus(TempFile(text), true);
        }

        [Fact]
        public void PageTokensAreCountedSavedAndReadBack()
        {
            // The comma, question mark, space, tab, semicolon and newline split tokens. Because
            // case is kept, this gives Rock-n-roll twice and eight distinct tokens.
            Corpus page = new Corpus(TempFile("Rock-n-roll costs $5, isn't it? rock\trock-n-roll;Rock-n-roll\n42"));
            string saved = Path.GetTempFileName();
            page.SaveTokenCounts(saved);
            Corpus back = new Corpus(saved, true);

            Assert.Equal(2, back.Tokens["Rock-n-roll"]);
            Assert.Equal(1, back.Tokens["rock-n-roll"]);
            Assert.Equal(1, back.Tokens["rock"]);
            Assert.Equal(1, back.Tokens["$5"]);
            Assert.Equal(1, back.Tokens["isn't"]);
            Assert.Equal(1, back.Tokens["42"]);
            Assert.Equal(8, back.Tokens.Count);
            // An empty page still gets its trailing space but yields no token.
            Assert.Empty(new Corpus(TempFile("")).Tokens);
        }

        [Fact]
        public void MergeAddsCounts()
        {
            Corpus corpus = Counts("a", 2, "b", 1);
            corpus.Merge(Counts("b", 3, "c", 4));

            Assert.Equal(2, corpus.Tokens["a"]);
            Assert.Equal(4, corpus.Tokens["b"]);
            Assert.Equal(4, corpus.Tokens["c"]);
        }

        [Fact]
        public void LoadKeepsCommonTokensWithGrahamsProbabilities()
        {
            // misses: 20 tokens; hits: 20 tokens
            Corpus misses = Counts("common", 10, "missonly", 5, "rare", 2, "double", 2, "pad", 1);
            Corpus hits = Counts("common", 10, "hitonly", 5, "rareh", 4, "double", 1);
            Filter filter = new Filter();
            // rare (g 4), rareh (b 4) and pad (g 2) fall under the sum of five and are dropped.
            // missonly has b 0 and clamps to 0.01, and hitonly has g 0 and clamps to 0.99.
            filter.Load(misses, hits);
            string file = Path.GetTempFileName();
            // ToFile writes tokens in ordinal sort order, and the expected lines follow that
            // order.
            filter.ToFile(file);

            // g = 2 x 10 = 20 of 20 -> 1; b = 10 of 20 -> 0.5; p = 0.5 / 1.5
            // double: g = 4 (counted double, so kept), b = 1: 0.05 / (0.2 + 0.05) = 0.2
            Assert.Equal(new[]
            {
                "common\t" + (0.5 / 1.5).ToString(System.Globalization.CultureInfo.InvariantCulture),
                "double\t0.2",
                "hitonly\t0.99",
                "missonly\t0.01",
            }, File.ReadAllLines(file));
        }
    }
}
