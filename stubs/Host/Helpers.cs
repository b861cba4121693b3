// Stand-in for the host program: shared helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Finkit.ManicTime.Shared
{
    /// <summary>A least-recently-used cache with an optional size and time to live.</summary>
    public class LruCache<TKey, TValue>
    {
        private readonly int? size;
        private readonly TimeSpan? timeToLive;
        private readonly Dictionary<TKey, LinkedListNode<Entry>> entries = new Dictionary<TKey, LinkedListNode<Entry>>();
        private readonly LinkedList<Entry> recentFirst = new LinkedList<Entry>();

        public LruCache(int? size, TimeSpan? timeToLive)
        {
            this.size = size;
            this.timeToLive = timeToLive;
        }

        public TValue this[TKey key]
        {
            set
            {
                lock (entries)
                {
                    if (entries.TryGetValue(key, out var old))
                        Remove(old);
                    entries[key] = recentFirst.AddFirst(new Entry(key, value, DateTime.UtcNow));
                    while (recentFirst.Count > size)
                        Remove(recentFirst.Last);
                }
            }
        }

        public TValue GetValueOrDefault(TKey key)
        {
            if (key is null)
                return default;
            lock (entries)
            {
                if (!entries.TryGetValue(key, out var node))
                    return default;
                if (DateTime.UtcNow - node.Value.SetUtc > timeToLive)
                {
                    Remove(node);
                    return default;
                }
                recentFirst.Remove(node);
                recentFirst.AddFirst(node);
                return node.Value.Value;
            }
        }

        /// <summary>Drops the entries not set within <paramref name="maxAge"/>.</summary>
        public void RemoveExpired(TimeSpan maxAge)
        {
            lock (entries)
            {
                foreach (var node in EnumerateNodes().Where(n => DateTime.UtcNow - n.Value.SetUtc > maxAge).ToArray())
                    Remove(node);
            }
        }

        private IEnumerable<LinkedListNode<Entry>> EnumerateNodes()
        {
            for (var node = recentFirst.First; node != null; node = node.Next)
                yield return node;
        }

        private void Remove(LinkedListNode<Entry> node)
        {
            recentFirst.Remove(node);
            entries.Remove(node.Value.Key);
        }

        private sealed record Entry(TKey Key, TValue Value, DateTime SetUtc);
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class UrlHelper
    {
        private static readonly Regex UrlPattern = new Regex(@"[a-zA-Z][a-zA-Z0-9+.-]*://[^\s""'<>]+");

        /// <summary>The first absolute URL in <paramref name="text"/>, or null.</summary>
        public static Uri ExtractUrl(string text)
        {
            var match = UrlPattern.Match(text ?? "");
            return match.Success && Uri.TryCreate(match.Value, UriKind.Absolute, out var url) ? url : null;
        }
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class IOHelper
    {
        /// <summary>Runs <paramref name="action"/>, trying again a few times while the file is in use.</summary>
        public static void PerformIOActionWithRetry(Action action)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (IOException) when (attempt < 3)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }
}
