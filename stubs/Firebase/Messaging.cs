// Stand-in for Firebase Cloud Messaging (Firebase.Messaging), plain: each handler added to TokenReceived gets a
// new random registration token on the main loop; MessageReceived fires only when a message is sent.
using System;
using UnityEngine;

namespace Firebase.Messaging
{
    public class FirebaseMessage
    {
        public string From { get; set; }
    }

    public class TokenReceivedEventArgs : EventArgs
    {
        public TokenReceivedEventArgs(string token) { Token = token; }
        public string Token { get; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(FirebaseMessage message) { Message = message; }
        public FirebaseMessage Message { get; }
    }

    public static class FirebaseMessaging
    {
        static EventHandler<MessageReceivedEventArgs> messageReceived;

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add { Engine.Post(() => value(null, new TokenReceivedEventArgs(Guid.NewGuid().ToString("N")))); }
            remove { }
        }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived
        {
            add => messageReceived += value;
            remove => messageReceived -= value;
        }

        /// <summary>Delivers the message to this device's MessageReceived handlers on the main loop.</summary>
        public static void Send(FirebaseMessage message)
        {
            Engine.Post(() => messageReceived?.Invoke(null, new MessageReceivedEventArgs(message)));
        }
    }
}
