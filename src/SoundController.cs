using UnityEngine;
using System.Collections;

/// <summary>
/// Plays the sound effects and the music. It sits on the "Sounds" object, which holds the clips
/// (SEClipList indexed by SEClips, BGMClipList by BGMClips); everyone else uses the static members.
/// The two settings of the System panel are kept here and go into the save (Serialize /
/// the "Deserialize" message that LoadHandlerJS sends to "Sounds").
/// </summary>
public class SoundController : MonoBehaviour
{
	public static SoundController sInstance;

	// The player's settings, shown and switched by the System panel.
	public static bool sIsBGMEnabled = true;
	public static bool sIsSEEnabled = true;

	// A short mute of PlaySE while a script places things or a message is up. PlaySEForce ignores
	// it.
	public static bool sIsSEClipEnabled = true;

	// Off while the train view is open: the effect clips are silent, the trains' own sounds are not.
	private static bool sIsSEClipsOn = true;

	public AudioClip[] SEClipList = new AudioClip[14];
	public AudioClip[] BGMClipList = new AudioClip[3];

	// One source per effect, so different effects can overlap.
	private AudioSource[] _seSources;
	private AudioSource _bgmSource;

	void Awake()
	{
		sInstance = this;

		_seSources = new AudioSource[System.Enum.GetValues(typeof(SEClips)).Length];
		for (int i = 0; i < _seSources.Length; i++)
		{
			_seSources[i] = gameObject.AddComponent<AudioSource>();
			_seSources[i].playOnAwake = false;
			_seSources[i].loop = false;
			_seSources[i].mute = !sIsSEClipsOn;
		}

		_bgmSource = gameObject.AddComponent<AudioSource>();
		_bgmSource.playOnAwake = false;
		_bgmSource.loop = true;
	}

	void Start()
	{
		if (sIsBGMEnabled)
		{
			PlayBGM(BGMClips.MAIN);
		}
	}

	void OnDestroy()
	{
		if (sInstance == this)
		{
			sInstance = null;
		}
	}

	public static void PlaySE(SEClips se)
	{
		if (!sIsSEClipEnabled)
			return;
		PlaySEForce(se);
	}

	public static void PlaySEForce(SEClips se)
	{
		if (!sIsSEEnabled || sInstance == null)
			return;

		int index = (int)se;
		if (index < 0 || index >= sInstance._seSources.Length)
			return;

		AudioSource source = sInstance._seSources[index];
		source.clip = (index < sInstance.SEClipList.Length) ? sInstance.SEClipList[index] : null;
		source.Play();
	}

	public static void StopSE()
	{
		if (sInstance == null)
			return;
		foreach (AudioSource source in sInstance._seSources)
		{
			source.Stop();
		}
	}

	public static void SetOnlySEClipsOnOff(bool on)
	{
		sIsSEClipsOn = on;
		if (sInstance == null)
			return;
		foreach (AudioSource source in sInstance._seSources)
		{
			source.mute = !on;
		}
	}

	public static void PlayBGM(BGMClips bgm)
	{
		if (!sIsBGMEnabled || sInstance == null)
			return;

		int index = (int)bgm;
		AudioClip clip = (index >= 0 && index < sInstance.BGMClipList.Length) ? sInstance.BGMClipList[index] : null;

		AudioSource source = sInstance._bgmSource;
		// The same tune already playing goes on rather than starting over.
		if (clip != null && source.clip == clip && source.isPlaying)
			return;

		source.Stop();
		source.clip = clip;
		source.loop = true;
		source.Play();
	}

	public static void StopBGM()
	{
		if (sInstance == null)
			return;
		sInstance._bgmSource.Stop();
	}

	/// <summary>
	/// The settings to keep in the save ("_SoundHashtable").
	/// </summary>
	public static Hashtable Serialize()
	{
		Hashtable data = new Hashtable();
		data["BGM"] = sIsBGMEnabled;
		data["SE"] = sIsSEEnabled;
		return data;
	}

	/// <summary>
	/// The message LoadHandlerJS sends with the saved settings.
	/// </summary>
	public void Deserialize(Hashtable data)
	{
		if (data == null)
			return;

		if (data.ContainsKey("BGM"))
			sIsBGMEnabled = System.Convert.ToBoolean(data["BGM"]);
		if (data.ContainsKey("SE"))
			sIsSEEnabled = System.Convert.ToBoolean(data["SE"]);

		if (!sIsBGMEnabled)
			StopBGM();
		if (!sIsSEEnabled)
			StopSE();
	}
}
