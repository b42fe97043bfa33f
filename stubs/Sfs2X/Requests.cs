// Stand-in for the SmartFox 2X client's requests (Sfs2X.Requests), each one line of our JSON protocol.
// Written for this project.
using System.Collections.Generic;
using System.Text.Json.Nodes;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Util;

namespace Sfs2X.Requests
{
    public abstract class BaseRequest
    {
        internal JsonObject Body;
    }

    public class LoginRequest : BaseRequest
    {
        /// <summary>
        /// The password argument is left out of the message in this stub, whereas the SmartFox
        /// client sends it to the server with the login.
        /// </summary>
        public LoginRequest(string userName, string password, string zoneName)
        {
            Body = Wire.Msg("login", "name", userName, "zone", zoneName);
        }
    }

    public class JoinRoomRequest : BaseRequest
    {
        public JoinRoomRequest(string roomName)
        {
            Body = Wire.Msg("join", "room", roomName);
        }
    }

    public class PublicMessageRequest : BaseRequest
    {
        public PublicMessageRequest(string message)
        {
            Body = Wire.Msg("pub", "msg", message);
        }
    }

    public class PrivateMessageRequest : BaseRequest
    {
        public PrivateMessageRequest(string message, int recipientId, ISFSObject parameters = null)
        {
            Body = Wire.Msg("pm", "msg", message, "to", recipientId, "data", (parameters as SFSObject)?.ToJson());
        }
    }

    public class SetUserVariablesRequest : BaseRequest
    {
        public SetUserVariablesRequest(List<UserVariable> userVariables)
        {
            var vars = new JsonObject();
            foreach (var v in userVariables)
            {
                vars[v.Name] = v.GetStringValue();
            }
            Body = Wire.Msg("vars", "vars", vars);
        }
    }
}

namespace Sfs2X.Util
{
    internal static class Wire
    {
        public static JsonObject Msg(string command, params object[] pairs)
        {
            var msg = new JsonObject { ["c"] = command };
            for (int i = 0; i < pairs.Length; i += 2)
            {
                object v = pairs[i + 1];
                msg[(string)pairs[i]] = v is int n ? n : v as JsonNode ?? (JsonNode)(v as string);
            }
            return msg;
        }
    }
}
