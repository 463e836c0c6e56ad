using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads scenes by name and quits the game for the other managers.
/// </summary>
public class LevelManager : MonoBehaviour
{
    public void LoadLevel(string name)
    {
        SceneManager.LoadScene(name);
    }

    public void QuitRequest()
    {
        Application.Quit();
    }
}
