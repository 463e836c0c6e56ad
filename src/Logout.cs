/*
 * Lets a UI button log the user out by passing the request to the FirebaseManager found when the
 * component starts.
 */
using UnityEngine;

using UnityEngine.UI;

public class Logout : MonoBehaviour
{
    private FirebaseManager firebaseManager;

    // Start is called before the first frame update
    void Start()
    {
        firebaseManager = FindObjectOfType<FirebaseManager>();
        if (!firebaseManager) { Debug.LogError(gameObject + " couldn't find FirebaseManager"); }
    }

    public void UserLogout()
    {
        firebaseManager.UserLogout();
    }
}
