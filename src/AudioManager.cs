/*
 * Plays music and sound effects through one persistent manager whose methods are static. The first
 * instance keeps two AudioSource components: the first loops music and the second plays 2D
 * one-shots. Positioned sounds use pooled objects from the Audio pool. Every play call checks the
 * music or sound setting at the moment it is called and does nothing before the manager exists.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class AudioClips
{
	public AudioClip gameBGM;
	public AudioClip clickSound;
}

public class AudioManager : MonoBehaviour
{
	private static AudioManager instance;
	public AudioClips audioClips = new AudioClips();
	public GameObject oneShotPrefab;
	static AudioSource musicSource;
	static AudioSource soundSource;

	void Awake()
	{
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(gameObject);

			var sources = GetComponents<AudioSource>();
			if (sources == null) {
				Debug.LogWarning("Audio Manager has no Audio Source component attached!");
			}
			else if (sources.Length < 2) {
				Debug.LogWarning("Audio Manager needs two Audio Sources for music and sound!");
			}

			// Needs at least two AudioSource components on this object; the first becomes the
			// music source and the second the sound-effect source.
			musicSource = sources[0];
			musicSource.loop = true;

			soundSource = sources[1];
		}
		else {
			Destroy(gameObject);
		}
	}

	void Start()
	{

	}

	#region Public Static

	static public void PlayBGM()
	{
		if (instance) PlayMusic(instance.audioClips.gameBGM);
	}

	static public void PlayClickSound()
	{
		if (instance) Play2DSound(instance.audioClips.clickSound);
	}

	static public void PlayMusic(AudioClip clip)
	{
		if (clip == null) return;

		//Check Music Setting
		if (!SettingsManager.isMusicOn) return;

		if (!instance) return;

		//Check Playing Music
		if (clip.Equals(musicSource.clip) && musicSource.isPlaying) return;

		// Asking for the clip that is already playing leaves it running instead of restarting it.
		musicSource.clip = clip;
		musicSource.Play();
	}

	static public void PlaySound(AudioClip clip, Vector3 position)
	{
		if (clip == null) return;

		//Check Sound Setting
		if (!SettingsManager.isSoundsOn) return;

		if (!instance) return;

		//Allocate OneShotSound Object.
		GameObject soundObj = PoolManager.Pools["Audio"].Spawn(instance.oneShotPrefab, position, Quaternion.identity);
		AudioSource source = soundObj.GetComponent<AudioSource>();

		source.clip = clip;
		source.pitch = 1f;
		source.Play();
		// The pooled object goes back to the pool after the clip's length in seconds.
		PoolManager.Pools["Audio"].Despawn(soundObj, clip.length);
	}

	static public void PlaySound(AudioClip clip, Vector3 position, float pitch)
	{
		if (clip == null) return;

		//Check Sound Setting
		if (!SettingsManager.isSoundsOn) return;

		if (!instance) return;

		//Allocate OneShotSound Object.
		GameObject soundObj = PoolManager.Pools["Audio"].Spawn(instance.oneShotPrefab, position, Quaternion.identity);
		AudioSource source = soundObj.GetComponent<AudioSource>();

		source.clip = clip;
		source.pitch = pitch;
		source.Play();
		PoolManager.Pools["Audio"].Despawn(soundObj, clip.length);
	}

	static public void Play2DSound(AudioClip clip)
	{
		if (clip == null) return;

		//Check Sound Setting
		if (!SettingsManager.isSoundsOn) return;

		if (!instance) return;

		soundSource.PlayOneShot(clip);
	}

	static public void Pause()
	{
		if (musicSource) musicSource.Pause();
	}

	static public void Continue()
	{
		//Check Music Setting
		if (!SettingsManager.isMusicOn) return;

		// Unlike Pause, resuming checks the music setting, so the music stays silent if it was
		// turned off in the meantime.
		if (musicSource) musicSource.Play();
	}

	/// <summary>
	/// The caller must start this as a coroutine. Stop can cancel it only when it runs on the
	/// manager object, because StopAllCoroutines is called on the instance.
	/// </summary>
	static public IEnumerator PauseForSeconds(float seconds)
	{
		if (musicSource) {
			musicSource.Pause();
			yield return new WaitForSeconds(seconds);
			musicSource.Play();
		}
	}

	static public void Stop()
	{
		if (!instance) return;

		if (musicSource) {
			instance.StopAllCoroutines();
			musicSource.Stop();
		}
	}

	#endregion

}
