using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using BayatGames.SaveGameFree;

/// <summary>
/// Lives through every scene load and joins the scenes' buttons to scene loading, the store, the
/// leaderboard, the ads and the music, which plays from this object's AudioSource.
/// </summary>
public class GlobalFunctions : MonoBehaviour
{
    public static GlobalFunctions Instance;

    void Awake()
    {
        // The first copy stays; the copy in a reloaded menu removes itself.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        Social.localUser.Authenticate(success => Debug.Log("Signed in: " + success));
        UpdateMusic();
    }

    /// <summary>
    /// Plays the chosen mode. Endless opens only once bought; until then Play starts its purchase.
    /// </summary>
    public void loadGame()
    {
        if (ApplicationModel.currentLevel == 1 && !SaveGame.Load<bool>("endlessPurchased"))
        {
            MenuPurchaser().BuyEndlessMode();
            return;
        }

        SceneManager.LoadScene("Game");
    }

    public void loadMenu()
    {
        SceneManager.LoadScene("Menu");
    }

    public void NoAdOneMonth()
    {
        MenuPurchaser().BuyNoAdOneMonth();
    }

    public void NoAdForever()
    {
        MenuPurchaser().BuyNoAdForever();
    }

    public void Restore()
    {
        MenuPurchaser().RestorePurchases();
    }

    private Purchaser MenuPurchaser()
    {
        return GameObject.Find("Purchaser").GetComponent<Purchaser>();
    }

    public void ShowLeaderboard()
    {
        if (Social.localUser.authenticated)
        {
            Social.ShowLeaderboardUI();
        }
        else
        {
            GameObject.Find("MainScript").GetComponent<MenuAnimations>().ShowErrorText();
        }
    }

    public void SubmitScoreToLeaderboard(long score, string leaderboardID)
    {
        Social.ReportScore(score, leaderboardID, success => Debug.Log("Score reported: " + success));
    }

    /// <summary>
    /// Either ad removal, for a month or for ever, skips the ad.
    /// </summary>
    public void ShowInterstitial()
    {
        if (!SaveGame.Load<bool>("onemonthPurchased") && !SaveGame.Load<bool>("foreverPurchased"))
        {
            Advertisement.Show();
        }
    }

    /// <summary>
    /// Plays the music while the music setting is on and stops it when it is off.
    /// </summary>
    public void UpdateMusic()
    {
        AudioSource music = GetComponent<AudioSource>();
        if (!SaveGame.Load<bool>("music"))
        {
            music.Stop();
        }
        else if (!music.isPlaying)
        {
            music.Play();
        }
    }
}
