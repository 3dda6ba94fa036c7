/*
 * Drives the title screen. Buttons call these public methods to play the start timeline, show or
 * hide the controls panel, quit, or toggle sound. Awake creates a private effects source, and
 * every sound goes through PlaySound, which checks the saved AUDIO_ENABLED preference first.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Playables;

public class MainMenu : MonoBehaviour
{
    public AudioClip ButtonHoverSound;
    private AudioSource _audioSource;
    public PlayableAsset GameStartClip;
    PlayableDirector _playableDirector;

    public GameObject ControlsPanel;

    public AudioClip AudioToggleClip;
    
    private void PlaySound(AudioClip clip)
    {
        // GetInt returns 0 for a missing key, so sounds stay off until SetSound(true) has stored
        // 1.
        if (PlayerPrefs.GetInt("AUDIO_ENABLED") == 0)
        {
            return;
        }
        
        _audioSource.PlayOneShot(clip);
    }

    private void Awake()
    {
        _playableDirector = FindObjectOfType<PlayableDirector>();
        GameObject soundEffectsObject = new GameObject("SFX Source");
        _audioSource = soundEffectsObject.AddComponent<AudioSource>();
        _audioSource.transform.parent = transform;
        _audioSource.loop = false;
    }

    public void PlayButtonHoverSound()
    {
        PlaySound(ButtonHoverSound);
    }

    public void StartGame()
    {
        _playableDirector.playableAsset = GameStartClip;
        _playableDirector.Play();
    }

    public void OpenControlsPanel()
    {
        ControlsPanel.SetActive(true);
        PlayButtonHoverSound();
    }

    public void CloseControlsPanel()
    {
        ControlsPanel.SetActive(false);
        PlayButtonHoverSound();
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void SetSound(bool soundOn)
    {
        PlayerPrefs.SetInt("AUDIO_ENABLED", soundOn ? 1 : 0);
        // The preference is written before the clip plays, so turning sound on plays the toggle
        // clip and turning it off is silent.
        PlaySound(AudioToggleClip);
    }
}
