// Stand-in for Unity's runtime services (Input, Time, Screen, Debug, Application, attributes):
// the host sets the input for the next frame; the log goes to the console.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift, LeftControl, RightControl,
        Mouse0, Mouse1, Mouse2
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly bool[] buttons = new bool[3];
        static float mouseX, mouseY, wheel;

        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }
        public static bool GetMouseButton(int button) { return button >= 0 && button < 3 && buttons[button]; }
        public static float GetAxis(string axisName)
        {
            // An axis name not listed gives 0 here, where Unity throws an ArgumentException.
            switch (axisName)
            {
                case "Mouse X": return mouseX;
                case "Mouse Y": return mouseY;
                case "Mouse ScrollWheel": return wheel;
            }
            return 0;
        }

        /// <summary>The host's part: held down for the next frame.</summary>
        public static void PressKey(KeyCode key) { keys.Add(key); }
        public static void HoldMouse(int button, float dx, float dy) { buttons[button] = true; mouseX = dx; mouseY = dy; }
        public static void Scroll(float delta) { wheel = delta; }
        internal static void EndFrame()
        {
            keys.Clear();
            buttons[0] = buttons[1] = buttons[2] = false;
            mouseX = mouseY = wheel = 0;
        }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02 seconds on every frame, unlike Unity, where it is the measured length of
        /// the last frame.
        /// </summary>
        public static float deltaTime { get { return 0.02f; } }
        public static float fixedDeltaTime { get { return 0.02f; } }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogException(Exception e) { Console.WriteLine(e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace); }
    }

    public static class Application
    {
        /// <summary>The folder the program runs in.</summary>
        public static string dataPath { get { return Environment.CurrentDirectory; } }
    }

    public class UnityException : Exception
    {
    }

    public class HideInInspector : Attribute { }
    public class SerializeField : Attribute { }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
}
