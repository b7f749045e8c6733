/*
 * Keeps background music playing across scene loads from one persistent AudioSource. A countdown
 * in unscaled time picks a random clip when it runs out. A scene with an entry in fixedSceneMusic
 * gets that entry's clip instead, and a null clip there means silence. When music is turned off in
 * Settings, the check repeats every five seconds. F11 skips to another clip.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(AudioSource))]
public class AmbientMusic : MonoBehaviour
{
    public AudioClip[] audioClips;
    public FixedSceneMusic[] fixedSceneMusic;

    [System.Serializable]
    public class FixedSceneMusic
    {
        public string sceneName;
        public AudioClip clip;
    }

    private AudioSource source;

    private float timer = 0.0f;

    private void Awake()
    {
        // The object survives scene changes, which is why OnLevelWasLoaded below must swap in
        // fixed scene music itself.
        DontDestroyOnLoad(gameObject);
        source = gameObject.GetComponent<AudioSource>();
    }

    private void Update ()
    {
        if (timer > 0.0f)
        {
            // Unscaled time keeps the countdown running when Time.timeScale is 0, such as while
            // the game is paused.
            timer -= Time.unscaledDeltaTime;
        }
        else
        {
            nextAudioClip();
        }

        if (!Settings.music && source.isPlaying)
        {
            source.Stop();
            // Stopping and setting five seconds makes nextAudioClip run again shortly to see
            // whether music has been enabled.
            timer = 5f;
        }

        if (Input.GetKeyDown(KeyCode.F11))
        {
            nextAudioClip();
        }

        // Volume is reapplied every frame, so a change in Settings is heard at once.
        source.volume = Settings.musicVolume;
    }

    private void nextAudioClip ()
    {
        // No clip is chosen in the loading scene, and the timer stays expired, so a clip is tried
        // again every frame until another scene is active.
        if (SceneManager.GetActiveScene().name == "LoadingScene")
        {
            return;
        }

        if(!Settings.music)
        {
            timer = 5f;
            return;
        }

        try
        {
            // System.Random.Next excludes its upper bound, so any index from 0 to Length-1 can be
            // picked; an empty or null array throws here and the catch retries after 30 seconds.
            AudioClip nextClip = audioClips[new System.Random().Next(0, audioClips.Length)];

            //check for fixed music, we are in a special scene
            if(fixedSceneMusic.FirstOrDefault(n => n.sceneName == SceneManager.GetActiveScene().name) != null)
            {
                // A matching fixed entry replaces the random pick, so special scenes always play
                // the same clip.
                nextClip = fixedSceneMusic.FirstOrDefault(n => n.sceneName == SceneManager.GetActiveScene().name).clip;

                //no music, make silence!
                if (nextClip == null)
                {
                    timer = 5f;
                    source.Stop();
                    return;
                }
            }

            source.clip = nextClip;
            // Setting the timer to the clip's length makes Update choose the next clip as soon as
            // this one ends.
            timer = nextClip.length;
            source.Play();
        }
        catch
        {
            Debug.LogWarning("Ambient Music Error occured, try again to set clip in 30 seconds");
            timer = 30f;
        }
    }

    /// <summary>
    /// After a scene load, the music changes only if the new scene has a fixed entry whose clip is
    /// not already playing; other scenes keep the current clip until it ends.
    /// </summary>
    private void OnLevelWasLoaded()
    {
        if(fixedSceneMusic.FirstOrDefault(n => n.sceneName == SceneManager.GetActiveScene().name) != null)
        {
            if(source.clip != fixedSceneMusic.FirstOrDefault(n => n.sceneName == SceneManager.GetActiveScene().name).clip)
            {
                nextAudioClip();
            }
        }
    }
}
