/*
 * Runs the built program under mono on a temporary dmoz-style Top folder and checks the corpus.txt
 * and _Processed files it is expected to leave. Page creates a category folder holding one page
 * file, and Repeat builds a space-separated list with the word repeated the given number of times.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CatgoryCorpusBuilder.Tests
{
    public class ProgramTests
    {
        static string Page(string top, string folder, string name, string text)
        {
            string dir = Path.Combine(top, folder);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name), text);
            return dir;
        }

        static string Repeat(string word, int times)
        {
            // Joining times empty entries gives times - 1 spaces, each replaced by the word and a
            // space, and the last word is appended: Repeat("a", 3) gives "a a a".
            return string.Join(" ", new string[times]).Replace(" ", word + " ") + word;
        }

        [Fact]
        public void BuildsCorpusForEachCategoryDownToFourLevels()
        {
            // A fresh Guid folder keeps runs apart, and the whole tree above data/dmoz/Top is
            // deleted as one at the end.
            string top = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "data", "dmoz", "Top");
            string arts = Page(top, "Arts", "page_1.txt", Repeat("painting", 5) + " " + Repeat("Shared", 5));
            string silent = Page(top, "Arts/Movies/Comedy/Silent", "page_1.txt", "chaplin");
            string shorts = Page(top, "Arts/Movies/Comedy/Silent/Shorts", "page_1.txt", "reel");
            string science = Page(top, "Science", "page_1.txt", Repeat("physics", 3) + " " + Repeat("Shared", 5));
            Page(top, "Science", "page_2.txt", Repeat("unplanted", 5));
            Page(top, "Science", "page_2_Processed.txt", "planted\t10\n");
            Page(top, "Science", "page_3.txt", "");
            Page(top, "Science", "page_4_Processed_Processed.txt", "stale\t10\n");
            Page(top, "Science/Arts_History", "page_1.txt", Repeat("fresco", 5));
            Page(top, "Regional", "page_1.txt", Repeat("lakeside", 5));
            string data = Page(top, "Data", "page_1.txt", Repeat("records", 5));

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/bin/Debug/net48/CatgoryCorpusBuilder.exe");
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + top + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            using (Process run = Process.Start(start))
            {
                // Closing standard input and reading all output before waiting keeps the child
                // from blocking on input or on a full pipe; the wait gives up after two minutes.
                run.StandardInput.Close();
                run.StandardOutput.ReadToEnd();
                Assert.True(run.WaitForExit(120000));
            }

            // Categories down to four levels below Top, Silent included, must get a corpus;
            // Shorts, at a fifth level, must not.
            foreach (string category in new[] { "Arts", "Arts/Movies", "Arts/Movies/Comedy", "Arts/Movies/Comedy/Silent", "Science", "Science/Arts_History", "Regional" })
            {
                Assert.True(File.Exists(Path.Combine(top, category, "corpus.txt")), category);
            }
            Assert.False(File.Exists(Path.Combine(shorts, "corpus.txt")));

            string corpus = File.ReadAllText(Path.Combine(arts, "corpus.txt"));
            Assert.Contains("painting\t0.99\n", corpus);
            Assert.Contains("physics\t0.01\n", corpus);
            // planted appears only in page_2_Processed.txt, so the saved counts are expected to
            // replace page_2.txt, whose word unplanted is absent.
            Assert.Contains("planted\t0.01\n", corpus);
            Assert.DoesNotContain("unplanted", corpus);
            Assert.DoesNotContain("fresco", corpus);
            Assert.DoesNotContain("lakeside", corpus);
            // "data" in the folders above Top leaves no misses out of the Data category.
            Assert.Contains("painting\t0.01\n", File.ReadAllText(Path.Combine(data, "corpus.txt")));
            Assert.True(File.Exists(Path.Combine(silent, "page_1_Processed.txt")));
            Assert.True(File.Exists(Path.Combine(science, "page_3_Processed.txt")));
            Assert.False(File.Exists(Path.Combine(science, "page_4_Processed_Processed.txt")));
            Directory.Delete(Path.GetFullPath(Path.Combine(top, "../../..")), true);
        }
    }
}
