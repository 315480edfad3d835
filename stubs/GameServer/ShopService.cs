// Stand-in for the game server's shop, store-receipt and admin calls: quick buys at catalog prices; every purchase confirmation and admin grant refused.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GameServer
{
    public static class ShopService
    {
        public static void Register(Server server)
        {
            server.Handlers["iap.confirmAndroid"] = RefusePurchase;
            server.Handlers["iap.confirmAmazon"] = RefusePurchase;
            server.Handlers["iap.confirmEditor"] = RefusePurchase;
            server.Handlers["admin.grantPremiumCurrency"] = RefuseAdminGrant;
            server.Handlers["shop.buyConsumable"] = BuyConsumable;
        }

        /// <summary>
        /// Receipts are the store's business; the store stand-ins charge nothing, so no receipt is
        /// ever verified and nothing is granted.
        /// </summary>
        public static Dictionary<string, object> RefusePurchase(Call call)
        {
            return Server.Refuse("Purchase could not be verified");
        }

        public static Dictionary<string, object> RefuseAdminGrant(Call call)
        {
            return Server.Refuse("Admin grants are not allowed");
        }

        /// <summary>
        /// Buys quantity of an item: its Market "Purchase" costs each time (a cost names its
        /// resource by CounterName or ResourceName, as the client's Requirement reads it), or, for
        /// a resource without costs, its premium conversion rate in gems. A wallet consumable grants its
        /// OnOpen contents, anything else the item itself. Replies with the changed resources.
        /// </summary>
        public static Dictionary<string, object> BuyConsumable(Call call)
        {
            string itemId = call.Args.GetOrDefault("itemId") as string;
            int quantity = Convert.ToInt32(call.Args.GetOrDefault("quantity") ?? 1, CultureInfo.InvariantCulture);
            Dictionary<string, object> components = call.Store.Catalog.GetSubtree(itemId ?? "").GetSubtree("components");
            if (components == null || quantity <= 0)
            {
                return Server.Refuse("Unknown item");
            }
            Dictionary<string, object> resources = PlayerResources(call.Account);

            Dictionary<string, double> costs = new Dictionary<string, double>();
            foreach (Dictionary<string, object> cost in Requirements(components.GetSubtree("Market").GetSubtree("Costs"), "Purchase"))
            {
                Add(costs, (cost.GetOrDefault("CounterName") ?? cost.GetOrDefault("ResourceName")) as string, PlayerState.Number(cost.GetOrDefault("Value")) * quantity);
            }
            Dictionary<string, object> resource = components.GetSubtree("Resource") ?? components.GetSubtree("ConsumableResource");
            if (costs.Count == 0)
            {
                double rate = PlayerState.Number(resource.GetOrDefault("PremiumConversionRate"));
                if (rate <= 0)
                {
                    return Server.Refuse("Item is not for sale");
                }
                costs["e_resource_premiumgem"] = Math.Ceiling(rate * quantity);
            }
            foreach (KeyValuePair<string, double> cost in costs)
            {
                if (PlayerState.Number(resources.GetOrDefault(cost.Key)) < cost.Value)
                {
                    return Server.Refuse("Not enough " + cost.Key);
                }
            }

            Dictionary<string, double> changes = new Dictionary<string, double>();
            foreach (KeyValuePair<string, double> cost in costs)
            {
                Add(changes, cost.Key, -cost.Value);
            }
            List<object> contents = resource.GetSubtree("OnOpen").GetOrDefault("Contents") as List<object>;
            if (resource.GetOrDefault("Storage") as string == "wallet" && contents != null)
            {
                foreach (object grantObj in contents)
                {
                    Dictionary<string, object> grant = grantObj as Dictionary<string, object>;
                    Add(changes, grant.GetOrDefault("EntityTemplateId") as string, PlayerState.Number(grant.GetOrDefault("Quantity")) * quantity);
                }
            }
            else
            {
                Add(changes, itemId, quantity);
            }

            Dictionary<string, object> changed = new Dictionary<string, object>();
            foreach (KeyValuePair<string, double> change in changes)
            {
                resources[change.Key] = PlayerState.Number(resources.GetOrDefault(change.Key)) + change.Value;
                changed[change.Key] = resources[change.Key];
            }
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["resources"] = changed;
            return reply;
        }

        /// <summary>
        /// The requirements of a named set: a list of requirements, or {"Requirements": [...]}.
        /// </summary>
        private static List<Dictionary<string, object>> Requirements(Dictionary<string, object> collection, string setName)
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            object set = collection.GetOrDefault(setName);
            List<object> list = set as List<object> ?? ((set as Dictionary<string, object>).GetOrDefault("Requirements") as List<object>);
            if (list != null)
            {
                foreach (object item in list)
                {
                    if (item is Dictionary<string, object>)
                    {
                        result.Add((Dictionary<string, object>)item);
                    }
                }
            }
            return result;
        }

        private static Dictionary<string, object> PlayerResources(Dictionary<string, object> account)
        {
            if (account.GetSubtree("player") == null)
            {
                account["player"] = new Dictionary<string, object>();
            }
            Dictionary<string, object> player = account.GetSubtree("player");
            if (player.GetSubtree("resources") == null)
            {
                player["resources"] = new Dictionary<string, object>();
            }
            return player.GetSubtree("resources");
        }

        private static void Add(Dictionary<string, double> totals, string key, double amount)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            double total;
            totals.TryGetValue(key, out total);
            totals[key] = total + amount;
        }

    }
}
