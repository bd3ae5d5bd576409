using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Does the host's part that Unity would: builds the Menu and Game scenes with every object, tag,
/// name, prefab and field that the scripts look up (art and audio are blank placeholders), and runs
/// frames, feeding taps, on a 1080x1920 phone screen.
/// </summary>
public static class Scenes
{
    public const float Frame = 0.02f;

    /// <summary>Starts the game with its saves and cache under the folder: the Menu scene and its first frame.</summary>
    public static void Start(string folder)
    {
        // Clears every object, pending invoke, routine and delayed destroy and zeroes the clocks,
        // so a second Start begins as fresh as the first.
        Engine.Reset();
        Screen.width = 1080;
        Screen.height = 1920;
        Screen.safeArea = new Rect(0, 0, 1080, 1920);
        Application.identifier = "com.example.startap";
        Application.persistentDataPath = Path.Combine(folder, "save");
        Application.temporaryCachePath = Directory.CreateDirectory(Path.Combine(folder, "cache")).FullName;
        SceneManager.sceneBuilders["Menu"] = BuildMenu;
        SceneManager.sceneBuilders["Game"] = BuildGame;
        // Loading kills every object not kept by DontDestroyOnLoad, zeroes timeSinceLevelLoad and
        // then calls BuildMenu.
        SceneManager.LoadScene("Menu");
        // One frame so the menu's behaviours get Awake and Start before the caller reads their
        // texts.
        Engine.Step(Frame);
    }

    public static void Run(float seconds)
    {
        // Steps are counted by adding Frame until t reaches seconds, so Run(2f) is about 100
        // frames, zero or negative seconds run none, and float rounding may add one more frame.
        for (float t = 0f; t < seconds; t += Frame)
        {
            Engine.Step(Frame);
        }
    }

    /// <summary>Taps the screen where the world position shows, in the next frame.</summary>
    public static void Tap(Vector3 position)
    {
        // The world position goes through the main camera to screen pixels, and the press lasts
        // one frame because Step clears input at its end.
        Input.Press(Camera.main.WorldToScreenPoint(position));
        Engine.Step(Frame);
    }

    /// <summary>
    /// Gives the first live object tagged Spawned, or null; the star prefab itself is out of the
    /// live list, so only its copies count.
    /// </summary>
    public static GameObject Star() => GameObject.FindGameObjectsWithTag("Spawned").FirstOrDefault();

    /// <summary>Plays a Classic or Rush round: taps that many stars as they appear, then lets the next one pass until the end screen shows.</summary>
    public static ParticleController PlayRound(int taps)
    {
        var game = GameObject.Find("MainScript").GetComponent<ParticleController>();
        // Waits until two seconds after the Game scene loaded; if that time has already passed,
        // the argument is negative and nothing runs.
        Run(2f - Time.timeSinceLevelLoad);
        // Ends once the final score text is active in hierarchy, or after 120 seconds of level
        // time if it never shows.
        while (!game.finalScoreText.gameObject.activeInHierarchy && Time.timeSinceLevelLoad < 120f)
        {
            if (taps > 0 && Star() != null)
            {
                // A tap costs one frame, and the count falls only when a star was there to tap;
                // once it reaches zero, stars are left to pass.
                Tap(Star().transform.position);
                taps--;
            }
            else
            {
                Engine.Step(Frame);
            }
        }
        return game;
    }

    static GameObject Make(string name, GameObject parent = null, string tag = "Untagged")
    {
        var made = new GameObject(name) { tag = tag };
        made.transform.SetParent(parent?.transform, false);
        return made;
    }

    static Text Label(string name, GameObject parent) => Make(name, parent).AddComponent<Text>();

    static AudioSource Audio(GameObject owner, string clip)
    {
        AudioSource source = owner.AddComponent<AudioSource>();
        source.clip = new AudioClip { name = clip };
        return source;
    }

    static void BuildMenu()
    {
        // The AudioSource is added before GlobalFunctions so its music calls find it; a reloaded
        // menu builds a second copy, which GlobalFunctions' Awake destroys.
        Audio(Make("GlobalFunctions"), "Music").gameObject.AddComponent<GlobalFunctions>();
        Make("Purchaser").AddComponent<Purchaser>();

        GameObject main = Make("MainPanel", null, "MainScreen");
        GameObject settings = Make("SettingsPanel", null, "SettingsScreen");
        Make("HelpPanel", null, "HelpScreen");

        GameObject script = Make("MainScript");
        Audio(script, "Click");
        script.AddComponent<ShareController>();
        MenuAnimations menu = script.AddComponent<MenuAnimations>();
        menu.highScoreText = Label("HighScoreText", main);
        menu.playButtonText = Label("PlayButtonText", main);
        menu.unlockText = Label("UnlockText", main);
        menu.endlessPriceText = Label("EndlessPriceText", main);
        menu.descriptionText = Label("DescriptionText", main);
        menu.oneMonthPriceText = Label("OneMonthPriceText", main);
        menu.foreverPriceText = Label("ForeverPriceText", main);
        menu.classicButton = ModeButton("ClassicButton", main);
        menu.rushButton = ModeButton("RushButton", main);
        menu.endlessButton = ModeButton("EndlessButton", main);
        menu.restoreButton = Make("RestoreButton", main);
        menu.removeAdMonthButton = Make("RemoveAdMonthButton", main);
        menu.removeForeverButton = Make("RemoveForeverButton", main);
        menu.musicSwitch = Make("MusicSwitch", settings).AddComponent<Switch>();
        menu.soundSwitch = Make("SoundSwitch", settings).AddComponent<Switch>();
        menu.vibeSwitch = Make("VibeSwitch", settings).AddComponent<Switch>();
    }

