// Stand-in for the game server's account upkeep: email logins, password resets and screen names.
using System.Collections.Generic;

namespace GameServer
{
    public static class LoginService
    {
        public static void Register(Server server)
        {
            server.Handlers["account.requestPasswordReset"] = RequestPasswordReset;
            server.Handlers["account.addEmailMapping"] = AddEmailMapping;
            server.Handlers["account.setScreenName"] = SetScreenName;
        }

        /// <summary>
        /// Records a reset request on the email's mapping (the real server mails a link); an
        /// email no account has is refused.
        /// </summary>
        public static Dictionary<string, object> RequestPasswordReset(Call call)
        {
            string email = call.Args.GetOrDefault("email") as string;
            Dictionary<string, object> account = call.Store.FindByMapping("email", email ?? "");
            if (account == null)
            {
                return Server.Refuse("UnknownEmail");
            }
            account.GetSubtree("mappings").GetSubtree("email").GetSubtree(email)["resetRequested"] = PlayerState.NowMs();
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Lets the signed-in account log in with an email and password; an email another account
        /// uses is refused.
        /// </summary>
        public static Dictionary<string, object> AddEmailMapping(Call call)
        {
            string email = call.Args.GetOrDefault("email") as string;
            string password = call.Args.GetOrDefault("password") as string;
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                return Server.Refuse("Missing");
            }
            Dictionary<string, object> owner = call.Store.FindByMapping("email", email);
            if (owner != null && owner != call.Account)
            {
                return Server.Refuse("EmailTaken");
            }
            Dictionary<string, object> data = new Dictionary<string, object>();
            data["password"] = password;
            Store.AddMapping(call.Account, "email", email, data);
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Names are unique, ignoring case.
        /// </summary>
        public static Dictionary<string, object> SetScreenName(Call call)
        {
            string screenName = (call.Args.GetOrDefault("screenName") as string ?? "").Trim();
            if (screenName.Length < 3 || screenName.Length > 16)
            {
                return Server.Refuse("length");
            }
            Dictionary<string, object> owner = call.Store.FindByScreenName(screenName);
            if (owner != null && owner != call.Account)
            {
                return Server.Refuse("taken");
            }
            call.Account["screenName"] = screenName;
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["screenName"] = screenName;
            return reply;
        }
    }
}
