/*
 * Central sound player, reached through the static Instance set in Awake. Awake builds two looping
 * music sources and one non-looping effects source as child objects. PlayMusic alternates between
 * the two music sources and crossfades them. The Play...Audio methods pick a random clip from an
 * inspector array and send it through the shared effects source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class AudioManager : MonoBehaviour
{
    public float Volume = 1f;
    public bool LoopAudio = true;

    public AudioClip InitialAudioClip;
    public AudioClip[] Row1;
    public AudioClip[] Row2;
    public AudioClip[] Row3;
    public AudioClip[] Row4;

    public AudioClip[] SoftDrop;
    public AudioClip[] HardDrop;
    
    // Movements

    public AudioClip[] Rotate;
    public AudioClip[] Blink;
    public AudioClip[] Swap;
    public AudioClip[] Spawn;
    public AudioClip[] Move;
    public AudioClip[] ScoreTick;

    /// <summary>
    /// Assigned in Awake, so an AudioManager that wakes later replaces an earlier one.
    /// </summary>
    public static AudioManager Instance;
    
    private AudioSource[] _musicSources;
    public AudioClip CurrentlyPlayingBgmAudioClip => _musicSources[_activeMusicSourceIndex].clip;
    private AudioSource _soundEffectsSource;
    /// <summary>
    /// Holds 0 or 1, the music source currently being faded in; PlayMusic flips it with 1 - index.
    /// </summary>
    private int _activeMusicSourceIndex;

    private void Awake()
    {
        Instance = this;
        _musicSources = new AudioSource[2];

        for (int i = 0; i < _musicSources.Length; i++)
        {
            GameObject newMusicSource = new GameObject("Music Source " + (i + 1));
            _musicSources[i] = newMusicSource.AddComponent<AudioSource>();
            _musicSources[i].volume = Volume;
            _musicSources[i].loop = LoopAudio;
            newMusicSource.transform.parent = transform;
        }

        GameObject soundEffectsObject = new GameObject("SFX Source");
        _soundEffectsSource = soundEffectsObject.AddComponent<AudioSource>();
        _soundEffectsSource.transform.parent = transform;
        _soundEffectsSource.loop = false;
    }

    private void Start()
    {
        if (InitialAudioClip)
        {
            PlayMusic(InitialAudioClip);
        }
    }

    public void PlayMusic(AudioClip clip, float fadeDuration = 2f)
    {
        // Flips 0 to 1 or 1 to 0, so the new clip starts on the idle source while the old one
        // keeps playing until Crossfade silences it.
        _activeMusicSourceIndex = 1 - _activeMusicSourceIndex;
        _musicSources[_activeMusicSourceIndex].clip = clip;
        _musicSources[_activeMusicSourceIndex].Play();

        StartCoroutine(Crossfade(fadeDuration));
    }

    public void PlaySoundEffect(AudioClip clip, float volume = 1f)
    {
        // PlayOneShot lets overlapping effects share one source without cutting each other off.
        if(_soundEffectsSource) _soundEffectsSource.PlayOneShot(clip, volume);
    }

    public void StopMusic(float fadeDuration = 2f)
    {
        StartCoroutine(FadeOut(fadeDuration));
    }

    public void PlayMoveAudio()
    {
        PlayRandomFrom(Move);
    }

    public void PlayRowCompleteAudio(int rows)
    {
        // Counts outside 1 to 4 match no case and play nothing.
        switch (rows)
        {
            case 1:
                PlayRandomFrom(Row1);
                break;
            case 2:
                PlayRandomFrom(Row2);
                break;
            case 3:
                PlayRandomFrom(Row3);
                break;
            case 4:
                PlayRandomFrom(Row4);
                break;
        }
    }

    private void PlayRandomFrom(AudioClip[] clips, float volume = 1f)
    {
        // Unity's integer Range excludes its maximum, so any index from 0 to Length - 1 can be
        // picked; the array must hold at least one clip.
        PlaySoundEffect(clips[UnityEngine.Random.Range(0, clips.Length)], volume);
    }

    public void PlaySoftDropAudio()
    {
        PlayRandomFrom(SoftDrop);
    }

    public void PlayHardDropAudio()
    {
        PlayRandomFrom(HardDrop);
    }

    public void PlayRotateAudio()
    {
        PlayRandomFrom(Rotate);
    }

    public void PlayBlinkAudio()
    {
        PlayRandomFrom(Blink, 0.3f);
    }
    
    public void PlaySwapAudio()
    {
        PlayRandomFrom(Swap);
    }

    public void PlaySpawnAudio()
    {
        PlayRandomFrom(Spawn);
    }

    public void PlayScoreTickAudio()
    {
        PlayRandomFrom(ScoreTick, .1f);
    }

    private IEnumerator Crossfade(float duration)
    {
        float percent = 0;

        while (percent < 1)
        {
            // Each frame percent rises by deltaTime / duration; with duration 2 at 60 frames per
            // second it gains about 0.0083 per frame and reaches 1 after about 120 frames.
            percent += Time.deltaTime * 1 / duration;
            _musicSources[_activeMusicSourceIndex].volume = Mathf.Lerp(0, Volume, percent);
            // The other source is the one that was active before PlayMusic flipped the index, so
            // the old track fades out as the new one fades in.
            _musicSources[1 - _activeMusicSourceIndex].volume = Mathf.Lerp(Volume, 0, percent);

            yield return null;
        }
    }

    private IEnumerator FadeOut(float duration)
    {
        float percent = 0;

        while (percent < 1)
        {
            percent += Time.deltaTime * 1 / duration;
            _musicSources[_activeMusicSourceIndex].volume = Mathf.Lerp(Volume, 0, percent);

            // The clip is removed once volume falls under 0.02, which with Volume 1 happens when
            // percent passes 0.98.
            if (_musicSources[_activeMusicSourceIndex].volume < 0.02f)
            {
                _musicSources[_activeMusicSourceIndex].clip = null;
            }

            yield return null;
        }
    }
}
