// Stand-in for Unity's player loop: MonoBehaviour messages and coroutines, frames, destroys, scene loads,
// Instantiate's deep copy and the blank references of placeholders. The start (player/) steps it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		internal List<Coroutine> routines = new List<Coroutine>();

		/// <summary>
		/// Unity refuses with an error when the object is inactive; this starts the coroutine
		/// anyway and runs it to its first yield, and the end-of-frame sweep then stops it.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.Run(this, routine, null); }
		public Coroutine StartCoroutine(string method) { return StartCoroutine(method, null); }
		public Coroutine StartCoroutine(string method, object value)
		{
			var m = Engine.FindMethod(GetType(), method, true);
			var e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			return Engine.Run(this, e, method);
		}
		public void StopCoroutine(string method) { foreach (var c in routines.Where(c => c.method == method)) c.done = true; }
		public void Invoke(string method, float time) { Engine.Later(time, () => { if (this) Engine.Call(this, method); }); }
		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string method;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal bool done;
	}
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public static class Engine
	{
		internal static List<GameObject> roots = new List<GameObject>();
		static List<Coroutine> routines = new List<Coroutine>();
		static List<Tuple<float, Action>> timers = new List<Tuple<float, Action>>();
		static List<Action> endOfFrame = new List<Action>();
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>Makes the roots of a scene; set by the start.</summary>
		public static Action<string> SceneBuilder;
		/// <summary>
		/// Each Step hands this fixed length to Time.Advance, where Unity measures each frame's
		/// real length.
		/// </summary>
		public static float FrameTime = 1f / 30f;

		/// <summary>Every object of the scene, active or not.</summary>
		public static IEnumerable<GameObject> AllObjects() { return roots.ToList().SelectMany(r => r.transform.Tree()).Select(t => t.gameObject); }

		internal static MethodInfo FindMethod(Type t, string name, bool withArg)
		{
			for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				var m = t.GetMethods(All | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= (withArg ? 1 : 0) && !x.IsGenericMethod);
				if (m != null) return m;
			}
			return null;
		}

		internal static void Call(MonoBehaviour b, string name)
		{
			var m = FindMethod(b.GetType(), name, false);
			if (m == null) return;
			try
			{
				var r = m.Invoke(b, null);
				// Any message method that returns an IEnumerator is run as a coroutine here,
				// Update included; Unity does this for Start but not for Update.
				if (r is IEnumerator e) Run(b, e, null);
			}
			catch (TargetInvocationException ex) { LogException(ex.InnerException); }
		}

		public static void LogException(Exception ex)
		{
			Debug.LogError(ex.GetType().Name + ": " + ex.Message + "\n" + string.Join("\n", (ex.StackTrace ?? "").Split('\n').Where(l => !l.Contains(" System."))));
		}

		internal static void Awaken(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (var t in go.transform.Tree().ToList())
				if (t.gameObject.activeInHierarchy)
					foreach (var c in t.gameObject.components.ToList()) Awaken(c);
		}
		internal static void Awaken(Component c)
		{
			var b = c as MonoBehaviour;
			if (b == null || b.awoken || b.destroyed) return;
			b.awoken = true;
			Call(b, "Awake");
		}
		internal static void Deactivated(GameObject go)
		{
			foreach (var c in routines.Where(c => !c.owner.gameObject.activeInHierarchy)) c.done = true;
		}

		internal static Coroutine Run(MonoBehaviour owner, IEnumerator e, string method)
		{
			var c = new Coroutine { owner = owner, method = method, done = e == null };
			if (c.done) return c;
			c.stack.Push(e);
			owner.routines.Add(c);
			routines.Add(c);
			Advance(c);
			return c;
		}

		// Runs the coroutine up to its next wait; true while it still runs.
		static void Advance(Coroutine c)
		{
			c.wait = null;
			while (!c.done)
			{
				var e = c.stack.Peek();
				bool more;
				try { more = e.MoveNext(); }
				catch (Exception ex) { LogException(ex); more = false; c.stack.Clear(); }
				if (!more)
				{
					if (c.stack.Count > 0) c.stack.Pop();
					if (c.stack.Count == 0) c.done = true;
					continue;
				}
				var y = e.Current;
				if (y is IEnumerator inner) { c.stack.Push(inner); continue; }
				if (y is WaitForSeconds w) y = new Wait { until = Time.time + w.seconds };
				c.wait = y ?? new object();
				return;
			}
		}
		class Wait { public float until; }

		static bool Ready(Coroutine c)
		{
			switch (c.wait)
			{
				case Wait w: return Time.time >= w.until;
				case Coroutine other: return other.done;
				case WWW www: return www.isDone;
				case AsyncOperation op: return op.isDone;
				case WaitForEndOfFrame _: return false;
				default: return true;
			}
		}

		internal static void Later(float seconds, Action a)
		{
			if (seconds <= 0) endOfFrame.Add(a); else timers.Add(Tuple.Create(Time.time + seconds, a));
		}

		/// <summary>Ends everything of a previous launch: objects, coroutines, time, loads, taps, assets and the random sequence.</summary>
		public static void Reset()
		{
			foreach (var r in roots.ToList()) DestroyNow(r);
			routines.Clear(); timers.Clear(); endOfFrame.Clear();
			Time.time = Time.realtimeSinceStartup = Time.deltaTime = 0; Time.frameCount = 0; Time.timeScale = 1f;
			Application.Reset();
			Input.Tap(null, 0); Input.Release();
			Resources.assets.Clear();
			Random.seed = 0;
		}

		/// <summary>Runs one frame of FrameTime seconds of real time.</summary>
		public static void Step()
		{
			Time.Advance(FrameTime);
			Input.BeginFrame();
			var behaviours = AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
			foreach (var b in behaviours.Where(b => !b.started && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy))
			{
				b.started = true;
				Call(b, "Start");
			}
			// Step sends only Start and Update to scripts; no FixedUpdate or LateUpdate is ever
			// sent, though Unity sends both each frame.
			foreach (var b in behaviours.Where(b => b.started && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy)) Call(b, "Update");
			foreach (var t in timers.Where(t => Time.time >= t.Item1).ToList()) { timers.Remove(t); Guard(t.Item2); }
			foreach (var c in routines.ToList())
				if (!c.done && c.wait != null && !(c.wait is WaitForEndOfFrame) && Ready(c)) Advance(c);
			foreach (var c in routines.ToList())
				if (!c.done && c.wait is WaitForEndOfFrame) Advance(c);
			Sweep();
			while (endOfFrame.Count > 0)
			{
				var list = endOfFrame.ToList(); endOfFrame.Clear();
				foreach (var a in list) Guard(a);
			}
			Application.EndOfFrame();
		}
		static void Guard(Action a) { try { a(); } catch (Exception ex) { LogException(ex); } }
		static void Sweep()
		{
			foreach (var c in routines.Where(c => !c.owner || !c.owner.gameObject.activeInHierarchy)) c.done = true;
			routines.RemoveAll(c => c.done);
		}

		internal static void DestroyNow(Object o)
		{
			if (!o) return;
			if (o is GameObject go)
			{
				foreach (var t in go.transform.Tree().Reverse().ToList())
				{
					foreach (var c in t.gameObject.components.ToList()) DestroyComponent(c);
					t.gameObject.destroyed = true;
				}
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform); else roots.Remove(go);
			}
			else if (o is Transform t) DestroyNow(t.gameObject);
			else if (o is Component c) { DestroyComponent(c); c.gameObject.components.Remove(c); }
			else o.destroyed = true;
		}
		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			// Unity sends OnDisable before OnDestroy to an active script; here only OnDestroy is
			// sent, and only to scripts that were awoken.
			if (c is MonoBehaviour b && b.awoken) { Call(b, "OnDestroy"); foreach (var r in b.routines) r.done = true; }
			c.destroyed = true;
		}

		internal static void LoadScene(string name)
		{
			foreach (var r in roots.Where(r => !r.keep).ToList()) DestroyNow(r);
			SceneBuilder?.Invoke(name);
		}

		/// <summary>Makes a blank root, as a scene holds it.</summary>
		public static GameObject Blank(string name) { return new GameObject(name, true); }
		/// <summary>Makes a blank prefab asset.</summary>
		internal static GameObject BlankAsset(string name) { return new GameObject(name, true, true); }

		// A script on a placeholder gets each scene reference filled with a blank child named after the field.
		internal static void FillReferences(object target)
		{
			var comp = target as Component;
			for (var t = target.GetType(); t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
				foreach (var f in t.GetFields(All | BindingFlags.DeclaredOnly))
				{
					if (!Serialized(f)) continue;
					var ft = f.FieldType;
					if (typeof(GameObject) == ft || (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract))
					{
						if (f.GetValue(target) as Object) continue;
						var go = comp.transform.Find(f.Name).gameObject;
						f.SetValue(target, ft == typeof(GameObject) ? (object)go : go.GetComponent(ft));
					}
					else if (ft.IsArray && typeof(Object).IsAssignableFrom(ft.GetElementType()) && f.GetValue(target) == null)
						f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsClass && ft.IsDefined(typeof(SerializableAttribute)) && ft.Assembly != typeof(string).Assembly && !ft.IsArray && comp != null)
					{
						var v = f.GetValue(target);
						if (v == null && ft.GetConstructor(Type.EmptyTypes) != null) f.SetValue(target, v = Activator.CreateInstance(ft));
						if (v != null) FillNested(v, comp, f.Name);
					}
				}
		}
		// The objects of a nested [Serializable] group lie under a child named after the group's field.
		static void FillNested(object v, Component owner, string group)
		{
			foreach (var f in v.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
				if ((f.FieldType == typeof(GameObject) || (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)) && !(f.GetValue(v) as Object))
				{
					var go = owner.transform.Find(group + "/" + f.Name).gameObject;
					f.SetValue(v, f.FieldType == typeof(GameObject) ? (object)go : go.GetComponent(f.FieldType));
				}
		}

		// Instantiate: a copy of the object's tree whose references into the tree point into the copy. A script is
		// made anew (its field initializers run) and gets only the serialized fields, lists and [Serializable]
		// classes copied, not shared; the engine's own components are copied whole.
		internal static Object Clone(Object original, Transform parent)
		{
			var go = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var copy = CopyTree(go, map);
			foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
				foreach (var f in Fields(pair.Key.GetType()))
				{
					bool engine = f.DeclaringType.Assembly == typeof(Engine).Assembly;
					if (engine ? f.DeclaringType != typeof(MonoBehaviour) : Serialized(f)) f.SetValue(pair.Value, Copy(f.GetValue(pair.Key), map, !engine));
				}
			copy.name = go.name + "(Clone)";
			Awaken(copy);
			return original is GameObject ? copy : (Object)map[original];
		}
		static IEnumerable<FieldInfo> Fields(Type t)
		{
			for (; t != null && t != typeof(Object); t = t.BaseType)
				foreach (var f in t.GetFields(All | BindingFlags.DeclaredOnly)) yield return f;
		}
		static bool Serialized(FieldInfo f)
		{
			return !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && Serializable(f.FieldType);
		}
		static bool Serializable(Type t)
		{
			if (t.IsArray) return Serializable(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || (t.IsValueType && t.Namespace == "UnityEngine")
				|| (t.IsDefined(typeof(SerializableAttribute)) && t.Assembly != typeof(string).Assembly);
		}
		static GameObject CopyTree(GameObject go, Dictionary<object, object> map)
		{
			var copy = new GameObject(go.name, go.blank) { layer = go.layer, tag = go.tag, activeSelf_ = go.activeSelf_, keep = false };
			map[go] = copy;
			var ct = copy.transform; var t = go.transform;
			ct.localPosition = t.localPosition; ct.localRotation = t.localRotation; ct.localScale = t.localScale;
			map[t] = ct;
			foreach (var c in go.components.Skip(1))
			{
				var cc = (Component)Activator.CreateInstance(c.GetType());
				cc.gameObject_ = copy;
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (var child in t.children.ToList())
			{
				var cc = CopyTree(child.gameObject, map);
				cc.transform.SetParentRaw(ct);
			}
			return copy;
		}
		// A reference into the tree goes to its copy; with deep, lists, arrays and [Serializable] classes are copied too.
		static object Copy(object v, Dictionary<object, object> map, bool deep)
		{
			if (v == null || v is string || v.GetType().IsValueType) return v;
			if (map.TryGetValue(v, out var m)) return m;
			if (!deep || v is Object) return v;
			if (v is Array a)
			{
				var n = (Array)a.Clone();
				for (int i = 0; i < n.Length; i++) n.SetValue(Copy(a.GetValue(i), map, true), i);
				return n;
			}
			if (v is IList l)
			{
				var n = (IList)Activator.CreateInstance(v.GetType());
				foreach (var x in l) n.Add(Copy(x, map, true));
				return n;
			}
			var c = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(v.GetType());
			if (v.GetType().GetConstructor(All, Type.EmptyTypes) != null) c = Activator.CreateInstance(v.GetType(), true);
			foreach (var f in Fields(v.GetType()).Where(Serialized)) f.SetValue(c, Copy(f.GetValue(v), map, true));
			return c;
		}
	}
}
