// Stand-in for the SmartFox 2X client (Sfs2X): talks JSON lines over TCP to our own server stand-in
// (stubs/servers). Events are queued by the network thread and handed out by ProcessEvents().
// Written for this project.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using StandIn;

namespace Sfs2X
{
    public class SmartFox
    {
        private const int LagInterval = 4000;
        private const int LagQueueSize = 10;

        private readonly Dictionary<string, List<EventListenerDelegate>> _listeners = new Dictionary<string, List<EventListenerDelegate>>();
        private readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly List<long> _lags = new List<long>();
        private TcpClient _tcp;
        private StreamWriter _writer;
        private Timer _lagTimer;
        private long _pingSent;

        public bool IsConnected { get; private set; }
        public User MySelf { get; private set; }
        public List<Room> RoomList { get; } = new List<Room>();
        public SFSUserManager UserManager { get; } = new SFSUserManager();

        public void AddEventListener(string type, EventListenerDelegate listener)
        {
            if (!_listeners.ContainsKey(type))
            {
                _listeners[type] = new List<EventListenerDelegate>();
            }
            _listeners[type].Add(listener);
        }

        public void RemoveEventListener(string type, EventListenerDelegate listener)
        {
            if (_listeners.ContainsKey(type))
            {
                _listeners[type].Remove(listener);
            }
        }

        public void RemoveAllEventListeners()
        {
            _listeners.Clear();
        }

        public void Connect(string host, int port)
        {
            if (string.IsNullOrEmpty(host))
            {
                throw new ArgumentException("Invalid connection host");
            }
            (host, port) = HostMap.Resolve(host, port);
            var tcp = new TcpClient();
            _tcp = tcp;
            Task.Run(async () =>
            {
                try
                {
                    await tcp.ConnectAsync(host, port);
                }
                catch (Exception e)
                {
                    Post(tcp, () => Dispatch(SFSEvent.CONNECTION, "success", false, "errorMessage", e.Message));
                    return;
                }
                lock (_queue)
                {
                    _writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
                }
                Post(tcp, () =>
                {
                    IsConnected = true;
                    Dispatch(SFSEvent.CONNECTION, "success", true);
                });
                // The blocking reads get a thread of their own: a busy pool would hold the answers back.
                new Thread(() => Read(tcp)) { IsBackground = true }.Start();
            });
        }

        public void Disconnect()
        {
            EnableLagMonitor(false);
            var tcp = _tcp;
            _tcp = null;
            lock (_queue)
            {
                _writer = null;
            }
            tcp?.Close();
            if (IsConnected)
            {
                IsConnected = false;
                _queue.Enqueue(() => Dispatch(SFSEvent.CONNECTION_LOST, "reason", "manual"));
            }
        }

        public void Send(BaseRequest request)
        {
            Write(request.Body);
        }

        /// <summary>
        /// The ping interval and the number of averaged samples are fixed here at 4000 ms and 10;
        /// the SmartFox client also has overloads that take them as arguments.
        /// </summary>
        public void EnableLagMonitor(bool enabled)
        {
            _lagTimer?.Dispose();
            _lagTimer = null;
            if (enabled)
            {
                lock (_lags)
                {
                    _lags.Clear();
                }
                _lagTimer = new Timer(_ =>
                {
                    _pingSent = _clock.ElapsedMilliseconds;
                    Write(Wire.Msg("ping"));
                }, null, LagInterval, LagInterval);
            }
        }

        public void ProcessEvents()
        {
            Action action;
            while (_queue.TryDequeue(out action))
            {
                action();
            }
        }

        private void Write(JsonObject msg)
        {
            lock (_queue)
            {
                try
                {
                    _writer?.WriteLine(msg.ToJsonString());
                }
                catch (IOException)
                {
                }
            }
        }

        private void Post(TcpClient tcp, Action action)
        {
            _queue.Enqueue(() =>
            {
                if (tcp == _tcp)
                {
                    action();
                }
            });
        }

        private void Read(TcpClient tcp)
        {
            try
            {
                var reader = new StreamReader(tcp.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var msg = JsonNode.Parse(line).AsObject();
                    if ((string)msg["c"] == "pong")
                    {
                        Pong(tcp);
                    }
                    else
                    {
                        Post(tcp, () => Handle(msg));
                    }
                }
            }
            catch (Exception)
            {
            }
            Post(tcp, () =>
            {
                _tcp = null;
                IsConnected = false;
                EnableLagMonitor(false);
                Dispatch(SFSEvent.CONNECTION_LOST, "reason", "unknown");
            });
        }

