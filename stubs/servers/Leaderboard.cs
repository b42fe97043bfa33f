// Leaderboard stand-in: what HighScoreModel calls. POST /create, POST /update, GET /load?type=T.
// Entries are kept per type while it runs; the hash is checked with the salts HighScoreModel holds.
// Written for this project.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

public class Leaderboard
{
    private const string CreateSalt = "CREATE_SALT_PLACEHOLDER";
    private const string UpdateSalt = "UPDATE_SALT_PLACEHOLDER";

    private class Entry
    {
        public int Id;
        public string Data;
        public int Score;
    }

    private readonly Dictionary<string, List<Entry>> _entries = new Dictionary<string, List<Entry>>();
    private int _nextId = 1;

    public (int, string) Handle(string method, string path, NameValueCollection f)
    {
        string route = method + " " + path;
        if (route != "POST /create" && route != "POST /update" && route != "GET /load")
        {
            return (404, Fail(3, "Unknown request").Item2);
        }
        string type = f["type"];
        if (string.IsNullOrEmpty(type))
        {
            return Fail(1, "Missing type");
        }
        if (!_entries.ContainsKey(type))
        {
            _entries[type] = new List<Entry>();
        }
        var list = _entries[type];
        switch (route)
        {
            case "POST /create":
                if (f["data"] == null || f["hash"] != Hash(f["data"] + type + CreateSalt))
                {
                    return Fail(2, "Invalid hash");
                }
                var entry = new Entry { Id = _nextId++, Data = f["data"] };
                list.Add(entry);
                return Ok(new JsonObject { ["success"] = true, ["id"] = entry.Id });
            case "POST /update":
                int score;
                if (!int.TryParse(f["score"], out score) || f["hash"] != Hash(f["id"] + f["score"] + type + UpdateSalt))
                {
                    return Fail(2, "Invalid hash");
                }
                var found = list.Find(e => e.Id.ToString() == f["id"]);
                if (found == null)
                {
                    return Fail(5, "Unknown id " + f["id"]);
                }
                found.Score = score;
                return Ok(new JsonObject { ["success"] = true });
            default:
                var players = new JsonArray();
                foreach (var e in list.OrderByDescending(e => e.Score))
                {
                    players.Add(new JsonObject { ["data"] = e.Data, ["score"] = e.Score });
                }
                return Ok(new JsonObject { ["success"] = true, ["players"] = players });
        }
    }

    private static string Hash(string text)
    {
        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
    }

    private static (int, string) Ok(JsonObject answer)
    {
        return (200, answer.ToJsonString(HttpServer.Relaxed));
    }

    private static (int, string) Fail(int code, string message)
    {
        return Ok(new JsonObject { ["success"] = false, ["error_code"] = code, ["error_message"] = message });
    }
}
