/*
 * Checks the main menu of a signed-in guest: the header stats, the card counter, the public
 * lobbies and joining them, settings, rewarded ads, store purchases, Facebook linking, logout and
 * push messages. Most tests reach the menu with GuestToMenu. Some then edit the stored user record
 * and Restart so the menu reads the new values. Others tap buttons and compare on-screen text,
 * player prefs and the database. Ad and purchase outcomes are steered through
 * Advertisement.testResult and UnityPurchasing.testPays, which pick what each SDK call reports.
 */
using System.IO;
using Firebase.Messaging;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void HeaderShowsCoinsLevelAndExperience()
    {
        GuestToMenu();
        // The experience shown is experienceBalance over expRequired as a whole percent: 33 of 200
        // is 16.5, shown as 16%.
        Edit("users/" + Uid + "/experienceBalance", 33);
        Edit("users/" + Uid + "/expRequired", 200);
        Edit("users/" + Uid + "/level", 4);
        Restart();
        Assert.Equal(User("coinBalance").ToString(), TextOf("Coins"));
        Assert.Equal("4", TextOf("Level"));
        Assert.Equal("16%", TextOf("Experience"));
    }

    [Fact]
    public void CardsToBuyStayBetweenOneAndSix()
    {
        GuestToMenu();
        // Six adds from the starting single card would reach seven, but the count stops at six,
        // priced at 10 coins a card, and is saved to prefs.
        for (int i = 0; i < 6; i++) Program.Tap("Add Card");
        Assert.Equal("6 Card \n(60 coins)", TextOf("Cards"));
        Assert.Equal(6, PlayerPrefsManager.GetCardsPurchased());
        // Six removes from six would reach zero, but the count stops at one.
        for (int i = 0; i < 6; i++) Program.Tap("Remove Card");
        Assert.Equal("1 Card \n(10 coins)", TextOf("Cards"));
    }

    [Fact]
    public void PublicLobbiesCountDown()
    {
        GuestToMenu();
        string game = (string)Db("multigames/currentLobbyGame");
        // The lobby game and its lettered siblings start in 30 seconds, while the 'a' game started
        // 5 seconds ago, so exactly that lobby shows as begun.
        foreach (string suffix in new[] { "", "b", "c", "d", "e" }) Edit("multigames/" + game + suffix + "/gameStartTime", Now + 30);
        Edit("multigames/" + game + "a/gameStartTime", Now - 5);
        Tap("Play");
        // Either 29 or 30 is accepted because a second may pass between the edit and the read.
        Assert.Matches("^NORMAL GAME BEGINS IN (29|30)$", TextOf("Lobby 1"));
        Assert.Matches("^BLACKOUT GAME BEGINS IN (29|30)$", TextOf("Lobby 6"));
        // Lobby 2 is the 'a' game, which has started, so its button is disabled.
        Assert.Equal("CRAZY L GAME HAS BEGUN", TextOf("Lobby 2"));
        Assert.False(Named("Lobby 2").GetComponent<Button>().interactable);
        Tap("Close Lobbies");
        Assert.False(Shown("Lobbies Panel"));
    }

    [Fact]
    public void JoiningAGamePaysForTheCards()
    {
        GuestToMenu();
        int coins = (int)User("coinBalance");
        Tap("Add Card");
        string game = JoinGame("Lobby 2");
        Assert.Equal(Db("multigames/currentLobbyGame") + "a", game);
        // Two cards at 10 coins each cost 20. The joined game id is the current lobby game with
        // 'a' appended.
        Assert.Equal(coins - 20, (int)User("coinBalance"));
        Assert.Equal(1, (int)User("gamesPlayed"));
        // Joining also stores the lobby's win pattern, Letter_L for Lobby 2, in player prefs.
        Assert.Equal((int)BingoBoardManager.WinPattern.Letter_L, PlayerPrefsManager.GetWinPattern());
    }

    [Fact]
    public void JoiningWithoutCoinsShowsTheCantAffordPanel()
    {
        GuestToMenu();
        // 5 coins is below the 10-coin price of one card, so the join is refused and the scene
        // does not change.
        Edit("users/" + Uid + "/coinBalance", 5);
        Restart();
        Tap("Play");
        Tap("Lobby 1");
        Assert.Equal("01 Main Menu", Scene);
        Assert.True(Shown("Can't Afford Panel"));
        Tap("Close Can't Afford");
        Assert.False(Shown("Can't Afford Panel"));
    }

    [Fact]
    public void SettingsToggleMusicAndSound()
    {
        GuestToMenu();
        Tap("Settings");
        Assert.Equal("MUSIC ON", TextOf("Music"));
        Assert.Equal("SOUND ON", TextOf("Sound"));
        Tap("Music");
        Tap("Sound");
        Assert.Equal("MUSIC OFF", TextOf("Music"));
        Assert.Equal("SOUND OFF", TextOf("Sound"));
        Assert.False(Find<MusicManager>().GetComponent<AudioSource>().isPlaying);
        Assert.False(PlayerPrefsManager.GetMusicSetting());
        Assert.False(PlayerPrefsManager.GetSFXSetting());
        Tap("Music");
        Assert.True(Find<MusicManager>().GetComponent<AudioSource>().isPlaying);
        Tap("Close Settings");
        Assert.False(Shown("Settings Menu"));
    }

    [Fact]
    public void RewardedAdPaysOnlyWhenWatchedToTheEnd()
    {
        GuestToMenu();
        int coins = (int)User("coinBalance");
        Tap("Watch Ad");
        // The default test result is a completed view, which pays 10 coins.
        Assert.Equal("Thanks for watching! Have 10 coins.", TextOf("Ad Status"));
        Assert.Equal(coins + 10, (int)User("coinBalance"));
        Advertisement.testResult = ShowResult.Skipped;
        Tap("Watch Ad");
        Assert.Equal("You must watch the full ad for a bonus.", TextOf("Ad Status"));
        Advertisement.testResult = ShowResult.Failed;
        Tap("Watch Ad");
        Assert.Equal("The ad failed to be shown. Check your connection and try again.", TextOf("Ad Status"));
        // The skipped and failed views each showed their own message and paid nothing.
        Assert.Equal(coins + 10, (int)User("coinBalance"));
        Tap("Close Ad Panel");
        Assert.False(Shown("Ad Panel"));
    }

    [Fact]
    public void PurchasesAreUnpaidUnlessTheStorePays()
    {
        GuestToMenu();
        int coins = (int)User("coinBalance");
        Tap("Buy Coin Pack 3");
        // Until testPays is set, the store reports a failed purchase, logs it with the product id
        // and leaves the coins unchanged.
        Assert.Contains("OnPurchaseFailed: FAIL. Product: 'switch_6_coin_pack_3'", Log);
        Assert.Equal(coins, (int)User("coinBalance"));
        Engine.Run(Find<Purchaser>().RestorePurchases);
        Assert.Contains("RestorePurchases FAIL. Not supported on this platform", Log);
        // Restore fails on this platform, and its button stays hidden.
        Assert.False(Shown("Restore Purchases"));

        UnityPurchasing.testPays = true;
        Tap("Buy Coin Pack 1");
        Tap("Buy Coin Pack 2");
        Tap("Buy Coin Pack 3");
        // The three coin packs together add 10500 coins.
        Assert.Equal(coins + 10500, (int)User("coinBalance"));
        Tap("Remove Ads");
        Assert.Equal(1, (int)User("removedAds"));
        Assert.True(Shown("Ads Removed"));
        Assert.False(Shown("Remove Ads"));
    }

    [Fact]
    public void GuestLinksFacebookThenShares()
    {
        GuestToMenu();
        string guest = Uid;
        Engine.Run(() => Find<FirebaseManager>().UseGuestFBCredentialWithFirebase(""));  // a failed link keeps the guest
        Frames(3);
        Assert.Equal(guest, PlayerPrefsManager.GetGuestUserId());
        Assert.False(Shown("Facebook Menu"));
        // This profile file lets Link Facebook succeed.
        File.WriteAllText(Path.Combine(device, "facebook-account.json"), "{\"id\":\"7\",\"first_name\":\"Ada\",\"last_name\":\"Lovelace\"}");
        Tap("Link Facebook");
        Frames(10);
        Assert.NotEqual(guest, Uid);
        // Linking moves the player to a new uid, deletes the guest record and files the guest id
        // under oldGuests for the new uid with the value false.
        Assert.Null(Db("users/" + guest));
        Assert.False((bool)Db("oldGuests/" + Uid + "/" + guest));
        Assert.Equal("Ada Lovelace", (string)User("displayName"));
        Assert.True(Shown("Facebook Menu"));
        Assert.False(Shown("Guest Menu"));
        Tap("Share");
        Tap("Invite");
        Assert.Contains("Success on share", Log);
        Assert.Contains("Success on Invite", Log);
    }

    [Fact]
    public void LogoutSignsOutAndQuits()
    {
        GuestToMenu();
        PlayerPrefsManager.SetFBAccessToken("token");
        Tap("Logout");
        // Logout asks the engine to quit, clears both cached ids and removes the stored signed-in
        // user file.
        Assert.True(Engine.QuitRequested);
        Assert.Equal("", PlayerPrefsManager.GetGuestUserId());
        Assert.Equal("", PlayerPrefsManager.GetFBAccessToken());
        Assert.False(File.Exists(Path.Combine(device, "firebase-user.json")));
    }

    [Fact]
    public void PushTokenIsSavedAndMessagesLogged()
    {
        GuestToMenu();
        Frames(3);
        // The saved push token is 32 lowercase hex digits.
        Assert.Matches("^[0-9a-f]{32}$", (string)User("pushNotificationToken"));
        FirebaseMessaging.Send(new FirebaseMessage { From = "game server" });
        Frames(3);
        Assert.Contains("Received a new message from: game server", Log);
    }
}
