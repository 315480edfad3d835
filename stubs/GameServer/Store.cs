// Stand-in for the game server's database: accounts, guilds and settings in memory, seeded from
// the JSON files of the seed folder (merged in name order), and the game's catalog for reading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiniJSON;

namespace GameServer
{
    public class Store
    {
        public Dictionary<string, object> Seed = new Dictionary<string, object>();
        public Dictionary<string, object> Settings;
        public Dictionary<string, object> Accounts;
        public Dictionary<string, object> Catalog = new Dictionary<string, object>();

        public Store(string seedFolder, string catalogFolder)
        {
            foreach (string file in Directory.GetFiles(seedFolder, "*.json").OrderBy(f => f))
            {
                Merge(Seed, (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(file)));
            }
            if (Directory.Exists(catalogFolder))
            {
                foreach (string file in Directory.GetFiles(catalogFolder, "*.json"))
                {
                    Merge(Catalog, (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(file)));
                }
            }
            Settings = Section("settings");
            Accounts = Section("accounts");
            // A seeded account gets every resource of a new account that it does not set itself, and
            // the new account's regen ticker of a resource so added.
            Dictionary<string, object> newResources = PlayerState.Part(Section("newAccount"), "resources");
            Dictionary<string, object> newTickers = PlayerState.Part(Section("newAccount"), "tickers");
            foreach (object accountObj in Accounts.Values)
            {
                Dictionary<string, object> account = (Dictionary<string, object>)accountObj;
                Dictionary<string, object> resources = PlayerState.Part(account, "resources");
                foreach (KeyValuePair<string, object> pair in newResources)
                {
                    if (!resources.ContainsKey(pair.Key))
                    {
                        resources[pair.Key] = pair.Value;
                        if (newTickers.ContainsKey(pair.Key) && !PlayerState.Part(account, "tickers").ContainsKey(pair.Key))
                        {
                            PlayerState.Part(account, "tickers")[pair.Key] = Copy(newTickers[pair.Key]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A top-level part of the store, created empty when the seed has none.
        /// </summary>
        public Dictionary<string, object> Section(string name)
        {
            if (!(Seed.GetOrDefault(name) is Dictionary<string, object>))
            {
                Seed[name] = new Dictionary<string, object>();
            }
            return (Dictionary<string, object>)Seed[name];
        }

        public Dictionary<string, object> FindSignedIn(string userId, string authToken)
        {
            Dictionary<string, object> account = Accounts.GetSubtree(userId ?? "");
            if (account != null && authToken != null && authToken == account["authToken"] as string)
            {
                return account;
            }
            return null;
        }

        public Dictionary<string, object> FindByMapping(string mappingType, string mappingId)
        {
            foreach (object accountObj in Accounts.Values)
            {
                Dictionary<string, object> account = (Dictionary<string, object>)accountObj;
                Dictionary<string, object> mappings = account.GetSubtree("mappings");
                if (mappings != null && mappings.GetSubtree(mappingType) != null && mappings.GetSubtree(mappingType).ContainsKey(mappingId))
                {
                    return account;
                }
            }
            return null;
        }

        public Dictionary<string, object> FindByScreenName(string screenName)
        {
            foreach (object accountObj in Accounts.Values)
            {
                Dictionary<string, object> account = (Dictionary<string, object>)accountObj;
                if (string.Equals(account["screenName"] as string, screenName, StringComparison.OrdinalIgnoreCase))
                {
                    return account;
                }
            }
            return null;
        }

        /// <summary>
        /// A new account from the seed's "newAccount", reached by the given mapping.
        /// </summary>
        public Dictionary<string, object> CreateAccount(string mappingType, string mappingId)
        {
            Dictionary<string, object> account = (Dictionary<string, object>)Copy(Section("newAccount"));
            string userId = "u" + (Accounts.Count + 1);
            while (Accounts.ContainsKey(userId))
            {
                userId += "x";
            }
            account["userId"] = userId;
            account["authToken"] = Guid.NewGuid().ToString("N");
            account["screenName"] = (account.GetOrDefault("screenName") as string ?? "Player") + (Accounts.Count + 1);
            AddMapping(account, mappingType, mappingId, new Dictionary<string, object>());
            Accounts[userId] = account;
            return account;
        }

        public static void AddMapping(Dictionary<string, object> account, string mappingType, string mappingId, Dictionary<string, object> data)
        {
            if (account.GetSubtree("mappings") == null)
            {
                account["mappings"] = new Dictionary<string, object>();
            }
            Dictionary<string, object> mappings = account.GetSubtree("mappings");
            if (mappings.GetSubtree(mappingType) == null)
            {
                mappings[mappingType] = new Dictionary<string, object>();
            }
            mappings.GetSubtree(mappingType)[mappingId] = data;
        }

        /// <summary>
        /// What the client is sent of an account: everything but its credential mappings.
        /// </summary>
        public static Dictionary<string, object> UserData(Dictionary<string, object> account)
        {
            Dictionary<string, object> data = (Dictionary<string, object>)Copy(account);
            data.Remove("mappings");
            return data;
        }

        public static object Copy(object value)
        {
            Dictionary<string, object> dict = value as Dictionary<string, object>;
            if (dict != null)
            {
                Dictionary<string, object> result = new Dictionary<string, object>();
                foreach (KeyValuePair<string, object> pair in dict)
                {
                    result[pair.Key] = Copy(pair.Value);
                }
                return result;
            }
            IList list = value as IList;
            if (list != null && !(value is string))
            {
                List<object> result = new List<object>();
                foreach (object item in list)
                {
                    result.Add(Copy(item));
                }
                return result;
            }
            return value;
        }

        public static void Merge(Dictionary<string, object> target, Dictionary<string, object> source)
        {
            foreach (KeyValuePair<string, object> pair in source)
            {
                Dictionary<string, object> targetDict = target.GetOrDefault(pair.Key) as Dictionary<string, object>;
                Dictionary<string, object> sourceDict = pair.Value as Dictionary<string, object>;
                if (targetDict != null && sourceDict != null)
                {
                    Merge(targetDict, sourceDict);
                }
                else
                {
                    target[pair.Key] = pair.Value;
                }
            }
        }
    }
}
