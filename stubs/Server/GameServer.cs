// Stand-in for the game's server (plain): it keeps a lobby open. At start, and whenever the current lobby's games
// have begun, it writes multigames/currentLobbyGame = a new name and, for that name and the name plus a..e, the
// same gameStartTime a minute ahead (unix seconds), the 75 balls shuffled under keys 0..74, playerCount 0,
// unoCount 0 and winnerName "". The check and the write hold the database file, so two processes open one lobby.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Firebase.Database;
using UnityEngine;

namespace Server
{
    public static class GameServer
    {
        public const int LeadSeconds = 60;

        public static void Start()
        {
            KeepLobbyOpen();
            Engine.BeforeFrame += () => { if (Engine.frameCount % 50 == 0) KeepLobbyOpen(); };
        }

        static void KeepLobbyOpen()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            FirebaseDatabase.DefaultInstance.file.Update(root =>
            {
                string current = (string)FirebaseDatabase.Get(root, "multigames/currentLobbyGame");
                JsonNode start = current == null ? null : FirebaseDatabase.Get(root, "multigames/" + current + "/gameStartTime");
                if (start != null && (long)start > now) return false;
                long startTime = now + LeadSeconds;
                string name = "lobby" + startTime;
                FirebaseDatabase.Set(root, "multigames/currentLobbyGame", name);
                foreach (string suffix in new[] { "", "a", "b", "c", "d", "e" })
                {
                    System.Random random = new System.Random();
                    JsonObject balls = new JsonObject();
                    int i = 0;
                    foreach (string ball in Enumerable.Range(1, 75).OrderBy(_ => random.Next()).Select(n => "BINGO"[(n - 1) / 15] + n.ToString()))
                        balls[(i++).ToString()] = ball;
                    FirebaseDatabase.Set(root, "multigames/" + name + suffix, new JsonObject
                    {
                        ["gameStartTime"] = startTime, ["ballStrings"] = balls, ["playerCount"] = 0, ["unoCount"] = 0, ["winnerName"] = "",
                    });
                }
                return true;
            }, true);
        }
    }
}
