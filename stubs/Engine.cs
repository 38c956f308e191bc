// Stands in for Unity: the engine's services and the frame loop that the host calls.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime;
        public static float time;
        public static int frameCount;
    }

    public static class Application
    {
        /// <summary>
        /// Only sets the flag the host loop checks, where Unity closes the running player.
        /// </summary>
        public static void Quit()
        {
            EngineLoop.quitRequested = true;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed, writable sizes in this stub; Unity reports the real window and does not let them
        /// be set.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor;

        public static Camera main
        {
            // Returns the first Camera on an active object, with no check of the MainCamera tag or
            // of enabled, unlike Unity.
            get { return Object.FindObjectOfType<Camera>(); }
        }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public enum TextureFormat
    {
        RGB24
    }

    // No pixels are kept: a texture knows only its size.
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    // No sound: only the pitch, the loop flag and whether it plays.
    public class AudioSource : Behaviour
    {
        public float pitch = 1f;
        public bool loop;
        public bool isPlaying;

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    // Keeps what it was told to play.
    public class Animator : Behaviour
    {
        public int playedState = -1;
        public float playedTime;

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            playedState = stateNameHash;
            playedTime = normalizedTime;
        }
    }

    public class Collider2D : Behaviour
    {
    }

    public struct LayerMask
    {
    }

    public static class Physics2D
    {
        /// <summary>
        /// Each collider counts as a point at its transform, with no shape, size or layer filter,
        /// where Unity tests the collider's shape against the circle.
        /// </summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
        {
            return EngineLoop.scene.Where(go => !go.destroyed && go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<Collider2D>())
                .Where(c => c.enabled && Vector3.Distance(c.transform.position, new Vector3(point.x, point.y, c.transform.position.z)) <= radius)
                .ToArray();
        }
    }

    /// <summary>
    /// The stand-in's frame loop: the host calls Step once a frame and feeds input between frames.
    /// </summary>
    public static class EngineLoop
    {
        internal static List<GameObject> scene = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Object> pendingDestroy = new List<Object>();
        public static bool quitRequested;

        // Empties the world and resets the clock, so a new scene can be built.
        public static void Clear()
        {
            scene.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            quitRequested = false;
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.frameCount = 0;
        }

        // Objects marked as prefabs leave the scene: they take no part in frames or physics.
        public static void MakePrefab(GameObject prefab)
        {
            prefab.isPrefab = true;
            scene.Remove(prefab);
            behaviours.RemoveAll(b => b.gameObject == prefab);
            foreach (Transform child in prefab.transform.children) MakePrefab(child.gameObject);
        }

        // The key counts as pressed during the next frame only.
        public static void PressKey(Key key)
        {
            Keyboard.current[key].pressedFrame = Time.frameCount + 1;
        }

        public static void Scroll(float y)
        {
            Mouse.current.scroll.y.Feed(y, Time.frameCount + 1);
        }

        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;

            // Only Start and Update are sent each frame; unlike Unity, no FixedUpdate, LateUpdate,
            // OnEnable or OnDisable is ever called.
            List<MonoBehaviour> live = behaviours.Where(b => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy).ToList();
            foreach (MonoBehaviour b in live.Where(b => !b.started).ToList())
            {
                b.started = true;
                b.Call("Start");
            }
            foreach (MonoBehaviour b in live) if (!b.destroyed) b.Call("Update");

            foreach (Coroutine c in coroutines.ToList())
            {
                bool due = c.wait is WaitForSeconds ? Time.time >= c.resumeTime : c.wait == null && Time.frameCount >= c.resumeFrame;
                if (due) Advance(c);
            }
            foreach (Coroutine c in coroutines.ToList()) if (c.wait is WaitForEndOfFrame) Advance(c);

            foreach (Object obj in pendingDestroy.ToList()) Kill(obj);
            pendingDestroy.Clear();
            coroutines.RemoveAll(c => c.done || c.stopped);
        }

        internal static void Advance(Coroutine c)
        {
            if (c.done || c.stopped || c.owner.destroyed) return;
            if (!c.routine.MoveNext())
            {
                c.done = true;
                // A routine waiting on this one goes on in the same frame.
                if (c.waiter != null) Advance(c.waiter);
                return;
            }
            object current = c.routine.Current;
            c.wait = current;
            c.resumeFrame = Time.frameCount + 1;
            if (current is WaitForSeconds w) c.resumeTime = Time.time + w.seconds;
            if (current is Coroutine child)
            {
                if (child.done) c.wait = null;
                else child.waiter = c;
            }
        }

        private static void Kill(Object obj)
        {
            if (obj.destroyed) return;
            obj.destroyed = true;
            if (obj is GameObject go)
            {
                scene.Remove(go);
                foreach (Component comp in go.components) Kill(comp);
                foreach (Transform child in go.transform.children.ToList()) Kill(child.gameObject);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            }
            if (obj is MonoBehaviour mb)
            {
                behaviours.Remove(mb);
                mb.StopAllCoroutines();
            }
            if (obj is Component comp2 && !comp2.gameObject.destroyed) comp2.gameObject.components.Remove(comp2);
        }
    }
}
