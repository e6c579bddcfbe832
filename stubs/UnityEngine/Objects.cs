// Stand-in for UnityEngine (the engine, which is not to be had here): objects, GameObject and
// Transform hierarchy with components, Instantiate as a deep copy, Destroy. No scene, no renderer.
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
        public virtual string name { get; set; }

        /// <summary>
        /// Only the bool conversion sees destruction here. == and != are not overloaded, so a
        /// destroyed object compares unequal to null, unlike Unity, where it compares equal to
        /// null.
        /// </summary>
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        /// <summary>
        /// Destruction takes effect at once, unlike Unity, which delays Destroy until after the
        /// current frame's update loop. A destroyed component stays in its list and is only
        /// filtered out by the lookups.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is null) return;
            o.destroyed = true;
            if (o is GameObject g)
            {
                foreach (var c in g.components) c.destroyed = true;
                foreach (Transform child in g.transform) Destroy(child.gameObject);
                g.transform.SetParent(null, false);
            }
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);

        /// <summary>Copies a GameObject and its children and components the way the engine does:
        /// references inside the copied tree point at the copies, references to assets outside it
        /// (materials, meshes, other prefabs) stay, plain data is copied.</summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            // Anything else, such as a ScriptableObject, Material or texture, throws here, while
            // Unity can instantiate any of its objects.
            var go = original as GameObject ?? (original as Component)?.gameObject
                ?? throw new ArgumentException("only GameObjects and components can be instantiated");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copy = CloneTree(go, map);
            foreach (var kv in map.ToList())
                if (kv.Key is Component && kv.Key is not Transform) FixFields(kv.Value, map);
            copy.name = go.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
            copy.RunAwake();
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var dst = new GameObject(src.name, src.transform.GetType()) { layer = src.layer };
            dst.active = src.active;
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.transform.localPosition = src.transform.localPosition;
            dst.transform.localRotation = src.transform.localRotation;
            dst.transform.localScale = src.transform.localScale;
            foreach (var c in src.components.Where(c => c is not Transform && !c.destroyed))
            {
                var copy = (Component)Shallow(c);
                copy.gameObject = dst;
                copy.awoken = false;
                dst.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform)
                CloneTree(child.gameObject, map).transform.SetParent(dst.transform, false);
            return dst;
        }

        static readonly MethodInfo ShallowCopy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static object Shallow(object o) => ShallowCopy.Invoke(o, null);

        /// <summary>
        /// Every instance field is copied, private and non-serialized ones included, whereas Unity
        /// copies only the fields it serializes and leaves the others as the constructor sets them.
        /// </summary>
        static void FixFields(object o, Dictionary<object, object> map)
        {
            for (var t = o.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(o, Copy(f.GetValue(o), map));
        }

        static object Copy(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v is Delegate || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object u) return map.TryGetValue(u, out var m) ? m : u;
            if (v.GetType().IsValueType) { FixFields(v, map); return v; }
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var na = (Array)a.Clone();
                map[v] = na;
                for (int i = 0; i < na.Length; i++) na.SetValue(Copy(a.GetValue(i), map), i);
                return na;
            }
            if (v is IList l && v.GetType().IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(v.GetType());
                map[v] = nl;
                foreach (var e in l) nl.Add(Copy(e, map));
                return nl;
            }
            // Dictionaries stay shared between original and copy. Unity does not serialize them,
            // so its clones get the constructor's value instead.
            if (v is IDictionary) return v;
            var n = Shallow(v);
            map[v] = n;
            FixFields(n, map);
            return n;
        }

        public override string ToString() => name + " (" + GetType().Name + ")";
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        public int layer;
        public Transform transform { get; }
        public override string name { get; set; }

        public GameObject(string name) : this(name, typeof(Transform)) { }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            var t = types.FirstOrDefault(x => typeof(Transform).IsAssignableFrom(x)) ?? typeof(Transform);
            transform = (Transform)Activator.CreateInstance(t);
            transform.gameObject = this;
            components.Add(transform);
            foreach (var x in types.Where(x => !typeof(Transform).IsAssignableFrom(x))) AddComponent(x);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
            if (activeInHierarchy) RunAwake();
        }

        /// <summary>Runs Awake on every component of the active tree that has not run it yet.</summary>
        internal void RunAwake()
        {
            if (!activeInHierarchy) return;
            foreach (var c in components.ToList()) c.Wake();
            foreach (Transform child in transform) child.gameObject.RunAwake();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (activeInHierarchy) c.Wake();
            return c;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            list.AddRange(GetComponents<T>());
            foreach (Transform child in transform) child.gameObject.Collect(list, includeInactive);
        }
    }

    public class Component : Object
    {
        internal bool awoken;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal void Wake()
        {
            if (awoken) return;
            awoken = true;
            for (var t = GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                var m = t.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(this, null); }
                catch (TargetInvocationException e) { System.Console.Error.WriteLine("Exception in " + t.Name + ".Awake: " + e.InnerException); }
                return;
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform GetChild(int i) => children[i];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform p, bool worldPositionStays)
        {
            var world = TransformPoint(Vector3.zero);
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            // Only the position is preserved. Unity's worldPositionStays also keeps world rotation
            // and scale, which here stay as local values.
            if (worldPositionStays) localPosition = p == null ? world : p.InverseTransformPoint(world);
        }

        /// <summary>A child by name, or a path of names separated by '/'.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.name == part)) == null) return null;
            return t;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localRotation * Vector3.Scale(p, localScale) + localPosition;
            return parent == null ? local : parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parent != null) p = parent.InverseTransformPoint(p);
            var q = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(q.x / localScale.x, q.y / localScale.y, q.z / localScale.z);
        }
    }

    public class RectTransform : Transform { }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material[] materials = new Material[0];
        public Material sharedMaterial { get => materials.Length > 0 ? materials[0] : null; set => materials = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])materials.Clone(); set => materials = (Material[])value.Clone(); }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
    }

    public class TextAsset : Object
    {
        public byte[] bytes;
    }

    /// <summary>The engine's packed asset files. Their format is the engine's own and cannot be
    /// read here, so no bundle ever loads and callers take their loose-file path.</summary>
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> Loaded = new List<AssetBundle>();
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => Loaded;

        public static AssetBundle LoadFromFile(string path)
        {
            System.Console.Error.WriteLine("Unable to read header from archive file: " + path);
            return null;
        }

        public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out var a) ? a as T : null;
    }

    /// <summary>
    /// The frame counter's setter is public here, while Unity's frameCount is read-only and counted
    /// by the engine.
    /// </summary>
    public static class Time
    {
        /// <summary>Advanced by the host once per frame.</summary>
        public static int frameCount { get; set; }
    }

    public static class SystemInfo
    {
        /// <summary>The CPU stand-in renderer counts as a device, so read-backs run.</summary>
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.OpenGLCore;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4, OpenGLCore = 17 }
}
