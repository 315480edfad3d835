// Stand-in for the SocketIO for Unity plug-in's SocketIOEvent: an event's name and JSON data.
namespace SocketIO
{
    public class SocketIOEvent
    {
        public string name;
        public JSONObject data;

        public SocketIOEvent(string name, JSONObject data)
        {
            this.name = name;
            this.data = data;
        }

        public override string ToString()
        {
            return "SocketIOEvent[" + name + "," + data + "]";
        }
    }
}
