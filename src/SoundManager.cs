/*
 * Plays one of four effect clips through a single shared AudioSource, each at its own volume, and
 * only when the saved sound setting was on at Start. Because every call swaps the clip on the same
 * source, a new sound cuts off the one still playing.
 */
using UnityEngine;
using BayatGames.SaveGameFree;

public class SoundManager : MonoBehaviour
{

	public AudioClip starBurstClip;
	public AudioClip shootingStarBurstClip;
	public AudioClip explosionClip;
	public AudioClip pulsarExplosionClip;
    bool isSoundOn;

	public AudioSource MusicSource;


	void Start ()
	{
        // The setting is read only here, so changing it later has no effect until this component
        // starts again.
        isSoundOn = SaveGame.Load<bool>("sound");

    }

	void Update()
	{
		// test
		if (Input.GetKeyDown(KeyCode.Space)) {
			PlaySound();
		}
	}

	public void PlayStarBurstSound()
	{
		MusicSource.clip = starBurstClip;
		MusicSource.volume = 0.2F;
        PlaySound();
	}


	public void PlayShootingStarBurstSound()
	{
		MusicSource.clip = shootingStarBurstClip;
		MusicSource.volume = 1;
        PlaySound();

    }

	public void PlayExplosionSound()
	{
		MusicSource.clip = explosionClip;
		MusicSource.volume = 1;
        PlaySound();

    }

	public void PlayPlayerExplosionSound()
	{
		MusicSource.clip = pulsarExplosionClip;
		MusicSource.volume = 1;
        PlaySound();

    }

    private void PlaySound()
    {
        if(isSoundOn)
            MusicSource.Play();
    }

}
