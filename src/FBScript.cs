/*
 * Drives the Facebook login UI for two flows: a regular login, and a guest account linking to
 * Facebook. Each flow requests the email read permission and hands the resulting token to
 * FirebaseManager. Both login buttons show the loading panel. Their callbacks either show the
 * error panel and clear the stored token, or copy the token into the FacebookManager singleton,
 * start its profile requests and pass control to DealWithFBMenus. Profile data arrives
 * asynchronously, so DealWithFBMenus starts coroutines that poll the singleton each frame until
 * the email or picture appears.
 */
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

public class FBScript : MonoBehaviour
{

    /// <summary>
    /// GuestLoggedIn and FBLoggedIn are toggled as opposites by DealWithFBMenus; FBProfilePic must
    /// carry an Image component to receive the downloaded sprite.
    /// </summary>
    public GameObject GuestLoggedIn, FBLoggedIn, FBProfilePic;
    [SerializeField]
    private GameObject loadingPanel, errorPanel;
    [SerializeField]
    private Text errorText;

    /// <summary>
    /// Looked up once in Start; it receives the Facebook token after login and the profile email
    /// once it arrives.
    /// </summary>
    private FirebaseManager firebaseManager;


    private void Start()
    {
        firebaseManager = FindObjectOfType<FirebaseManager>();

        if (!firebaseManager)
        {
            Debug.LogError(gameObject + " couldn't find FirebaseManager");
        }

        if (FacebookManager.Instance == null)
        {
            FacebookManager.Instance.InitFB();
        }

        DealWithFBMenus(FB.IsLoggedIn, false);
    }


    public void FBlogin()
    {
        // Clears any earlier error message before a new attempt, so a message from a previous
        // failure is not shown while the spinner runs.
        if (errorPanel)
        {
            errorPanel.SetActive(false);
            errorText.text = "";
        }

        DisplayLoadingSpinner();

        // Only the email permission is requested here; GetProfile later reads email, names, id and
        // picture with the token this login grants.
        List<string> permissions = new List<string>();
        permissions.Add("email");

        FB.LogInWithReadPermissions(permissions, AuthCallBack);
    }


    public void FBGuestLogin()
    {
        if (errorPanel)
        {
            errorPanel.SetActive(false);
            errorText.text = "";
        }

        DisplayLoadingSpinner();

        List<string> permissions = new List<string>();
        permissions.Add("email");

        FB.LogInWithReadPermissions(permissions, GuestAuthCallBack);
    }


    /// <summary>
    /// Runs when the SDK finishes the regular login. On the error path the panel is hidden here,
    /// because DealWithFBMenus, which normally hides it, is not reached.
    /// </summary>
    void AuthCallBack(ILoginResult result)
    {
        if (result.Error != null)
        {
            Debug.LogError("SignInWithCredentialAsync encountered an error: " + result.Error);

            if (errorPanel)
            {
                errorPanel.SetActive(true);
                errorText.text = "There was an error logging in to Facebook. Try clearing the cache and then try again.";
            }

            HideLoadingPanel();
            // Drops the saved token so a failed login leaves no earlier token in PlayerPrefs.
            PlayerPrefsManager.ClearFBAccessToken();
        }
        else
        {

            if (FB.IsLoggedIn)
            {
                FacebookManager.Instance.IsLoggedIn = true;
                FacebookManager.Instance.GetProfile();
                // A null token string becomes empty, and that same stored value is what Firebase
                // receives on the next line.
                FacebookManager.Instance.AccessToken = AccessToken.CurrentAccessToken.TokenString ?? "";
                firebaseManager.UseFBCredentialWithFirebase(FacebookManager.Instance.AccessToken);

                Debug.LogWarning("FB is logged in");
            }
            else
            {
                Debug.LogWarning("FB is not logged in");
            }

            DealWithFBMenus(FB.IsLoggedIn, false);
        }
    }

    /// <summary>
    /// Same flow as AuthCallBack, but the token goes to UseGuestFBCredentialWithFirebase to link
    /// the existing guest account, and wasGuestLinked is passed as true.
    /// </summary>
    void GuestAuthCallBack(ILoginResult result)
    {
        if (result.Error != null)
        {
            if (errorPanel)
            {
                errorPanel.SetActive(true);
                errorText.text = "There was an error logging in to Facebook. Try clearing the cache and then try again.";
            }

            HideLoadingPanel();

            PlayerPrefsManager.ClearFBAccessToken();

            Debug.LogError("SignInWithCredentialAsync encountered an error: " + result.Error);
        }
        else
        {

            if (FB.IsLoggedIn)
            {
                FacebookManager.Instance.IsLoggedIn = true;
                FacebookManager.Instance.GetProfile();
                FacebookManager.Instance.AccessToken = AccessToken.CurrentAccessToken.TokenString ?? "";
                firebaseManager.UseGuestFBCredentialWithFirebase(FacebookManager.Instance.AccessToken);

                Debug.LogWarning("Guest FB is logged in");
            }
            else
            {
                Debug.LogWarning("Guest FB is not logged in");
            }


            DealWithFBMenus(FB.IsLoggedIn, wasGuestLinked: true);
        }
    }


