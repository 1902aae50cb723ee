/*
 * Plays one AudioSource, chosen at random, from the ones on this object.
 */
using UnityEngine;

public class PlayRandomSound : MonoBehaviour {
    AudioSource[] sounds;

	// Use this for initialization
	void Start () {
        sounds = GetComponents<AudioSource>();
	}
	
	public void PlayRandom () {
        sounds[Random.Range(0, sounds.Length)].Play();
    }
}
