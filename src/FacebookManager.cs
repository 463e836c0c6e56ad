/*
 * Keeps a persistent Facebook SDK singleton that initializes the SDK, fetches the logged-in user's
 * profile and exposes it as properties for other scripts to read. Initialization runs in Awake or
 * through InitFB. Both init callbacks refresh the token and start GetProfile when a session
 * exists, then copy FB.IsLoggedIn into IsLoggedIn. GetProfile fires independent Graph requests
 * whose callbacks each fill one property, so properties become available one at a time, in no
 * fixed order, and stay null until their response arrives. Share, Invite and Challenge open SDK
 * dialogs and only log their outcome.
 */
using Facebook.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;

public class FacebookManager : MonoBehaviour
{
    private static FacebookManager _instance;
    /// <summary>
    /// Creating the GameObject and adding the component runs Awake immediately, which assigns
    /// _instance, so the getter returns the new component on first use.
    /// </summary>
    public static FacebookManager Instance
    {
        get
        {
            if (_instance == null) { GameObject fbManager = new GameObject("FBManager"); fbManager.AddComponent(typeof(FacebookManager)); }
            return _instance;
        }
    }

    public bool IsLoggedIn { get; set; }
    public String FirstName { get; set; }
    public String LastName { get; set; }
    public String ProfileId { get; set; }
    public String ProfileEmail { get; set; }
    public String AccessToken { get; set; }
    public Sprite ProfilePic { get; set; }
    public String AppLinkURL { get; set; }


    private void Awake()
    {
        DontDestroyOnLoad(gameObject);

        // Assigned unconditionally, so a second FacebookManager that awakens replaces the
        // reference; DontDestroyOnLoad keeps this object alive across scene loads.
        _instance = this;
        // Starts as true before any login is checked; the init callbacks, InitFB and the login
        // callbacks overwrite it with FB.IsLoggedIn.
        IsLoggedIn = true;

        if (!FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            FB.Init(InitCallback, OnHideUnity);
        }
        else
        {
            // Already initialized, signal an app activation App Event
            FB.ActivateApp();
        }
    }

    /// <summary>
    /// Callback for the initialization started in Awake; when a session already exists it refreshes
    /// the token and loads the profile before resyncing IsLoggedIn.
    /// </summary>
    private void InitCallback()
    {

        FB.ActivateApp();

        if (FB.IsInitialized)
        {
            if (FB.IsLoggedIn)
            {
                FB.Mobile.RefreshCurrentAccessToken();
                GetProfile();
            }
        }
        else
        {
            Debug.LogError("Failed to Initialize the Facebook SDK");
        }

        IsLoggedIn = FB.IsLoggedIn;
    }

    /// <summary>
    /// Second initialization path, whose callback is SetInit; if the SDK is already up it only
    /// resyncs IsLoggedIn.
    /// </summary>
    public void InitFB()
    {
        if (!FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            FB.Init(SetInit, OnHideUnity);
        }
        else
        {
            IsLoggedIn = FB.IsLoggedIn;
        }
    }

    private void SetInit()
    {
        if (FB.IsLoggedIn)
        {
            Debug.LogError("Inside SetInit, FB is logged in");
            FB.Mobile.RefreshCurrentAccessToken();
            GetProfile();
        }
        else
        {
            Debug.LogError("Inside SetInit, FB is not logged in");
        }

        IsLoggedIn = FB.IsLoggedIn;

    }

