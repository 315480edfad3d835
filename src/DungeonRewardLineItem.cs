/*
 * Holds references to the background, icon and description objects of one reward line.
 */
using UnityEngine;

public class DungeonRewardLineItem : MonoBehaviour {

	public GameObject Background;
	public GameObject Icon;
	public GameObject Description;
}
