/*
 * When a shooting star or meteor enters the trigger, destroys it and shows a ParticleController
 * burst at this object's collider, picked by this object's own tag.
 */
using UnityEngine;

public class StarDestroyer : MonoBehaviour
{

	public void OnTriggerEnter (Collider other)
	{
		if (other.gameObject.tag.Equals ("ShootingStar") || other.gameObject.tag.Equals ("Meteor")) {
			GameObject mainScript = GameObject.Find ("MainScript");
			ParticleController particle = mainScript.GetComponent<ParticleController> ();
			Destroy (other.gameObject);

			if (gameObject.tag.Equals ("Meteor")) {
				particle.ShowMeteorBurst (GetComponent<Collider> ());
			} else if (gameObject.tag.Equals ("ShootingStar")) {
				particle.ShowShootingStarBurst (GetComponent<Collider> ());
			}
		}
	}
}
