using UnityEngine;
using System.Collections.Generic;

/* Handles the data for a single Node on the gameboard. This is often converted from the save file.
 */
[System.Serializable]
public class MapNode {
	/// <summary>
	/// These values are compared against the "type" string read in loadFromServerObject.
	/// </summary>
	public static string NODE_TYPE_START = "start";
	public static string NODE_TYPE_END = "end";
	public static string NODE_TYPE_BEAT = "beat";
	public static string NODE_TYPE_TIMEUP = "timeBoost";
	public static string NODE_TYPE_EMPTY = "empty";
	public static string NODE_TYPE_ENCOUNTER = "encounter";
    public static string NODE_TYPE_PVP_EVENT_ENCOUNTER = "pvpencounter";
    public static string NODE_TYPE_REST = "rest";
    public static string NODE_TYPE_CHOICE = "choice";
    public static string NODE_TYPE_JOIN = "force";
    public static string NODE_TYPE_FORK_START = "fork-start";
	public static string NODE_TYPE_MAP_TREASURE = "map-treasure";
    public static string NODE_TYPE_TREASURE = "loot";
    public static string NODE_TYPE_NARRATIVE = "narrative";

	[System.NonSerialized]
	public bool Marked;                          // Whether the node has been started to be built in the terrain chunk

	[System.NonSerialized]
	public TerrainChunk TerrainChunk = null;

	public int XPosition;                        // The X grid position as stored on the gameboard map
	public int RenderLayer;                      // What order to render (Layers 0-3)
	public bool FlipHorizontal;                  // Whether to flip left-to-right (velocity to the left)
	[System.NonSerialized]
	public string RoadName;                      // Used to update the road quadrant

	public int YPosition;                        // The Y grid position as stored on the gameboard map
	public string Type;                          // Type is the type of encouter, start, beat, boss, etc.
	public string Details;                       // Details is the specified encounter, location name, etc.


	[System.NonSerialized]
	public List<MapNode> Neighbors = null;

	// Survival Mode Properties
	[System.NonSerialized]
	public MapNode PathForward = null;
	[System.NonSerialized]
	public Dictionary<string, object> Data;      // Raw data from the save file for the node
	[System.NonSerialized]
	public bool Visited;                         // Whether the player has reached (passed-by) this node since survival has begun
	[System.NonSerialized]
	public bool IsCurrent;                       // Whether the player is currently at this node
	[System.NonSerialized]
	public MapEncounter MapEncounter;
	public bool IsSetPiece;						// Whether this is a set-piece
	[System.NonSerialized]
	public MapLoot Loot;
	public List<object> HordeBonuses;			// The mobs to drop on this node when Mass Approaches
	public string HordeNextBG;					// The next background to use after the Horde
	[System.NonSerialized]
	public TreasureChestLoot TreasureChestLoot;

	// Narrative details
	[System.NonSerialized]
	public NarrativeComponent Narrative;
	
	// Mechanics Time-Boost
	[System.NonSerialized]
    public TimeBoostComponent TimeBoost;

	/// Loads up all the data from the save file to populate a node.
	public void loadFromServerObject(Dictionary<string, object> data) {
		// Neighbors is replaced with a fresh empty list on every load, so a reload drops any
		// earlier links.
		Neighbors = new List<MapNode>();

		// Only "x" is tested; "y" is read whenever "x" exists, so both are expected together.
		if (data.ContainsKey("x")) {
			XPosition = System.Convert.ToInt32(data["x"]);
			YPosition = System.Convert.ToInt32(data["y"]);
		}           
		if (data.ContainsKey("details")) {
			Details = data["details"].ToString();
			if (Details == "FTUE_AltarPiece_02") {
				IsSetPiece = true;
			}
		}
		// "type" is required: a missing key throws, and a non-string value becomes null.
		Type = data["type"] as string;
        if (data.ContainsKey("visited")) {
			Visited = System.Convert.ToBoolean(data["visited"]);
		}
		// Defaults are set before the optional keys so a reload without them resets to layer 1 and
		// unflipped.
		RenderLayer = 1;
		if (data.ContainsKey("renderLayer")) {
			RenderLayer = System.Convert.ToInt32(data["renderLayer"]);
		}
	
		FlipHorizontal = false;
		if (data.ContainsKey("horizontalFlip")) {
			FlipHorizontal = System.Convert.ToBoolean(data["horizontalFlip"]);
		}

        // This runs whether or not "data" exists; a missing template turns the node into an empty
        // node, which IsEmpty then reports as empty.
        if (Type == NODE_TYPE_TIMEUP)
        {
            GameObject timeBoostTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(Details, false);
            if (timeBoostTemplate != null)
            {
                TimeBoost = timeBoostTemplate.GetComponent<TimeBoostComponent>();
            }
            else
            {
                Type = NODE_TYPE_EMPTY;
            }
        }
		if (data.ContainsKey("data")) {
			Data = data.GetSubtree("data");
			// Plain and PvP encounters share the same MapEncounter parsing.
			if (Type == NODE_TYPE_ENCOUNTER || Type == NODE_TYPE_PVP_EVENT_ENCOUNTER) {
				MapEncounter = new MapEncounter();
				MapEncounter.loadFromServerData( Data );
			}
			if (Type == NODE_TYPE_TREASURE) {
				TreasureChestLoot = new TreasureChestLoot();
				TreasureChestLoot.loadFromServerObject( Data );
				TreasureChestLoot.MapNode = this;

			}
			// Loot, bonuses and nextBG are read for any node type that carries them.
			if (Data.ContainsKey("loot")) {
				Loot = new MapLoot();
				Loot.loadFromServerObject( Data["loot"] as List<object> );
			}
			if (Data.ContainsKey("bonuses")) {
				HordeBonuses = Data["bonuses"] as List<object>;
			}
			if ( Data.ContainsKey("nextBG") ) {
				HordeNextBG = Data["nextBG"].ToString();
			}
            // The narrative lookup only runs when "data" is present; without it the node keeps the
            // narrative type with no Narrative component.
            if (Type == NODE_TYPE_NARRATIVE)
            {
                GameObject narrativeTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(Details, false);
                if (narrativeTemplate != null)
                {
                    Narrative = narrativeTemplate.GetComponent<NarrativeComponent>();
                }
                else
                {
                    Type = NODE_TYPE_EMPTY;
                }
            }
		}
	}

	/// <summary>
	/// A map-treasure node counts as empty only once TreasureChestLoot is set.
	/// </summary>
	public bool IsEmpty {
		get {
			return (
				Type == NODE_TYPE_EMPTY || 
				Type == NODE_TYPE_BEAT ||
				(
					Type == NODE_TYPE_MAP_TREASURE && 
					TreasureChestLoot != null
				)
			);
		}
	}
    
	/// Walks the previous node
	public MapNode PathPrevious {
		// Returns the first neighbor that is not PathForward, or null when there is none.
		get {
			for (int i = 0; i < Neighbors.Count; i++) {
				if (Neighbors[i] != PathForward) {
					return Neighbors[i];
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Returns -1 with no previous node, or when the previous node is on a lower row, or on the
	/// same row at the same or a lower X. Otherwise it returns 1. With this node at (3,5), a
	/// previous node at (2,5) gives -1 and one at (4,5) gives 1.
	/// </summary>
	public int getExtraOrientation() {
		MapNode previous = PathPrevious;
		if ( previous == null ) {
			return -1;
		}

		if (previous.YPosition < YPosition || (previous.YPosition == YPosition && previous.XPosition <= XPosition)) {
			return -1;
		} else {
			return 1;
		}
	}
}
