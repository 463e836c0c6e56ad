using UnityEngine;
using UnityEngine.UI;

public class UnoSound : MonoBehaviour
{
    AudioSource audioSource;
    bool isSFXSettingsEnabled;
    bool shouldPlaySFX;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        // The SFX setting is read once here, so later changes don't take effect until Start runs
        // again.
        isSFXSettingsEnabled = PlayerPrefsManager.GetSFXSetting();
    }

    void Update()
    {
        if (isSFXSettingsEnabled && shouldPlaySFX)
        {
            // The flag is cleared before playing, so each request plays the clip once, on the next
            // frame.
            shouldPlaySFX = false;
            audioSource.Play();
        }
    }

    public void PlayUnoSound()
    {
        // Several calls before the next Update result in one playback.
        shouldPlaySFX = true;
    }
}
