/*
 * Builds one filter file per category folder in a tree under basedir. Main fills a shared queue
 * with the top-level folders and keeps up to 17 worker threads running analyze. Each worker takes
 * one folder, gathers its pages into a hits corpus with loadrec and the pages of the rest of the
 * tree into a misses corpus, feeds both to a Filter and writes the result to corpus.txt in that
 * folder. It then queues the folder's subfolders, so parents are handled before their children.
 * Workers share the queue, the donethreads list and cached _Processed token files, each guarded by
 * a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using AnswerCloudKnownObjects.Bayesian;

namespace CatgoryCorpusBuilder
{ 
    class Program
    {
        /// <summary>
        /// Default root of the category tree; a first command-line argument replaces it with its
        /// full path.
        /// </summary>
        static string basedir = @"D:\Discs\apps\zip\Top";
        /// <summary>
        /// Separator-wrapped "Top" marker; the text after it in a path is the category's relative
        /// path, used for depth checks and logging.
        /// </summary>
        static string top = Path.DirectorySeparatorChar + "Top" + Path.DirectorySeparatorChar;

        /// <summary>
        /// Deepest relative category path, in folder names, that is processed or loaded.
        /// </summary>
        static int leveldeep = 4;
        /// <summary>
        /// Folders waiting for a worker, shared by all threads and locked on itself when dequeued
        /// or enqueued.
        /// </summary>
        static Queue<string> q = new Queue<string>(100000);
        static Dictionary<string, Corpus> Corpuses = new Dictionary<string, Corpus>();
        //-------------------------------------------
        static void Main(string[] args)
        {
            if (args.Length > 0) { basedir = Path.GetFullPath(args[0]); }
            string[] s = Directory.GetDirectories(basedir); 
            foreach(string d1 in s)
            {
                q.Enqueue(d1);
            }
            // Fixed pool of 17 slots; a slot is refilled whenever its thread is missing, dead or
            // listed in donethreads.
            Thread[] th = new Thread[17];
           
            //--------------------------------
            while (q.Count > 0 || th.Any(t => t != null && t.IsAlive)){
                for (int f = 0; f < th.Length; f++) { 
                    // A slot gets a new worker when it is empty, finished, or its name is in
                    // donethreads. Each worker handles one folder and then ends.
                    bool done;
                    lock (donethreads) { done = donethreads.Contains("t" + f); }
                    if (th[f] == null || !th[f].IsAlive || done){ //if the thread is dead
                        lock (donethreads)
                        {
                            if (donethreads.Contains("t" + f))
                            {
                                donethreads.Remove("t" + f);
                            }
                        }
                        // Each start is preceded by a one-second pause, so filling all 17 slots
                        // takes at least 17 seconds.
                        Thread.Sleep(1000);
                        Console.WriteLine("Using Thread :" + f + " !!!");
                        th[f] = new Thread(new ThreadStart(analyze));
                        // The name "t"+f is what a worker adds to donethreads when it ends,
                        // letting this loop match it to its slot.
                        th[f].Name = "t" + f;
                        th[f].Start(); //start the thread above
                    }
                }
                // The loop ends only when the queue is empty and no worker is alive, since a live
                // worker may still enqueue subfolders.
                Thread.Sleep(300);
            }
        }
        /// <summary>
        /// Names of workers that have reached their finally block; read and changed only under a
        /// lock on itself.
        /// </summary>
        static List<string> donethreads = new List<string>();
        //----------------------------------
        static DateTime lout = DateTime.Now;

        /// <summary>
        /// Recursively merges every page file under dir into crp, reusing or writing a _Processed
        /// token-count cache beside each page. When exclude is set, folders whose path shares a
        /// word with cat are skipped.
        /// </summary>
        static void loadrec(Corpus crp, string cat, string dir, bool exclude)
        { 
            string subpath = dir.Contains(top) ? dir.Split(new string[] { top },StringSplitOptions.None)[1] : dir;
            // Used only in the progress line.
            string ct = cat.Contains(top) ? cat.Split(new string[] { top },StringSplitOptions.None)[1] : cat;

            // With leveldeep 4, "A\B\C\D" has 4 parts and is loaded, while "A\B\C\D\E" has 5 and
            // is skipped. A rooted path is never cut, so basedir itself is always walked.
            if(subpath.Split(Path.DirectorySeparatorChar).Length > leveldeep && !Path.IsPathRooted(subpath)){
                return;
            }

            if (DateTime.Now.Subtract(lout).TotalSeconds > 5)
            {
                lout = DateTime.Now;
                Console.WriteLine(Thread.CurrentThread.Name + ": [" + ct + "] " + subpath + " "+ exclude);
            }       
            string[] ids;
            //----------------------
            if(exclude)
            {
                string[] u = cat.Split(new string[] {top},StringSplitOptions.None);
                // When cat has no top marker, u has one element and no folder is excluded.
                if(u.Length>1)
                { 
                    // The words of the category path, plus world, region and reference, decide
                    // which folders are left out. "X\Arts\Movies_Music" gives Arts, Movies and
                    // Music. Any folder whose path below basedir contains one of these words,
                    // case-insensitively, is skipped along with all its subfolders.
                    string str = u[1]+",world,region,reference";
                    string[] spl = str.Split(new string[] { Path.DirectorySeparatorChar.ToString(), "_", "," }, StringSplitOptions.None);
                    foreach (string sx in spl)
                    {
                        // Only the part of dir below basedir is compared, and the word "and" and
                        // empty pieces are ignored.
                        if (sx != "" && sx.ToLower()!="and" && dir.Substring(basedir.Length).ToLower().Contains(sx.ToLower()))
                        {
                            if (exclude) { return; }
                        }
                    }
                }
            }
            //--------------------
            string[] f;

            // Files ending in _Processed_Processed.txt are deleted before the page scan.
            ids = Directory.GetFiles(dir, "page_*_Processed_Processed.txt");
            foreach (string st in ids)
            {
                File.Delete(st);
            }
            
            // This pattern also matches the _Processed cache files, which the next check leaves
            // out.
            f = Directory.GetFiles(dir, "page_*.txt");
            {
                foreach (string fn in f)
                {
                    if (!fn.EndsWith("_Processed.txt"))
                    {
                        try
                        {
                            // Workers walk the same pages at once. The lock on the page's name keeps
                            // one from reading a _Processed file while another still writes it.
                            lock (string.Intern(fn))
                            {
                                // With a cache present the page is merged from its saved counts;
                                // otherwise the page is parsed, its counts saved as the cache, and
                                // then merged.
                                if (File.Exists(fn.Replace(".txt", "_Processed.txt")))
                                {
                                    crp.Merge(new Corpus(fn.Replace(".txt", "_Processed.txt"), true));
                                }
                                else
                                {
                                    Corpus cp = new Corpus(fn);
                                    if (   !File.Exists(fn.Replace(".txt", "_Processed.txt")))
                                    {                                 
                                        cp.SaveTokenCounts(fn.Replace(".txt", "_Processed.txt"));
                                    } 
                                    crp.Merge(cp);
                                    cp = null;
                                }
                            }
                        }
                        catch(Exception e)
                        {
                            // A failure on one page is logged and that page skipped; the rest of
                            // the walk continues.
                            Console.WriteLine(Thread.CurrentThread.Name+"! ERR "+ fn  + e.Message+"\n"+e.StackTrace);
                        }
                    }
                }
            }
            
            string[] dirs = Directory.GetDirectories(dir);
            // Subfolders are visited in a random order: each gets a distinct random key and the
            // sorted dictionary orders them by key.
            SortedDictionary<double, string> shuffled = new SortedDictionary<double, string>();
            // The seed is the current millisecond, 0 to 999, so calls made at the same millisecond
            // value shuffle alike.
            Random rnd = new Random(DateTime.Now.Millisecond);
            foreach (string subdir in dirs)
            {
                double key = rnd.NextDouble();
                // A repeated key is redrawn so no subfolder is lost from the dictionary.
                while (shuffled.ContainsKey(key))
                {
                    key = rnd.NextDouble();
                }
                shuffled.Add(key, subdir);
            }
            foreach (string subdir in shuffled.Values)
            { 
                loadrec(crp, cat, subdir, exclude);
            } //for each dir  
        } //load rec

        /// <summary>
        /// Worker body: handles exactly one queued folder, queues its subfolders, then records its
        /// name in donethreads and ends.
        /// </summary>
        static void analyze()
        {
            string dir="";
            try
            {
                dir = "";
                lock (q)
                {
                    try
                    {
                        // Dequeue on an empty queue throws; the catch leaves dir empty and the
                        // worker ends at once.
                        dir = q.Dequeue();
                    }
                    catch (Exception r){}
                }
                if (dir == "")
                {
                    return;
                }
                //------------------
                string subpath = dir.Contains(top) ? dir.Split(new string[] { top }, StringSplitOptions.None)[1] : dir;
                
                // Top-level folders have one part and always pass; deeper ones stop here without
                // queuing their subfolders.
                if(subpath.Split(Path.DirectorySeparatorChar).Length > leveldeep && !Path.IsPathRooted(subpath)) {
                    return;
                }
           
                Console.WriteLine(dir.Split(new string[] { top }, StringSplitOptions.None)[1] + " " + File.Exists(dir + Path.DirectorySeparatorChar + "corpus.txt"));
                Console.WriteLine("=========================================================");
                //------------------ 

                if (File.Exists(dir + Path.DirectorySeparatorChar + "corpus.txt"))
                {
                    // Any earlier corpus.txt is deleted, so every category is rebuilt on each run.
                    File.Delete(dir + Path.DirectorySeparatorChar + "corpus.txt");
                }

                if (!File.Exists(dir + Path.DirectorySeparatorChar + "corpus.txt"))
                { 
                    Filter fr = new Filter();
                    Corpus hits = new Corpus();
                    Corpus misses = new Corpus();
                    bool loaded = true;
                    try
                    {
                        Console.WriteLine("Loading hits");
                        // Hits are all pages in this folder and its subfolders, down to leveldeep.
                        loadrec(hits, dir, dir, false);
                    }
                    catch(Exception s)
                    {
                        Console.WriteLine(s.Message);
                        Console.Write(s.StackTrace);
                        loaded = false;
                    }
                    // A category whose hits failed to load gets no corpus.
                    if (loaded)
                    {
                        Console.WriteLine("Loading misses");
                        // Misses come from the whole tree starting at basedir, which is rooted and
                        // never cut by depth, minus folders sharing a word with this category.
                        loadrec(misses, dir, basedir, true);

                        Console.WriteLine("processing: " + dir);
                        // Misses are passed first and hits second.
                        fr.Load(misses, hits); //generates the filter
                        Console.WriteLine("saving: " + dir);
                        if (File.Exists(dir + Path.DirectorySeparatorChar + "corpus.txt"))
                        {
                            File.Delete(dir + Path.DirectorySeparatorChar + "corpus.txt");
                        }
                        fr.ToFile(dir + Path.DirectorySeparatorChar + "corpus.txt");
                        fr = null;
                        Console.WriteLine("saved: " + dir);
                    }
                }

                string[] dirs = Directory.GetDirectories(dir);
                foreach (string subdir in dirs)
                {
                    // The unlocked check avoids taking the lock for folders already queued; the
                    // check under the lock is the one that prevents duplicates.
                    if(!q.Contains(subdir)) {
                        lock (q)
                        {
                            try
                            {
                                if (!q.Contains(subdir))
                                {
                                    q.Enqueue(subdir);
                                }
                            }
                            catch (Exception l)
                            {
                                Console.WriteLine(l.Message);
                                Console.Write(l.StackTrace);
                            }
                        }
                    }
                } //for each dir
                return;
            }
            catch (Exception rt)
            {
                Console.WriteLine(rt.Message);
                Console.Write(rt.StackTrace);
                // Blocks this worker until Enter is pressed; its name is not added to donethreads
                // and its slot is not refilled until then.
                Console.ReadLine();
            } finally
            {
                try
                {
                    string nm = Thread.CurrentThread.Name;
                    Console.WriteLine("Closing Thread :" + nm + " !!!");
                    lock (donethreads)
                    {
                        // The name is recorded before Abort so Main can replace this slot.
                        donethreads.Add(nm);
                    }
                    Thread.CurrentThread.Abort();
                    Console.WriteLine("Closed Thread :" + nm + " !!!");
                }
                catch (Exception e) { }
            }
        }
    }
}
