/*
 * Copies each dictionary value, as a string, onto the end of Quadrants, and getValueAtIndex reads
 * them back by list position.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MapQuadrants {
	public List<string> Quadrants = new List<string>();

	public void Initialize(Dictionary<string, object> data) {
		foreach ( KeyValuePair<string, object> kv in data ) {
			Quadrants.Add( System.Convert.ToString(kv.Value) );
		}
	}

	public string getValueAtIndex(int i) {
		return Quadrants[i]; 
	}
}