    /// <summary>
    /// Sets the menus after a login attempt and starts the profile follow-ups. Trace for a guest
    /// whose link did not log in: wasGuestLinked is true and isLoggedIn false, so the first block
    /// shows FBLoggedIn and hides GuestLoggedIn. The else block then reverses both when both are
    /// assigned, leaving the guest menu.
    /// </summary>
    private void DealWithFBMenus(bool isLoggedIn, bool wasGuestLinked)
    {
        //called when guest links with fb
        HideLoadingPanel();


        if (wasGuestLinked || isLoggedIn)
        {
            //guest has linked with FB
            if (FBLoggedIn)
            {
                FBLoggedIn.SetActive(true);
            }

            if (GuestLoggedIn)
            {
                GuestLoggedIn.SetActive(false);
            }
        }


        // ProfileEmail and ProfilePic are filled by separate Graph responses started in
        // GetProfile, so either may still be null here. Null means the response has not arrived
        // yet, while an empty email means the account has none.
        if (isLoggedIn)
        {

            //save Email address to Firebase Database
            if (FacebookManager.Instance.ProfileEmail != null)
            {
                if (FacebookManager.Instance.ProfileEmail.Length > 0)
                    firebaseManager.SaveEmailToDB(FacebookManager.Instance.ProfileEmail);
            }
            else
            {
                // Started by name, so the string must match the coroutine method name exactly.
                StartCoroutine("WaitForProfileEmail");
            }

            if (FacebookManager.Instance.ProfilePic != null)
            {
                //Profile picture
                if (FBProfilePic)
                {
                    FBProfilePic.GetComponent<Image>().sprite = FacebookManager.Instance.ProfilePic;
                }
            }
            else
            {
                StartCoroutine("WaitForProfilePic");
            }
        }
        else //User has logged in as guest
        {

            if (FBLoggedIn && GuestLoggedIn)
            {
                if (FBLoggedIn)
                {
                    FBLoggedIn.SetActive(false);
                }

                if (GuestLoggedIn)
                {
                    GuestLoggedIn.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// When no inspector reference is set, finds the panel by the LoadingPanel tag and caches it in
    /// the field for later calls.
    /// </summary>
    private void DisplayLoadingSpinner()
    {
        if (!loadingPanel)
        {
            loadingPanel = GameObject.FindGameObjectWithTag("LoadingPanel");
        }

        if (loadingPanel)
        {
            loadingPanel.SetActive(true);
        }
    }

    /// <summary>
    /// FindGameObjectWithTag throws when the tag is not defined in the project, so the lookup is
    /// wrapped and the failure only logged; hiding is then skipped.
    /// </summary>
    private void HideLoadingPanel()
    {
        if (!loadingPanel)
        {
            try
            {
                loadingPanel = GameObject.FindGameObjectWithTag("LoadingPanel");
            }
            catch (System.Exception error)
            {
                Debug.LogWarning("There was an error finding Loading panel: " + error);
            }
        }

        if (loadingPanel)
        {
            loadingPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Polls once per frame until GetUserEmail sets ProfileEmail. An account without email gets an
    /// empty string, which ends the wait without saving. If the request returns an error, the
    /// property stays null and polling continues.
    /// </summary>
    IEnumerator WaitForProfileEmail()
    {
        while (FacebookManager.Instance.ProfileEmail == null)
        {
            yield return null;
        }

        if (FacebookManager.Instance.ProfileEmail.Length > 0)
            firebaseManager.SaveEmailToDB(FacebookManager.Instance.ProfileEmail);
    }

    /// <summary>
    /// After the picture arrives, reruns DealWithFBMenus with the stored login flag. The rerun sets
    /// the sprite and repeats the menu and email steps, so SaveEmailToDB is called again if the
    /// email has arrived by then.
    /// </summary>
    IEnumerator WaitForProfilePic()
    {
        while (FacebookManager.Instance.ProfilePic == null)
        {
            yield return null;
        }

        DealWithFBMenus(FacebookManager.Instance.IsLoggedIn, false);
    }

    public void Share()
    {
        FacebookManager.Instance.Share();
    }

    public void Invite()
    {
        FacebookManager.Instance.Invite();
    }

    public void RefreshFBAccessToken()
    {
        // RefreshCallback receives the result; the new token is kept in memory and in PlayerPrefs
        // only while FB reports a login.
        FB.Mobile.RefreshCurrentAccessToken(RefreshCallback);
    }


    void RefreshCallback(IAccessTokenRefreshResult result)
    {
        if (FB.IsLoggedIn)
        {
            Debug.Log("Refresh Callback new expiration time: " + result.AccessToken.ExpirationTime.ToString());
            FacebookManager.Instance.AccessToken = result.AccessToken.TokenString ?? "";
            PlayerPrefsManager.SetFBAccessToken(result.AccessToken.TokenString);
        }
    }
}
