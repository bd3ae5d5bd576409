using System;
using System.IO;
using BayatGames.SaveGameFree;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests : SceneTest
{
    [Fact]
    public void FirstLaunchSeedsSettingsAndShowsClassicWithPrices()
    {
        // A missing key loads as false, so the three true settings show that the first start wrote
        // them.
        Assert.Equal(0, SaveGame.Load<int>("classichighscore"));
        Assert.Equal(0d, SaveGame.Load<double>("rushhighscore"));
        Assert.True(SaveGame.Load<bool>("music") && SaveGame.Load<bool>("sound") && SaveGame.Load<bool>("vibe"));
        // Level 2 goes with Classic, 3 with Rush and 1 with Endless, as the next test shows.
        Assert.Equal(2, ApplicationModel.currentLevel);
        Assert.Equal("Classic", Menu.playButtonText.text);
        Assert.Equal("Highscore: 0", Menu.highScoreText.text);
        Assert.False(Menu.restoreButton.activeSelf);
        Assert.True(Menu.oneMonthPriceText.enabled && Menu.foreverPriceText.enabled);
        Assert.Equal("$0.99", Menu.oneMonthPriceText.text);
        Assert.Equal("$0.99", Menu.foreverPriceText.text);
    }

    [Fact]
    public void ChoosingAModeSetsLevelTextBestAndButtonSizes()
    {
        // A best saved as the double 2.57 shows with a "/s" suffix once Rush is chosen.
        SaveGame.Save("rushhighscore", 2.57);
        Menu.ManualButtonClicked(Menu.rushButton);
        Assert.Equal(3, ApplicationModel.currentLevel);
        Assert.Equal("Rush", Menu.playButtonText.text);
        Assert.Equal("Highscore: 2.57/s", Menu.highScoreText.text);
        // The chosen button grows to 170 wide while the others stay 120 high. The click is logged
        // as a buttonclick event and plays Click once.
        Assert.Equal(170f, Menu.rushButton.GetComponent<RectTransform>().sizeDelta.x);
        Assert.Equal(120f, Menu.classicButton.GetComponent<RectTransform>().sizeDelta.y);
        Assert.Contains("buttonclick  [buttonname, RushButton]", log.ToString());
        Assert.Equal(1, Count("Plays Click"));

        // Endless is not bought, so its unlock text, price and description show; choosing Classic
        // hides all three again.
        Menu.ManualButtonClicked(Menu.endlessButton);
        Assert.Equal(1, ApplicationModel.currentLevel);
        Assert.Equal("Endless", Menu.playButtonText.text);
        Assert.True(Menu.unlockText.enabled && Menu.endlessPriceText.enabled && Menu.descriptionText.enabled);
        Assert.Equal("$0.99", Menu.endlessPriceText.text);

        Menu.ManualButtonClicked(Menu.classicButton);
        Assert.Equal(2, ApplicationModel.currentLevel);
        Assert.False(Menu.unlockText.enabled || Menu.endlessPriceText.enabled || Menu.descriptionText.enabled);
    }

    [Fact]
    public void SettingsSwitchesAreSavedAndApplied()
    {
        // The music is the AudioSource on GlobalFunctions. Turning the switch off saves false and
        // stops it, and turning it back on plays it again.
        AudioSource music = GameObject.Find("GlobalFunctions").GetComponent<AudioSource>();
        Assert.True(Menu.musicSwitch.isOn && music.isPlaying);
        Flip(Menu.musicSwitch);
        Assert.False(SaveGame.Load<bool>("music"));
        Assert.False(music.isPlaying);
        Flip(Menu.musicSwitch);
        Assert.True(music.isPlaying);

        Flip(Menu.soundSwitch);
        Flip(Menu.vibeSwitch);
        Assert.False(SaveGame.Load<bool>("sound") || SaveGame.Load<bool>("vibe"));
        // With sound off, the next mode click plays no Click.
        Menu.ManualButtonClicked(Menu.rushButton);
        Assert.Equal(0, Count("Plays Click"));
    }

    [Fact]
    public void ScreensAreShownAndHidden()
    {
        // The settings and help panels start inactive, so Find returns null for them; the main
        // panel is held so its deactivation can be checked.
        GameObject main = GameObject.Find("MainPanel");
        Assert.Null(GameObject.Find("SettingsPanel"));
        Assert.Null(GameObject.Find("HelpPanel"));
        Menu.ShowSettingsScreen();
        Assert.False(main.activeSelf);
        Assert.NotNull(GameObject.Find("MusicSwitch"));
        Menu.ShowMainScreen();
        Assert.True(main.activeSelf);
        Assert.Null(GameObject.Find("SettingsPanel"));
        Menu.ShowHelpScreen();
        Assert.NotNull(GameObject.Find("HelpPanel"));
        // The help screen hides the mode buttons too.
        Assert.Null(GameObject.Find("ClassicButton"));
    }

    [Fact]
    public void PlayStartsTheChosenModeButEndlessStartsItsPurchaseUntilBought()
    {
        // An unapproved endless press starts a purchase that the store declines, and the menu
        // stays. Rush starts the game, whose score text reads 1/s one frame later.
        Play(Menu.endlessButton);
        Assert.Contains("OnPurchaseFailed: FAIL. Product: 'endless_mode'", log.ToString());
        Assert.NotNull(Menu);

        Play(Menu.rushButton);
        Engine.Step(Scenes.Frame);
        Assert.NotNull(Game);
        Assert.Equal("Score: 1/s", Game.scoreText.text);
    }

    [Fact]
    public void EndlessOncePaidForIsUnlockedAndPlays()
    {
        // A paid endless saves endlessPurchased and hides the unlock text but stays on the menu;
        // loadGame starts the round.
        StandInStore.current.Approve(Purchaser.kProductIDEndlessMode);
        Play(Menu.endlessButton);
        Assert.True(SaveGame.Load<bool>("endlessPurchased"));
        Assert.False(Menu.unlockText.enabled);

        Menu.loadGame();
        Engine.Step(Scenes.Frame);
        Assert.Equal("Score: 0", Game.scoreText.text);
    }

    [Fact]
    public void UnpaidStoreKeepsEverythingLockedAndRestoreFindsNothing()
    {
        // Both ad purchases are declined. RestorePurchase on the starting platform only logs that
        // it is unsupported. On iPhone it runs, finds nothing bought, and resets a saved true
        // foreverPurchased to false, so both ad buttons stay.
        Menu.RemoveAdOneMonth();
        Menu.RemoveAdForever();
        Assert.Equal(2, Count("OnPurchaseFailed"));
        Menu.RestorePurchase();
        Assert.Contains("RestorePurchases FAIL. Not supported on this platform", log.ToString());

        Application.platform = RuntimePlatform.IPhonePlayer;
        SaveGame.Save("foreverPurchased", true);
        Menu.RestorePurchase();
        Assert.False(SaveGame.Load<bool>("foreverPurchased") || SaveGame.Load<bool>("endlessPurchased"));
        Assert.True(Menu.removeAdMonthButton.activeSelf && Menu.removeForeverButton.activeSelf);
        Assert.Equal("$0.99", Menu.foreverPriceText.text);
    }

    [Fact]
    public void OneMonthRemovalHidesItsButtonUntilItsReceiptExpires()
    {
        StandInStore.current.Approve(Purchaser.kProductIDOneMonthNoAd);
        // Bought now, the month removal saves its flag and hides its own button, while the forever
        // button stays.
        Menu.RemoveAdOneMonth();
        Assert.True(SaveGame.Load<bool>("onemonthPurchased"));
        Assert.False(Menu.removeAdMonthButton.activeSelf);
        Assert.True(Menu.removeForeverButton.activeSelf);

        // A second purchase dated 32 days back is treated as expired, so the flag is saved false
        // and the month button and its price come back.
        StandInStore.current.Approve(Purchaser.kProductIDOneMonthNoAd, DateTime.UtcNow.AddDays(-32));
        Menu.RemoveAdOneMonth();
        Assert.False(SaveGame.Load<bool>("onemonthPurchased"));
        Assert.True(Menu.removeAdMonthButton.activeSelf && Menu.oneMonthPriceText.enabled);
    }

    [Fact]
    public void ForeverRemovalHidesBothAdButtons()
    {
        StandInStore.current.Approve(Purchaser.kProductIDForeverNoAd);
        Menu.RemoveAdForever();
        Assert.True(SaveGame.Load<bool>("foreverPurchased"));
        Assert.False(Menu.removeAdMonthButton.activeSelf || Menu.removeForeverButton.activeSelf);
        Assert.False(Menu.oneMonthPriceText.enabled || Menu.foreverPriceText.enabled);
    }

    [Fact]
    public void ReceiptTheValidatorRefusesUnlocksNothing()
    {
        var forged = new Product(Purchaser.kProductIDEndlessMode)
        {
            receipt = "{\"Store\":\"GooglePlay\",\"TransactionID\":\"1\",\"Payload\":\"{\\\"json\\\":\\\"{\\\\\\\"productId\\\\\\\":\\\\\\\"endless_mode\\\\\\\"}\\\",\\\"signature\\\":\\\"\\\"}\"}"
        };
        Assert.Equal(Purchaser.kProductIDEndlessMode, new GooglePurchaseData(forged.receipt).json.productId);
        Store.ProcessPurchase(new PurchaseEventArgs(forged));
        Assert.False(SaveGame.Load<bool>("endlessPurchased"));
        Assert.Contains("IAPSecurityException", log.ToString());
    }

    [Fact]
    public void PurchasesComeBackWithTheirReceiptsAtTheNextStart()
    {
        StandInStore.current.Approve(Purchaser.kProductIDForeverNoAd);
        Menu.RemoveAdForever();
        SaveGame.Save("foreverPurchased", false);
        typeof(Purchaser).GetField("m_StoreController", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        SceneManager.LoadScene("Menu");
        Engine.Step(Scenes.Frame);
        Assert.True(SaveGame.Load<bool>("foreverPurchased"));
        Assert.False(SaveGame.Load<bool>("endlessPurchased"));
        Assert.False(Menu.removeForeverButton.activeSelf);
    }

    [Fact]
    public void LeaderboardShowsWhenSignedInElseTheErrorText()
    {
        // While signed in, the leaderboard shows; once signed out, the description text shows the
        // error instead.
        Menu.ShowLeaderboard();
        Assert.Contains("Leaderboard shown", log.ToString());
        Social.localUser.authenticated = false;
        Menu.ShowLeaderboard();
        Assert.True(Menu.descriptionText.enabled);
        Assert.Equal("Game Center Settings Error", Menu.descriptionText.text);
    }

    [Fact]
    public void RatingOpensTheAndroidStorePage()
    {
        // On the starting platform, rating opens the Play Store page for the app's id.
        Menu.RateApp();
        Assert.Contains("Opens http://play.google.com/store/apps/details?id=com.example.startap", log.ToString());
    }

    [Fact]
    public void RatingOpensTheIOSStorePageWhenAnAppIDIsSet()
    {
        // Adds a step to the Menu scene's builder that sets iOSAppID, then reloads the scene so
        // the id is set before rating; the link then uses it.
        SceneManager.sceneBuilders["Menu"] += () => GameObject.Find("MainScript").GetComponent<MenuAnimations>().iOSAppID = "1122334455";
        SceneManager.LoadScene("Menu");
        Engine.Step(Scenes.Frame);
        Menu.RateApp();
        Assert.Contains("Opens itms://itunes.apple.com/app/id1122334455?action=write-review", log.ToString());
    }

    [Fact]
    public void ShareSavesAScreenshotAndSharesIt()
    {
        // The screenshot is written after a frame. Its first four bytes match the PNG signature,
        // and the share sheet gets the subject, the text and the file's path.
        GameObject.Find("MainScript").GetComponent<ShareController>().ShareSomething();
        Engine.Step(Scenes.Frame);
        string path = Path.Combine(Application.temporaryCachePath, "shared img.png");
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(path)[..4]);
        Assert.Contains($"Share sheet: \"Can you beat the score?\" http://game.example/download {path}", log.ToString());
    }
}
