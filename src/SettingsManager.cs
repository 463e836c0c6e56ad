/*
 * Keeps the music and sound toggles of a settings menu in step with stored preferences. Start
 * reads both flags from PlayerPrefsManager and writes their labels. Each toggle then flips its
 * flag, rewrites the label and stores the new value. Only the music toggle also calls
 * MusicManager, so music playback changes at once while the sound flag is only saved.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsManager : MonoBehaviour
{   
    [SerializeField] private Text musicText;
    [SerializeField] private Text sfxText;
    [SerializeField] private GameObject settingsMenu;

    /// <summary>
    /// Local copies of the stored settings, loaded in Start; each toggle flips these copies rather
    /// than rereading the preferences.
    /// </summary>
    private bool isMusicOn;
    private bool isSFXOn;
    
    private FirebaseManager firebaseManager;
    private MusicManager musicManager;

    // Start is called before the first frame update
    void Start()
    {
        firebaseManager = (FirebaseManager) FindObjectOfType(typeof(FirebaseManager));
        if (!firebaseManager) {
            Debug.LogError(gameObject + " couldn't find FirebaseManager");
        }
        
        musicManager = (MusicManager) FindObjectOfType(typeof(MusicManager));
        if (!musicManager) {
            Debug.LogError(gameObject + " couldn't find MusicManager");
        }
        
        isMusicOn = PlayerPrefsManager.GetMusicSetting();
        isSFXOn = PlayerPrefsManager.GetSFXSetting();

        musicText.text = isMusicOn ? "MUSIC ON" : "MUSIC OFF";
        sfxText.text = isSFXOn ? "SOUND ON" : "SOUND OFF";
    }

    /// <summary>
    /// The label, the stored setting and the music player are updated in that order from the one
    /// flipped flag.
    /// </summary>
    public void ToggleMusic() {
        isMusicOn = !isMusicOn;

        // Update UI
        musicText.text = isMusicOn ? "MUSIC ON" : "MUSIC OFF";

        // Update player prefs
        PlayerPrefsManager.SetMusicSetting(isMusicOn);

        // Toggle music
        musicManager.ToggleMusic();
    }

    /// <summary>
    /// The new value is saved to preferences only; no sound object is told about the change here.
    /// </summary>
    public void ToggleSFX() {
        isSFXOn = !isSFXOn;

        // Update UI
        sfxText.text = isSFXOn ? "SOUND ON" : "SOUND OFF";

        // Update player prefs
        PlayerPrefsManager.SetSFXSetting(isSFXOn);
    }

    /// <summary>
    /// Showing and hiding the menu only toggles its GameObject, so the flags and labels keep their
    /// values between openings.
    /// </summary>
    public void OpenSettingsMenu() {
        settingsMenu.SetActive(true);
    }

    public void CloseSettingsMenu() {
        settingsMenu.SetActive(false);
    }
}
