// Stand-in for the Unity engine (UnityEngine): the members that the plug-in calls, and the frame
// loop that Unity runs and the host calls here (Engine.RunFrame): each live behaviour gets Awake
// once, then every frame Update, its coroutines and OnGUI, called by name as Unity calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Time
    {
        /// <summary>
        /// The game clock in seconds, advanced by Engine.FrameStep every frame.
        /// </summary>
        public static float time { get; internal set; }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class MonoBehaviour
    {
        internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        private readonly List<(IEnumerator routine, int frame, float resumeAt)> coroutines = new List<(IEnumerator routine, int frame, float resumeAt)>();
        internal bool awake;

        public MonoBehaviour()
        {
            live.Add(this);
        }

        /// <summary>
        /// Runs the routine to its first yield now, as Unity does, and on from there in later frames.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Resume(routine);
        }

        // As in Unity, an exception is logged and ends that coroutine alone
        private void Resume(IEnumerator routine)
        {
            bool running;
            try
            {
                running = routine.MoveNext();
            }
            catch (Exception exception)
            {
                Debug.Log(exception);
                return;
            }
            if (running)
            {
                // A WaitForSeconds resumes once the clock has passed it; anything else the next frame
                float resumeAt = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : Time.time;
                coroutines.Add((routine, Engine.frame, resumeAt));
            }
        }

        internal void RunCoroutines()
        {
            foreach ((IEnumerator routine, int frame, float resumeAt) coroutine in coroutines.ToArray())
            {
                if (coroutine.frame < Engine.frame && Time.time >= coroutine.resumeAt)
                {
                    coroutines.Remove(coroutine);
                    Resume(coroutine.routine);
                }
            }
        }

        internal void Call(string method)
        {
            try
            {
                GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
            }
            catch (TargetInvocationException exception)
            {
                Debug.Log(exception.InnerException);
            }
        }
    }

    /// <summary>
    /// The frame loop: the host calls RunFrame once for every frame the game would show.
    /// </summary>
    public static class Engine
    {
        public const float FrameStep = 0.02f;
        internal static int frame;

        public static void RunFrame()
        {
            frame++;
            Time.time += FrameStep;
            foreach (MonoBehaviour behaviour in MonoBehaviour.live.ToArray())
            {
                if (!behaviour.awake)
                {
                    behaviour.awake = true;
                    behaviour.Call("Awake");
                }
                behaviour.Call("Update");
            }
            foreach (MonoBehaviour behaviour in MonoBehaviour.live.ToArray()) { behaviour.RunCoroutines(); }
            GUI.Drawn.Clear();
            foreach (MonoBehaviour behaviour in MonoBehaviour.live.ToArray()) { behaviour.Call("OnGUI"); }
            GUI.click = null;
        }
    }

    public static class GUI
    {
        /// <summary>
        /// What the last frame drew: each label's text or each button's texture name, with its rect.
        /// </summary>
        public static readonly List<(Rect rect, string content)> Drawn = new List<(Rect rect, string content)>();
        internal static (float x, float y)? click;

        /// <summary>
        /// A click at this point in the next frame: the first button drawn there returns true.
        /// </summary>
        public static void QueueClick(float x, float y)
        {
            click = (x, y);
        }

        public static void Label(Rect position, string text)
        {
            Drawn.Add((position, text));
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Label(position, text);
        }

        public static bool Button(Rect position, Texture image)
        {
            Drawn.Add((position, image.name));
            if (click is (float x, float y) && x >= position.x && x < position.x + position.width && y >= position.y && y < position.y + position.height)
            {
                click = null;
                return true;
            }
            return false;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public override string ToString()
        {
            return "(x:" + x + ", y:" + y + ", width:" + width + ", height:" + height + ")";
        }
    }

    public struct Color
    {
        public float r, g, b;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }
    }

    public enum FontStyle
    {
        Normal
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState active = new GUIStyleState();
        public GUIStyleState hover = new GUIStyleState();
        public int fontSize;
        public FontStyle fontStyle;
    }

    public class Texture
    {
        public string name;
    }

    public class Texture2D : Texture
    {
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude { get { return MathF.Sqrt(x * x + y * y + z * z); } }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }
    }

    /// <summary>
    /// Unity's random numbers; the plug-in only names it in an alias.
    /// </summary>
    public static class Random
    {
    }
}
