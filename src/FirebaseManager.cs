/*
 * Signs a player in through Firebase Authentication as a guest, an email account or a Facebook
 * credential, loads that player's record from the Realtime Database into cached fields, and writes
 * later changes of coins, experience, level, games and daily-bonus streak back under
 * users/{userId} and the leaderboards. One instance persists across scenes; Awake sets Firebase up
 * and hooks AuthStateChanged so that a restored session also loads. Successful sign-ins end in
 * FetchEverythingFromDB, which seeds or reads the record, checks the daily bonus, and then either
 * opens the main menu or leaves the bonus screen to show. Async callbacks set flags that
 * FixedUpdate turns into UI changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Firebase;
using Firebase.Auth;
using Firebase.Unity.Editor;
using Firebase.Database;
using Firebase.Extensions;
using Facebook.Unity;
using UnityEngine.Networking;

public class FirebaseManager : MonoBehaviour
{
    /// <summary>
    /// Static, so it outlives any instance: the first FirebaseManager to wake sets it and persists
    /// across scenes, and any later copy, such as one in a scene that is loaded again, destroys
    /// itself in Awake.
    /// </summary>
    private static bool spawned = false;

    /// <summary>
    /// Scene references set in the Inspector; loadingPanel and splashScreen are looked up again by
    /// tag in HideLoadingPanel when the reference is missing.
    /// </summary>
    [SerializeField] GameObject dailyBonusScreen;
    [SerializeField] GameObject loadingPanel;
    [SerializeField] GameObject splashScreen;
    [SerializeField] GameObject errorPanel;
    [SerializeField] Text errorText;
    [SerializeField] GameObject emailModal;
    [SerializeField] InputField returningEmailInputField;
    [SerializeField] InputField returningPasswordInputField;
    [SerializeField] InputField newEmailInputField;
    [SerializeField] InputField newPasswordInputField;
    [SerializeField] InputField newConfirmPassInputField;
    [SerializeField] InputField newDisplayNameInputField;
    [SerializeField] Button fbLoginButton;
    [SerializeField] Button emailLoginButton;
    [SerializeField] Button guestLoginButton;

    /// <summary>
    /// Found by type in Start; FetchEverythingFromDB and UpdateAllValues call into bonusManager and
    /// levelManager directly, so both must exist when a load completes.
    /// </summary>
    BonusManager bonusManager;
	LevelManager levelManager;
    /// <summary>
    /// Looked up only when a Facebook sign-in finds a token already stored and needs it refreshed.
    /// </summary>
    FBScript fBScript;

   DatabaseReference mDatabaseRef;
   /// <summary>
   /// Starts as a non-available status and is replaced by the result of the dependency check
   /// started in Awake.
   /// </summary>
   DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;
   FirebaseAuth auth;
   /// <summary>
   /// Last user seen by AuthStateChanged or a sign-in callback; comparing it with auth.CurrentUser
   /// is how AuthStateChanged tells a new sign-in from a repeated event.
   /// </summary>
   FirebaseUser user;
   /// <summary>
   /// Key of the player's record under users/, from which every database path here is built; for a
   /// returning guest it comes from PlayerPrefs rather than from Firebase Authentication.
   /// </summary>
   string userId;

	/// <summary>
	/// Set when a sign-in attempt starts and cleared when it is cancelled or fails, or when a load
	/// fails; FixedUpdate disables the login buttons while it is set, and AuthStateChanged consults
	/// it after the first ten seconds.
	/// </summary>
	bool insideAuthenticationProcess = false;

    /// <summary>
    /// Whole seconds since the Unix epoch, in UTC, of the last daily bonus claim.
    /// </summary>
    int lastDailyBonusTime;
    /// <summary>
    /// These flags are raised by async callbacks and consumed by FixedUpdate, which performs the
    /// matching UI change once and lowers the flag again.
    /// </summary>
    bool shouldDisplayDailyBonus = false;
    /// <summary>
    /// Edge trigger for the login buttons: true means the buttons are currently enabled, so the
    /// next start of an auth attempt should disable them.
    /// </summary>
    bool shouldDeactivateLoginButtons = true;
    /// <summary>
    /// Seconds of fixed updates counted since start; once the count reaches 10, hasTenSecondsPassed
    /// latches true.
    /// </summary>
    float remainingTime = 0;
    bool hasTenSecondsPassed = false;
    /// <summary>
    /// Set once CheckForGuestLogin has run; together with hasTenSecondsPassed it forces the loading
    /// panel away after ten seconds even when no sign-in has finished.
    /// </summary>
    bool isGuestCheckDdone = false;
    bool shouldHideLoading = false;
    /// <summary>
    /// Result of the last display-name check; any reply other than 200 sets it.
    /// </summary>
    bool foundDupDisplayName = false;

    //cached firebase values
    int removedAds;
    /// <summary>
    /// Cached copies of the fields under users/{userId}; each Update method changes the cached
    /// value first and then writes it, so the database receives whatever is cached at the moment of
    /// the write.
    /// </summary>
    int gamesPlayed;
    int gamesWon;
    int gamesLost;
    int coinBalance;
    int experienceBalance;
    int level;
    int expRequired;
    int streakBalance;
    string displayName;

    void Awake()
    {
        // The duplicate check runs before anything else, and the return after DestroyImmediate
        // keeps a destroyed copy from starting a second Firebase setup.
        if (!spawned)
        {
            spawned = true;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            DestroyImmediate(this.gameObject);
            return;
        }

        // Uses ContinueWith rather than ContinueWithOnMainThread, so InitializeFirebase may run
        // off the main thread once the dependency check finishes.
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => {
            dependencyStatus = task.Result;
            if (dependencyStatus == DependencyStatus.Available)
            {
                InitializeFirebase();
            }
            else
            {
                // In this case InitializeFirebase is never called, auth and mDatabaseRef are never
                // set, and every method that uses them depends on a successful setup.
                Debug.LogError(
                  "Could not resolve all Firebase dependencies: " + dependencyStatus);
            }
        });
    }

    void Start ()
    {
        bonusManager = FindObjectOfType<BonusManager>();
        if (!bonusManager) { Debug.LogError(this.gameObject + " couldn't find BonusManager"); }

        levelManager = FindObjectOfType<LevelManager>();
        if (!levelManager) { Debug.LogError(this.gameObject + " couldn't find LeveleManager"); }

        // A stored guest id starts a database load straight away, without signing in through
        // Firebase Authentication.
        CheckForGuestLogin();
    }

    void FixedUpdate()
    {
        // Polls the flags raised by callbacks once per physics step, so UI changes happen here on
        // the main loop rather than inside the callbacks.
        if (shouldDisplayDailyBonus)
        {
            dailyBonusScreen.SetActive(true);
            shouldDisplayDailyBonus = false;
        }

        if (shouldHideLoading)
        {
            shouldHideLoading = false;
            HideLoadingPanel();
        }

        // After ten seconds with the guest check done, this raises shouldHideLoading for the next
        // step and clears isGuestCheckDdone so it fires only once; the return skips the button
        // update for that step. For example, at a 0.02 s fixed step the timer reaches 10 after 500
        // steps.
        if (hasTenSecondsPassed && isGuestCheckDdone)
        {
            shouldHideLoading = true;
            isGuestCheckDdone = false;
            return;
        }
        else
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so this counts physics
            // time rather than rendered frames.
            remainingTime += Time.deltaTime;

            if (remainingTime >= 10)
            {
                hasTenSecondsPassed = true;
            }
        }

        // Changes interactable only on transitions: shouldDeactivateLoginButtons flips each time,
        // so the buttons are written once when an attempt starts and once when it ends, not on
        // every step.
        if (insideAuthenticationProcess && shouldDeactivateLoginButtons)
        {
            shouldDeactivateLoginButtons = false;
            fbLoginButton.interactable = false;
            emailLoginButton.interactable = false;
            guestLoginButton.interactable = false;
        }
        else if (!insideAuthenticationProcess && !shouldDeactivateLoginButtons)
        {
            shouldDeactivateLoginButtons = true;
            fbLoginButton.interactable = true;
            emailLoginButton.interactable = true;
            guestLoginButton.interactable = true;
        }
    }

    void InitializeFirebase()
    {
        // Sets the editor database URL to a fixed value, then replaces it with the URL from the
        // app options when one is configured, before taking the root reference.
        FirebaseApp app = FirebaseApp.DefaultInstance;

        //APP URL
        FirebaseEditorExtensions.SetEditorDatabaseUrl(app, "https://your-project-id.firebaseio.com/");
        if (app.Options.DatabaseUrl != null) FirebaseEditorExtensions.SetEditorDatabaseUrl(app, app.Options.DatabaseUrl);
        
        // Set up required Firebase Components.
        mDatabaseRef = FirebaseDatabase.DefaultInstance.RootReference;

        auth = FirebaseAuth.DefaultInstance;
        auth.StateChanged += AuthStateChanged;
        // The direct call with null arguments processes whatever user auth already holds at setup
        // time, without waiting for an event.
        AuthStateChanged(this, null);
    }

    void AuthStateChanged(System.Object sender, EventArgs eventArgs)
    {
        // Acts only when the current user differs from the cached one. For example, cached null
        // and current A gives signedIn true and a load of A's record; cached A and current null
        // gives signedIn false, logs the sign-out and caches null.
        if (auth.CurrentUser != user)
        {
            bool signedIn = user != auth.CurrentUser && auth.CurrentUser != null;

            if (!signedIn && user != null)
            {
                Debug.LogError("Signed out " + user.UserId);
            }

            user = auth.CurrentUser;

            if (signedIn)
            {
                // During the first ten seconds this loads regardless of the auth flag; after that
                // it loads only when no explicit sign-in is running, since each sign-in callback
                // starts its own load.
                if (!insideAuthenticationProcess || !hasTenSecondsPassed)
                {
                    userId = user.UserId;
                    shouldHideLoading = true;

                    FetchEverythingFromDB(false); //This is called when returning User comes back
                }
            }
        }
    }

    void OnDestroy()
    {
        // Unsubscribes so the event no longer calls into a destroyed object; a duplicate destroyed
        // in Awake still has auth null and skips this.
        if (auth != null)
        {
            auth.StateChanged -= AuthStateChanged;
            auth = null;
        }
    }

    public void UserLogout()
    {
        // Signs out of both Firebase and Facebook and clears the stored guest id and token so the
        // next start resumes neither session, then asks LevelManager to quit.
        auth.SignOut();
        PlayerPrefsManager.ClearGuestUserId();
        PlayerPrefsManager.ClearFBAccessToken();
        FB.LogOut();
        
        // Looked up again by type when the cached reference is null or its object has been
        // destroyed.
        if (!levelManager) { levelManager = FindObjectOfType<LevelManager>(); }
        levelManager.QuitRequest();
    }

    //Clears the stored guest id and Facebook token
    public void OnClearCacheSelect()
    {
        // Also hides any visible error, since several error messages advise clearing the cache.
        UpdateErrorPanel(false, "");
        PlayerPrefsManager.ClearGuestUserId();
        PlayerPrefsManager.ClearFBAccessToken();
    }

    void HideLoadingPanel()
    {
        // Falls back to a tag search when the serialized reference is missing or destroyed,
        // because Unity's null check treats destroyed objects as null; a panel that still cannot
        // be found is skipped.
        if (!loadingPanel) { loadingPanel = GameObject.FindGameObjectWithTag("LoadingPanel"); }
        if (loadingPanel) { loadingPanel.SetActive(false); }

        if (!splashScreen) { splashScreen = GameObject.FindGameObjectWithTag("SplashScreen"); }
        if (splashScreen) { splashScreen.SetActive(false); }
    }

    void UpdateErrorPanel(bool shouldSetActive, string errorMessage)
    {
        // Requires errorText to be assigned whenever errorPanel is; a call with false and an empty
        // message clears the panel before each new attempt.
        if (errorPanel)
        {
            errorPanel.SetActive(shouldSetActive);
            errorText.text = errorMessage;
        }
    }

    //Checks prefs for guest userID and logs back in
    void CheckForGuestLogin()
    {
        string guestId = PlayerPrefsManager.GetGuestUserId();
        // A non-empty stored id is used directly as userId and its record is loaded from
        // users/{id}.
        if (guestId.Length > 0)
        {
            insideAuthenticationProcess = true;
            userId = guestId;
            Debug.LogError("Returning Guest User from Firebase");

            isGuestCheckDdone = true;
            shouldHideLoading = true;
            FetchEverythingFromDB(false);
        }
        // Set on both paths so the ten-second fallback in FixedUpdate can hide the loading panel
        // even when no guest id was stored.
        isGuestCheckDdone = true;
    }

    //Used on first time play to create a new guest user ID
    public void CustomGuestLogin()
    {
        UpdateErrorPanel(false, "");
        insideAuthenticationProcess = true;
        // The callback runs on the main thread, so it can touch Unity objects and the fields that
        // FixedUpdate reads.
        auth.SignInAnonymouslyAsync().ContinueWithOnMainThread(task => {
            if (task.IsCanceled)
            {
                insideAuthenticationProcess = false;
                Debug.LogError("SignInAnonymouslyAsync was canceled.");
                return;
            }
            if (task.IsFaulted)
            {
                insideAuthenticationProcess = false;
                UpdateErrorPanel(true, "There was an error logging in as guest. Try clearing the cache and then try again.");
                // On failure the stored guest id is cleared so the next start does not reuse it.
                PlayerPrefsManager.ClearGuestUserId();
                Debug.LogError("SignInWithCredentialAsync encountered an error: " + task.Exception);
                shouldHideLoading = true;
                return;
            }

            user = task.Result;
            userId = user.UserId;
            // Set before the load so a brand-new record gets this name in users and on the
            // leaderboard; an existing full record replaces it with its saved name.
            displayName = "Guest " + user.UserId;
            FetchEverythingFromDB(false);
            // Stored after the load starts; CheckForGuestLogin reads it on the next start.
            PlayerPrefsManager.SetGuestUserId(userId);
            shouldHideLoading = true;
        });
    }

    //Handles Email Modal UI
    public void OnDisplayEmailModalPress() { emailModal.SetActive(true); }
    public void OnHideEmailModalPress() { emailModal.SetActive(false); }

    public void OnLoginEmailButtonPress()
    {
        UpdateErrorPanel(false, "");
        string email = returningEmailInputField.text;
        string password = returningPasswordInputField.text;
        ReAuthenticateEmailUser(email, password);
        // The modal closes right after the sign-in starts, and any failure comes back through the
        // error panel.
        emailModal.SetActive(false);
    }

    public void ReAuthenticateEmailUser(string email, string password)
    {
        // On success the record is loaded; insideAuthenticationProcess stays set, which after the
        // first ten seconds lets AuthStateChanged skip its own load.
        insideAuthenticationProcess = true;
        auth.SignInWithEmailAndPasswordAsync(email, password).ContinueWithOnMainThread(task =>
        {
            if (task.IsCanceled)
            {
                insideAuthenticationProcess = false;
                Debug.LogError("SignInWithEmailAndPasswordAsync was canceled.");
                return;
            }
            if (task.IsFaulted)
            {
                insideAuthenticationProcess = false;
                UpdateErrorPanel(true, "There was an error logging in: " + task.Exception);
                // Both fields are cleared so a failed attempt must be entered again.
                returningEmailInputField.text = null;
                returningPasswordInputField.text = null;
                Debug.LogError("SignInWithEmailAndPasswordAsync encountered an error: " + task.Exception);
                return;
            }
            if (task.IsCompleted)
            {
                user = task.Result;
                userId = user.UserId;
                FetchEverythingFromDB(false);//This is called when email user comes back
            }
        });
    }

    public void OnCreateEmailButtonPress()
    {
        UpdateErrorPanel(false, "");

        string email = newEmailInputField.text;
        string password = newPasswordInputField.text;
        string confirmPassword = newConfirmPassInputField.text;
        string desiredDisplayName = newDisplayNameInputField.text.Trim();
        bool shouldAbortCreate = false;
        // Both checks run before the decision, so when both fail, the display-name message
        // overwrites the password one. For example, passwords a and b with an empty name end with
        // the display-name message shown and the password fields cleared.
        if (password != confirmPassword)
        {
            UpdateErrorPanel(true, "Passwords do not match. Please try again");
            newPasswordInputField.text = null;
            newConfirmPassInputField.text = null;
            shouldAbortCreate = true;
        }

        if (desiredDisplayName.Trim().Length == 0)
        {
            UpdateErrorPanel(true, "You must enter a display name for the leaderboards");
            shouldAbortCreate = true;
        }

        if (!shouldAbortCreate)
        {
            string url = "https://us-central1-your-project-id.cloudfunctions.net/checkUserName";
            // Builds the JSON by hand, escaping backslashes before quotes; in the reverse order
            // the backslash added for a quote would be doubled again. For example, the name Al"x
            // is sent as Al\"x inside the string.
            string postData = "{\"desiredDisplayName\":\"" + desiredDisplayName.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}";
            StartCoroutine(CheckForDuplicateUserName(url, postData, email, password, desiredDisplayName));
        }
    }

    /// <summary>
    /// Posts the name to the checking endpoint and creates the account only on a 200 reply; a
    /// network error shows its own message and stops, and any other status, 421 or not, is treated
    /// as a taken name.
    /// </summary>
    IEnumerator CheckForDuplicateUserName(string url, string bodyJsonString, string email, string password, string desiredDisplayName)
    {
        // Reset on each call so an earlier rejection does not block a new attempt.
        foundDupDisplayName = false;

        var request = new UnityWebRequest(url, "POST");
        byte[] bodyRaw = Encoding.UTF8.GetBytes(bodyJsonString);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        if (request.isNetworkError)
        {
            UpdateErrorPanel(true, "There was a network connection issue. Please try again later.");
            Debug.LogError("Something went wrong, and returned error: " + request.error);
            yield break;
        }
        else
        {
            Debug.Log("Response: " + request.downloadHandler.text);

            if (request.responseCode == 200)
            {
                Debug.Log("Request finished successfully! New User created successfully.");
            }
            else if (request.responseCode == 421)
            {
                foundDupDisplayName = true;
                Debug.LogError("Username already in use.");
            }
            else
            {
                foundDupDisplayName = true;
                Debug.LogError("Request failed (status:" + request.responseCode + ").");
            }
        }

        if (foundDupDisplayName) { UpdateErrorPanel(true, "That display name is taken."); }
        else
        {
            CreateEmailUser(email, password, desiredDisplayName);
            // The modal closes only when account creation starts; after a rejected name it stays
            // open for another try.
            emailModal.SetActive(false);
        }
    }

    public void CreateEmailUser(string email, string password, string desiredDisplayName)
    {
        // On success it claims displayNames/{name} and caches the name before loading, so a new
        // record gets that name in users and on the leaderboard.
        insideAuthenticationProcess = true;
        auth.CreateUserWithEmailAndPasswordAsync(email, password).ContinueWithOnMainThread(task => {
            if (task.IsCanceled)
            {
                insideAuthenticationProcess = false;
                Debug.LogError("CreateUserWithEmailAndPasswordAsync was canceled.");
                return;
            }
            if (task.IsFaulted)
            {
                insideAuthenticationProcess = false;
                UpdateErrorPanel(true, "There was an error creating account: " + task.Exception);
                newPasswordInputField.text = null;
                newConfirmPassInputField.text = null;
                Debug.LogError("CreateUserWithEmailAndPasswordAsync encountered an error: " + task.Exception);
                return;
            }
            if (task.IsCompleted)
            {
                user = task.Result;
                userId = user.UserId;
                // Written without waiting for the result; the load that follows does not depend on
                // it.
                mDatabaseRef.Child("displayNames").Child(desiredDisplayName).SetValueAsync(desiredDisplayName);
                displayName = desiredDisplayName;
                FetchEverythingFromDB(false);//This is called when Email Sign In Happens
            }
        });
    }

    public void UseFBCredentialWithFirebase(string accessToken)
    {
        UpdateErrorPanel(false, "");
        insideAuthenticationProcess = true;
        // After sign-in, WaitToSaveFacebookDisplayName takes the name from FacebookManager and
        // loads the record; the token is then either refreshed or stored.
        Credential credential = FacebookAuthProvider.GetCredential(accessToken);
        auth.SignInWithCredentialAsync(credential).ContinueWithOnMainThread(task => {
            if (task.IsCanceled)
            {
                insideAuthenticationProcess = false;
                Debug.LogError("SignInWithCredentialAsync was canceled.");
                return;
            }
            if (task.IsFaulted)
            {
                insideAuthenticationProcess = false;
                Debug.LogError("SignInWithCredentialAsync encountered an error: " + task.Exception);
                UpdateErrorPanel(true, "There was an error logging in to Facebook. Try clearing the cache and then try again.");
                // The failing token is removed from PlayerPrefs so it is not kept for later use.
                PlayerPrefsManager.ClearFBAccessToken();
                shouldHideLoading = true;
                return;
            }

            user = task.Result;
            userId = user.UserId;
            StartCoroutine(WaitToSaveFacebookDisplayName(false));
            // With a token already stored, FBScript is found and asked to refresh it; with none,
            // the token just used is stored.
            if (PlayerPrefsManager.GetFBAccessToken().Length > 0)
            {
                fBScript = FindObjectOfType<FBScript>();
                fBScript.RefreshFBAccessToken();
            } else
            {
                PlayerPrefsManager.SetFBAccessToken(accessToken);
            }
            shouldHideLoading = true;
        });
    }

    public void UseGuestFBCredentialWithFirebase(string accessToken)
    {
        // Moves a guest to a Facebook account: the guest id is captured before sign-in, the new
        // account's record is loaded, and a request asks the server to delete the old guest,
        // recording the outcome under oldGuests.
        UpdateErrorPanel(false, "");
        insideAuthenticationProcess = true;
        // Read before sign-in because the callback clears the stored guest id.
        string[] linkedUserIds = { PlayerPrefsManager.GetGuestUserId(), "" };
        Credential credential = FacebookAuthProvider.GetCredential(accessToken);

        auth.SignInWithCredentialAsync(credential).ContinueWithOnMainThread(task => {
            if (task.IsCanceled)
            {
                insideAuthenticationProcess = false;
                Debug.LogError("SignInWithCredentialAsync was canceled.");
                return;
            }
            if (task.IsFaulted)
            {
                insideAuthenticationProcess = false;

                UpdateErrorPanel(true, "There was an error logging in to Facebook. Try clearing the cache and then try again.");
                PlayerPrefsManager.ClearFBAccessToken();
                Debug.LogError("SignInWithCredentialAsync encountered an error: " + task.Exception);
                shouldHideLoading = true;
                return;
            }

            user = task.Result;
            userId = user.UserId;
            PlayerPrefsManager.ClearGuestUserId();
            // This account is loaded twice: here with isLinkedGuest false, and again inside
            // WaitToSaveFacebookDisplayName with true, which on a full record writes all cached
            // values back.
            FetchEverythingFromDB(false);

            linkedUserIds[1] = userId;

            string url = "https://us-central1-your-project-id.cloudfunctions.net/deleteGuestUser";
            string postData = "{\"userId\":\"" + linkedUserIds[0] + "\"}";
            StartCoroutine(DeleteGuestUserRequest(url, postData, linkedUserIds[0]));

            Debug.LogError("Guest Signed In With Facebook Successfully: " + user.DisplayName + " " + userId);
            PlayerPrefsManager.SetFBAccessToken(accessToken);
            StartCoroutine(WaitToSaveFacebookDisplayName(true));
        });
    }

    IEnumerator DeleteGuestUserRequest(string url, string bodyJsonString, string oldGuestId)
    {
        // Records the result under oldGuests/{userId}/{oldGuestId}: false when the server returned
        // 200, and true on a network error or any other status, so true marks a guest whose
        // deletion was not confirmed.
        var request = new UnityWebRequest(url, "POST");
        byte[] bodyRaw = Encoding.UTF8.GetBytes(bodyJsonString);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        if (request.isNetworkError)
        {
            Debug.LogError("Something went wrong, and returned error: " + request.error);
            // userId is read when the response arrives, so it holds the Facebook account's id
            // unless another sign-in has replaced it in the meantime.
            mDatabaseRef.Child("oldGuests").Child(userId).Child(oldGuestId).SetValueAsync(true);
        }
        else
        {
            Debug.Log("Response: " + request.downloadHandler.text);

            if (request.responseCode == 200)
            {
                mDatabaseRef.Child("oldGuests").Child(userId).Child(oldGuestId).SetValueAsync(false);
                Debug.Log("Request finished successfully! New User created successfully.");
            }
            else if (request.responseCode == 421)
            {
                mDatabaseRef.Child("oldGuests").Child(userId).Child(oldGuestId).SetValueAsync(true);
            }
            else
            {
                Debug.LogError("Request failed (status:" + request.responseCode + ").");
                mDatabaseRef.Child("oldGuests").Child(userId).Child(oldGuestId).SetValueAsync(true);
            }
        }
    }

    void FetchEverythingFromDB(bool isLinkedGuest)
    {
        // Reads users/{userId} once and fills the cached fields by one of three routes: with no
        // record, defaults are seeded; a full record loads as it is; a record missing a key falls
        // into the catch, which merges the saved values with defaults. isLinkedGuest changes only
        // the full-record route.
        FirebaseDatabase.DefaultInstance
          .GetReference("users/" + userId)
          .GetValueAsync().ContinueWithOnMainThread(task => {
            if (task.IsFaulted)
            {
                UpdateErrorPanel(true, "There was an error getting your player data. Try clearing the cache and then try again.");
                // A failed read also clears the stored Facebook token and ends the auth attempt,
                // which re-enables the login buttons.
                PlayerPrefsManager.ClearFBAccessToken();
                  Debug.LogError("There was an error getting data from DB: " + task.Exception);
                shouldHideLoading = true;
                insideAuthenticationProcess = false;
                  return;
            }

            if (task.IsCompleted)
            {
                // A missing record means a new player: defaults are cached, the bonus time is set
                // to now and the bonus screen is requested. UpdateAllValues then writes the record
                // and, finding zero seconds since the bonus, keeps the streak and leaves the menu
                // closed for the bonus screen.
                if (task.Result == null || task.Result.Value == null)
                {
                    Debug.LogError("Welcome New User");
                    removedAds = 0;
                    coinBalance = 200;
                    experienceBalance = 0;
                    level = 1;
                    expRequired = 100;
                    gamesPlayed = 0;
                    gamesWon = 0;
                    gamesLost = 0;
                    streakBalance = 0;
                    bonusManager.SetStreakBalance(streakBalance);

                    System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                    // Whole seconds since the Unix epoch, the same unit used for
                    // lastDailyBonusTime.
                    lastDailyBonusTime = (int)(System.DateTime.UtcNow - epochStart).TotalSeconds;

                    shouldDisplayDailyBonus = true;
                    UpdateAllValues();

                    // The leaderboard entry gets whatever displayName holds at this point, which
                    // some sign-in paths set before loading.
                    mDatabaseRef.Child("leaderboard").Child(userId).Child("playerName").SetValueAsync(displayName);
                    return;
                }

                // Any key missing from the record throws KeyNotFoundException inside the try and
                // moves control to the merge in the catch, which reads again the values already
                // read here.
                IDictionary<string, object> dictUser = (IDictionary<string, object>)task.Result.Value;
                try
                {
                    removedAds = (System.Convert.ToInt32(dictUser["removedAds"]));
                    Debug.LogError("Welcome Back Existing User");
                    coinBalance = (System.Convert.ToInt32(dictUser["coinBalance"]));
                    experienceBalance = (System.Convert.ToInt32(dictUser["experienceBalance"]));
                    level = (System.Convert.ToInt32(dictUser["level"]));
                    expRequired = (System.Convert.ToInt32(dictUser["expRequired"]));
                    gamesPlayed = (System.Convert.ToInt32(dictUser["gamesPlayed"]));
                    gamesWon = (System.Convert.ToInt32(dictUser["gamesWon"]));
                    gamesLost = (System.Convert.ToInt32(dictUser["gamesLost"]));
                    displayName = (string)(dictUser["displayName"]);
                    streakBalance = (System.Convert.ToInt32(dictUser["streakBalance"]));
                    lastDailyBonusTime = (System.Convert.ToInt32(dictUser["lastDailyBonusTime"]));

                    System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                    int currentTime = (int)(System.DateTime.UtcNow - epochStart).TotalSeconds;
                    // For example, a last bonus 100000 seconds ago is past one day (86400) but
                    // under two (172800), so the screen shows and the streak is kept; 200000
                    // seconds ago also resets the streak to 0 and saves it.
                    int secondsSinceLastBonus = currentTime - lastDailyBonusTime;
                    int amountOfSecondsInDay = 86400;

                    if (secondsSinceLastBonus >= amountOfSecondsInDay)
                    {
                        if (secondsSinceLastBonus >= amountOfSecondsInDay*2) //If two days have passed without claiming, then revert back to streak 1
                                                                             //2 Days can pass when claiming doesn't occur right at 24 hours
                        {
                            streakBalance = 0; //Reset streak currently
                            mDatabaseRef.Child("users").Child(userId).Child("streakBalance").SetValueAsync(streakBalance);
                        }
                            shouldDisplayDailyBonus = true;
                    }
                    // BonusManager receives the streak after any reset, so it sees the value that
                    // applies to today's bonus.
                    bonusManager.SetStreakBalance(streakBalance);

                    // A linked guest's record is rewritten in full through UpdateAllValues, which
                    // repeats the daily check and opens the menu unless the bonus is due;
                    // otherwise the menu opens here only when no bonus is due, and FixedUpdate
                    // shows the bonus screen instead.
                    if (isLinkedGuest)
                    {
                        UpdateAllValues();
                    }
                    else
                    {
                        if (!shouldDisplayDailyBonus)
                        {
                            levelManager.LoadLevel("01 Main Menu");
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Welcome New User: " + e);
                    // A record that lacks some values keeps the ones it has; the rest start as a new player's
                    removedAds = SavedOrNewValue(dictUser, "removedAds", 0);
                    coinBalance = SavedOrNewValue(dictUser, "coinBalance", 200);
                    experienceBalance = SavedOrNewValue(dictUser, "experienceBalance", 0);
                    level = SavedOrNewValue(dictUser, "level", 1);
                    expRequired = SavedOrNewValue(dictUser, "expRequired", 100);
                    gamesPlayed = SavedOrNewValue(dictUser, "gamesPlayed", 0);
                    gamesWon = SavedOrNewValue(dictUser, "gamesWon", 0);
                    gamesLost = SavedOrNewValue(dictUser, "gamesLost", 0);
                    displayName = dictUser.ContainsKey("displayName") ? (string)dictUser["displayName"] : displayName;
                    streakBalance = SavedOrNewValue(dictUser, "streakBalance", 0);
                    bonusManager.SetStreakBalance(streakBalance);

                    System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                    // A record without a bonus time gets now, and only then does
                    // shouldDisplayDailyBonus become true here; with a saved time the flag stays
                    // false, but UpdateAllValues can still set it when that time is a day or more
                    // old.
                    lastDailyBonusTime = SavedOrNewValue(dictUser, "lastDailyBonusTime", (int)(System.DateTime.UtcNow - epochStart).TotalSeconds);
                    
                    shouldDisplayDailyBonus = !dictUser.ContainsKey("lastDailyBonusTime");
                    // Writes the merged values back so the record holds every key and takes the
                    // full-record route on the next load.
                    UpdateAllValues();

                    mDatabaseRef.Child("leaderboard").Child(userId).Child("playerName").SetValueAsync(displayName);
                }
            }
        });
    }

    //A value of the player's record, or the new player's value when the record lacks it
    int SavedOrNewValue(IDictionary<string, object> dictUser, string key, int newPlayerValue)
    {
        // For example, a record without level gives 1, and one with level stored as 5 gives 5
        // through Convert.ToInt32.
        return dictUser.ContainsKey(key) ? System.Convert.ToInt32(dictUser[key]) : newPlayerValue;
    }

    void UpdateAllValues()
    {
        // Writes all eleven cached fields under users/{userId} without waiting on the writes, then
        // runs the same daily-bonus check as the load and writes streakBalance again, so a reset
        // made here replaces the value written above.
        mDatabaseRef.Child("users").Child(userId).Child("removedAds").SetValueAsync(removedAds);
        mDatabaseRef.Child("users").Child(userId).Child("gamesPlayed").SetValueAsync(gamesPlayed);
        mDatabaseRef.Child("users").Child(userId).Child("streakBalance").SetValueAsync(streakBalance);
        mDatabaseRef.Child("users").Child(userId).Child("gamesWon").SetValueAsync(gamesWon);
        mDatabaseRef.Child("users").Child(userId).Child("gamesLost").SetValueAsync(gamesLost);
        mDatabaseRef.Child("users").Child(userId).Child("lastDailyBonusTime").SetValueAsync(lastDailyBonusTime);
        mDatabaseRef.Child("users").Child(userId).Child("coinBalance").SetValueAsync(coinBalance);
        mDatabaseRef.Child("users").Child(userId).Child("experienceBalance").SetValueAsync(experienceBalance);
        mDatabaseRef.Child("users").Child(userId).Child("level").SetValueAsync(level);
        mDatabaseRef.Child("users").Child(userId).Child("expRequired").SetValueAsync(expRequired);
        mDatabaseRef.Child("users").Child(userId).Child("displayName").SetValueAsync(displayName);

        System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        int currentTime = (int)(System.DateTime.UtcNow - epochStart).TotalSeconds;
        int secondsSinceLastBonus = currentTime - lastDailyBonusTime;
        int amountOfSecondsInDay = 86400;

        if (secondsSinceLastBonus >= amountOfSecondsInDay)
        {
            if (secondsSinceLastBonus >= amountOfSecondsInDay * 2) //If two days have passed without claiming, then revert back to streak 1
                                                                   //2 Days can pass when claiming doesn't occur right at 24 hours
            {
                streakBalance = 0; //Reset streak currently
            }
            shouldDisplayDailyBonus = true;
        }
        mDatabaseRef.Child("users").Child(userId).Child("streakBalance").SetValueAsync(streakBalance);

        if (!shouldDisplayDailyBonus)
        {
            // Requires levelManager; when the bonus is due, the menu is not opened here.
            levelManager.LoadLevel("01 Main Menu");
        }
    }

    public void UpdateRemovedAds()
    {
        // One-way: sets the flag to 1, and nothing here sets it back to 0.
        removedAds = 1;
        mDatabaseRef.Child("users").Child(userId).Child("removedAds").SetValueAsync(removedAds);
    }

    public void UpdateDisplayName(string newDisplayName)
    {
        displayName = newDisplayName;
        mDatabaseRef.Child("users").Child(userId).Child("displayName").SetValueAsync(displayName);
    }

    public void UpdateLeaderBoardRecord(string playerName, int gamesWonChange, int gamesLostChange)
    {
        // Every call counts one game; won and lost change by the given amounts and are written to
        // users, leaderboard and monthlyLeaderboard only when their change is positive. For
        // example, changes 1 and 0 from 4 played and 2 won give 5 played and 3 won, and gamesLost
        // is not written.
        gamesPlayed++;
        gamesWon = gamesWon + gamesWonChange;
        gamesLost = gamesLost + gamesLostChange;

        // Update leaderboard entry at 'leaderboard/$userid'
        if (gamesWonChange > 0)
        {
            mDatabaseRef.Child("monthlyLeaderboard").Child(userId).Child("gamesWon").SetValueAsync(gamesWon);
            mDatabaseRef.Child("leaderboard").Child(userId).Child("gamesWon").SetValueAsync(gamesWon);
            mDatabaseRef.Child("users").Child(userId).Child("gamesWon").SetValueAsync(gamesWon);
        }
        if (gamesLostChange > 0)
        {
            mDatabaseRef.Child("monthlyLeaderboard").Child(userId).Child("gamesLost").SetValueAsync(gamesLost);
            mDatabaseRef.Child("leaderboard").Child(userId).Child("gamesLost").SetValueAsync(gamesLost);
            mDatabaseRef.Child("users").Child(userId).Child("gamesLost").SetValueAsync(gamesLost);
        }
        mDatabaseRef.Child("monthlyLeaderboard").Child(userId).Child("gamesPlayed").SetValueAsync(gamesPlayed);
        mDatabaseRef.Child("leaderboard").Child(userId).Child("gamesPlayed").SetValueAsync(gamesPlayed);
        mDatabaseRef.Child("users").Child(userId).Child("gamesPlayed").SetValueAsync(gamesPlayed);
    }

    public void UpdateGamesPlayedBalance()
    {
        // Counts a game in the users record only; the leaderboards are not touched.
        gamesPlayed++;
        mDatabaseRef.Child("users").Child(userId).Child("gamesPlayed").SetValueAsync(gamesPlayed);
    }

    public void UpdateCoinsBalance(int coinChange)
    {
        // Negative changes spend coins, as PayForLevel does; the header display updates only when
        // a HeaderStats object is in the loaded scene.
        coinBalance = coinBalance + coinChange;

        // Update the coin display in the HeaderStats script
        HeaderStats hStats = FindObjectOfType<HeaderStats>();
        if (hStats)
        {
            hStats.UpdateCoinBalance(coinBalance);
        }

        // Update users at 'users/$userid/coinBalance'
        mDatabaseRef.Child("users").Child(userId).Child("coinBalance").SetValueAsync(coinBalance);
    }

    public void UpdateExperienceBalance(int experienceChange)
    {
        // Levels up at most once per call, and experience restarts at 0 whatever the excess. For
        // example, level 1 with 0 of 100 gaining 250 gives level 2, expRequired 200 and experience
        // 0.
        experienceBalance = experienceBalance + experienceChange;

        // Update users at 'users/$userid/experienceBalance'
        if (experienceBalance >= expRequired)
        {
            level++;
            expRequired = level * 100;
            experienceBalance = 0;

            mDatabaseRef.Child("users").Child(userId).Child("level").SetValueAsync(level);
            mDatabaseRef.Child("users").Child(userId).Child("expRequired").SetValueAsync(expRequired);
        }
        mDatabaseRef.Child("users").Child(userId).Child("experienceBalance").SetValueAsync(experienceBalance);
    }

    public void SaveEmailToDB(string email)
    {
        // Writes at once when userId is known; otherwise WaitToSaveEmail checks every frame until
        // a sign-in sets it.
        if (userId != null && userId.Length > 0)
        {
            mDatabaseRef.Child("users").Child(userId).Child("email").SetValueAsync(email);
        }
        else
        {
            StartCoroutine(WaitToSaveEmail(email));
        }
    }

    public void WriteLastDailyBonusTime()
    {
        System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        int currentTime = (int)(System.DateTime.UtcNow - epochStart).TotalSeconds;

        // After a reset to 0 on load, this makes the streak 1, matching the revert-to-streak-1
        // rule in the load.
        streakBalance++;
        mDatabaseRef.Child("users").Child(userId).Child("lastDailyBonusTime").SetValueAsync(currentTime);
        mDatabaseRef.Child("users").Child(userId).Child("streakBalance").SetValueAsync(streakBalance);
    }


    IEnumerator WaitToSaveEmail(string email)
    {
        // Keeps waiting for as long as this object lives if no sign-in ever sets userId.
        while (userId == null || userId.Length == 0) { yield return null; }

        mDatabaseRef.Child("users").Child(userId).Child("email").SetValueAsync(email);
    }

    IEnumerator WaitToSaveFacebookDisplayName(bool isLinkedGuestUser)
    {
        // Does its work before its only yield, so StartCoroutine assigns the name and starts the
        // load immediately rather than on a later frame.
        displayName = FacebookManager.Instance.FirstName + " " + FacebookManager.Instance.LastName;
        FetchEverythingFromDB(isLinkedGuestUser);

        yield return null;
    }

    public void SavePushNotificationTokenToDB(string pushNotificationToken)
    {
        // Written beside the player's other fields under users/{userId}, so it needs userId to be
        // set first.
        mDatabaseRef.Child("users").Child(userId).Child("pushNotificationToken").SetValueAsync(pushNotificationToken);
    }

    public bool PayForLevel(int fee)
    {
        // For example, 150 coins and a fee of 200 returns false and changes nothing; a fee of 100
        // leaves 50 and returns true.
        if (coinBalance >= fee)
        {
            UpdateCoinsBalance(-fee);
            return true;
        } else
        {
            return false;
        }
    }

    /// <summary>
    /// These getters return the cached values loaded or seeded by FetchEverythingFromDB and kept
    /// current by the Update methods; before the first load completes they hold zero or null.
    /// </summary>
    public int GetRemovedAds()
    {
        return removedAds;
    }

    public int GetCoinBalance()
    {
        return coinBalance;
    }

    public int GetLevelBalance()
    {
        return level;
    }

    public int GetExperienceBalance()
    {
        return experienceBalance;
    }

    public int GetExpRequiredBalance()
    {
        return expRequired;
    }

    public int GetGamesPlayed()
    {
        return gamesPlayed;
    }

    public int GetStreakBalance()
    {
        return streakBalance;
    }

    public int GetGamesWon()
    {
        return gamesWon;
    }

    public int GetGamesLost()
    {
        return gamesLost;
    }

    public string GetUserId()
    {
        return userId;
    }

    public string GetDisplayName()
    {
        return displayName;
    }

}
