// Stand-in for UnityEngine's object tree: Object, GameObject, Component, Transform, Behaviour and the
// blank placeholders that answer for the missing scenes, prefabs and art (shared/DESIGN.md).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string m_Name;
		internal bool destroyed;
		public virtual string name { get { return m_Name; } set { m_Name = value; } }
		/// <summary>
		/// Unity gives each object its own ID; this runtime hash code can be the same for two live
		/// objects.
		/// </summary>
		public int GetInstanceID() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }
		public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && destroyed); }
		public override int GetHashCode() { return GetInstanceID(); }
		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static void Destroy(Object o) { Destroy(o, 0f); }
		public static void Destroy(Object o, float t)
		{
			if (o) Engine.Later(t, () => Engine.DestroyNow(o));
		}
		public static void DontDestroyOnLoad(Object o)
		{
			var go = o as GameObject ?? (o as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.keep = true;
		}
		public static Object Instantiate(Object original) { return Engine.Clone(original, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			var o = Engine.Clone(original, null);
			var t = (o as GameObject)?.transform ?? (o as Component)?.transform;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return o;
		}
		public static Object[] FindObjectsOfType(Type t)
		{
			return Engine.AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).Where(c => t.IsInstanceOfType(c)).ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool activeSelf_ = true, keep, blank, asset;
		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool blank, bool asset = false)
		{
			this.name = name; this.blank = blank; this.asset = asset;
			components.Add(new Transform { gameObject_ = this });
			if (!asset) Engine.roots.Add(this);
		}
		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelf_; } }
		public bool activeInHierarchy { get { return !destroyed && !asset && activeSelf_ && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public void SetActive(bool value)
		{
			if (activeSelf_ == value) return;
			activeSelf_ = value;
			// Activating here only sends Awake to scripts that were never awoken; Unity also sends
			// OnEnable on activation and OnDisable on deactivation, and this stub sends neither.
			if (value) Engine.Awaken(this);
			else Engine.Deactivated(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type t)
		{
			var c = (Component)Activator.CreateInstance(t);
			c.gameObject_ = this;
			components.Add(c);
			if (blank) Engine.FillReferences(c);
			if (activeInHierarchy) Engine.Awaken(c);
			return c;
		}
		public T GetComponent<T>() where T : class { return GetComponent(typeof(T)) as T; }
		public Component GetComponent(Type t)
		{
			var c = components.FirstOrDefault(x => t.IsInstanceOfType(x));
			// On a blank placeholder a missing concrete component is added and returned, where
			// Unity returns null.
			if (c == null && blank && !t.IsAbstract && typeof(Component).IsAssignableFrom(t)) c = AddComponent(t);
			return c;
		}
		public T[] GetComponents<T>() where T : class { return components.OfType<T>().ToArray(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
		{
			return transform.Tree().Where(t => includeInactive || t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
		}

		/// <summary>
		/// renderer and collider likewise add a MeshRenderer or BoxCollider to a blank object; in
		/// Unity they give null when the component is absent.
		/// </summary>
		public Renderer renderer { get { return GetComponent<Renderer>() ?? (blank ? AddComponent<MeshRenderer>() : null); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>() ?? (blank ? AddComponent<BoxCollider>() : null); } }

		public void SendMessage(string method) { SendMessage(method, null); }
		public void SendMessage(string method, object value)
		{
			bool found = false;
			foreach (var c in components.OfType<MonoBehaviour>().ToArray())
			{
				var m = Engine.FindMethod(c.GetType(), method, true);
				if (m == null) continue;
				found = true;
				try { m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value }); }
				catch (TargetInvocationException ex) { Engine.LogException(ex.InnerException); }
			}
			if (!found) Debug.LogError("SendMessage " + method + " has no receiver!");
		}

		public static GameObject Find(string path)
		{
			var parts = path.Trim('/').Split('/');
			// Unity's Find with a plain name matches an active object at any depth; this one looks
			// only at root objects and resolves a path below the root it finds.
			var root = Engine.roots.FirstOrDefault(g => g.name == parts[0] && g.activeInHierarchy);
			if (root == null || parts.Length == 1) return root;
			var t = root.transform.Find(string.Join("/", parts.Skip(1)));
			return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
		}
		public static GameObject FindWithTag(string tag) { return Engine.AllObjects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy); }
	}

	public class Component : Object
	{
		internal GameObject gameObject_;
		public GameObject gameObject { get { return gameObject_; } }
		public Transform transform { get { return gameObject_.transform; } }
		public override string name { get { return gameObject_.name; } set { gameObject_.name = value; } }
		public string tag { get { return gameObject_.tag; } set { gameObject_.tag = value; } }
		public Renderer renderer { get { return gameObject_.renderer; } }
		public Camera camera { get { return gameObject_.camera; } }
		public Collider collider { get { return gameObject_.collider; } }
		public T GetComponent<T>() where T : class { return gameObject_.GetComponent<T>(); }
		public Component GetComponent(Type t) { return gameObject_.GetComponent(t); }
		public T[] GetComponents<T>() where T : class { return gameObject_.GetComponents<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class { return gameObject_.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string method) { gameObject_.SendMessage(method); }
		public void SendMessage(string method, object value) { gameObject_.SendMessage(method, value); }
	}

	public class Transform : Component, IEnumerable
	{
		Transform parent_;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition, localScale = Vector3.one;
		public Quaternion localRotation = Quaternion.identity;

		public Transform parent
		{
			get { return parent_; }
			set
			{
				var p = position; var r = rotation; var s = lossyScale;
				SetParentRaw(value);
				position = p; rotation = r;
				var ps = parent_ == null ? Vector3.one : parent_.lossyScale;
				localScale = new Vector3(ps.x == 0 ? s.x : s.x / ps.x, ps.y == 0 ? s.y : s.y / ps.y, ps.z == 0 ? s.z : s.z / ps.z);
			}
		}
		internal void SetParentRaw(Transform value)
		{
			if (parent_ != null) parent_.children.Remove(this); else Engine.roots.Remove(gameObject);
			parent_ = value;
			if (value != null) value.children.Add(this); else if (!gameObject.asset) Engine.roots.Add(gameObject);
			if (value != null && !gameObject.asset && gameObject.activeInHierarchy) Engine.Awaken(gameObject);
		}
		public Transform root { get { return parent_ == null ? this : parent_.root; } }
		public int childCount { get { return children.Count; } }
		public int GetChildCount() { return children.Count; }
		public Transform GetChild(int i) { return children[i]; }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
		internal IEnumerable<Transform> Tree() { return new[] { this }.Concat(children.ToList().SelectMany(c => c.Tree())); }

		public Transform Find(string path)
		{
			var t = this;
			foreach (var part in path.Split('/'))
			{
				var c = t.children.FirstOrDefault(x => x.name == part && !x.destroyed);
				// Below a blank object a missing child is created on the spot and the walk goes
				// on, where Unity's Find returns null.
				if (c == null && t.gameObject.blank)
				{
					var go = new GameObject(part, true, t.gameObject.asset);
					go.transform.SetParentRaw(t);
					c = go.transform;
				}
				if (c == null) return null;
				t = c;
			}
			return t;
		}
		public Transform FindChild(string path) { return Find(path); }

		public Vector3 lossyScale { get { return parent_ == null ? localScale : Vector3.Scale(parent_.lossyScale, localScale); } }
		public Quaternion rotation
		{
			get { return parent_ == null ? localRotation : parent_.rotation * localRotation; }
			set { localRotation = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value; }
		}
		public Vector3 position
		{
			get { return parent_ == null ? localPosition : parent_.TransformPoint(localPosition); }
			set { localPosition = parent_ == null ? value : parent_.InverseTransformPoint(value); }
		}
		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var v = Quaternion.Inverse(rotation) * (p - position); var s = lossyScale;
			return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }
	public class ScriptableObject : Object { }
}
