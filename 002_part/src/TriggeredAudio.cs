/*
 * Plays the attached AudioSource when a collider with a Camera on itself or a child enters, then
 * blocks replays for minDelayBetweenPlays seconds by counting notPlaying down in Update. Start
 * makes the collider a trigger so that entries are reported, and sphere colliders are drawn as
 * gizmos.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(Collider))]
public class TriggeredAudio : MonoBehaviour
{
    public float notPlaying=0;
    public int minDelayBetweenPlays = 60;
    public bool drawCollider = true;
    public Color colliderColor = new Color(0.1f,1f,0.1f,0.25f);

	void Start ()
    {
        if (!this.collider.isTrigger)
            this.collider.isTrigger = true;
	}

    void Update()
    {
        if (notPlaying > 0)
            notPlaying -= Time.deltaTime;
    }

	void OnTriggerEnter(Collider other)
	{
        if (notPlaying <= 0 && other.GetComponentInChildren<Camera>() != null)
        {
            notPlaying = minDelayBetweenPlays;
            this.audio.Play();
		}
	}

    void OnDrawGizmos()
    {
        if (drawCollider)
        {
            Gizmos.color = colliderColor;
            if (this.collider is SphereCollider)
            {
                SphereCollider sc=this.collider as SphereCollider;
                Gizmos.DrawSphere(this.transform.position + sc.center, sc.radius);
            }
        }
    }
}