    /// <summary>
    /// The SDK calls this when its overlay hides or shows the game. Setting timeScale to 0 freezes
    /// time-based updates, and resuming always sets 1 rather than any earlier scale.
    /// </summary>
    private void OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            // Pause the game - we will need to hide
            Time.timeScale = 0;
        }
        else
        {
            // Resume the game - we're getting focus again
            Time.timeScale = 1;
        }
    }

    /// <summary>
    /// Each request completes independently, so callers cannot assume any of the properties is set
    /// when this method returns.
    /// </summary>
    public void GetProfile()
    {
        //gather the data after login
        //Email Address
        FB.API("/me?fields=email", HttpMethod.GET, GetUserEmail, new Dictionary<string, string>());
        //First Name
        FB.API("/me?fields=first_name", HttpMethod.GET, DisplayUsername);
        //Last Name
        FB.API("/me?fields=last_name", HttpMethod.GET, DisplayLastName);
        //Profile Id
        FB.API("/me?fields=id", HttpMethod.GET, GetUserId);
        //Profile Pic
        FB.API("/me/picture?type=square&height=128&width=128", HttpMethod.GET, DisplayProfilePic);
        //App link for challenge
        FB.GetAppLink(DealWithAppLink);
    }

    void DisplayUsername(IResult result)
    {
        // Concatenating with an empty string turns a null value into empty text rather than null.
        if (result.Error == null)
            FirstName = "" + result.ResultDictionary["first_name"];
        else
            Debug.LogError(result.Error);
    }


    void DisplayLastName(IResult result)
    {
        if (result.Error == null)
            LastName = "" + result.ResultDictionary["last_name"];
        else
            Debug.LogError(result.Error);
    }


    void GetUserId(IResult result)
    {
        if (result.Error == null)
            ProfileId = "" + result.ResultDictionary["id"];
        else
            Debug.LogError(result.Error);
    }

    void GetUserEmail(IResult result)
    {
        if (result.Error == null)
        {
            // The dictionary indexer throws when the account has no email field; the catch stores
            // an empty string, which WaitForProfileEmail treats as finished.
            try
            {
                ProfileEmail = "" + result.ResultDictionary["email"];
            }
            catch (Exception error)
            {
                ProfileEmail = "";
                Debug.LogError("There is no email associated with the Facebook account: " + error);
            }
        }
        else
            Debug.LogError(result.Error);
    }

    void DisplayProfilePic(IGraphResult result)
    {
        if (result.Texture != null)
        {
            // Let's assign our profile picture!
            ProfilePic = Sprite.Create(result.Texture, new Rect(0, 0, 128, 128), new Vector2());
        }
    }


    void DealWithAppLink(IAppLinkResult result)
    {

        // When the SDK returns no app link URL, a fixed site link is used, so AppLinkURL is never
        // empty after this callback.
        if (!String.IsNullOrEmpty(result.Url))
        {
            AppLinkURL = result.Url;
        }
        else
        {
            AppLinkURL = "https://switch6.example/";
        }
    }


    public void Share()
    {
        string link = "https://switch6.example/";
        string title = "I'm having fun playing Switch 6! Come challenge me if you're not afraid!";
        string description = "";

        // No picture is set and the caption is empty; the dialog outcome goes to ShareCallback.
        FB.FeedShare(link: new Uri(link), linkName: title, picture: null, linkCaption: description, callback: ShareCallback);
    }


    void ShareCallback(IResult result)
    {
        // Checked in this order, a cancelled dialog is reported as cancelled whatever else is set,
        // and a result with no error and no raw text logs nothing.
        if (result.Cancelled)
        {
            Debug.Log("Share Cancelled");
        }
        else if (!string.IsNullOrEmpty(result.Error))
        {
            Debug.Log("Error on share: " + result.Error);
        }
        else if (!string.IsNullOrEmpty(result.RawResult))
        {
            Debug.Log("Success on share");
        }
    }

    public void Invite()
    {
        string invText = "I'm having fun playing Switch 6! Come challenge me if you're not afraid!";
        FB.AppRequest(message: invText, data: null, title: null, callback: InviteCallback);
    }

    private void InviteCallback(IResult result)
    {
        // Same three-way outcome check as ShareCallback.
        if (result.Cancelled)
        {
            Debug.Log("Invite Cancelled");
        }
        else if (!String.IsNullOrEmpty(result.Error))
        {
            Debug.Log("Error on invite: " + result.Error);
        }
        else if (!String.IsNullOrEmpty(result.RawResult))
        {
            Debug.Log("Success on Invite");
        }
    }

    public void Challenge()
    {
        string challInfo = "Come back and play!";

        // The app_users filter limits the request picker to friends who already use the app.
        List<object> optionsList = new List<object>();
        optionsList.Add("app_users");


        FB.AppRequest(
            message: challInfo,
            filters: optionsList,
            data: null,
            title: null,
            callback: result =>
            {
                Debug.Log(result.RawResult);
            }
        );
    }
}
