/*
 * Drives the main menu. Awake collects the tagged screen objects and writes default values for any
 * missing save keys, and then Start restores the switch states, the selected game mode, the high
 * score label and the ad-removal buttons. Choosing a mode goes from ButtonClicked through
 * SetGameLevel, which writes ApplicationModel.currentLevel (1 endless, 2 classic, 3 rush) and
 * refreshes the high score label, and SetHighScore reads that same value. Screens are switched by
 * activating or deactivating every object with the matching tag. Purchase, leaderboard and load
 * actions are passed on to GlobalFunctions.Instance.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SocialPlatforms;
using BayatGames.SaveGameFree;

public class MenuAnimations : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// When this is non-empty, SetDefaultSettings builds the rating link from the iOS template;
    /// when it is empty, it uses the Android template with Application.identifier.
    /// </summary>
    [Tooltip("iOS App ID (number), example: 1122334455")]
    public string iOSAppID = string.Empty;

    /// <summary>
    /// The {0} placeholder in both templates is filled by string.Format in SetDefaultSettings.
    /// </summary>
    private const string AndroidRatingURI = "http://play.google.com/store/apps/details?id={0}";
    private const string iOSRatingURI = "itms://itunes.apple.com/app/id{0}?action=write-review";

    /// <summary>
    /// Assigned once in SetDefaultSettings during Start; RateApp opens it, or logs a warning if it
    /// is empty.
    /// </summary>
    private string url;

    public Text highScoreText;
    public Text playButtonText;

    public Text unlockText;
    public Text endlessPriceText;
    public Text descriptionText;
    public Text oneMonthPriceText;
    public Text foreverPriceText;

    public Button classicButton;
    public Button rushButton;
    public Button endlessButton;

    public GameObject restoreButton;
    public GameObject removeAdMonthButton;
    public GameObject removeForeverButton;

    public Switch musicSwitch;
    public Switch soundSwitch;
    public Switch vibeSwitch;

    private GameObject[] finishObjects;
    /// <summary>
    /// FindGameObjectsWithTag in Awake returns only active objects, so any tagged object that is
    /// inactive at that moment is never shown or hidden by the screen methods.
    /// </summary>
    private GameObject[] mainObjects;
    private GameObject[] settingObjects;
    private GameObject[] helpObjects;
    private GameObject[] buttonObjects;

    #endregion

    #region Unity Methods

    void Awake()
    {
        mainObjects = GameObject.FindGameObjectsWithTag("MainScreen");
        settingObjects = GameObject.FindGameObjectsWithTag("SettingsScreen");
        helpObjects = GameObject.FindGameObjectsWithTag("HelpScreen");
        buttonObjects = GameObject.FindGameObjectsWithTag("GameButtons");

        // Each key is written only when it is absent, so saved scores and preferences survive; the
        // Load calls in Start and the setters depend on these keys already existing.
        if (!SaveGame.Exists("classichighscore"))
        {
            SaveGame.Save("classichighscore", 0);
        }

        if (!SaveGame.Exists("rushhighscore"))
        {
            SaveGame.Save("rushhighscore", 0);
        }

        if (!SaveGame.Exists("endlesshighscore"))
        {
            SaveGame.Save("endlesshighscore", 0);
        }

        if (!SaveGame.Exists ("hasShowInstruction")) {
            SaveGame.Save ("hasShowInstruction", false);
        }

        if (!SaveGame.Exists("music"))
        {
            SaveGame.Save("music", true);
        }

        if (!SaveGame.Exists("sound"))
        {
            SaveGame.Save("sound", true);
        }

        if (!SaveGame.Exists("vibe"))
        {
            SaveGame.Save("vibe", true);
        }

        restoreButton.SetActive(false);
    }

    void Start()
    {
        SetDefaultSelection();
        SetDefaultSettings();

        SetHighScore();

        // Hides the settings and help screens so that only the main screen objects stay visible at
        // launch.
        HideSettingsScreen();
        HideHelpScreen();

        UpdateAdButtons();
    }

    #endregion

    #region Button Click

    /// <summary>
    /// Maps the stored level back to its button: 1 selects endless, 3 selects rush, and any other
    /// value, including 2, falls back to classic. It calls ButtonClicked directly, so no analytics
    /// event is sent and no sound plays.
    /// </summary>
    public void SetDefaultSelection()
    {
        if (ApplicationModel.currentLevel == 1)
        {
            ButtonClicked(endlessButton);
        } else if (ApplicationModel.currentLevel == 3)
        {
            ButtonClicked(rushButton);
        } else
        {
            ButtonClicked(classicButton);
        }
    }

    /// <summary>
    /// Handles a user tap: it logs a "buttonclick" analytics event with the button's name and plays
    /// this object's AudioSource if the saved sound flag is true, then makes the same selection
    /// that ButtonClicked makes.
    /// </summary>
    public void ManualButtonClicked(Button clickedButton)
    {
        Dictionary<string, object> buttonEvent = new Dictionary<string, object>();
        buttonEvent.Add("buttonname", clickedButton.name);
        AnalyticsEvent.Custom("buttonclick", buttonEvent);

        if (SaveGame.Load<bool>("sound"))
        {
            gameObject.GetComponent<AudioSource>().Play();
        }

        ButtonClicked(clickedButton);
    }

    /// <summary>
    /// Buttons are matched by name, so each object tagged GameButtons must have the same name as
    /// the Button passed in. The match grows to 170x170 and every other button shrinks to 120x120.
    /// </summary>
    public void ButtonClicked(Button clickedButton)
    {
        SetGameLevel(clickedButton);

        foreach (GameObject button in buttonObjects)
        {
            if (button.name == clickedButton.name)
            {
                button.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(170, 170);
            }
            else
            {
                button.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(120, 120);
            }
        }
    }

    #endregion 

    #region GameLevel

    /// <summary>
    /// The three labels are cleared first so that leaving the endless mode hides them. The branch
    /// is then chosen by name: "EndlessButton" gives 1, "RushButton" gives 3, and any other name
    /// gives classic, 2.
    /// </summary>
    private void SetGameLevel(Button clickedButton)
    {
        unlockText.enabled = false;
        endlessPriceText.enabled = false;
        descriptionText.enabled = false;

        if (clickedButton.name == "EndlessButton")
        {
            // The unlock text shows whenever endless is not purchased, but the price and
            // description appear only if a cached "endlessprice" exists. currentLevel is still set
            // to 1 even when the mode is locked.
            if (!SaveGame.Load<bool>("endlessPurchased"))
            {
                unlockText.enabled = true;
                if (SaveGame.Exists("endlessprice"))
                {
                    endlessPriceText.text = SaveGame.Load<string>("endlessprice");
                    endlessPriceText.enabled = true;
                    descriptionText.text = "Play at your own pace. No time limit";
                    descriptionText.enabled = true;
                }
            }

            ApplicationModel.currentLevel = 1;
            playButtonText.text = "Endless";
        }
        else if(clickedButton.name == "RushButton")
        {
            ApplicationModel.currentLevel = 3;
            playButtonText.text = "Rush";
        }
        else
        {
            ApplicationModel.currentLevel = 2;
            playButtonText.text = "Classic";
        }

        SetHighScore();
    }

    #endregion

    #region Highscore

    /// <summary>
    /// Rush stores its score as a double and shows it with a "/s" suffix; the other modes use ints.
    /// For example, a rush score of 2.5 displays as "Highscore: 2.5/s".
    /// </summary>
    private void SetHighScore()
    {
        if (ApplicationModel.currentLevel == 1)
        {
            highScoreText.text = "Highscore: " + SaveGame.Load<int>("endlesshighscore");
        }
        else if (ApplicationModel.currentLevel == 3)
        {
            highScoreText.text = "Highscore: " + SaveGame.Load<double>("rushhighscore") + "/s";
        }
        else
        {
            highScoreText.text = "Highscore: " + SaveGame.Load<int>("classichighscore");
        }
    }

    #endregion

    #region Settings

    private void SetDefaultSettings()
    {
        // The switch positions mirror the saved flags, which Awake guarantees exist.
        musicSwitch.isOn = SaveGame.Load<bool>("music");
        soundSwitch.isOn = SaveGame.Load<bool>("sound");
        vibeSwitch.isOn = SaveGame.Load<bool>("vibe");

        url = !string.IsNullOrEmpty(iOSAppID) ? string.Format(iOSRatingURI, iOSAppID) : string.Format(AndroidRatingURI, Application.identifier);
    }

    /// <summary>
    /// The switch is identified by its GameObject name, and the current isOn of the matching field
    /// is saved. Only the music switch also calls UpdateMusic, so playback changes immediately; a
    /// name that matches none of the three does nothing.
    /// </summary>
    public void OnSwitchClick(GameObject aswitch)
    {
        if (aswitch.name == "MusicSwitch")
        {
            SaveGame.Save("music", musicSwitch.isOn);
            GlobalFunctions.Instance.UpdateMusic();
        }

        if (aswitch.name == "SoundSwitch")
        {
            SaveGame.Save("sound", soundSwitch.isOn);
        }

        if (aswitch.name == "VibeSwitch")
        {
            SaveGame.Save("vibe", vibeSwitch.isOn);
        }
    }
    #endregion

    #region In App Purchase

    public void loadGame()
    {
        GlobalFunctions.Instance.loadGame();
    }

    public void RemoveAdOneMonth()
    {
        GlobalFunctions.Instance.NoAdOneMonth();
    }

    public void RemoveAdForever()
    {
        GlobalFunctions.Instance.NoAdForever();
    }

    public void RestorePurchase()
    {
        GlobalFunctions.Instance.Restore();
    }

    #endregion

    #region Screens

    /// <summary>
    /// ShowHelpScreen and ShowSettingsScreen activate their tagged objects and then hide the main
    /// screen. ShowMainScreen reverses this by hiding both of them.
    /// </summary>
    public void ShowHelpScreen()
    {
        AnalyticsEvent.ScreenVisit("HelpScreen");
        foreach (GameObject helpObject in helpObjects)
        {
            helpObject.SetActive(true);
        }
        HideMainScreen();
    }

    public void HideHelpScreen()
    {
        foreach (GameObject helpObject in helpObjects)
        {
            helpObject.SetActive(false);
        }
    }

    public void ShowSettingsScreen()
    {
        AnalyticsEvent.ScreenVisit("SettingsScreen");
        foreach (GameObject settingObject in settingObjects)
        {
            settingObject.SetActive(true);
        }
        HideMainScreen();
    }

    public void HideSettingsScreen()
    {
        foreach(GameObject settingObject in settingObjects)
        {
            settingObject.SetActive(false);
        }
    }

    public void HideMainScreen()
    {
        // Stops any running activity indicator before the screen changes.
        Handheld.StopActivityIndicator();

        foreach (GameObject mainObject in mainObjects)
        {
            mainObject.SetActive(false);
        }
    }

    public void ShowMainScreen()
    {
        AnalyticsEvent.ScreenVisit("MainScreen");
        Handheld.StopActivityIndicator();

        foreach (GameObject mainObject in mainObjects)
        {
            mainObject.SetActive(true);
        }

        HideSettingsScreen();
        HideHelpScreen();
    }

    /// <summary>
    /// The button stays visible only while the saved purchase flag is false.
    /// </summary>
    public void UpdateOneMonthButton()
    {
        removeAdMonthButton.SetActive(!SaveGame.Load<bool>("onemonthPurchased"));
    }

    public void UpdateForeverButton()
    {
        removeForeverButton.SetActive(!SaveGame.Load<bool>("foreverPurchased"));

        // A forever purchase also hides the one-month button, even if the one-month flag is false.
        if (SaveGame.Load<bool>("foreverPurchased"))
        {
            removeAdMonthButton.SetActive(!SaveGame.Load<bool>("foreverPurchased"));
        }
    }

    public void UpdateAdButtons()
    {
        oneMonthPriceText.enabled = false;
        foreverPriceText.enabled = false;

        removeAdMonthButton.SetActive(!SaveGame.Load<bool>("onemonthPurchased"));
        removeForeverButton.SetActive(!SaveGame.Load<bool>("foreverPurchased"));

        if (SaveGame.Load<bool>("foreverPurchased"))
        {
            removeAdMonthButton.SetActive(!SaveGame.Load<bool>("foreverPurchased"));
        }

        // Prices appear only when a cached price string exists and the button is still active, so
        // a bought item never shows a price. This check reads activeSelf after the SetActive calls
        // above, so those calls must come first.
        if (SaveGame.Exists("onemonthprice") && removeAdMonthButton.activeSelf)
        {
            oneMonthPriceText.text = SaveGame.Load<string>("onemonthprice");
            oneMonthPriceText.enabled = true;
        }

        if (SaveGame.Exists("foreverprice") && removeForeverButton.activeSelf)
        {
            foreverPriceText.text = SaveGame.Load<string>("foreverprice");
            foreverPriceText.enabled = true;
        }
    }
    #endregion

    #region Game Center

    public void ShowLeaderboard()
    {
        AnalyticsEvent.ScreenVisit("LeaderboardScreen");
        GlobalFunctions.Instance.ShowLeaderboard();
    }

    #endregion

    #region Ratting and Feedback

    /// <summary>
    /// Logs a screen visit and opens the store link built in SetDefaultSettings.
    /// </summary>
    public void RateApp()
    {
        AnalyticsEvent.ScreenVisit("RateScreen");
        if (!string.IsNullOrEmpty(url))
        {
            Application.OpenURL(url);
        }
        else
        {
            Debug.LogWarning("Unable to open URL, invalid OS");
        }
    }

    #endregion

    #region Error

    /// <summary>
    /// Reuses descriptionText for the error; the next SetGameLevel call disables it again.
    /// </summary>
    public void ShowErrorText()
    {
        descriptionText.text = "Game Center Settings Error";
        descriptionText.enabled = true;
    }

    #endregion
}
