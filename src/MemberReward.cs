/*
 * Fills a reward record from a server dictionary: a top-level id and timestamp, then fields taken
 * from the nested grants and details dictionaries. Each field is set only when its key is present,
 * so missing keys leave the defaults.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MemberReward {
	public string RewardId;
	public long RewardedOn;

	public Dictionary<string, object> Grants;

	public string GrantType;
	public string EntityTemplateId;
	public int Quantity;

	public Dictionary<string, object> Details;

	public string DetailsType;
	public string EventId;
	public int TierKey;

	/// <summary>
	/// Tells a real TierKey of zero apart from the default, since it turns true only when details
	/// holds tierKey.
	/// </summary>
	public bool HasTierKey = false;

	public void loadFromServerObject(Dictionary<string, object> data) {
		if (data.ContainsKey("rewardId")) {
			RewardId = data["rewardId"] as string;
		}
		
		if (data.ContainsKey("rewardedOn")) {
			RewardedOn = System.Convert.ToInt64(data["rewardedOn"]);
		}
		
		if (data.ContainsKey("grants")) {
			// The as cast leaves Grants null when grants is not a dictionary, and the null checks
			// below then skip every grant field.
			Grants = data["grants"] as Dictionary<string, object>;
		}

		if (Grants != null && Grants.ContainsKey("GrantType")) {
			GrantType = Grants["GrantType"] as string;
		}

		if (Grants != null && Grants.ContainsKey("EntityTemplateId")) {
			EntityTemplateId = Grants["EntityTemplateId"] as string;
		}

		if (Grants != null && Grants.ContainsKey("Quantity")) {
			Quantity = System.Convert.ToInt32(Grants["Quantity"]);
		}		
		
		if (data.ContainsKey("details")) {
			Details = data["details"] as Dictionary<string, object>;
		}

		if (Details != null && Details.ContainsKey("type")) {
			DetailsType = Details["type"] as string;
		}

		if (Details != null && Details.ContainsKey("eventId")) {
			EventId = Details["eventId"] as string;
		}

		if (Details != null && Details.ContainsKey("tierKey")) {
			TierKey = System.Convert.ToInt32(Details["tierKey"]);
			HasTierKey = true;
		}
	}
}
