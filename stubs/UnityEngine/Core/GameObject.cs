// Stand-in for UnityEngine's GameObject, Component, Behaviour, MonoBehaviour, Transform and RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Only three primitive kinds here; Unity's PrimitiveType also has Cylinder, Plane and Quad.
    /// </summary>
    public enum PrimitiveType { Sphere, Capsule, Cube }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData sceneData;
        bool active = true;

        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; }

        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)), true)
        {
            foreach (Type type in components)
                if (type != typeof(Transform) && type != typeof(RectTransform)) AddComponent(type);
        }
        internal GameObject(string name, bool rect, bool joinScene)
        {
            this.name = name;
            transform = (Transform)Attach(rect ? new RectTransform() : new Transform());
            if (joinScene) JoinScene(SceneManager.TargetScene);
        }

        public Scene scene => new Scene(transform.root.gameObject.sceneData);
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        internal bool Live => !destroyed && activeInHierarchy && transform.root.gameObject.sceneData?.isLoaded == true;

        public void SetActive(bool value)
        {
            if (value == active) return;
            bool was = Live;
            active = value;
            Host.LiveChanged(this, was);
        }
        internal void SetActiveSilently(bool value) => active = value;

        internal void JoinScene(SceneData data)
        {
            transform.root.gameObject.sceneData?.roots.Remove(this);
            sceneData = data;
            data?.roots.Add(this);
        }

        internal Component Attach(Component c) { c.gameObject = this; components.Add(c); return c; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = Attach((Component)Activator.CreateInstance(type, true));
            if (c is MonoBehaviour && Live) Host.Awaken(this, c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault(c => !IsNull(c as Object));
        public T[] GetComponents<T>() => components.OfType<T>().Where(c => !IsNull(c as Object)).ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();
        public T GetComponentInParent<T>() => GetComponentsInParent<T>().FirstOrDefault();
        /// <summary>
        /// This stub searches every ancestor, inactive ones too. Unity's GetComponentInParent
        /// without includeInactive skips components on inactive GameObjects.
        /// </summary>
        public T[] GetComponentsInParent<T>()
        {
            var found = new List<T>();
            for (Transform t = transform; t; t = t.parent) found.AddRange(t.gameObject.GetComponents<T>());
            return found.ToArray();
        }
        public bool CompareTag(string value) => tag == value;

        internal IEnumerable<GameObject> Tree(bool includeInactive = true)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in transform.children.ToArray())
                foreach (GameObject go in child.gameObject.Tree(includeInactive)) yield return go;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // The MeshFilter gets no mesh here, whereas Unity fills it with the primitive's
            // built-in mesh.
            go.AddComponent<MeshFilter>();
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Capsule) go.AddComponent<CapsuleCollider>();
            else go.AddComponent<BoxCollider>();
            go.AddComponent<MeshRenderer>();
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string value) => gameObject.CompareTag(value);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>() => gameObject.GetComponentsInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool enabledSelf = true;
        public bool enabled
        {
            get => enabledSelf;
            set
            {
                if (enabledSelf == value) return;
                enabledSelf = value;
                if (this is MonoBehaviour mb && gameObject.Live) Host.SetEnabled(mb, value);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnabled, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
    }

    public class Transform : Component
    {
        Vector3 localPos, localScl = Vector3.one;
        Quaternion localRot = Quaternion.identity;
        Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get => parentT; set => SetParent(value); }
        internal Transform root => parentT is null ? this : parentT.root;
        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 lossyScale => parentT is null ? localScl : Vector3.Scale(parentT.lossyScale, localScl);
        public Vector3 position
        {
            get => parentT is null ? localPos : parentT.position + parentT.rotation * Vector3.Scale(parentT.lossyScale, localPos);
            set => localPos = parentT is null ? value : Divide(Quaternion.Inverse(parentT.rotation) * (value - parentT.position), parentT.lossyScale);
        }
        public Quaternion rotation
        {
            get => parentT is null ? localRot : parentT.rotation * localRot;
            set => localRot = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        static Vector3 Divide(Vector3 v, Vector3 s) => new Vector3(s.x != 0 ? v.x / s.x : 0, s.y != 0 ? v.y / s.y : 0, s.z != 0 ? v.z / s.z : 0);

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);
        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; !(t is null); t = t.parentT) if (t == other) return true;
            return false;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            bool was = gameObject.Live;
            Vector3 pos = position; Quaternion rot = rotation;
            SceneData scene = root.gameObject.sceneData;
            SetParentRaw(p);
            if (p is null) gameObject.JoinScene(scene);
            if (worldPositionStays) { position = pos; rotation = rot; }
            Host.LiveChanged(gameObject, was);
        }
        internal void SetParentRaw(Transform p)
        {
            if (parentT is null) gameObject.sceneData?.roots.Remove(gameObject);
            else parentT.children.Remove(this);
            gameObject.sceneData = null;
            parentT = p;
            p?.children.Add(this);
        }
        internal void CopyLocal(Transform t)
        {
            localPos = t.localPos; localRot = t.localRot; localScl = t.localScl;
            if (this is RectTransform r && t is RectTransform s)
            { r.anchorMin = s.anchorMin; r.anchorMax = s.anchorMax; r.offsetMin = s.offsetMin; r.offsetMax = s.offsetMax; r.pivot = s.pivot; r.anchoredPosition = s.anchoredPosition; r.sizeDelta = s.sizeDelta; }
        }
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// These are independent fields in this stub. In Unity, offsetMin, offsetMax,
        /// anchoredPosition and sizeDelta derive from one another and the anchors, so setting one
        /// changes the others.
        /// </summary>
        public Vector2 anchorMin, anchorMax, offsetMin, offsetMax, pivot, anchoredPosition, sizeDelta;
    }
}
