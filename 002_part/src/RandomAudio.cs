/*
 * Plays a sound on its AudioSource at random intervals between minRandom and maxRandom seconds,
 * starting from Awake.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(AudioSource))]
public class RandomAudio : MonoBehaviour {

    public float minRandom = 10;
    public float maxRandom = 20;

    public AudioClip[] choice = new AudioClip[]{};

    public float nextDelay = -1;

	void Awake()
    {
        StartCoroutine(playAudio());
    }

    IEnumerator playAudio()
    {
        while(true)
        {
            nextDelay = UnityEngine.Random.Range(minRandom, maxRandom);
            yield return new WaitForSeconds(nextDelay);

            // With no clips the source's own clip is played; the integer Range excludes
            // choice.Length, so the index stays valid.
            if (choice.Length > 0)
                audio.clip = choice[UnityEngine.Random.Range(0, choice.Length)];
            
            audio.Play();
        }
    }
}
