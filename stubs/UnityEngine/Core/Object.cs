// Stand-in for UnityEngine.Object and ScriptableObject: destroyed objects equal null, Destroy, Instantiate, Find, DontDestroyOnLoad.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }

    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }
        public override string ToString() => name;

        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        internal static bool IsNull(Object o) => o is null || o.destroyed;

        public static void Destroy(Object obj) { if (!IsNull(obj)) Host.pendingDestroy.Add(obj); }
        public static void DestroyImmediate(Object obj) => Host.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Moves the root of the object's hierarchy, while Unity accepts only root objects and
            // warns for any other.
            if (go) SceneManager.MoveGameObjectToScene(go.transform.root.gameObject, SceneManager.DontDestroyOnLoadScene);
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object => Host.LiveComponents<T>().ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => Host.LiveComponents<T>().FirstOrDefault();
        public static T FindObjectOfType<T>() where T : Object => FindFirstObjectByType<T>();

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false, null, default);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Clone(original, parent, worldPositionStays, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Clone(original, parent, true, position, rotation);

        static T Clone<T>(T original, Transform parent, bool worldStays, Vector3? position, Quaternion rotation) where T : Object
        {
            // Only GameObjects and components can be cloned; any other Object, such as a
            // ScriptableObject, fails this cast and throws, while Unity copies it.
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(source, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform)) Serialization.Copy(from, (Component)pair.Value, map);
            root.name = source.name + "(Clone)";
            if (position.HasValue) root.transform.SetPositionAndRotation(position.Value, rotation);
            if (parent) root.transform.SetParent(parent, worldStays); else root.JoinScene(SceneManager.TargetScene);
            Host.Awaken(root);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform, false) { tag = source.tag, layer = source.layer };
            go.SetActiveSilently(source.activeSelf);
            map[source] = go; map[source.transform] = go.transform;
            go.transform.CopyLocal(source.transform);
            foreach (Component c in source.components)
                if (!(c is Transform)) map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParentRaw(go.transform);
            return go;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs, so no Awake or OnEnable is called on the new object, unlike
        /// Unity.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    /// <summary>What the editor's serializer would save of a script: public and [SerializeField] fields, deep for lists and [Serializable] classes.</summary>
    static class Serialization
    {
        internal static IEnumerable<FieldInfo> Fields(Type type, bool engineType)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (engineType ? !f.IsInitOnly : !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType))
                        yield return f;
        }

        static bool IsSerializable(Type t) => t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsArray
            || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) || t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);

        internal static void Copy(object from, object to, Dictionary<object, object> map)
        {
            bool engine = from.GetType().Assembly == typeof(Object).Assembly;
            if (from is Behaviour b) ((Behaviour)to).enabledSelf = b.enabledSelf;
            foreach (FieldInfo f in Fields(from.GetType(), engine))
                if (!engine || IsSerializable(f.FieldType) && !f.FieldType.IsGenericType) f.SetValue(to, Value(f.GetValue(from), map));
        }

        static object Value(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out object mapped) ? mapped : o;
                case string _: return v;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(Value(a.GetValue(i), map), i);
                    return array;
                case IList list:
                    var copy = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object item in list) copy.Add(Value(item, map));
                    return copy;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || !t.IsDefined(typeof(SerializableAttribute), false)) return v;
            object clone = t.IsValueType ? v : Activator.CreateInstance(t, true);
            foreach (FieldInfo f in Fields(t, false)) f.SetValue(clone, Value(f.GetValue(v), map));
            return clone;
        }
    }
}
