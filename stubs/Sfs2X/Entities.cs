// Stand-in for the SmartFox 2X client's users, rooms, user variables and SFSObject. Written for this project.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities
{
    public class User
    {
        internal readonly Dictionary<string, UserVariable> Variables = new Dictionary<string, UserVariable>();

        public int Id { get; }
        public string Name { get; }

        public User(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public bool ContainsVariable(string name)
        {
            return Variables.ContainsKey(name);
        }

        public UserVariable GetVariable(string name)
        {
            UserVariable v;
            Variables.TryGetValue(name, out v);
            return v;
        }

        public List<UserVariable> GetVariables()
        {
            return Variables.Values.ToList();
        }
    }

    public class Room
    {
        public int Id { get; }
        public string Name { get; }
        public List<User> UserList { get; } = new List<User>();

        public Room(int id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}

namespace Sfs2X.Entities.Variables
{
    public interface UserVariable
    {
        string Name { get; }
        string GetStringValue();
    }

    /// <summary>
    /// Values are strings only in this stub; the SmartFox client's user variables also hold
    /// numbers, booleans and nested objects, each read through its own getter.
    /// </summary>
    public class SFSUserVariable : UserVariable
    {
        private readonly string _value;

        public string Name { get; }

        public SFSUserVariable(string name, string value)
        {
            Name = name;
            _value = value;
        }

        public string GetStringValue()
        {
            return _value;
        }
    }
}

namespace Sfs2X.Entities.Data
{
    public interface ISFSObject
    {
        string GetUtfString(string key);
        void PutUtfString(string key, string value);
    }

    public class SFSObject : ISFSObject
    {
        private readonly Dictionary<string, string> _data = new Dictionary<string, string>();

        public string GetUtfString(string key)
        {
            string value;
            _data.TryGetValue(key, out value);
            return value;
        }

        public void PutUtfString(string key, string value)
        {
            _data[key] = value;
        }

        internal JsonObject ToJson()
        {
            var json = new JsonObject();
            foreach (var kv in _data)
            {
                json[kv.Key] = kv.Value;
            }
            return json;
        }

        internal static SFSObject FromJson(JsonNode json)
        {
            if (json == null)
            {
                return null;
            }
            var obj = new SFSObject();
            foreach (var kv in json.AsObject())
            {
                obj._data[kv.Key] = (string)kv.Value;
            }
            return obj;
        }
    }
}
