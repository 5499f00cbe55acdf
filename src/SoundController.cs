using UnityEngine;

public class SoundController : MonoBehaviour
{
	public static SoundController Instance = null;

	private AudioSource _audioSource = null;

	private void Awake()
	{
		Instance = this;
		_audioSource = GetComponent<AudioSource>();
	}

	/// <summary>
	/// A one-shot at that volume and pitch; with oneShot false the clip becomes the source's own.
	/// </summary>
	public void PlayAudioClip(AudioClip clip, float volume = 1f, float pitch = 1f, bool oneShot = true)
	{
		_audioSource.pitch = pitch;
		if (oneShot)
		{
			_audioSource.PlayOneShot(clip, volume);
		}
		else
		{
			_audioSource.clip = clip;
			_audioSource.volume = volume;
			_audioSource.Play();
		}
	}
}
