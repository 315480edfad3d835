// Stand-in for the game server's player model: reads and changes an account's player data and reads the catalog's components.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GameServer
{
    public static class PlayerState
    {
        public static long NowMs()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

        /// <summary>
        /// A part of the account's "player" data, created empty when missing.
        /// </summary>
        public static Dictionary<string, object> Part(Dictionary<string, object> account, string name)
        {
            Dictionary<string, object> player = Section(account, "player");
            return Section(player, name);
        }

        public static Dictionary<string, object> Section(Dictionary<string, object> parent, string name)
        {
            if (parent.GetSubtree(name) == null)
            {
                parent[name] = new Dictionary<string, object>();
            }
            return parent.GetSubtree(name);
        }

        /// <summary>
        /// A list in a part of the account (e.g. "deck", "cards"), created empty when missing.
        /// </summary>
        public static List<object> List(Dictionary<string, object> account, string part, string name)
        {
            Dictionary<string, object> section = Section(account, part);
            if (!(section.GetOrDefault(name) is List<object>))
            {
                section[name] = new List<object>();
            }
            return (List<object>)section[name];
        }

        public static double Number(object value)
        {
            return value == null ? 0 : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        public static double Resource(Dictionary<string, object> account, string resourceId)
        {
            return Convert.ToDouble(Part(account, "resources").GetOrDefault(resourceId) ?? 0);
        }

        public static void Grant(Dictionary<string, object> account, string resourceId, double amount)
        {
            Part(account, "resources")[resourceId] = Resource(account, resourceId) + amount;
        }

        public static int Counter(Dictionary<string, object> account, string counterName)
        {
            return Convert.ToInt32(Part(account, "counters").GetOrDefault(counterName) ?? 0);
        }

        public static void AddToCounter(Dictionary<string, object> account, string counterName, int amount)
        {
            Part(account, "counters")[counterName] = Counter(account, counterName) + amount;
        }

        /// <summary>
        /// The named component's data of a catalog entity, or null.
        /// </summary>
        public static Dictionary<string, object> Component(Store store, string entityId, string componentName)
        {
            return store.Catalog.GetSubtree(entityId ?? "").GetSubtree("components").GetSubtree(componentName);
        }

        public static List<string> Tags(Store store, string entityId)
        {
            List<string> tags = new List<string>();
            List<object> list = store.Catalog.GetSubtree(entityId ?? "").GetOrDefault("tags") as List<object>;
            if (list != null)
            {
                foreach (object tag in list)
                {
                    tags.Add(tag as string);
                }
            }
            return tags;
        }
    }
}
