// Stand-in for Unity's device, platform, input, audio, texture and UI parts (UnityEngine, UnityEngine.UI).
// What a person would see or hear prints one line through Debug.Log; the host sets the screen, the
// folders and the input for the next frame.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public enum RuntimePlatform
    {
        OSXPlayer,
        IPhonePlayer,
        Android
    }

    public static class Application
    {
        public static string identifier;
        /// <summary>
        /// This stays Android unless the host changes it, while Unity reports the platform it
        /// actually runs on.
        /// </summary>
        public static RuntimePlatform platform = RuntimePlatform.Android;
        public static string persistentDataPath;
        public static string temporaryCachePath;

        public static void OpenURL(string url) => Debug.Log("Opens " + url);
    }

    public enum AndroidActivityIndicatorStyle
    {
        DontShow
    }

    public static class Handheld
    {
        static bool spinning;

        /// <summary>
        /// Ignores the style; Unity sets how the Android activity indicator looks.
        /// </summary>
        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style)
        {
        }

        public static void StartActivityIndicator()
        {
            spinning = true;
            Debug.Log("Activity indicator shown");
        }

        public static void StopActivityIndicator()
        {
            if (spinning)
            {
                Debug.Log("Activity indicator hidden");
            }
            spinning = false;
        }
    }

    public static class Screen
    {
        public static int width;
        public static int height;
        public static Rect safeArea;
    }

    public enum TouchPhase
    {
        Began
    }

    public enum KeyCode
    {
        None,
        Space
    }

    public struct Touch
    {
        public TouchPhase phase;
    }

    /// <summary>The host feeds a press or a key with Press and PressKey; the next frame spends it.</summary>
    public static class Input
    {
        static bool pressed;
        static KeyCode key;

        public static Vector3 mousePosition;
        public static int touchCount;

        /// <summary>
        /// Ignores the button number, so every button reads as the fed press, where Unity tracks
        /// each button apart.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => pressed;

        /// <summary>
        /// Ignores the index and touchCount and always gives a Began touch, where Unity returns
        /// that touch's real state.
        /// </summary>
        public static Touch GetTouch(int index) => new Touch { phase = TouchPhase.Began };

        public static bool GetKeyDown(KeyCode code) => key == code;

        public static void Press(Vector3 screenPosition)
        {
            mousePosition = screenPosition;
            pressed = true;
        }

        public static void PressKey(KeyCode code) => key = code;

        internal static void Clear()
        {
            pressed = false;
            key = KeyCode.None;
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Debug.Log($"Plays {clip?.name ?? name} at volume {volume}");
        }

        public void Stop()
        {
            isPlaying = false;
            Debug.Log($"Stops {clip?.name ?? name}");
        }
    }

    public enum TextureFormat
    {
        RGB24
    }

    public class Texture2D : Object
    {
        readonly int width, height;
        readonly byte[] pixels;

        /// <summary>
        /// Format and mipChain are ignored: each pixel is always three bytes, and no mipmaps are
        /// made.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 3];
        }

        /// <summary>There is no renderer, so the pixels stay blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        /// <summary>
        /// Empty here; Unity uploads the changed pixels to the graphics card.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>An 8-bit RGB PNG: the signature, then the IHDR, IDAT and IEND chunks.</summary>
        public byte[] EncodeToPNG()
        {
            var rows = new MemoryStream();
            using (var deflate = new ZLibStream(rows, CompressionLevel.Fastest, true))
            {
                for (int y = 0; y < height; y++)
                {
                    deflate.WriteByte(0);
                    deflate.Write(pixels, y * width * 3, width * 3);
                }
            }
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8;
            header[9] = 2;
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", rows.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteChunk(Stream png, string type, byte[] data)
        {
            byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc >> 1) ^ (0xEDB88320 & (0 - (crc & 1)));
                }
            }
            var number = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
            png.Write(number);
            png.Write(body);
            BinaryPrimitives.WriteUInt32BigEndian(number, ~crc);
            png.Write(number);
        }
    }

    /// <summary>Reads the public fields of a type from JSON, as Unity's JsonUtility does.</summary>
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text;
    }

    public class Button : MonoBehaviour
    {
    }
}
