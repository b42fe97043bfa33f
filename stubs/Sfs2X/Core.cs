// Stand-in for the SmartFox 2X client's events (Sfs2X.Core). Written for this project.
using System.Collections.Generic;

namespace Sfs2X.Core
{
    public delegate void EventListenerDelegate(BaseEvent evt);

    public class BaseEvent
    {
        public string Type { get; }
        public Dictionary<string, object> Params { get; }

        public BaseEvent(string type, Dictionary<string, object> args)
        {
            Type = type;
            Params = args;
        }
    }

    public class SFSEvent : BaseEvent
    {
        public const string CONNECTION = "connection";
        public const string CONNECTION_LOST = "connectionLost";
        public const string LOGIN = "login";
        public const string LOGIN_ERROR = "loginError";
        public const string ROOM_JOIN = "roomJoin";
        public const string ROOM_JOIN_ERROR = "roomJoinError";
        public const string USER_ENTER_ROOM = "userEnterRoom";
        public const string USER_EXIT_ROOM = "userExitRoom";
        public const string USER_VARIABLES_UPDATE = "userVariablesUpdate";
        public const string PRIVATE_MESSAGE = "privateMessage";
        public const string PUBLIC_MESSAGE = "publicMessage";
        public const string PING_PONG = "pingPong";

        public SFSEvent(string type, Dictionary<string, object> args) : base(type, args)
        {
        }
    }
}
