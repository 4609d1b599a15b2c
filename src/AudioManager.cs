using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sound effects on a pool of AudioSources and one looping background source.
/// Effect and background volumes (0..1) start from the PlayerPrefs "EffectVolume" and
/// "BackgroundVolume" that the settings menu writes.
/// </summary>
public class AudioManager : Singleton<AudioManager>
{
	public AudioClip menuTap;
	public AudioClip cashSound;
	public AudioClip gemSpend;
	public AudioClip gem;
	public AudioClip achievement;
	public AudioClip ability;
	public AudioClip[] tapSounds;
	public AudioClip electionCounter;
	public AudioClip electionVictory;
	public AudioClip opponent;
	public AudioClip dogBark;
	public AudioClip parakeetChirp;
	public AudioClip ferretSqueak;
	public AudioClip fishBloop;
	public AudioClip guineaPig;
	public AudioClip crowdCheer1;
	public AudioClip crowdCheer2;
	public AudioClip crowdCheer3;
	public AudioClip spinStarted;
	public AudioClip spinLoop;
	public AudioClip spinFinished;
	public AudioClip prestige;
	public AudioClip endorsementUpgrade;
	public AudioClip endorsementUnlock;

	private List<AudioSource> effectSources = new List<AudioSource>();
	private AudioSource backgroundSource;
	private float effectVolume = 1f;
	private float backgroundVolume = 1f;

	public float EffectVolume
	{
		get { return effectVolume; }
		set { effectVolume = value; }
	}

	public float BackgroundVolume
	{
		get { return backgroundVolume; }
		set
		{
			backgroundVolume = value;
			backgroundSource.volume = value;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		backgroundSource = gameObject.AddComponent<AudioSource>();
		backgroundSource.loop = true;

		effectVolume = PlayerPrefs.GetFloat("EffectVolume", 1f);
		BackgroundVolume = PlayerPrefs.GetFloat("BackgroundVolume", 1f);

		// Clips the scene did not assign are loaded from Resources/Sounds by field name.
		menuTap = Clip(menuTap, "menuTap");
		cashSound = Clip(cashSound, "cashSound");
		gemSpend = Clip(gemSpend, "gemSpend");
		gem = Clip(gem, "gem");
		achievement = Clip(achievement, "achievement");
		ability = Clip(ability, "ability");
		if (tapSounds == null || tapSounds.Length == 0)
		{
			tapSounds = new AudioClip[] { Clip(null, "tap") };
		}
		electionCounter = Clip(electionCounter, "electionCounter");
		electionVictory = Clip(electionVictory, "electionVictory");
		opponent = Clip(opponent, "opponent");
		dogBark = Clip(dogBark, "dogBark");
		parakeetChirp = Clip(parakeetChirp, "parakeetChirp");
		ferretSqueak = Clip(ferretSqueak, "ferretSqueak");
		fishBloop = Clip(fishBloop, "fishBloop");
		guineaPig = Clip(guineaPig, "guineaPig");
		crowdCheer1 = Clip(crowdCheer1, "crowdCheer1");
		crowdCheer2 = Clip(crowdCheer2, "crowdCheer2");
		crowdCheer3 = Clip(crowdCheer3, "crowdCheer3");
		spinStarted = Clip(spinStarted, "spinStarted");
		spinLoop = Clip(spinLoop, "spinLoop");
		spinFinished = Clip(spinFinished, "spinFinished");
		prestige = Clip(prestige, "prestige");
		endorsementUpgrade = Clip(endorsementUpgrade, "endorsementUpgrade");
		endorsementUnlock = Clip(endorsementUnlock, "endorsementUnlock");
	}

	private AudioClip Clip(AudioClip clip, string name)
	{
		return clip != null ? clip : Resources.Load<AudioClip>("Sounds/" + name);
	}

	/// <summary>
	/// Plays clip on a free source at the effect volume and returns that source. priority is
	/// AudioSource.priority (0 most important, 255 least); randomizePitch varies the pitch a little
	/// around pitch, for sounds that repeat quickly.
	/// </summary>
	public AudioSource PlaySound(AudioClip clip, int priority = AudioPriority.General, bool loop = false, bool randomizePitch = false, float pitch = 1f)
	{
		AudioSource source = null;
		for (int i = 0; i < effectSources.Count; i++)
		{
			if (!effectSources[i].isPlaying)
			{
				source = effectSources[i];
				break;
			}
		}
		if (source == null)
		{
			source = gameObject.AddComponent<AudioSource>();
			effectSources.Add(source);
		}

		source.clip = clip;
		source.priority = priority;
		source.loop = loop;
		source.pitch = randomizePitch ? pitch * Random.Range(0.9f, 1.1f) : pitch;
		source.volume = effectVolume;
		source.Play();
		return source;
	}

	/// <summary>
	/// Plays one of the clips, picked at random.
	/// </summary>
	public AudioSource PlaySound(AudioClip[] clips, int priority = AudioPriority.General, bool loop = false, bool randomizePitch = false, float pitch = 1f)
	{
		return PlaySound(clips[Random.Range(0, clips.Length)], priority, loop, randomizePitch, pitch);
	}

	/// <summary>
	/// Replaces the looping background music with clip.
	/// </summary>
	public void PlayBackgroundClip(AudioClip clip)
	{
		backgroundSource.Stop();
		backgroundSource.clip = clip;
		backgroundSource.volume = backgroundVolume;
		backgroundSource.Play();
	}
}
