// A stand-in for the Unity engine, not Unity: camera, sound, timeline, UI button and text. Nothing is
// drawn or heard here: the console start draws the scene, and each sound is a line on standard error.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Component
    {
        public static Camera main => Object.FindObjectOfType<Camera>();
    }

    // A named blank placeholder: there are no sound files.
    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;

        public void Play() => Console.Error.WriteLine($"sound: {clip?.name} volume {volume}");
        public void PlayOneShot(AudioClip clip, float volumeScale = 1) => Console.Error.WriteLine($"sound: {clip.name} volume {volume * volumeScale}");
    }
}

namespace UnityEngine.Playables
{
    // A timeline: its length, and what its activation track switches on when it ends.
    public class PlayableAsset : Object
    {
        public float duration;
        public GameObject[] activates = new GameObject[0];
    }

    public class PlayableDirector : MonoBehaviour
    {
        public PlayableAsset playableAsset;
        float _end = float.PositiveInfinity;

        public void Play() => _end = Time.time + playableAsset.duration;

        private void Update()
        {
            if (Time.time < _end) return;
            _end = float.PositiveInfinity;
            foreach (GameObject o in playableAsset.activates) o.SetActive(true);
        }
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> _calls = new List<Action>();

        public void AddListener(Action call) => _calls.Add(call);
        public void Invoke() => _calls.ForEach(c => c());
    }
}

namespace UnityEngine.UI
{
    public class Button : Component
    {
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text;
    }
}
