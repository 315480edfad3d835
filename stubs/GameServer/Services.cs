// The server stand-in's calls: each service class (a static class named "...Service" with a
// Register(Server) method) adds its handlers.
using System;
using System.Reflection;

namespace GameServer
{
    public static class Services
    {
        public static void Register(Server server)
        {
            foreach (Type type in typeof(Services).Assembly.GetTypes())
            {
                MethodInfo register = type.GetMethod("Register", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(Server) }, null);
                if (type != typeof(Services) && type.Name.EndsWith("Service") && register != null)
                {
                    register.Invoke(null, new object[] { server });
                }
            }
        }
    }
}
