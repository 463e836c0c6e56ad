// Stand-in for Firebase Auth (Firebase.Auth), a plain sign-in service: accounts are kept in accounts.json beside
// the database file, the signed-in user in the device folder, restored at the next start. Sign-ins complete
// on the main loop, then StateChanged fires.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Facebook.Unity;
using UnityEngine;

namespace Firebase.Auth
{
    public class FirebaseUser
    {
        internal FirebaseUser(string userId) { UserId = userId; }
        public string UserId { get; }
        /// <summary>The providers' profile names are not kept here.</summary>
        public string DisplayName => null;
    }

    public class Credential
    {
        internal readonly string facebookToken;
        internal Credential(string facebookToken) { this.facebookToken = facebookToken; }
    }

    public static class FacebookAuthProvider
    {
        public static Credential GetCredential(string accessToken) => new Credential(accessToken);
    }

    public class FirebaseAuth
    {
        static FirebaseAuth instance;

        readonly JsonFile accounts = new JsonFile(Path.Combine(Path.GetDirectoryName(FirebaseApp.DefaultInstance.Options.DatabaseUrl), "accounts.json"));
        readonly string userFile = Path.Combine(Application.persistentDataPath, "firebase-user.json");

        public event EventHandler StateChanged;
        public FirebaseUser CurrentUser { get; private set; }

        FirebaseAuth()
        {
            if (File.Exists(userFile))
            {
                JsonObject saved = (JsonObject)JsonNode.Parse(File.ReadAllText(userFile));
                CurrentUser = new FirebaseUser((string)saved["uid"]);
                Engine.Post(() => StateChanged?.Invoke(this, EventArgs.Empty));
            }
        }

        public static FirebaseAuth DefaultInstance => instance ??= new FirebaseAuth();

        public Task<FirebaseUser> SignInAnonymouslyAsync() => SignIn(_ => NewId());

        public Task<FirebaseUser> CreateUserWithEmailAndPasswordAsync(string email, string password) => SignIn(root =>
        {
            if (Accounts(root, "email")[email ?? ""] != null) throw new InvalidOperationException("The email address is already in use by another account.");
            // Only an empty address or password is refused here, whereas Firebase also rejects a
            // malformed address and a password shorter than six characters.
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password)) throw new ArgumentException("An email address and a password must be given.");
            string uid = NewId();
            Accounts(root, "email")[email] = new JsonObject { ["uid"] = uid, ["password"] = Hash(password) };
            return uid;
        });

        public Task<FirebaseUser> SignInWithEmailAndPasswordAsync(string email, string password) => SignIn(root =>
        {
            JsonNode account = Accounts(root, "email")[email ?? ""];
            if (account == null || (string)account["password"] != Hash(password ?? ""))
                throw new InvalidOperationException("The email address or the password is wrong.");
            return (string)account["uid"];
        });

        /// <summary>Takes the token of the Facebook session on this device; one Facebook account has one uid.</summary>
        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential) => SignIn(root =>
        {
            AccessToken token = AccessToken.CurrentAccessToken;
            // The token is only compared with the Facebook session now open on this device,
            // whereas Firebase verifies the token with Facebook itself.
            if (string.IsNullOrEmpty(credential.facebookToken) || token == null || token.TokenString != credential.facebookToken)
                throw new InvalidOperationException("The supplied auth credential is malformed or has expired.");
            JsonObject facebook = Accounts(root, "facebook");
            if (facebook[token.UserId] == null) facebook[token.UserId] = NewId();
            return (string)facebook[token.UserId];
        });

        public void SignOut()
        {
            File.Delete(userFile);
            if (CurrentUser == null) return;
            CurrentUser = null;
            Engine.Post(() => StateChanged?.Invoke(this, EventArgs.Empty));
        }

        Task<FirebaseUser> SignIn(Func<JsonObject, string> account) => FirebaseApp.Later(() =>
        {
            string uid = accounts.Update(account, true);
            CurrentUser = new FirebaseUser(uid);
            File.WriteAllText(userFile, new JsonObject { ["uid"] = uid }.ToJsonString());
            return CurrentUser;
        }, () => StateChanged?.Invoke(this, EventArgs.Empty));

        static JsonObject Accounts(JsonObject root, string kind) => (JsonObject)(root[kind] ??= new JsonObject());
        static string NewId() => Guid.NewGuid().ToString("N").Substring(0, 28);
        static string Hash(string password) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
    }
}
