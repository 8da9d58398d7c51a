using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GT.Windows
{
    public static class Uploader
    {
        /// <summary>
        /// Only the newest 100 are written; older items are dropped.
        /// </summary>
        private const int Keep = 100;
        private static readonly string QueueFile = Path.Combine(Services.DataDir, "uploads.json");
        private static readonly object Lock = new object();
        private static System.Windows.Threading.DispatcherTimer _timer;
        private static bool _busy;

        private sealed class Item
        {
            public JObject Body;   // We don't need to know what's in it: just POST it
            public long   At;
            public int    Tries;
        }

        /// <summary>The queue; null when its file is there but can't be read now, so that nothing is written over it.</summary>
        private static List<Item> Read()
        {
            try
            {
                // A file that deserialises to null counts as an empty queue.
                return File.Exists(QueueFile)
                    ? JsonConvert.DeserializeObject<List<Item>>(File.ReadAllText(QueueFile)) ?? new List<Item>()
                    : new List<Item>();
            }
            catch (Exception) { return null; }
        }

        private static bool Write(List<Item> items)
        {
            try
            {
                Directory.CreateDirectory(Services.DataDir);
                // An empty queue deletes the file instead of writing an empty list.
                if (items.Count == 0) { File.Delete(QueueFile); return true; }
                // Written beside and then put in place, so a failed write leaves the queue as it was.
                File.WriteAllText(QueueFile + ".tmp", JsonConvert.SerializeObject(
                    items.Skip(Math.Max(0, items.Count - Keep)).ToList()));
                // File.Replace needs the target to exist, so the first write moves the file
                // instead.
                if (File.Exists(QueueFile)) File.Replace(QueueFile + ".tmp", QueueFile, null); else File.Move(QueueFile + ".tmp", QueueFile);
                return true;
            }
            catch (IOException) { return false; } catch (UnauthorizedAccessException) { return false; }
        }

        /// <summary>
        /// An unreadable queue counts as 0.
        /// </summary>
        public static int Waiting { get { lock (Lock) return Read()?.Count ?? 0; } }

        /// <summary>Starts working through the queue on a five-minute pulse.</summary>
        public static void Start()
        {
            // A second Start does nothing.
            if (_timer != null) return;
            _timer = new System.Windows.Threading.DispatcherTimer
                     { Interval = TimeSpan.FromMinutes(5) };
            _timer.Tick += (s, e) => Flush();
            _timer.Start();
            Flush();
        }

        /// <summary>
        /// Saves it first, so that if the UI or the process is killed after the
        /// attempt has been logged, the record isn't lost. One that can't be
        /// saved is sent at once.
        /// </summary>
        public static void Send(JObject body)
        {
            bool saved = false;
            lock (Lock)
            {
                var q = Read();
                if (q != null) { q.Add(new Item { Body = body, At = Store.Now }); saved = Write(q); }
            }
            // When it could not be saved, it is posted once and the result is not looked at.
            if (saved) Flush(); else _ = Services.Api.PostResult(body);
        }

        public static async void Flush()
        {
            // Set before the first await, so a timer tick or Send during a post does not start a
            // second pass.
            if (_busy) return;
            _busy = true;
            try
            {
                while (true)
                {
                    // The lock is not held across the await, so the queue is read again each time.
                    Item next; lock (Lock) next = Read()?.FirstOrDefault();
                    if (next == null) return;

                    int status = await Services.Api.PostResult(next.Body);

                    // 0 = network
                    bool retry = status == 0 || status == 429 || status >= 500;

                    lock (Lock)
                    {
                        var q = Read();
                        // Found again by At and localId, not by index: Send may add items and
                        // Write may trim during the await.
                        int i = q == null ? -1 : q.FindIndex(j => j.At == next.At
                                              && JToken.DeepEquals(j.Body["localId"], next.Body["localId"]));
                        if (i >= 0)
                        {
                            // A retry ends the pass and waits for the next tick. An item is
                            // dropped on its 50th failed try.
                            if (retry && ++q[i].Tries < 50)
                                { Write(q); return; }
                            // Otherwise it has to come out: accepted, rejected outright
                            q.RemoveAt(i); Write(q);
                        }
                    }
                    // Also ends the pass when the item had already gone, so a failed post is not
                    // followed by the next item.
                    if (retry) return;
                }
            }
            catch (Exception) { }
            finally { _busy = false; }
        }
    }
}
