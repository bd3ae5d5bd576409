// Stand-in for the Unity engine's object model and player loop (UnityEngine, UnityEngine.SceneManagement).
// Unity can't run here: this keeps only what the game's scripts call. The host (example/) builds the
// scenes in code, registers them in SceneManager.sceneBuilders and runs frames with Engine.Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        internal virtual GameObject Owner => null;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj, float t = 0f)
        {
            if (t > 0f)
            {
                Engine.destroys.Add((obj, Time.time + t));
            }
            else
            {
                obj.Kill();
            }
        }

        internal virtual void Kill() => destroyed = true;

        public static void DontDestroyOnLoad(Object target) => target.Owner.keep = true;

        /// <summary>
        /// Copies the prefab's object with a copy of each of its components into the scene, and
        /// gives back the copy of what was passed: the object or the component.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original.Owner;
            var copy = new GameObject(source.name + "(Clone)") { tag = source.tag };
            copy.SetActive(source.activeSelf);
            copy.components.Clear();
            foreach (Component part in source.components)
            {
                var clone = (Component)part.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            copy.transform = copy.GetComponent<Transform>();
            return original is GameObject ? (T)(Object)copy : (T)(Object)copy.components[source.components.IndexOf(original as Component)];
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original);
            copy.Owner.transform.position = position;
            copy.Owner.transform.rotation = rotation;
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keep;
        bool active = true;

        public string tag = "Untagged";
        public Transform transform;

        /// <summary>A new object joins the current scene.</summary>
        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        internal override GameObject Owner => this;

        public GameObject gameObject => this;

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => active = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            // A RectTransform, as on UI objects, takes the plain Transform's place.
            if (component is Transform replacement && transform != null)
            {
                components.Remove(transform);
                replacement.SetParent(transform.parent, false);
                transform = replacement;
            }
            components.Add(component);
            return component;
        }

        public static GameObject Find(string name) => Engine.Live().FirstOrDefault(o => o.name == name);

        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Live().Where(o => o.tag == tag).ToArray();

        internal override void Kill()
        {
            base.Kill();
            components.ForEach(c => c.destroyed = true);
            Engine.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public string tag => gameObject.tag;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        internal override GameObject Owner => gameObject;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal override void Kill()
        {
            base.Kill();
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));

        public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName);

        /// <summary>Runs the routine up to its first yield, then on at the end of the frame it waits for.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                Engine.routines.Add((this, routine, Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0f)));
            }
        }

        // Unity sends its messages (Awake, Update, OnTriggerEnter...) whatever their access; so does this.
        internal void Send(string message, params object[] args) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame
    {
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;

        public Transform parent { get; private set; }

        public Vector3 forward => rotation * Vector3.forward;

        public void Translate(float x, float y, float z) => position += rotation * new Vector3(x, y, z);

        public void Rotate(Vector3 eulers) => rotation = rotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z);

        public void SetParent(Transform parent, bool worldPositionStays) => this.parent = parent;
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public static class Time
    {
        internal static float time;

        public static float deltaTime { get; internal set; }

        public static float timeSinceLevelLoad { get; internal set; }
    }

    /// <summary>
    /// The host's handle on the stand-in: Step runs one frame, Prefab takes a built object out of
    /// the scene to serve as a prefab, Reset clears everything for a fresh start.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(MonoBehaviour owner, string method, float due)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine, float due)> routines = new List<(MonoBehaviour, IEnumerator, float)>();
        internal static readonly List<(Object target, float due)> destroys = new List<(Object, float)>();

        internal static List<GameObject> Live() => objects.Where(o => o.activeInHierarchy).ToList();

        static List<MonoBehaviour> Behaviours() => Live().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();

        public static T Prefab<T>(T prefab) where T : Object
        {
            objects.Remove(prefab.Owner);
            return prefab;
        }

        /// <summary>
        /// One frame: new behaviours get Awake, then Start; then Update, physics, OnGUI, the invokes
        /// and coroutines that are due, and the delayed destroys. The input fed for it is then spent.
        /// </summary>
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.timeSinceLevelLoad += deltaTime;
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b != null && !b.awoken))
            {
                behaviour.awoken = true;
                behaviour.Send("Awake");
            }
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b != null && b.enabled && !b.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            Send("Update");
            Physics.Simulate(deltaTime);
            Send("OnGUI");
            foreach (var call in invokes.Where(i => i.due <= Time.time).OrderBy(i => i.due).ToList())
            {
                // A call cancelled by an earlier one in this frame is gone from the list.
                if (invokes.Remove(call) && call.owner != null)
                {
                    call.owner.Send(call.method);
                }
            }
            foreach (var run in routines.Where(r => r.due <= Time.time).ToList())
            {
                routines.Remove(run);
                if (run.owner != null)
                {
                    run.owner.StartCoroutine(run.routine);
                }
            }
            foreach (var destroy in destroys.Where(d => d.due <= Time.time).ToList())
            {
                destroys.Remove(destroy);
                destroy.target.Kill();
            }
            Input.Clear();
        }

        static void Send(string message)
        {
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b != null && b.enabled && b.started))
            {
                behaviour.Send(message);
            }
        }

        public static void Reset()
        {
            objects.ToList().ForEach(o => o.Kill());
            invokes.Clear();
            routines.Clear();
            destroys.Clear();
            Physics.touching.Clear();
            Time.time = 0f;
            Time.timeSinceLevelLoad = 0f;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>What builds each scene, registered by the host under the scene's name.</summary>
        public static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();

        /// <summary>Replaces the scene, keeping the objects marked DontDestroyOnLoad.</summary>
        public static void LoadScene(string sceneName)
        {
            Engine.objects.Where(o => !o.keep).ToList().ForEach(o => o.Kill());
            Time.timeSinceLevelLoad = 0f;
            sceneBuilders[sceneName]();
        }
    }
}
