/*
 * Plays this object's AudioSource once, on Start when playOnStart is set or whenever PlayEffect is
 * called, and stays silent while the sound-effects setting in PlayerPrefs is off.
 */
using UnityEngine;

public class PlaySoundEffect : MonoBehaviour
{
    private AudioSource audioSource;

    [SerializeField] bool playOnStart;

    // Start is called before the first frame update
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        if(!audioSource) { Debug.LogError(gameObject + " couldn't find AudioSource"); }

        if(playOnStart)
        {
            PlayEffect();
        }
    }

    public void PlayEffect()
    {
        if(PlayerPrefsManager.GetSFXSetting())
        {
            audioSource.loop = false;
            audioSource.Play();
        }
    }
}
