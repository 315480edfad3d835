// Stand-in for the iTween tweening library: each tween is a component that moves its value over the frames and calls back by name or by delegate.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic, easeInQuart, easeOutQuart, easeInOutQuart,
		easeInQuint, easeOutQuint, easeInOutQuint, easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo,
		easeInCirc, easeOutCirc, easeInOutCirc, linear, spring, bounce, easeInBounce, easeOutBounce, easeInOutBounce,
		easeInBack, easeOutBack, easeInOutBack, elastic, easeInElastic, easeOutElastic, easeInOutElastic, punch
	}

	public enum LoopType { none, loop, pingPong }

	public string type = "", method = "";
	Hashtable args;
	float time, delay, elapsed;
	bool running, stopped, reverse;
	EaseType ease = EaseType.easeOutExpo;
	LoopType loop;
	bool local;
	object from, to;
	Vector3 start;

	/// <summary>
	/// An odd argument count silently drops the last key here, where iTween logs an error and
	/// returns null.
	/// </summary>
	public static Hashtable Hash(params object[] args)
	{
		Hashtable h = new Hashtable(args.Length / 2);
		for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
		return h;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "move", "to"); }
	public static void MoveBy(GameObject target, Hashtable args) { Launch(target, args, "move", "by"); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, "scale", "to"); }
	public static void ScaleTo(GameObject target, Vector3 scale, float time) { ScaleTo(target, Hash("scale", scale, "time", time)); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, "rotate", "to"); }
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, "value", "to"); }
	public static void ShakePosition(GameObject target, Hashtable args) { Launch(target, args, "shake", "position"); }
	public static void ShakeRotation(GameObject target, Hashtable args) { Launch(target, args, "shake", "rotation"); }
	public static void PunchScale(GameObject target, Hashtable args) { Launch(target, args, "punch", "scale"); }

	// Not in stock iTween: this project's call of a method by name after a delay.
	public static void DelayedCall(GameObject target, float delay, string methodName)
	{
		Launch(target, Hash("delay", delay, "time", 0f, "oncomplete", methodName), "call", "delayed");
	}

	public static void Stop() { foreach (iTween t in FindObjectsOfType<iTween>()) t.Dispose(); }

	public static void Stop(GameObject target) { Stop(target, null); }

	public static void Stop(GameObject target, string type)
	{
		foreach (iTween t in target.GetComponents<iTween>())
			if (type == null || string.Equals(t.type + t.method, type, StringComparison.OrdinalIgnoreCase) || string.Equals(t.type, type, StringComparison.OrdinalIgnoreCase)) t.Dispose();
	}

	static void Launch(GameObject target, Hashtable raw, string type, string method)
	{
		if (!target) return;
		Hashtable args = new Hashtable();
		foreach (DictionaryEntry e in raw) args[e.Key is string ? ((string)e.Key).ToLowerInvariant() : e.Key] = e.Value;
		iTween t = target.AddComponent<iTween>();
		t.type = type;
		t.method = method;
		t.args = args;
		t.time = args.Contains("time") ? Convert.ToSingle(args["time"]) : 1f;
		t.delay = args.Contains("delay") ? Convert.ToSingle(args["delay"]) : 0f;
		t.local = args.Contains("islocal") && (bool)args["islocal"];
		if (args.Contains("easetype"))
		{
			object e = args["easetype"];
			if (e is EaseType) t.ease = (EaseType)e;
			else Enum.TryParse(e.ToString(), true, out t.ease);
		}
		if (args.Contains("looptype"))
		{
			object l = args["looptype"];
			if (l is LoopType) t.loop = (LoopType)l;
			else Enum.TryParse(l.ToString(), true, out t.loop);
		}
	}

	void Update()
	{
		if (stopped) return;
		if (!running)
		{
			delay -= Time.deltaTime;
			if (delay > 0f) return;
			TweenStart();
			if (stopped) return;
		}
		elapsed += Time.deltaTime;
		if (elapsed >= time) TweenComplete();
		else
		{
			Apply(elapsed / time);
			CallBack("onupdate");
		}
	}

	void TweenStart()
	{
		running = true;
		if (type != "value" && type != "call")
			foreach (iTween other in GetComponents<iTween>())
				if (other != this && other.running && !other.stopped && other.type == type && other.method == method) other.Dispose();
		CallBack("onstart");
		Transform tr = transform;
		if (type == "call") return;
		if (type == "value")
		{
			from = args["from"];
			to = args["to"];
			if (from is int || from is double) from = Convert.ToSingle(from);
			if (to is int || to is double) to = Convert.ToSingle(to);
			return;
		}
		Vector3 cur = type == "move" || method == "position" ? (local ? tr.localPosition : tr.position)
			: type == "scale" || type == "punch" ? tr.localScale
			: local ? tr.localEulerAngles : tr.eulerAngles;
		start = cur;
		string key = type == "move" ? "position" : type == "scale" ? "scale" : type == "rotate" ? "rotation" : "amount";
		if (method == "by") key = "amount";
		Vector3 target = method == "by" || type == "shake" || type == "punch" ? Vector3.zero : cur;
		if (args.Contains(key))
		{
			object v = args[key];
			if (v is Transform) target = type == "move" ? ((Transform)v).position : type == "scale" ? ((Transform)v).localScale : ((Transform)v).eulerAngles;
			else target = (Vector3)v;
		}
		if (args.Contains("x")) target.x = Convert.ToSingle(args["x"]);
		if (args.Contains("y")) target.y = Convert.ToSingle(args["y"]);
		if (args.Contains("z")) target.z = Convert.ToSingle(args["z"]);
		if (method == "by") target += cur;
		if (type == "rotate")
			target = new Vector3(cur.x + Clerp(cur.x, target.x), cur.y + Clerp(cur.y, target.y), cur.z + Clerp(cur.z, target.z));
		from = cur;
		to = target;
	}

	static float Clerp(float a, float b) { return Mathf.Repeat(b - a + 180f, 360f) - 180f; }

	/// <summary>
	/// Every ease type falls onto one of three quadratic curves (in, out, or smoothstep for
	/// in-out), while iTween gives each type, such as expo, bounce or elastic, its own curve; only
	/// linear matches.
	/// </summary>
	float Ease(float t)
	{
		string n = ease.ToString();
		if (ease == EaseType.linear) return t;
		if (n.StartsWith("easeInOut")) return t * t * (3f - 2f * t);
		if (n.StartsWith("easeIn")) return t * t;
		return 1f - (1f - t) * (1f - t);
	}

	void Apply(float p)
	{
		if (type == "call") return;
		if (reverse) p = 1f - p;
		float e = Ease(p);
		if (type == "value")
		{
			object v;
			if (from is float) v = (float)from + ((float)to - (float)from) * e;
			else if (from is Vector3) v = (Vector3)from + ((Vector3)to - (Vector3)from) * e;
			else if (from is Vector2) v = (Vector2)from + ((Vector2)to - (Vector2)from) * e;
			else if (from is Color) v = (Color)from + ((Color)to - (Color)from) * e;
			else v = p >= 1f ? to : from;
			args["onupdateparams"] = v;
			return;
		}
		// Punch follows a damped sine, sin(4πp)·(1−p), in place of iTween's own punch curve.
		Vector3 value;
		if (type == "shake")
		{
			Vector3 a = (Vector3)to * (1f - p);
			value = p >= 1f ? start : start + new Vector3(UnityEngine.Random.Range(-a.x, a.x), UnityEngine.Random.Range(-a.y, a.y), UnityEngine.Random.Range(-a.z, a.z));
		}
		else if (type == "punch") value = start + (Vector3)to * (Mathf.Sin(p * Mathf.PI * 4f) * (1f - p));
		else value = (Vector3)from + ((Vector3)to - (Vector3)from) * e;
		Transform tr = transform;
		if (type == "move" || method == "position") { if (local) tr.localPosition = value; else tr.position = value; }
		else if (type == "scale" || type == "punch") tr.localScale = value;
		else if (local) tr.localEulerAngles = value;
		else tr.eulerAngles = value;
	}

	void TweenComplete()
	{
		Apply(1f);
		if (type == "value") CallBack("onupdate");
		if (loop == LoopType.none) Dispose();
		else
		{
			elapsed = 0f;
			if (loop == LoopType.pingPong) reverse = !reverse;
		}
		CallBack("oncomplete");
	}

	void CallBack(string callbackType)
	{
		if (!args.Contains(callbackType)) return;
		Action<object> action = args[callbackType] as Action<object>;
		if (action != null) { action(args[callbackType + "params"]); return; }
		string name = args[callbackType] as string;
		if (string.IsNullOrEmpty(name)) return;
		GameObject target = args.Contains(callbackType + "target") ? args[callbackType + "target"] as GameObject : gameObject;
		if (!target) return;
		target.SendMessage(name, args[callbackType + "params"], SendMessageOptions.DontRequireReceiver);
	}

	void Dispose()
	{
		stopped = true;
		Destroy(this);
	}
}
