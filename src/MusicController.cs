/*
 * Plays one looping music track at a time: each frame Update eases the volume toward musicVolume,
 * or toward zero while a new clip waits, and swaps that clip in once the volume reaches zero.
 */
using UnityEngine;

public class MusicController : MonoBehaviour
{
	public static MusicController Instance = null;

	[HideInInspector]
	public float musicVolume = 1f;
	private AudioSource _audioSource = null;
	private AudioClip _nextClip = null;
	private float _fadeSpeed = 1f;

	private void Awake()
	{
		Instance = this;
		_audioSource = GetComponent<AudioSource>();
	}

	public void FadeAudioClipIn(AudioClip clip, float duration)
	{
		_nextClip = null;
		// With musicVolume 1 and duration 2 the volume rises 0.5 a second, so full volume comes
		// after two seconds.
		_fadeSpeed = musicVolume / duration;
		_audioSource.clip = clip;
		_audioSource.loop = true;
		_audioSource.volume = 0f;
		_audioSource.Play();
	}

	// The playing clip fades out in the first half, the new one in over the second.
	public void CrossFadeAudioClip(AudioClip clip, float duration)
	{
		_fadeSpeed = 2f * musicVolume / duration;
		// Passing the clip that is already playing queues nothing, so that clip rises back to
		// musicVolume without restarting.
		_nextClip = clip == _audioSource.clip ? null : clip;
	}

	private void Update()
	{
		_audioSource.volume = Mathf.MoveTowards(_audioSource.volume,
			_nextClip != null ? 0f : musicVolume, _fadeSpeed * Time.deltaTime);
		if (_nextClip != null && _audioSource.volume == 0f)
		{
			_audioSource.clip = _nextClip;
			_nextClip = null;
			_audioSource.Play();
		}
	}
}