        private void Pong(TcpClient tcp)
        {
            int average;
            lock (_lags)
            {
                _lags.Add(_clock.ElapsedMilliseconds - _pingSent);
                if (_lags.Count > LagQueueSize)
                {
                    _lags.RemoveAt(0);
                }
                average = (int)_lags.Average();
            }
            Post(tcp, () =>
            {
                if (_lagTimer != null)
                {
                    Dispatch(SFSEvent.PING_PONG, "lagValue", average);
                }
            });
        }

        private void Handle(JsonObject msg)
        {
            bool ok = (bool?)msg["ok"] ?? true;
            Room room = msg["room"] is JsonValue ? RoomList.Find(r => r.Id == (int)msg["room"]) : null;
            switch ((string)msg["c"])
            {
                case "login":
                    if (!ok)
                    {
                        Dispatch(SFSEvent.LOGIN_ERROR, "errorMessage", (string)msg["error"]);
                        break;
                    }
                    MySelf = GetUser(msg["user"]);
                    RoomList.Clear();
                    foreach (var r in msg["rooms"].AsArray())
                    {
                        RoomList.Add(new Room((int)r["id"], (string)r["name"]));
                    }
                    Dispatch(SFSEvent.LOGIN, "user", MySelf);
                    break;
                case "join":
                    if (!ok)
                    {
                        Dispatch(SFSEvent.ROOM_JOIN_ERROR, "errorMessage", (string)msg["error"]);
                        break;
                    }
                    var joined = msg["room"].AsObject();
                    room = RoomList.Find(r => r.Id == (int)joined["id"]);
                    foreach (var other in RoomList)
                    {
                        other.UserList.Clear();
                    }
                    room.UserList.AddRange(joined["users"].AsArray().Select(GetUser));
                    Dispatch(SFSEvent.ROOM_JOIN, "room", room);
                    break;
                case "enter":
                    var entered = GetUser(msg["user"]);
                    room.UserList.Add(entered);
                    Dispatch(SFSEvent.USER_ENTER_ROOM, "user", entered, "room", room);
                    break;
                case "exit":
                    var left = UserManager.GetUserById((int)msg["user"]);
                    room.UserList.Remove(left);
                    UserManager.Users.Remove(left.Id);
                    Dispatch(SFSEvent.USER_EXIT_ROOM, "user", left, "room", room);
                    break;
                case "vars":
                    var changed = msg["changed"].AsArray().Select(n => (string)n).ToList();
                    Dispatch(SFSEvent.USER_VARIABLES_UPDATE, "user", GetUser(msg["user"]), "changedVars", changed);
                    break;
                case "pm":
                    Dispatch(SFSEvent.PRIVATE_MESSAGE, "sender", GetUser(msg["from"]), "message", (string)msg["msg"],
                        "data", SFSObject.FromJson(msg["data"]));
                    break;
                case "pub":
                    Dispatch(SFSEvent.PUBLIC_MESSAGE, "room", room, "sender", GetUser(msg["from"]), "message", (string)msg["msg"],
                        "data", SFSObject.FromJson(msg["data"]));
                    break;
            }
        }

        private User GetUser(JsonNode node)
        {
            int id = (int)node["id"];
            User user = UserManager.GetUserById(id);
            if (user == null)
            {
                user = new User(id, (string)node["name"]);
                UserManager.Users[id] = user;
            }
            user.Variables.Clear();
            foreach (var v in node["vars"].AsObject())
            {
                user.Variables[v.Key] = new Entities.Variables.SFSUserVariable(v.Key, (string)v.Value);
            }
            return user;
        }

        private void Dispatch(string type, params object[] pairs)
        {
            var args = new Dictionary<string, object>();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                args[(string)pairs[i]] = pairs[i + 1];
            }
            List<EventListenerDelegate> listeners;
            if (_listeners.TryGetValue(type, out listeners))
            {
                var evt = new SFSEvent(type, args);
                foreach (var listener in listeners.ToArray())
                {
                    listener(evt);
                }
            }
        }
    }

    public class SFSUserManager
    {
        internal readonly Dictionary<int, User> Users = new Dictionary<int, User>();

        public User GetUserById(int id)
        {
            User user;
            Users.TryGetValue(id, out user);
            return user;
        }
    }
}
