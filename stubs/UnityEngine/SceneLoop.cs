// Stand-in for Unity's player loop: the scene's objects and the frame loop that the start drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.SceneManagement
{
    public static class SceneLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> behaviours = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static bool loading, inFrame, endOfFramePhase;

        /// <summary>The frame being run, or the next one between frames.</summary>
        public static int frameCount { get; private set; }

        /// <summary>The scene's root objects, in the order they were made.</summary>
        public static GameObject[] GetRootGameObjects()
        {
            return objects.Where(o => o.transform.parent == null).ToArray();
        }

        /// <summary>While the scene is built, fields are filled before any Awake, as a scene load does.</summary>
        public static void BeginLoad() { loading = true; }
        public static void EndLoad()
        {
            loading = false;
            foreach (var go in GetRootGameObjects()) if (go.activeInHierarchy) AwakeTree(go);
        }

        /// <summary>Empties the scene and the engine's state.</summary>
        public static void Reset()
        {
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            frameCount = 0;
            loading = inFrame = endOfFramePhase = false;
            Input.EndFrame();
            Screen.SetResolution(1920, 1080, false);
            RenderTexture.active = null;
            EventSystems.EventSystem.current.currentSelectedGameObject = null;
        }

        internal static void AwakeTree(GameObject go)
        {
            if (loading) return;
            foreach (var c in go.components.ToArray()) Awake(c);
            foreach (Transform child in go.transform)
            {
                if (child.gameObject.activeSelf) AwakeTree(child.gameObject);
            }
        }

        internal static void Awake(Component c)
        {
            var mb = c as MonoBehaviour;
            if (loading || mb == null || mb.awoken) return;
            mb.awoken = true;
            Send(mb, "Awake");
        }

        static void Send(MonoBehaviour mb, string message)
        {
            var m = MonoBehaviour.FindMessage(mb.GetType(), message);
            if (m == null) return;
            try
            {
                var r = m.Invoke(mb, null);
                if (r is IEnumerator) mb.StartCoroutine((IEnumerator)r);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>Runs one frame: Start, FixedUpdate, Update, coroutines, LateUpdate,
        /// OnRenderObject, end-of-frame coroutines, then the destroys.</summary>
        public static void RunFrame()
        {
            inFrame = true;
            var live = behaviours.OfType<MonoBehaviour>().ToArray();
            foreach (var mb in live)
            {
                if (!mb.started && mb.awoken && Runs(mb)) { mb.started = true; Send(mb, "Start"); }
            }
            foreach (var message in new[] { "FixedUpdate", "Update" })
            {
                foreach (var mb in live) if (mb.started && Runs(mb)) Send(mb, message);
            }
            ResumeCoroutines(false);
            foreach (var message in new[] { "LateUpdate", "OnRenderObject" })
            {
                foreach (var mb in live) if (mb.started && Runs(mb)) Send(mb, message);
            }
            endOfFramePhase = true;
            ResumeCoroutines(true);
            endOfFramePhase = false;
            Input.EndFrame();
            FlushDestroyed();
            frameCount++;
            inFrame = false;
        }

        static bool Runs(MonoBehaviour mb) { return !mb.m_destroyed && mb.enabled && mb.gameObject.activeInHierarchy; }

        /// <summary>Carries out the destroys asked for since the last call.</summary>
        public static void FlushDestroyed()
        {
            var list = pendingDestroy.ToArray();
            pendingDestroy.Clear();
            foreach (var o in list) if (o) o.DestroyNow();
            behaviours.RemoveAll(c => c.m_destroyed);
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || co.atEndOfFrame != endOfFrame || co.resumeFrame > frameCount) continue;
                if (co.owner.m_destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>Runs a coroutine to its next yield and notes when it resumes.</summary>
        internal static void Step(Coroutine co)
        {
            try
            {
                if (!co.routine.MoveNext()) { co.done = true; return; }
            }
            catch (Exception e)
            {
                co.done = true;
                Debug.LogException(e);
                return;
            }
            co.atEndOfFrame = co.routine.Current is WaitForEndOfFrame;
            // A null yield resumes in the next frame; an end-of-frame yield at this frame's end,
            // unless that end is running now.
            bool nextFrame = co.atEndOfFrame ? endOfFramePhase : inFrame;
            co.resumeFrame = frameCount + (nextFrame ? 1 : 0);
        }
    }
}
