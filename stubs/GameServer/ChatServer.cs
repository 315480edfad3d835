// Stand-in for the chat server behind the game's SocketIO client, beside the game server: sessions
// register as a user, join rooms (getting each room's history) and post messages, which are kept
// per room and relayed to the room's other sessions. Clients poll for their events over HTTP.
using System.Collections.Generic;
using MiniJSON;

namespace GameServer
{
    public static class ChatServer
    {
        private const int HISTORY_SIZE = 50;

        /// <summary>
        /// Answers one request: {"op": "connect"} gives {"sid"}; {"op": "emit", "sid", "event", "data"}
        /// and {"op": "poll", "sid"} give {"events": [{"name", "data"}]} waiting for that session. The
        /// state lives in the store's "chat" part: sessions, and each room's history.
        /// </summary>
        public static string Handle(Store store, string body)
        {
            Dictionary<string, object> request = Json.Deserialize(body) as Dictionary<string, object> ?? new Dictionary<string, object>();
            Dictionary<string, object> chat = store.Section("chat");
            Dictionary<string, object> sessions = PlayerState.Section(chat, "sessions");
            Dictionary<string, object> reply = new Dictionary<string, object>();
            string op = request.GetOrDefault("op") as string;
            if (op == "connect")
            {
                string sid = "s" + (sessions.Count + 1);
                Dictionary<string, object> session = new Dictionary<string, object>();
                session["rooms"] = new List<object>();
                session["queue"] = new List<object>();
                sessions[sid] = session;
                reply["sid"] = sid;
                return Json.Serialize(reply);
            }
            Dictionary<string, object> current = sessions.GetSubtree(request.GetOrDefault("sid") as string ?? "");
            if (current == null)
            {
                reply["error"] = "UnknownSession";
                return Json.Serialize(reply);
            }
            if (op == "emit")
            {
                Emit(store, chat, current, request.GetOrDefault("event") as string, request.GetSubtree("data") ?? new Dictionary<string, object>());
            }
            List<object> queue = (List<object>)current["queue"];
            reply["events"] = new List<object>(queue);
            queue.Clear();
            return Json.Serialize(reply);
        }

        private static void Emit(Store store, Dictionary<string, object> chat, Dictionary<string, object> session, string ev, Dictionary<string, object> data)
        {
            string user = session.GetOrDefault("user") as string;
            string room = data.GetOrDefault("room") as string;
            List<object> rooms = (List<object>)session["rooms"];
            if (ev == "register")
            {
                string userId = data.GetOrDefault("user") as string;
                if (string.IsNullOrEmpty(userId) || store.Accounts.GetSubtree(userId) == null)
                {
                    Queue(session, "register_failed", data);
                    return;
                }
                session["user"] = userId;
                Queue(session, "register_success", data);
            }
            else if (ev == "join" && user != null && room != null && MayJoin(store, user, room))
            {
                if (!rooms.Contains(room))
                {
                    rooms.Add(room);
                }
                List<object> history = new List<object>();
                foreach (object entry in History(chat, room))
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    item["room"] = room;
                    item["entry"] = entry;
                    history.Add(item);
                }
                Dictionary<string, object> historyData = new Dictionary<string, object>();
                historyData["history"] = history;
                Queue(session, "chat_history", historyData);
            }
            else if (ev == "leave" && room != null)
            {
                rooms.Remove(room);
            }
            else if (ev == "message" && user != null && room != null && (rooms.Contains(room) || MayJoin(store, user, room)))
            {
                Dictionary<string, object> entry = new Dictionary<string, object>();
                entry["user"] = user;
                entry["msTime"] = data.GetOrDefault("msTime");
                entry["message"] = data.GetOrDefault("message");
                List<object> history = History(chat, room);
                history.Add(entry);
                if (history.Count > HISTORY_SIZE)
                {
                    history.RemoveAt(0);
                }
                Dictionary<string, object> live = new Dictionary<string, object>();
                live["chat"] = room;
                live["user"] = user;
                live["msTime"] = entry["msTime"];
                live["message"] = entry["message"];
                foreach (object other in PlayerState.Section(chat, "sessions").Values)
                {
                    Dictionary<string, object> otherSession = (Dictionary<string, object>)other;
                    if (otherSession != session && ((List<object>)otherSession["rooms"]).Contains(room))
                    {
                        Queue(otherSession, "message", live);
                    }
                }
            }
        }

        /// <summary>
        /// A guild's room (its "channel") is for its members only; other rooms are open.
        /// </summary>
        private static bool MayJoin(Store store, string user, string room)
        {
            foreach (object guildObj in store.Section("guilds").Values)
            {
                Dictionary<string, object> guild = (Dictionary<string, object>)guildObj;
                if (guild.GetOrDefault("channel") as string == room)
                {
                    return guild.GetSubtree("members") != null && guild.GetSubtree("members").ContainsKey(user);
                }
            }
            return true;
        }

        private static List<object> History(Dictionary<string, object> chat, string room)
        {
            Dictionary<string, object> rooms = PlayerState.Section(chat, "rooms");
            if (!(rooms.GetOrDefault(room) is List<object>))
            {
                rooms[room] = new List<object>();
            }
            return (List<object>)rooms[room];
        }

        private static void Queue(Dictionary<string, object> session, string name, object data)
        {
            Dictionary<string, object> e = new Dictionary<string, object>();
            e["name"] = name;
            e["data"] = data;
            ((List<object>)session["queue"]).Add(e);
        }
    }
}
