/*
 * Shows or hides a harvest button's ember particle effect on request.
 */
using UnityEngine;

public class HarvestButton : MonoBehaviour {

		public GameObject EmberParticles;
		
		public void SetEmberPFXVisibility(bool visible) {
			EmberParticles.SetActive(visible);
		}

}
