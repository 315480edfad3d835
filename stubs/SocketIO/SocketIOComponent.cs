// Stand-in for the SocketIO for Unity plug-in's SocketIOComponent: a connection to the chat server
// at url (the server stand-in's /chat, by plain HTTP polling). Events that arrive are handed to
// their handlers in the next frame's Update, as the plug-in does on Unity's thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using MiniJSON;
using UnityEngine;

namespace SocketIO
{
    public class SocketIOComponent : MonoBehaviour
    {
        private const float POLL_SECONDS = 0.5f;
        private const float RECONNECT_SECONDS = 5f;

        private static readonly HttpClient s_Http = new HttpClient();

        public string url;

        private string m_SessionId;
        private float m_NextRequest;
        private readonly Dictionary<string, List<Action<SocketIOEvent>>> m_Handlers = new Dictionary<string, List<Action<SocketIOEvent>>>();
        private readonly List<KeyValuePair<int, SocketIOEvent>> m_Received = new List<KeyValuePair<int, SocketIOEvent>>();

        public bool IsConnected
        {
            get { return m_SessionId != null; }
        }

        void Start()
        {
            Connect();
        }

        void Update()
        {
            if (Time.time >= m_NextRequest)
            {
                if (IsConnected)
                {
                    Request("poll", null, null);
                }
                else
                {
                    Connect();
                }
            }
            List<KeyValuePair<int, SocketIOEvent>> due = m_Received.FindAll(e => e.Key < Time.frameCount);
            m_Received.RemoveAll(e => e.Key < Time.frameCount);
            foreach (KeyValuePair<int, SocketIOEvent> e in due)
            {
                List<Action<SocketIOEvent>> handlers;
                if (m_Handlers.TryGetValue(e.Value.name, out handlers))
                {
                    foreach (Action<SocketIOEvent> handler in handlers.ToArray())
                    {
                        handler(e.Value);
                    }
                }
            }
        }

        public void On(string ev, Action<SocketIOEvent> callback)
        {
            if (!m_Handlers.ContainsKey(ev))
            {
                m_Handlers[ev] = new List<Action<SocketIOEvent>>();
            }
            m_Handlers[ev].Add(callback);
        }

        public void Emit(string ev)
        {
            Emit(ev, null);
        }

        // An emit while disconnected is lost, as the plug-in drops it.
        public void Emit(string ev, JSONObject data)
        {
            if (IsConnected)
            {
                Request("emit", ev, data == null ? null : data.Value);
            }
        }

        private void Connect()
        {
            m_NextRequest = Time.time + RECONNECT_SECONDS;
            Dictionary<string, object> reply = Post(new Dictionary<string, object> { { "op", "connect" } });
            if (reply != null && reply.ContainsKey("sid"))
            {
                m_SessionId = reply["sid"] as string;
                m_NextRequest = Time.time + POLL_SECONDS;
                Receive("open", null);
            }
        }

        private void Request(string op, string ev, object data)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["op"] = op;
            body["sid"] = m_SessionId;
            body["event"] = ev;
            body["data"] = data;
            Dictionary<string, object> reply = Post(body);
            m_NextRequest = Time.time + POLL_SECONDS;
            if (reply == null || !reply.ContainsKey("events"))
            {
                m_SessionId = null;
                Receive("close", null);
                return;
            }
            foreach (object item in (List<object>)reply["events"])
            {
                Dictionary<string, object> e = (Dictionary<string, object>)item;
                Receive(e["name"] as string, e.ContainsKey("data") ? e["data"] : null);
            }
        }

        private void Receive(string name, object data)
        {
            m_Received.Add(new KeyValuePair<int, SocketIOEvent>(Time.frameCount, new SocketIOEvent(name, new JSONObject(data))));
        }

        private Dictionary<string, object> Post(Dictionary<string, object> body)
        {
            try
            {
                StringContent content = new StringContent(Json.Serialize(body), Encoding.UTF8, "application/json");
                // PostAsync is waited on with .Result, so a connect, each poll and each emit block
                // the calling frame until the server answers or fails. The plug-in does its socket
                // work on background threads.
                HttpResponseMessage response = s_Http.PostAsync(url, content).Result;
                if (!response.IsSuccessStatusCode)
                {
                    Receive("error", response.StatusCode.ToString());
                    return null;
                }
                return Json.Deserialize(response.Content.ReadAsStringAsync().Result) as Dictionary<string, object>;
            }
            catch (Exception ex)
            {
                Receive("error", ex.GetBaseException().Message);
                return null;
            }
        }
    }
}
