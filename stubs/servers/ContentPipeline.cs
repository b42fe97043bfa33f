// Content pipeline stand-in: GET /content/get (Content.json), /content/sheets (ContentSheets.json) and
// /config/get (every other sheet in the data folder, keyed by its name), read from stubs/servers/data
// (files X.json or X.json.txt); POST /content/add (key, value[, language]) adds an entry served from
// then on (every language when none is given). Written for this project.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text.Json.Nodes;

public class ContentPipeline
{
    private readonly string _folder;
    private readonly List<string[]> _added = new List<string[]>();

    public ContentPipeline(string folder)
    {
        _folder = folder;
    }

    public (int, string) Handle(string method, string path, NameValueCollection f)
    {
        var sheets = Load();
        JsonNode content;
        sheets.TryGetValue("Content", out content);
        switch (method + " " + path)
        {
            case "GET /content/get":
                return Answer(content);
            case "GET /content/sheets":
                return Answer(sheets.GetValueOrDefault("ContentSheets"));
            case "GET /config/get":
                var config = new JsonObject();
                foreach (var kv in sheets)
                {
                    if (kv.Key != "Content" && kv.Key != "ContentSheets")
                    {
                        config[kv.Key] = kv.Value;
                    }
                }
                return Answer(config);
            case "POST /content/add":
                if (string.IsNullOrEmpty(f["key"]) || f["value"] == null || content == null
                    || (f["language"] != null && content[f["language"]] == null))
                {
                    return (400, "{\"success\":false,\"error_message\":\"needs key, value and a known language\"}");
                }
                _added.Add(new[] { f["key"], f["value"], f["language"] });
                return (200, "{\"success\":true}");
        }
        return (404, "{\"success\":false,\"error_message\":\"unknown request\"}");
    }

    private Dictionary<string, JsonNode> Load()
    {
        var sheets = new Dictionary<string, JsonNode>();
        foreach (string file in Directory.Exists(_folder) ? Directory.GetFiles(_folder) : new string[0])
        {
            string name = Path.GetFileName(file);
            int dot = name.IndexOf(".json");
            if (dot > 0 && (name.EndsWith(".json") || name.EndsWith(".json.txt")))
            {
                sheets[name.Substring(0, dot)] = JsonNode.Parse(File.ReadAllText(file));
            }
        }
        JsonNode content;
        if (sheets.TryGetValue("Content", out content))
        {
            foreach (string[] entry in _added)
            {
                foreach (var language in content.AsObject())
                {
                    if (entry[2] == null || entry[2] == language.Key)
                    {
                        language.Value[entry[0]] = entry[1];
                    }
                }
            }
        }
        return sheets;
    }

    private static (int, string) Answer(JsonNode json)
    {
        return json == null ? (404, "{\"success\":false,\"error_message\":\"no such sheet\"}") : (200, json.ToJsonString(HttpServer.Relaxed));
    }
}
