/*
 * Subscribes to Firebase Cloud Messaging events when the component starts, sends each registration
 * token it receives to FirebaseManager for storage, and logs the sender of each incoming message.
 */
using UnityEngine;
using Firebase.Messaging;

public class FirebaseNotificationController : MonoBehaviour
{
    private FirebaseManager firebaseManager;

    public void Start()
    {
        firebaseManager = FindObjectOfType<FirebaseManager>();
        if (!firebaseManager) { Debug.LogError(gameObject + " couldn't find FirebaseManager"); }

        FirebaseMessaging.TokenReceived += OnTokenReceived;
        FirebaseMessaging.MessageReceived += OnMessageReceived;
    }

    public void OnTokenReceived(object sender, TokenReceivedEventArgs token)
    {
        Debug.LogError("Received Registration Token: " + token.Token);

        // Start must have found a FirebaseManager before a token arrives, because this reference
        // has no null check.
        firebaseManager.SavePushNotificationTokenToDB(token.Token);
    }

    public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        Debug.LogError("Received a new message from: " + e.Message.From);
    }
}
