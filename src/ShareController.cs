/*
 * Captures the full screen to a PNG in the temporary cache and opens the native share sheet with
 * it; a coroutine delays the capture until the frame has rendered.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using System.IO;

public class ShareController : MonoBehaviour
{
    public void ShareSomething()
    {
        AnalyticsEvent.ScreenVisit("Share");
        StartCoroutine(TakeSSAndShare());
    }

    private IEnumerator TakeSSAndShare()
    {
        // ReadPixels copies the current render buffer, so waiting for the end of the frame ensures
        // it holds the finished image.
        yield return new WaitForEndOfFrame();

        Texture2D ss = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        ss.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        ss.Apply();

        string filePath = Path.Combine(Application.temporaryCachePath, "shared img.png");
        File.WriteAllBytes(filePath, ss.EncodeToPNG());

        // To avoid memory leaks
        Destroy(ss);

        new NativeShare().AddFile(filePath)
        .SetSubject("Can you beat the score?").SetText("http://game.example/download")
        .Share();
    }
}
