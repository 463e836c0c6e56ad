// Stand-in for the Facebook SDK for Unity (Facebook.Unity), a plain sign-in service: logging in uses the account
// written in facebook-account.json in the device folder (id, first_name, last_name, optional email) and the
// session is kept there as facebook-session.json; the Graph API answers /me fields and a blank picture from
// that account; shares and app requests are printed and reported as sent. Every callback comes later, on the
// main loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { Texture2D Texture { get; } }
    public interface IAppLinkResult : IResult { string Url { get; } }
    public interface IAccessTokenRefreshResult : IResult { AccessToken AccessToken { get; } }

    class Result : ILoginResult, IGraphResult, IAppLinkResult, IAccessTokenRefreshResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
        public string RawResult { get; set; }
        public bool Cancelled => false;
        public AccessToken AccessToken { get; set; }
        public Texture2D Texture { get; set; }
        public string Url => null;
    }

    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId) { TokenString = tokenString; UserId = userId; ExpirationTime = DateTime.UtcNow.AddDays(60); }
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; }
        public string UserId { get; }
        public DateTime ExpirationTime { get; internal set; }
    }

    public static class FB
    {
        static string Folder => Application.persistentDataPath;
        static string SessionFile => Path.Combine(Folder, "facebook-session.json");

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            if (File.Exists(SessionFile))
            {
                JsonNode session = JsonNode.Parse(File.ReadAllText(SessionFile));
                AccessToken.CurrentAccessToken = new AccessToken((string)session["token"], (string)session["id"]);
            }
            Engine.Post(() => onInitComplete?.Invoke());
        }

        public static void ActivateApp() { }

        static JsonObject Account()
        {
            string file = Path.Combine(Folder, "facebook-account.json");
            return File.Exists(file) ? (JsonObject)JsonNode.Parse(File.ReadAllText(file)) : null;
        }

        static void Answer<T>(FacebookDelegate<T> callback, Result result) where T : IResult
        {
            if (callback != null) Engine.Post(() => callback((T)(IResult)result));
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            JsonObject account = Account();
            if (account == null)
            {
                Answer(callback, new Result { Error = "No Facebook account on this device" });
                return;
            }
            AccessToken.CurrentAccessToken = new AccessToken("fb-" + Guid.NewGuid().ToString("N"), (string)account["id"]);
            File.WriteAllText(SessionFile, new JsonObject { ["token"] = AccessToken.CurrentAccessToken.TokenString, ["id"] = (string)account["id"] }.ToJsonString());
            Answer(callback, new Result { AccessToken = AccessToken.CurrentAccessToken, RawResult = "{}" });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            File.Delete(SessionFile);
        }

        /// <summary>Answers "/me?fields=a,b" with the account's fields (a missing one is a missing key) and "/me/picture…" with a blank texture.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            JsonObject account = IsLoggedIn ? Account() : null;
            Result result = new Result();
            if (account == null) result.Error = "Not logged in";
            else if (query.StartsWith("/me/picture")) result.Texture = new Texture2D(128, 128) { name = "profile picture" };
            else
                foreach (string field in query.Substring(query.IndexOf("fields=") + 7).Split(','))
                    if (account[field] != null) result.ResultDictionary[field] = (string)account[field];
            result.RawResult = result.Error == null ? "{" + string.Join(",", result.ResultDictionary.Select(p => "\"" + p.Key + "\":\"" + p.Value + "\"")) + "}" : null;
            Answer(callback, result);
        }

        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback) => Answer(callback, new Result { RawResult = "{}" });

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IResult> callback = null)
        {
            Debug.Log("Facebook share: " + link + " \"" + linkName + "\"");
            Answer(callback, new Result { RawResult = "{\"postId\":\"" + Guid.NewGuid().ToString("N") + "\"}" });
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IResult> callback = null)
        {
            Debug.Log("Facebook app request: \"" + message + "\"" + (filters == null ? "" : " to " + string.Join(",", filters)));
            Answer(callback, new Result { RawResult = "{\"request\":\"" + Guid.NewGuid().ToString("N") + "\"}" });
        }

        public static class Mobile
        {
            public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback = null)
            {
                if (AccessToken.CurrentAccessToken != null) AccessToken.CurrentAccessToken.ExpirationTime = DateTime.UtcNow.AddDays(60);
                Answer(callback, new Result { AccessToken = AccessToken.CurrentAccessToken, RawResult = "{}" });
            }
        }
    }
}
