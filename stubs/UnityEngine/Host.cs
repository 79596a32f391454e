// Stand-in for the Unity engine (which these machines cannot run): the host's frame loop, its
// lifecycle messages, coroutines, time and keys. Host is the stand-in's own class: the start and
// the tests drive frames and keys through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly List<Object> toDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static int suspended;
        internal static int frameCount;
        private static bool inFrame;
        private static bool inEndOfFrame;

        public static void AddScene(string name, Action build)
        {
            scenes[name] = build;
        }

        public static void Run(float seconds, float deltaTime)
        {
            int frames = (int)Math.Ceiling(seconds / deltaTime - 1e-4);
            for (int i = 0; i < frames; i++)
            {
                Frame(deltaTime);
            }
        }

        public static void Frame(float deltaTime)
        {
            frameCount++;
            inFrame = true;
            Time.Advance(deltaTime);
            Input.NextFrame();
            SceneManager.LoadPending();

            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                if (!behaviour.started && behaviour.live)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }
            SendToStarted("Update");
            foreach (Coroutine routine in coroutines.ToArray())
            {
                if (routine.Due())
                {
                    Step(routine);
                }
            }
            SendToStarted("LateUpdate");
            // Trigger messages are sent here after LateUpdate, and there is no FixedUpdate. In
            // Unity, physics and its trigger messages run in the fixed step, before Update.
            Physics.TriggerPass();
            AudioSource.Clock(deltaTime);

            inEndOfFrame = true;
            foreach (Coroutine routine in coroutines.ToArray())
            {
                if (routine.DueAtEndOfFrame())
                {
                    Step(routine);
                }
            }
            inEndOfFrame = false;
            DestroyMarked();
            inFrame = false;
        }

        // Destroys every object, DontDestroyOnLoad ones too, and forgets scenes, keys and time.
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (ReferenceEquals(go.transform.parent, null))
                {
                    DestroyNow(go);
                }
            }
            objects.Clear();
            coroutines.Clear();
            scenes.Clear();
            toDestroy.Clear();
            suspended = 0;
            frameCount = 0;
            Time.Reset();
            Input.Reset();
            Physics.Reset();
            SceneManager.Reset();
        }

        private static void SendToStarted(string message)
        {
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                if (behaviour.started && behaviour.live)
                {
                    Send(behaviour, message);
                }
            }
        }

        private static List<MonoBehaviour> LiveBehaviours()
        {
            var found = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    foreach (Component component in go.components)
                    {
                        if (component is MonoBehaviour behaviour && behaviour.live)
                        {
                            found.Add(behaviour);
                        }
                    }
                }
            }
            return found;
        }

        // Calls a message by name whatever its access, as the engine does; an exception is logged.
        internal static void Send(Component component, string message, object argument = null)
        {
            if (!(component is MonoBehaviour) || component.destroyed)
            {
                return;
            }
            Type type = component.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (candidate.Name == message && candidate.GetParameters().Length == (argument == null ? 0 : 1))
                        {
                            method = candidate;
                        }
                    }
                }
                messages[(type, message)] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                // A Start or other message declared as returning IEnumerator is only invoked here,
                // and its enumerator is dropped unrun; Unity runs such a Start as a coroutine.
                method.Invoke(component, argument == null ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal static void Awaken(Component component)
        {
            if (!component.awoken)
            {
                component.awoken = true;
                Send(component, "Awake");
            }
            if (component.IsEnabled && component.gameObject.activeInHierarchy)
            {
                Enable(component);
            }
        }

        internal static void Enable(Component component)
        {
            if (component.live || component.destroyed)
            {
                return;
            }
            component.live = true;
            component.EngineEnable();
            Send(component, "OnEnable");
        }

        internal static void Disable(Component component, bool stopCoroutines)
        {
            if (component.live)
            {
                component.live = false;
                component.EngineDisable();
                Send(component, "OnDisable");
            }
            if (stopCoroutines && component is MonoBehaviour behaviour)
            {
                StopCoroutines(behaviour);
            }
        }

        // Sends Awake/OnEnable or OnDisable below a GameObject whose activeInHierarchy changed.
        internal static void HierarchyChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now || suspended > 0)
            {
                return;
            }
            if (now)
            {
                Activate(go);
            }
            else
            {
                Deactivate(go);
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component component in go.components.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    Awaken(component);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    Activate(child.gameObject);
                }
            }
        }

        private static void Deactivate(GameObject go)
        {
            foreach (Component component in go.components.ToArray())
            {
                Disable(component, true);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        internal static void MarkForDestroy(Object obj)
        {
            if (!ReferenceEquals(obj, null) && !toDestroy.Contains(obj))
            {
                toDestroy.Add(obj);
            }
        }

        private static void DestroyMarked()
        {
            Object[] marked = toDestroy.ToArray();
            toDestroy.Clear();
            foreach (Object obj in marked)
            {
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component component in go.components.ToArray())
                {
                    DestroyComponent(component);
                }
                go.transform.SetParentKeepLocal(null);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component component && !(obj is Transform))
            {
                DestroyComponent(component);
                component.gameObject.components.Remove(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyComponent(Component component)
        {
            if (component.destroyed)
            {
                return;
            }
            Disable(component, true);
            if (component.awoken)
            {
                Send(component, "OnDestroy");
            }
            component.destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine routine in coroutines)
            {
                if (ReferenceEquals(routine.owner, owner))
                {
                    routine.stopped = true;
                }
            }
        }

        // Runs a coroutine to its next yield; one that was stopped meanwhile ends there.
        private static void Step(Coroutine coroutine)
        {
            bool more = false;
            if (!coroutine.stopped)
            {
                try
                {
                    more = coroutine.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
            if (!more || coroutine.stopped)
            {
                coroutine.stopped = true;
                coroutines.Remove(coroutine);
                return;
            }
            // Any yield other than the three wait types below, a nested Coroutine or IEnumerator
            // included, resumes in the next frame here. Unity waits for a yielded coroutine or
            // enumerator to finish.
            coroutine.wait = coroutine.routine.Current;
            coroutine.frame = frameCount;
            coroutine.resumeAt = Time.now;
            if (coroutine.wait is WaitForSeconds seconds)
            {
                coroutine.resumeAt += seconds.seconds;
            }
            else if (coroutine.wait is WaitForSecondsRealtime realtime)
            {
                // Counted on the same simulated clock as WaitForSeconds; in Unity it uses real
                // time, unaffected by Time.timeScale.
                coroutine.resumeAt += realtime.seconds;
            }
            else if (coroutine.wait is WaitForEndOfFrame && (!inFrame || inEndOfFrame))
            {
                // Yielded between frames or at the end of one: waits for the end of the next.
                coroutine.frame++;
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool stopped;
        internal object wait;
        internal int frame;
        internal double resumeAt;

        internal bool Due()
        {
            if (stopped || wait is WaitForEndOfFrame || frame >= Host.frameCount)
            {
                return false;
            }
            return Time.now + 1e-5 >= resumeAt;
        }

        internal bool DueAtEndOfFrame()
        {
            return !stopped && wait is WaitForEndOfFrame && frame <= Host.frameCount;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public static class Time
    {
        internal static double now;

        public static float deltaTime { get; private set; }
        /// <summary>
        /// Equal to deltaTime because this stub has no Time.timeScale; in Unity the two differ when
        /// the time scale is not 1.
        /// </summary>
        public static float unscaledDeltaTime { get { return deltaTime; } }
        public static float time { get { return (float)now; } }

        internal static void Advance(float delta)
        {
            deltaTime = delta;
            now += delta;
        }

        internal static void Reset()
        {
            now = 0;
            deltaTime = 0;
        }
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only these keys exist here; Unity's KeyCode has many more, with different numeric
        /// values.
        /// </summary>
        None, W, A, S, D, Space, UpArrow, DownArrow, LeftArrow, RightArrow
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static bool pressedSinceFrame;

        public static bool anyKeyDown { get; private set; }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        // The host's hands on the keyboard: a key goes down until it is released.
        public static void Press(KeyCode key)
        {
            held.Add(key);
            pressedSinceFrame = true;
        }

        public static void Release(KeyCode key)
        {
            held.Remove(key);
        }

        internal static void NextFrame()
        {
            anyKeyDown = pressedSinceFrame;
            pressedSinceFrame = false;
        }

        internal static void Reset()
        {
            held.Clear();
            pressedSinceFrame = false;
            anyKeyDown = false;
        }
    }
}
