using UnityEngine;
using System.Collections;

public class TextDestroyer : MonoBehaviour {

    /// <summary>
    /// At 2 units per second for 0.4 seconds, the text rises 0.8 units before it is destroyed.
    /// </summary>
    float speed = 2f;
    float destroyTime = 0.4f;

    // Use this for initialization
    void Start ()
    {
        StartCoroutine(DestroyText());
	}
	
    IEnumerator DestroyText()
    {
        yield return new WaitForSeconds(destroyTime);
        Destroy(gameObject);
    }
	// Update is called once per frame
	void Update ()
    {
        float moveY = Time.deltaTime * speed;

        transform.Translate(0f, moveY, 0f);
	}
}
