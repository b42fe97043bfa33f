// Stand-in setting that points the game's host names at this machine (stubs/hosts.json, or the file
// named by env STANDIN_HOSTS). Keys are "host" or "host:port"; unmapped hosts are dialled unchanged.
// Written for this project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace StandIn
{
    public static class HostMap
    {
        private class Entry
        {
            public string host { get; set; }
            public int port { get; set; }
        }

        private static Dictionary<string, Entry> _map;

        public static (string host, int port) Resolve(string host, int port)
        {
            if (_map == null)
            {
                _map = Load();
            }
            Entry e;
            if (host != null && (_map.TryGetValue(host + ":" + port, out e) || _map.TryGetValue(host, out e)))
            {
                return (e.host ?? host, e.port > 0 ? e.port : port);
            }
            return (host, port);
        }

        private static Dictionary<string, Entry> Load()
        {
            string path = Environment.GetEnvironmentVariable("STANDIN_HOSTS");
            for (string dir = AppContext.BaseDirectory; path == null && dir != null; dir = Path.GetDirectoryName(dir))
            {
                string candidate = Path.Combine(dir, "stubs", "hosts.json");
                if (File.Exists(candidate))
                {
                    path = candidate;
                }
            }
            var map = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
            if (path != null)
            {
                foreach (var kv in JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(path)))
                {
                    map[kv.Key] = kv.Value;
                }
            }
            return map;
        }
    }
}
