// Stand-in for iTween: tweens of position, scale, rotation, shakes and plain values, stepped each frame as a component.
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeInQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInQuart, easeOutQuart, easeInOutQuart, easeInQuint, easeInOutQuint, easeInSine, easeInOutSine, easeOutExpo, easeInOutExpo, easeInCirc, easeOutCirc, easeInOutCirc, easeInBack, easeOutBack, easeOutBounce }
	public enum LoopType { none, pingPong }

	string kind, tweenName;
	Hashtable args;
	float time, delay, elapsed, progress;
	EaseType ease;
	LoopType loop;
	bool local, unscaled, began, back;
	Vector3 a, b;
	object value;

	public static Hashtable Hash(params object[] args)
	{
		var h = new Hashtable();
		// An odd argument count keeps the full pairs and drops the last value here; iTween instead
		// logs an error and returns null.
		for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
		return h;
	}

	/// <summary>
	/// The stub starts a value tween even when args has no onupdate, from or to; iTween logs an
	/// error and starts no tween in that case.
	/// </summary>
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, "value", args); }
	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, "move", args); }
	public static void MoveBy(GameObject target, Hashtable args) { Launch(target, "moveby", args); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, "scale", args); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, "rotate", args); }
	public static void ShakePosition(GameObject target, Hashtable args) { Launch(target, "shakeposition", args); }
	public static void ShakeRotation(GameObject target, Hashtable args) { Launch(target, "shakerotation", args); }

	public static void Stop(GameObject target) { foreach (var t in target.GetComponents<iTween>()) t.Kill(); }
	public static void StopByName(GameObject target, string name) { foreach (var t in target.GetComponents<iTween>()) if (t.tweenName == name) t.Kill(); }
	public static void Pause(GameObject target) { foreach (var t in target.GetComponents<iTween>()) t.enabled = false; }
	public static void Resume(GameObject target) { foreach (var t in target.GetComponents<iTween>()) t.enabled = true; }

	static void Launch(GameObject go, string kind, Hashtable args)
	{
		var t = go.AddComponent<iTween>();
		t.kind = kind; t.args = args;
		t.time = Num(args["time"], 1f);
		t.delay = Num(args["delay"], 0f);
		t.ease = args["easetype"] is EaseType e ? e : EaseType.easeOutExpo;
		t.loop = args["looptype"] is LoopType l ? l : LoopType.none;
		t.local = kind == "scale" || args["islocal"] is true;
		t.unscaled = args["ignoretimescale"] is true;
		t.tweenName = args["name"] as string;
	}
	static float Num(object o, float dflt) { return o == null ? dflt : Convert.ToSingle(o); }

	void Kill() { enabled = false; Destroy(this); }

	void Update()
	{
		elapsed += unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
		if (elapsed < delay) return;
		if (!began)
		{
			began = true;
			// A newer tween of the same kind takes over the object.
			if (kind != "value") foreach (var o in GetComponents<iTween>()) if (o != this && o.began && o.kind == kind) o.Kill();
			Begin();
			Apply(back ? 1 : 0);
			Call("onstart");
		}
		float p = time > 0 ? Math.Min((elapsed - delay) / time, 1f) : 1f;
		Apply(back ? 1 - p : p);
		Call("onupdate");
		if (p < 1) return;
		if (loop == LoopType.none) { Kill(); Call("oncomplete"); return; }
		elapsed -= time;
		if (loop == LoopType.pingPong) back = !back;
	}

	// Start (a) and end or shake amount (b), taken when the delay is over.
	void Begin()
	{
		switch (kind)
		{
			case "move": a = Pos; b = Vec("position", a); break;
			case "moveby": a = Pos; b = a + Vec("amount", Vector3.zero); break;
			case "scale": a = transform.localScale; b = Vec("scale", a); break;
			case "rotate":
				a = Euler; b = Vec("rotation", a);
				b = new Vector3(a.x + Turn(b.x - a.x), a.y + Turn(b.y - a.y), a.z + Turn(b.z - a.z));
				break;
			case "shakeposition": a = Pos; b = Vec("amount", Vector3.zero); break;
			case "shakerotation": a = Euler; b = Vec("amount", Vector3.zero); break;
		}
	}
	Vector3 Vec(string key, Vector3 v)
	{
		if (args[key] is Vector3 given) v = given;
		return new Vector3(Num(args["x"], v.x), Num(args["y"], v.y), Num(args["z"], v.z));
	}
	static float Turn(float d) { return ((d % 360 + 540) % 360) - 180; }

	Vector3 Pos
	{
		get { return local ? transform.localPosition : transform.position; }
		set { if (local) transform.localPosition = value; else transform.position = value; }
	}
	Vector3 Euler
	{
		get { return local ? transform.localEulerAngles : transform.eulerAngles; }
		set { if (local) transform.localEulerAngles = value; else transform.eulerAngles = value; }
	}

	void Apply(float p)
	{
		progress = p;
		float e = Ease(ease, p);
		Vector3 v = a + (b - a) * e;
		switch (kind)
		{
			case "value":
				object from = args["from"], to = args["to"];
				if (from is Vector3 f) value = f + ((Vector3)to - f) * e;
				else value = Num(from, 0) + (Num(to, 0) - Num(from, 0)) * e;
				return;
			case "scale": transform.localScale = v; break;
			case "rotate": Euler = v; break;
			case "shakeposition": Pos = v = p >= 1 ? a : a + Shake(p); break;
			case "shakerotation": Euler = v = p >= 1 ? a : a + Shake(p); break;
			default: Pos = v; break;
		}
		value = v;
	}
	Vector3 Shake(float p)
	{
		float k = 1 - p;
		return new Vector3(UnityEngine.Random.Range(-b.x, b.x) * k, UnityEngine.Random.Range(-b.y, b.y) * k, UnityEngine.Random.Range(-b.z, b.z) * k);
	}

	// A delegate gets the current value when it takes one (the progress if it wants a float the tween lacks).
	void Call(string key)
	{
		var cb = args[key];
		var d = cb as Delegate;
		// Only a delegate callback is called here, so a method name given as a string does
		// nothing; iTween sends such a name as a message to the callback's target object.
		if (d == null) return;
		var ps = d.GetType().GetMethod("Invoke").GetParameters();
		object v = value;
		if (ps.Length == 1 && !ps[0].ParameterType.IsInstanceOfType(v)) v = ps[0].ParameterType == typeof(float) ? progress : null;
		try { d.DynamicInvoke(ps.Length == 0 ? null : new[] { v }); }
		catch (TargetInvocationException ex) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
	}

	// Penner's eases, each out and in-out form made from its in form.
	static float Ease(EaseType type, float p)
	{
		var n = type.ToString();
		if (type == EaseType.linear) return p;
		if (n.StartsWith("easeInOut")) { n = n.Substring(9); return p < 0.5f ? In(n, 2 * p) / 2 : 1 - In(n, 2 - 2 * p) / 2; }
		return n.StartsWith("easeIn") ? In(n.Substring(6), p) : 1 - In(n.Substring(7), 1 - p);
	}
	static float In(string family, float t)
	{
		switch (family)
		{
			case "Quad": return t * t;
			case "Cubic": return t * t * t;
			case "Quart": return t * t * t * t;
			case "Quint": return t * t * t * t * t;
			case "Sine": return 1 - (float)Math.Cos(t * Math.PI / 2);
			case "Expo": return t <= 0 ? 0 : (float)Math.Pow(2, 10 * t - 10);
			case "Circ": return 1 - (float)Math.Sqrt(1 - t * t);
			case "Back": return t * t * (2.70158f * t - 1.70158f);
			default: return 1 - Bounce(1 - t);
		}
	}
	static float Bounce(float t)
	{
		const float n = 7.5625f, d = 2.75f;
		if (t < 1 / d) return n * t * t;
		if (t < 2 / d) return n * (t -= 1.5f / d) * t + 0.75f;
		if (t < 2.5f / d) return n * (t -= 2.25f / d) * t + 0.9375f;
		return n * (t -= 2.625f / d) * t + 0.984375f;
	}
}
