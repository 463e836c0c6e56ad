// Stand-in for the game's two Firebase cloud functions (a replacement of the server side): FirebaseManager posts
// to them through UnityWebRequest, and they read and write the same database. checkUserName answers 421 when
// displayNames/<desiredDisplayName> exists, else 200; deleteGuestUser removes users/<userId> and answers 200.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using Firebase.Database;
using UnityEngine.Networking;

namespace Server
{
    public static class CloudFunctions
    {
        const string Root = "https://us-central1-your-project-id.cloudfunctions.net/";

        /// <summary>Makes the two functions answer their URLs in this process.</summary>
        public static void Deploy()
        {
            UnityWebRequest.handlers = new Dictionary<string, Func<string, (long, string)>>
            {
                [Root + "checkUserName"] = CheckUserName,
                [Root + "deleteGuestUser"] = DeleteGuestUser,
            };
        }

        static (long, string) CheckUserName(string body)
        {
            string name = (string)JsonNode.Parse(body)["desiredDisplayName"];
            bool taken = FirebaseDatabase.DefaultInstance.file.Update(root => FirebaseDatabase.Get(root, "displayNames/" + name) != null, false);
            return taken ? (421, "{\"error\":\"Username already in use\"}") : (200, "{\"result\":\"ok\"}");
        }

        static (long, string) DeleteGuestUser(string body)
        {
            string userId = (string)JsonNode.Parse(body)["userId"];
            FirebaseDatabase.DefaultInstance.file.Update(root => { FirebaseDatabase.Set(root, "users/" + userId, null); return true; }, true);
            return (200, "{\"result\":\"deleted\"}");
        }
    }
}
