// The plug-ins that can't be had here. SaveGame is a small working replacement of Save Game Free:
// each key is a JSON file under Application.persistentDataPath. NativeShare (the device's share
// sheet) and Vibration (the device's motor) are stand-ins that print what they get.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace BayatGames.SaveGameFree
{
    public static class SaveGame
    {
        static string PathOf(string identifier) => Path.Combine(Application.persistentDataPath, identifier + ".json");

        public static void Save<T>(string identifier, T obj)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(PathOf(identifier), JsonSerializer.Serialize(obj));
        }

        /// <summary>A missing key loads as the type's default. A number saved as an int loads as a double too.</summary>
        public static T Load<T>(string identifier) => Exists(identifier) ? JsonSerializer.Deserialize<T>(File.ReadAllText(PathOf(identifier))) : default;

        public static bool Exists(string identifier) => File.Exists(PathOf(identifier));
    }
}

public class NativeShare
{
    readonly List<string> files = new List<string>();
    string subject;
    string text;

    public NativeShare AddFile(string filePath)
    {
        files.Add(filePath);
        return this;
    }

    public NativeShare SetSubject(string subject)
    {
        this.subject = subject;
        return this;
    }

    public NativeShare SetText(string text)
    {
        this.text = text;
        return this;
    }

    public void Share() => Debug.Log($"Share sheet: \"{subject}\" {text} {string.Join(", ", files)}");
}

public static class Vibration
{
    public static void Vibrate(long milliseconds) => Debug.Log($"Vibrates {milliseconds} ms");
}
