/*
 * Destroys any object tagged "ShootingStar" or "Meteor" that enters this object's trigger
 * collider.
 */
using UnityEngine;

public class ObjectDestroyer : MonoBehaviour
{

    public void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag.Equals("ShootingStar") || other.gameObject.tag.Equals("Meteor")) {

            Destroy (other.gameObject);
        }

    }
}
