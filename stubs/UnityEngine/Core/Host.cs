// Stand-in for the Unity player loop (Unity engine): the host API that Player/ and tests drive, and the scene it keeps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public interface IHostText { string HostText { get; } }

    public static class Host
    {
        static string resourcesRoot, persistentDataPath;
        public static string ResourcesRoot
        {
            get => resourcesRoot ??= Path.Combine(AppContext.BaseDirectory, "Resources");
            set { resourcesRoot = value; AssetLoader.Clear(); }
        }
        public static string PersistentDataPath
        {
            // Unlike Unity's Application.persistentDataPath, which is built from the company and
            // product names, the folder comes from an environment variable when it is set and not
            // empty, and otherwise from a fixed folder under the user profile. The first read
            // fixes the value until the setter is used.
            get => persistentDataPath ??= Environment.GetEnvironmentVariable("NORDEVEX_DATA") is string d && d != ""
                ? d : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "NORDEVEX");
            set => persistentDataPath = value;
        }

        public static readonly List<Action> ResetHooks = new List<Action>();
        public static readonly List<Action> AfterCoroutines = new List<Action>();

        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();   // woken scene behaviours, in execution order
        static readonly List<Object> pendingDestroys = new List<Object>();
        static readonly List<(Object obj, float time)> delayedDestroys = new List<(Object, float)>();

        public static IReadOnlyList<GameObject> SceneRoots => roots;

        // ---- scene roots
        internal static void AddRoot(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
        internal static void RemoveRoot(GameObject go) => roots.Remove(go);
        internal static int RootIndex(GameObject go) => roots.IndexOf(go);
        internal static void SetRootIndex(GameObject go, int index)
        {
            if (!roots.Remove(go)) return;
            roots.Insert(Math.Clamp(index, 0, roots.Count), go);
        }

        /// <summary>
        /// Unlike Unity's GameObject.Find, this also finds inactive objects. When several roots
        /// share the first name, the first one in SceneRoots whose transform holds the rest of the
        /// path wins, so "/A/B" under two roots named A gives the B of whichever A comes first.
        /// </summary>
        public static GameObject FindByPath(string path)
        {
            if (path == null) return null;
            var parts = path.Trim('/').Split('/', 2);
            foreach (var root in roots)
            {
                if (root.destroyed || root.name != parts[0]) continue;
                if (parts.Length == 1) return root;
                var t = root.transform.Find(parts[1]);
                if (t != null) return t.gameObject;
            }
            return null;
        }

        // ---- activation and messages
        // After activeSelf or the parent changed: OnDisable for what went inactive, Awake/OnEnable for what came active.
        internal static void Refresh(GameObject go)
        {
            var wake = new List<Component>();
            foreach (var g in go.transform.SelfAndDescendants())
            {
                bool now = g.inScene && !g.destroyed && g.activeInHierarchy;
                if (now == g.activeNotified) continue;
                g.activeNotified = now;
                if (now) wake.AddRange(g.components);
                else
                    foreach (var c in g.components.ToArray())
                        if (c is Behaviour b && b.enabledNotified) Disable(b);
            }
            if (wake.Count > 0) Wake(wake);
        }

        static void Disable(Behaviour b)
        {
            b.enabledNotified = false;
            if (b is MonoBehaviour mb) Coroutines.StopAll(mb, true);
            Messages.Send(b, "OnDisable");
        }

        // Awake (once) then OnEnable (if enabled), in execution order, for components of objects that came active.
        internal static void Wake(List<Component> list)
        {
            var sorted = list.OfType<Behaviour>().Select((b, i) => (b, i))
                .OrderBy(p => Messages.Order(p.b.GetType())).ThenBy(p => p.i).Select(p => p.b).ToList();
            foreach (var b in sorted)
            {
                if (b.destroyed || !b.go.inScene || !b.go.activeNotified) continue;
                if (!b.awoken)
                {
                    b.awoken = true;
                    Register(b);
                    Messages.Send(b, "Awake");
                }
                if (b.enabledField && !b.enabledNotified && !b.destroyed && b.go.activeNotified)
                {
                    b.enabledNotified = true;
                    Messages.Send(b, "OnEnable");
                }
            }
        }

        static void Register(Behaviour b)
        {
            int order = Messages.Order(b.GetType()), i = behaviours.Count;
            while (i > 0 && Messages.Order(behaviours[i - 1].GetType()) > order) i--;
            behaviours.Insert(i, b);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.destroyed || !b.awoken || !b.go.inScene || !b.go.activeNotified) return;
            if (b.enabledField && !b.enabledNotified) { b.enabledNotified = true; Messages.Send(b, "OnEnable"); }
            else if (!b.enabledField && b.enabledNotified) Disable(b);
        }

        // ---- destroying
        internal static void QueueDestroy(Object obj)
        {
            if (obj.destroyQueued) return;
            obj.destroyQueued = true;
            pendingDestroys.Add(obj);
        }
        internal static void DestroyLater(Object obj, float t) => delayedDestroys.Add((obj, Time.time + t));

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    var all = go.transform.SelfAndDescendants().ToList();
                    foreach (var g in all)
                        foreach (var c in g.components.ToArray())
                            if (c is Behaviour b && b.enabledNotified) Disable(b);
                    foreach (var g in all)
                        foreach (var c in g.components.ToArray())
                            if (c is Behaviour b && b.awoken && !b.destroyed) Messages.Send(b, "OnDestroy");
                    go.transform.Detach();
                    foreach (var g in all)
                    {
                        foreach (var c in g.components) MarkDestroyed(c);
                        g.destroyed = true;
                        g.activeNotified = false;
                    }
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                case Component c:
                    if (c is Behaviour bh)
                    {
                        if (bh.enabledNotified) Disable(bh);
                        if (bh.awoken && !bh.destroyed) Messages.Send(bh, "OnDestroy");
                    }
                    c.go?.components.Remove(c);
                    MarkDestroyed(c);
                    break;
                case ScriptableObject so:
                    Messages.Send(so, "OnDisable");
                    Messages.Send(so, "OnDestroy");
                    so.destroyed = true;
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void MarkDestroyed(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb) { Coroutines.StopAll(mb, true); Invokes.Cancel(mb, null); }
        }

        // ---- the frame
        public static void Frames(int count, float deltaTime = 1f / 60f) { for (int i = 0; i < count; i++) Frame(deltaTime); }

        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            InputState.BeginFrame();
            behaviours.RemoveAll(b => b.destroyed);
            var list = behaviours.ToArray();

            foreach (var b in list)
                if (b is MonoBehaviour mb && !mb.started && mb.enabledNotified && !mb.destroyed)
                {
                    mb.started = true;
                    Messages.Start(mb);
                }
            while (Time.NextFixedStep())
            {
                Call(list, "FixedUpdate");
                Physics.Step();
            }
            Time.EndFixedSteps();
            Call(list, "Update");
            foreach (var d in delayedDestroys.Where(d => d.time <= Time.time).ToList())
            {
                delayedDestroys.Remove(d);
                if (!d.obj.destroyed) QueueDestroy(d.obj);
            }
            Invokes.Run();
            Coroutines.Run(false);
            foreach (var hook in AfterCoroutines.ToArray())
                try { hook(); } catch (Exception e) { Messages.Log(e); }
            Call(list, "LateUpdate");
            Coroutines.Run(true);
            while (pendingDestroys.Count > 0)
            {
                var batch = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
            InputState.EndFrame();
        }

        static void Call(Behaviour[] list, string message)
        {
            foreach (var b in list)
                if (b is MonoBehaviour mb && mb.started && mb.enabledNotified && !mb.destroyed)
                    Messages.Send(mb, message);
        }

        // ---- scene load and reset
        public static GameObject[] LoadScene(params string[] prefabPaths)
        {
            var made = new List<GameObject>();
            foreach (var path in prefabPaths)
            {
                var prefab = Resources.Load<GameObject>(path);
                if (prefab == null) throw new FileNotFoundException($"Host.LoadScene: no prefab at Resources/{path}.json under {ResourcesRoot}");
                var go = Cloner.CloneHierarchy(prefab, out _);
                go.name = prefab.name;
                AddRoot(go);
                made.Add(go);
            }
            var wake = new List<Component>();
            foreach (var root in made)
                foreach (var g in root.transform.SelfAndDescendants())
                    if (g.activeInHierarchy) { g.activeNotified = true; wake.AddRange(g.components); }
            Wake(wake);
            return made.ToArray();
        }

        public static void Reset()
        {
            foreach (var root in roots.ToArray())
                try { DestroyNow(root); } catch (Exception e) { Messages.Log(e); }
            roots.Clear();
            behaviours.Clear();
            pendingDestroys.Clear();
            delayedDestroys.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            AssetLoader.Clear();
            InputState.Clear();
            Time.Reset();
            Physics.ClearContacts();
            PointerPosition = default;
            hovered = pointed = null;
            foreach (var hook in ResetHooks.ToArray()) hook();
        }

        // ---- input state (Input and Rewired's stand-in read it)
        public static void PressKey(KeyCode key) => InputState.Press(key);
        public static void PressAction(string action) => InputState.Press(action);
        public static bool KeyDown(KeyCode k) => InputState.Down(k);
        public static bool KeyHeld(KeyCode k) => InputState.Held(k);
        public static bool KeyUp(KeyCode k) => InputState.Up(k);
        public static bool ActionDown(string a) => InputState.Down(a);
        public static bool ActionHeld(string a) => InputState.Held(a);
        public static Vector2 PointerPosition { get; set; }

        // A click (button 0 left, 1 right) on the object at path, as a mouse makes it: the pointer moves onto the object first
        // (the middle of its enabled Collider as the main camera sees it, or of its rect), from a few pixels off when it is
        // there already, and the game sees it move for a frame. An object without a collider is a UI target: Unity's event
        // system sends OnPointerExit to the UI object the pointer leaves and OnPointerEnter to the one it reaches, each with
        // its parents up to the one they share (the pointer leaves the UI for a collider). IPointerClickHandler then gets
        // OnPointerClick. An object with a collider also gets Unity's mouse messages for the pointer moving onto it
        // (OnMouseExit to the object the last click was on, then OnMouseEnter/Over), and the one it was on gets OnMouseExit
        // when the pointer moves to a UI target; a left click then presses and releases
        // (OnMouseDown/Over with the button down, OnMouseUpAsButton/Up/Over with it up), a right click is down during one
        // OnMouseOver, as Unity sends no OnMouseDown/Up for it. The messages go as Unity sends them, to all the object's
        // MonoBehaviours.
        static GameObject hovered, pointed;

        /// <summary>
        /// Unlike Unity, where mouse messages come during a frame and OnMouseOver repeats every
        /// frame the pointer stays, these messages are sent between frames, after the one or two
        /// Frame calls have returned. OnMouseOver is sent only around the click.
        /// </summary>
        public static bool Click(string path, int button = 0)
        {
            var go = FindByPath(path);
            if (go == null || !go.activeInHierarchy) return false;
            var collider = go.components.OfType<Collider>().FirstOrDefault(col => col.enabled && !col.destroyed);
            var at = collider == null ? (go.transform is RectTransform r ? (Vector2)r.TransformPoint(r.rect.center) : PointerPosition)
                : Camera.main != null ? (Vector2)Camera.main.WorldToScreenPoint(collider.bounds.center) : PointerPosition;
            if (at == PointerPosition)
            {
                PointerPosition = at + new Vector2(4f, 4f);
                Frame();
            }
            PointerPosition = at;
            Frame();
            if (!go.activeInHierarchy) return false;
            if (collider == null && hovered != null)
            {
                if (!hovered.destroyed) Mouse(hovered, "OnMouseExit");
                hovered = null;
            }
            PointerEnter(collider == null ? go : null);
            bool any = Send<IPointerClickHandler>(go, h => h.OnPointerClick(new PointerEventData(EventSystem.current) { position = PointerPosition, button = (PointerEventData.InputButton)button }));
            if (collider == null) return any;
            bool Mouse(GameObject target, string message)
            {
                bool handled = false;
                foreach (var mb in target.components.OfType<MonoBehaviour>().ToArray())
                    if (!mb.destroyed && Messages.FindMethod(mb.GetType(), message) != null) { handled = true; Messages.Send(mb, message); }
                return handled;
            }
            if (hovered != go)
            {
                if (hovered != null && !hovered.destroyed) Mouse(hovered, "OnMouseExit");
                hovered = go;
                any |= Mouse(go, "OnMouseEnter");
            }
            any |= Mouse(go, "OnMouseOver");
            var key = KeyCode.Mouse0 + button;
            InputState.Hold(key, true);
            try
            {
                if (button != 0) return Mouse(go, "OnMouseOver") | any;
                any |= Mouse(go, "OnMouseDown");
                any |= Mouse(go, "OnMouseOver");
                InputState.Hold(key, false);
                any |= Mouse(go, "OnMouseUpAsButton");
                any |= Mouse(go, "OnMouseUp");
                any |= Mouse(go, "OnMouseOver");
            }
            finally { InputState.Release(key); }
            return any;
        }

        static void PointerEnter(GameObject target)
        {
            var left = pointed;
            pointed = target;
            if (left == target) return;
            var data = new PointerEventData(EventSystem.current) { position = PointerPosition };
            Transform shared = null;
            for (var t = target != null ? target.transform : null; t != null && shared == null; t = t.parent)
                if (left != null && left.transform.IsChildOf(t)) shared = t;
            for (var t = left != null && !left.destroyed ? left.transform : null; t != null && t != shared; t = t.parent)
                Send<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(data));
            for (var t = target != null ? target.transform : null; t != null && t != shared; t = t.parent)
                Send<IPointerEnterHandler>(t.gameObject, h => h.OnPointerEnter(data));
        }

        // To the object's active and enabled components that take the event, as Unity's ExecuteEvents does.
        static bool Send<T>(GameObject target, Action<T> message) where T : class
        {
            bool any = false;
            foreach (var c in target.components.ToArray())
            {
                if (!(c is T h) || c.destroyed || (c is Behaviour b && !b.isActiveAndEnabled)) continue;
                any = true;
                try { message(h); } catch (Exception e) { Messages.Log(e, c); }
            }
            return any;
        }
    }

    // Keys and named actions pressed by the host: down and held in the next frame, up the frame after.
    internal static class InputState
    {
        static readonly HashSet<object> pending = new HashSet<object>(), down = new HashSet<object>(),
            up = new HashSet<object>(), last = new HashSet<object>();
        public static void Press(object key) => pending.Add(key);
        public static bool Down(object key) => down.Contains(key);
        /// <summary>
        /// Unlike Unity's GetKey, which stays true every frame a key is held, a press here is held
        /// only in the one frame it is down in, so Held and Down always agree. Pressing the same
        /// key twice before a frame counts once.
        /// </summary>
        public static bool Held(object key) => down.Contains(key);
        public static bool Up(object key) => up.Contains(key);
        public static void BeginFrame()
        {
            up.Clear();
            foreach (var k in last) if (!pending.Contains(k)) up.Add(k);
            down.Clear();
            down.UnionWith(pending);
            pending.Clear();
        }
        public static void EndFrame() { last.Clear(); last.UnionWith(down); down.Clear(); up.Clear(); }
        public static void Clear() { pending.Clear(); down.Clear(); up.Clear(); last.Clear(); }
        // Host.Click's press inside a frame: down while held, then up once let go; Release forgets both.
        public static void Hold(object key, bool held) { if (held) down.Add(key); else { down.Remove(key); up.Add(key); } }
        public static void Release(object key) { down.Remove(key); up.Remove(key); }
    }
}
