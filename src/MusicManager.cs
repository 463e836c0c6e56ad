/*
 * Keeps one music player alive across scene loads and picks each scene's looping clip from an
 * array indexed by build index. Awake keeps the first instance and destroys any later copy. Start
 * plays clip 0 and subscribes to scene loads, and ToggleMusic starts or stops playback.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/**
 * Singleton used to persist playing music continuously across different scenes
 */
public class MusicManager : MonoBehaviour
{
    // different music file for different levels
    public AudioClip[] levelMusicChangeArray;

    private AudioSource audioSource;

    private bool isMusicOn;

    /// <summary>
    /// The field is static, so all instances share it. It stays true after the first instance
    /// survives, which is how each later copy knows to destroy itself in Awake.
    /// </summary>
    static bool spawned = false;

    void Awake()
    {
        if (!spawned)
        {
            spawned = true;
            DontDestroyOnLoad(gameObject);
            isMusicOn = PlayerPrefsManager.GetMusicSetting();
        }
        else
        {
            DestroyImmediate(gameObject);
        }
    }


    // Start is called before the first frame update
    void Start()
    {
        SceneManager.sceneLoaded += OnLoadCallback;
        
        audioSource = GetComponent<AudioSource>();

        AudioClip thisLevelMusic = levelMusicChangeArray[0];

        if (thisLevelMusic && isMusicOn)
        {
            Debug.Log("Playing clip: " + thisLevelMusic);
            audioSource.clip = thisLevelMusic;
            audioSource.loop = true;
            audioSource.Play();
        }
    }
    private void OnLoadCallback(Scene scene, LoadSceneMode sceneMode)
    {
        // The array needs an entry for every build index that can load. If the scene's clip is the
        // one already set, it keeps playing without a restart.
        AudioClip thisLevelMusic = levelMusicChangeArray[scene.buildIndex];

        if (audioSource.clip != thisLevelMusic)
        { 
            Debug.Log("Playing clip: " + thisLevelMusic);
            if (thisLevelMusic && isMusicOn)
            {
                audioSource.clip = thisLevelMusic;
                audioSource.loop = true;
                audioSource.Play();
            }
        }
    }

    public void ToggleMusic()
    {
        isMusicOn = !isMusicOn;

        if (isMusicOn)
        {
            // Turning music back on restarts the active scene's clip from the beginning.
            audioSource.clip = levelMusicChangeArray[SceneManager.GetActiveScene().buildIndex];
            audioSource.loop = true;
            audioSource.Play();
        }
        else
        {
            audioSource.Stop();
        }
    }
}
