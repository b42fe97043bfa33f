// SmartFox server stand-in: our JSON-lines protocol over TCP (one object a line, "c" names the command).
// Login (empty name gives "Guest#id"), rooms joined by name ("The Lobby"), user variables seen by the
// room, private messages (returned to the sender too, as SmartFox does), public messages to the room,
// user exit on disconnect, ping/pong for the lag monitor (--lag delays each pong). Written for this project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

public class SmartFoxServer
{
    private class Client
    {
        public int Id;
        public string Name;
        public Room Room;
        public StreamWriter Writer;
        public readonly Dictionary<string, string> Vars = new Dictionary<string, string>();

        public JsonObject ToJson()
        {
            var vars = new JsonObject();
            foreach (var kv in Vars)
            {
                vars[kv.Key] = kv.Value;
            }
            return new JsonObject { ["id"] = Id, ["name"] = Name, ["vars"] = vars };
        }
    }

    private class Room
    {
        public int Id;
        public string Name;
        public readonly List<Client> Users = new List<Client>();
    }

    private readonly List<Room> _rooms = new List<Room> { new Room { Id = 0, Name = "The Lobby" } };
    private readonly List<Client> _users = new List<Client>();
    private readonly int _port;
    private readonly int _lag;
    private int _nextId;

    public SmartFoxServer(int port, int lag)
    {
        _port = port;
        _lag = lag;
    }

    public void Start()
    {
        var listener = new TcpListener(IPAddress.Loopback, _port);
        listener.Start();
        Console.WriteLine("SmartFoxServer listening on 127.0.0.1:" + _port);
        Task.Run(async () =>
        {
            while (true)
            {
                var tcp = await listener.AcceptTcpClientAsync();
                // Each client's blocking reads get a thread of their own: a busy pool would hold them back.
                new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
            }
        });
    }

    private void Serve(TcpClient tcp)
    {
        var client = new Client { Id = -1, Writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true } };
        try
        {
            var reader = new StreamReader(tcp.GetStream(), Encoding.UTF8);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var msg = JsonNode.Parse(line).AsObject();
                if ((string)msg["c"] == "ping")
                {
                    Task.Delay(_lag).ContinueWith(_ => Send(client, new JsonObject { ["c"] = "pong" }));
                    continue;
                }
                lock (_users)
                {
                    Handle(client, msg);
                }
            }
        }
        catch (Exception)
        {
        }
        lock (_users)
        {
            Leave(client);
            _users.Remove(client);
            if (client.Id >= 0)
            {
                Console.WriteLine(client.Name + " left");
            }
        }
        tcp.Close();
    }

    private void Handle(Client client, JsonObject msg)
    {
        string command = (string)msg["c"];
        if (command == "login")
        {
            string name = (string)msg["name"];
            if (client.Id >= 0 || _users.Any(u => u.Name == name))
            {
                Send(client, Error("login", client.Id >= 0 ? "Already logged in" : "User name " + name + " is already taken"));
                return;
            }
            client.Id = _nextId++;
            client.Name = string.IsNullOrEmpty(name) ? "Guest#" + client.Id : name;
            _users.Add(client);
            Console.WriteLine(client.Name + " logged in");
            var rooms = new JsonArray();
            foreach (var r in _rooms)
            {
                rooms.Add(new JsonObject { ["id"] = r.Id, ["name"] = r.Name });
            }
            Send(client, new JsonObject { ["c"] = "login", ["ok"] = true, ["user"] = client.ToJson(), ["rooms"] = rooms });
            return;
        }
        if (client.Id < 0)
        {
            return;
        }
        switch (command)
        {
            case "join":
                var room = _rooms.Find(r => r.Name == (string)msg["room"]);
                if (room == null || room == client.Room)
                {
                    Send(client, Error("join", room == null ? "Room " + msg["room"] + " does not exist" : "Already in room " + room.Name));
                    return;
                }
                Leave(client);
                Broadcast(room, new JsonObject { ["c"] = "enter", ["room"] = room.Id, ["user"] = client.ToJson() });
                client.Room = room;
                room.Users.Add(client);
                var users = new JsonArray(room.Users.Select(u => (JsonNode)u.ToJson()).ToArray());
                Send(client, new JsonObject { ["c"] = "join", ["room"] = new JsonObject { ["id"] = room.Id, ["name"] = room.Name, ["users"] = users } });
                break;
            case "vars":
                var changed = new JsonArray();
                foreach (var kv in msg["vars"].AsObject())
                {
                    client.Vars[kv.Key] = (string)kv.Value;
                    changed.Add(kv.Key);
                }
                var update = new JsonObject { ["c"] = "vars", ["user"] = client.ToJson(), ["changed"] = changed };
                if (client.Room == null)
                {
                    Send(client, update);
                }
                else
                {
                    Broadcast(client.Room, update);
                }
                break;
            case "pm":
                var to = _users.Find(u => u.Id == (int)msg["to"]);
                if (to != null)
                {
                    var pm = new JsonObject { ["c"] = "pm", ["msg"] = (string)msg["msg"], ["from"] = client.ToJson(), ["data"] = msg["data"]?.DeepClone() };
                    Send(to, pm);
                    if (to != client)
                    {
                        Send(client, pm);
                    }
                }
                break;
            case "pub":
                if (client.Room != null)
                {
                    Broadcast(client.Room, new JsonObject { ["c"] = "pub", ["msg"] = (string)msg["msg"], ["room"] = client.Room.Id, ["from"] = client.ToJson() });
                }
                break;
        }
    }

    private void Leave(Client client)
    {
        var room = client.Room;
        if (room != null)
        {
            room.Users.Remove(client);
            client.Room = null;
            Broadcast(room, new JsonObject { ["c"] = "exit", ["room"] = room.Id, ["user"] = client.Id });
        }
    }

    private static JsonObject Error(string command, string message)
    {
        return new JsonObject { ["c"] = command, ["ok"] = false, ["error"] = message };
    }

    private void Broadcast(Room room, JsonObject msg)
    {
        foreach (var user in room.Users)
        {
            Send(user, msg);
        }
    }

    private static void Send(Client client, JsonObject msg)
    {
        lock (client)
        {
            try
            {
                client.Writer.WriteLine(msg.ToJsonString());
            }
            catch (Exception)
            {
            }
        }
    }
}
