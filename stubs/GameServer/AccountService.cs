// Stand-in for the game server's account service: sign-in by credential mapping.
using System.Collections.Generic;

namespace GameServer
{
    public static class AccountService
    {
        public static void Register(Server server)
        {
            server.Handlers["account.checkCredentials"] = CheckCredentials;
        }

        /// <summary>
        /// A device id signs in to its account, made on first sight. An email signs in with its
        /// password or the account's auth token, a Facebook id with its mapping alone. A refusal is
        /// {"user": null}.
        /// </summary>
        public static Dictionary<string, object> CheckCredentials(Call call)
        {
            string mappingType = call.Args.GetOrDefault("mappingType") as string;
            string mappingId = call.Args.GetOrDefault("mappingId") as string;
            Dictionary<string, object> data = call.Args.GetSubtree("data") ?? new Dictionary<string, object>();
            Dictionary<string, object> account = call.Store.FindByMapping(mappingType, mappingId);
            if (account == null && mappingType == "device" && !string.IsNullOrEmpty(mappingId))
            {
                account = call.Store.CreateAccount(mappingType, mappingId);
            }
            if (account != null && mappingType == "email")
            {
                Dictionary<string, object> mapping = account.GetSubtree("mappings").GetSubtree("email").GetSubtree(mappingId);
                bool passwordMatches = data.GetOrDefault("password") != null && data.GetOrDefault("password") as string == mapping.GetOrDefault("password") as string;
                bool tokenMatches = data.GetOrDefault("authToken") as string == account["authToken"] as string;
                if (!passwordMatches && !tokenMatches)
                {
                    account = null;
                }
            }
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["user"] = account == null ? null : Store.UserData(account);
            call.Account = account;
            return reply;
        }
    }
}
