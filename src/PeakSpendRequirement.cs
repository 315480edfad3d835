/*
 * Measures and tests the player's highest spend against a requirement's value and comparison type.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PeakSpendRequirement : Requirement {

	private static Dictionary<string, int> tl;

	/// <summary>
	/// A positive result is the spend still needed: required 50 with peak 20 gives 30, while zero
	/// or below means the value is met.
	/// </summary>
	public static double Delta(Requirement req) {
		double playerPeakSpend = GameState.Player.getHighestSpend();
		double playerRequiredAmount = req.Value;
		return playerRequiredAmount - playerPeakSpend;
	}
	
	public static bool Check(Requirement req) {

		bool check = false;
		double playerPeakSpend = GameState.Player.getHighestSpend();
		switch (req.CheckType) {
		case ">":
			check = playerPeakSpend  > req.Value;
			break;
		case "<":
			check = playerPeakSpend  < req.Value;
			break;
		case "=":
			check = playerPeakSpend == req.Value;
			break;
		case Requirement.CHECK_TYPE_GTE:
			check = playerPeakSpend >= req.Value;
			break;
		case Requirement.CHECK_TYPE_LTE:
			check = playerPeakSpend <= req.Value;
			break;
		// An unrecognised CheckType leaves check false, so the requirement fails.
		default:
			break;
		}

		return check;
	}
}