    static Button ModeButton(string name, GameObject parent)
    {
        // Mode buttons are tagged GameButtons and get a RectTransform, which replaces the object's
        // plain Transform.
        GameObject button = Make(name, parent, "GameButtons");
        button.AddComponent<RectTransform>();
        return button.AddComponent<Button>();
    }

    static void BuildGame()
    {
        GameObject camera = Make("Main Camera", null, "MainCamera");
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0f, 0f, -10f);
        GameObject canvas = Make("Canvas");

        SoundManager sound = Make("SoundObject").AddComponent<SoundManager>();
        sound.MusicSource = sound.gameObject.AddComponent<AudioSource>();
        sound.starBurstClip = new AudioClip { name = "StarBurst" };
        sound.shootingStarBurstClip = new AudioClip { name = "ShootingStarBurst" };
        sound.explosionClip = new AudioClip { name = "Explosion" };
        sound.pulsarExplosionClip = new AudioClip { name = "PulsarExplosion" };

        // Destroyer triggers in a ring around the play area remove the bonus objects that fly out.
        for (int i = 0; i < 8; i++)
        {
            GameObject destroyer = Make("Destroyer");
            destroyer.AddComponent<ObjectDestroyer>();
            SphereCollider zone = destroyer.AddComponent<SphereCollider>();
            zone.radius = 6f;
            zone.isTrigger = true;
            // Each destroyer sits 13 units out at 45° steps: i = 0 gives (0, 13, 0), and i = 2
            // turns that 90° about z to (-13, 0, 0).
            destroyer.transform.position = Quaternion.Euler(0f, 0f, i * 45f) * new Vector3(0f, 13f, 0f);
        }

        // The end screen's objects hang under this panel, so finalScoreText counts as active in
        // hierarchy only while this panel is active.
        GameObject finish = Make("GameOverPanel", canvas, "ShowOnFinish");
        Make("ReplayButton", finish);
        Make("MenuButton", finish);

        ParticleController game = Make("MainScript").AddComponent<ParticleController>();
        game.instructionText = Make("InstructionText", canvas);
        game.newBestScoreImage = Make("NewBestScoreImage", finish);
        game.scoreText = Label("ScoreText", canvas);
        game.finalScoreText = Label("FinalScoreText", finish);
        game.bestScoreText = Label("BestScoreText", finish);
        game.starps = Particles("Star", 0f, "Spawned");
        game.starps.gameObject.AddComponent<SphereCollider>();
        game.burstps = Particles("Burst", 0.5f);
        game.explosionps = Particles("Explosion", 1f);
        game.playerExplosionps = Particles("PlayerExplosion", 1f);
        game.shootingStarExplosionps = Particles("ShootingStarExplosion", 0.5f);
        game.meteorExplosionps = Particles("MeteorExplosion", 0.5f);
        game._prefabs = new[] { Bonus("ShootingStar"), Bonus("Meteor") };
        game.bonusText = FloatingText("BonusText");
        game.negativeText = FloatingText("NegativeText");
    }

    static ParticleSystem Particles(string name, float lifetime, string tag = "Untagged")
    {
        // The object leaves the scene's list before the particle system is added, so Find, tag
        // searches and Update skip the prefab.
        ParticleSystem particles = Engine.Prefab(Make(name, null, tag)).AddComponent<ParticleSystem>();
        particles.main.startLifetime.constant = lifetime;
        return particles;
    }

    static GameObject Bonus(string tag)
    {
        GameObject bonus = Engine.Prefab(Make(tag, null, tag));
        bonus.AddComponent<StarDestroyer>();
        bonus.AddComponent<Rigidbody>();
        SphereCollider body = bonus.AddComponent<SphereCollider>();
        body.radius = 0.3f;
        body.isTrigger = true;
        return bonus;
    }

    static Text FloatingText(string name)
    {
        Text text = Label(name, null);
        text.gameObject.AddComponent<TextDestroyer>();
        // Prefab on the Text removes its owning object from the scene and hands back the Text
        // itself.
        return Engine.Prefab(text);
    }
}
