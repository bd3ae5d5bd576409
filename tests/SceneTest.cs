using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// The engine stand-in and the scripts keep static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts the game as a fresh install would: new save folder, Menu scene, no store connection.</summary>
public abstract class SceneTest : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "startap-test-" + Guid.NewGuid().ToString("N"));
    readonly TextWriter console = Console.Out;
    protected readonly StringWriter log = new StringWriter();

    protected SceneTest()
    {
        typeof(Purchaser).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        StandInStore.current = null;
        ApplicationModel.currentLevel = 0;
        Application.platform = RuntimePlatform.Android;
        Console.SetOut(log);
        Scenes.Start(folder);
    }

    public void Dispose()
    {
        Console.SetOut(console);
        Directory.Delete(folder, true);
    }

    protected static MenuAnimations Menu => GameObject.Find("MainScript").GetComponent<MenuAnimations>();

    protected static ParticleController Game => GameObject.Find("MainScript").GetComponent<ParticleController>();

    protected static Purchaser Store => GameObject.Find("Purchaser").GetComponent<Purchaser>();

    /// <summary>Chooses the mode as a player would and presses Play.</summary>
    protected static void Play(Button mode)
    {
        Menu.ManualButtonClicked(mode);
        Menu.loadGame();
    }

    protected static void Flip(Switch toggle)
    {
        toggle.isOn = !toggle.isOn;
        Menu.OnSwitchClick(toggle.gameObject);
    }

    protected int Count(string line) => log.ToString().Split(line).Length - 1;
}
