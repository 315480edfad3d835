/*
 * Parses per-slot cost data into two index-aligned lists, holding a key and a
 * RequirementCollection (or null) for each entry, then pairs them lazily into a dictionary.
 */
using System;
using System.Collections.Generic;

public class ArmorySlotCostsComponent : BaseComponent
{
	public List<string> CostsKeys;
	public List<RequirementCollection> CostsValues;

	private Dictionary<string, RequirementCollection> slotCosts;
	
	public Dictionary<string,RequirementCollection> SlotCosts
	{
		get
		{
			// Built on first read only; keys without a matching value map to null, and a repeated
			// key makes Add throw.
			if (slotCosts == null)
			{
				slotCosts = new Dictionary<string, RequirementCollection>();
				for (int i = 0; i < CostsKeys.Count; ++i)
				{
					slotCosts.Add(CostsKeys[i], null);
					if (i < CostsValues.Count)
					{
						slotCosts[CostsKeys[i]] = CostsValues[i];
					}
				}
			}
			return slotCosts;
		}
	}
	

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		CostsKeys = new List<string>();
		CostsValues = new List<RequirementCollection>();

		foreach (KeyValuePair<string,object> pair in componentData)
		{
			CostsKeys.Add(pair.Key);
			Dictionary<string,object> slotCostsCollection = pair.Value as Dictionary<string,object>;
			
			bool containsData = false;
			
			if (slotCostsCollection.ContainsKey("PurchaseRequirements"))
			{
				containsData = true;
			}
			
			if (slotCostsCollection.ContainsKey("MissionRequirements"))
			{
				containsData = true;
			}
			
			if (slotCostsCollection.ContainsKey("ResearchRequirements"))
			{
				containsData = true;
			}
			
			if (containsData)
			{
				RequirementCollection costCollection = new RequirementCollection();
				costCollection.Initialize(slotCostsCollection);
				CostsValues.Add(costCollection);
			}
			else
			{
				CostsValues.Add(null);
			}
		}
	}
}
