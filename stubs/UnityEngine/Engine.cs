// Stand-in for Unity's player loop: the host API that play/ and tests drive, one call a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public const float FrameTime = 1f / 30f;

		public static readonly Dictionary<string, Type[]> Scenes = new Dictionary<string, Type[]>();
		// Fields ("Type.Field") that the prefabs leave empty, because the game makes those parts itself.
		public static readonly HashSet<string> EmptyFields = new HashSet<string>();
		public static RuntimePlatform Platform = RuntimePlatform.Android;
		public static bool QuitRequested;

		internal static List<GameObject> roots = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<InvokeCall> invokes = new List<InvokeCall>();
		internal static List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
		internal static List<AsyncOperation> loads = new List<AsyncOperation>();
		internal static string loadedLevelName = "";
		internal static bool inFrame, inEndOfFrame;

		public static GameObject[] RootObjects
		{
			get { return roots.FindAll(g => !g.destroyed).ToArray(); }
		}

		public static void Frame()
		{
			WWW.Settle();
			Time.Advance();
			inFrame = true;
			try
			{
				foreach (MonoBehaviour b in behaviours.ToArray())
					if (b.live && !b.started && !b.destroyed)
					{
						b.started = true;
						Call(b, "Start");
					}
				// Each frame sends only Start, Update and LateUpdate; Unity also calls FixedUpdate
				// and other messages, which this loop never sends.
				RunMessage("Update");
				RunCoroutines(false);
				RunInvokes();
				RunMessage("LateUpdate");
				inEndOfFrame = true;
				RunCoroutines(true);
				foreach (AsyncOperation op in loads.ToArray())
				{
					if (op.frame >= Time.frameCount) continue;
					op.progress = 0.9f;
					if (!op.allowSceneActivation) continue;
					loads.Remove(op);
					LoadScene(op.scene, op.additive);
					op.progress = 1f;
					op.isDone = true;
				}
				Placeholders.Sweep();
				List<KeyValuePair<Object, float>> due = destroys.FindAll(d => d.Value <= Time.time);
				destroys.RemoveAll(d => d.Value <= Time.time);
				foreach (KeyValuePair<Object, float> d in due) DestroyNow(d.Key);
				behaviours.RemoveAll(b => b.destroyed);
			}
			finally
			{
				inFrame = false;
				inEndOfFrame = false;
				Input.down.Clear();
			}
		}

		public static void Run(float seconds)
		{
			int n = (int)Math.Ceiling(seconds / FrameTime - 0.001);
			for (int i = 0; i < n; i++) Frame();
		}

		public static void Reset()
		{
			foreach (GameObject go in roots.ToArray()) DestroyNow(go);
			roots.Clear();
			behaviours.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroys.Clear();
			loads.Clear();
			loadedLevelName = "";
			QuitRequested = false;
			Time.Reset();
			PlayerPrefs.Reload();
			Resources.prefabs.Clear();
			Placeholders.made.Clear();
			SystemInfo.id = null;
		}

		public static void LoadScene(string name) { LoadScene(name, false); }

		public static void LoadScene(string name, bool additive)
		{
			Type[] types;
			if (name == null || !Scenes.TryGetValue(name, out types))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded: it is not in Engine.Scenes");
				return;
			}
			if (!additive)
				foreach (GameObject go in roots.ToArray())
					if (!go.dontDestroy) DestroyNow(go);
			if (!additive) loadedLevelName = name;
			// The scene becomes one root object named after it, carrying the scene's own component
			// types, with its other objects as children. Unity keeps a scene's objects as separate
			// roots and makes no object for the scene itself.
			GameObject root = new GameObject(name, true);
			root.IsPlaceholder = true;
			// A scene's other objects are listed as "Scene/Object" with their components.
			foreach (KeyValuePair<string, Type[]> part in Scenes)
			{
				if (!part.Key.StartsWith(name + "/")) continue;
				GameObject child = new GameObject(part.Key.Substring(name.Length + 1), true);
				child.transform.SetParent(root.transform, false);
				child.asset = false;
				foreach (Type t in part.Value) child.AddComponent(t);
			}
			foreach (Type t in types) root.AddComponent(t);
			root.asset = false;
			roots.Add(root);
			Refresh(root);
		}

		internal static void RequestLoad(AsyncOperation op)
		{
			// Outside a frame, a plain load finishes at once, where Unity finishes it only on the
			// next frame. Inside a frame, frame is set one back, so the end of this same frame
			// applies it. An async load waits until a later frame.
			if (!op.isAsync && !inFrame)
			{
				LoadScene(op.scene, op.additive);
				op.progress = 1f;
				op.isDone = true;
				return;
			}
			op.frame = op.isAsync ? Time.frameCount : Time.frameCount - 1;
			loads.Add(op);
		}

		static void RunMessage(string message)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.live && b.started && !b.destroyed) Call(b, message);
		}

		internal static IEnumerable<GameObject> AllSceneObjects()
		{
			foreach (GameObject r in roots.ToArray())
				foreach (Transform t in r.transform.AllBelow(true))
					if (!t.go.destroyed) yield return t.go;
		}

		internal static IEnumerable<Object> SceneObjects(Type type)
		{
			foreach (GameObject go in AllSceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (Component c in go.components.ToArray())
					if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
			}
		}

		internal static T[] Cast<T>(Component[] all)
		{
			T[] r = new T[all.Length];
			for (int i = 0; i < all.Length; i++) r[i] = (T)(object)all[i];
			return r;
		}

		static Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

		internal static Type FindType(string name)
		{
			Type found;
			if (typeCache.TryGetValue(name, out found)) return found;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types)
					if (t != null && (t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t)) found = t;
				if (found != null) break;
			}
			if (found != null) typeCache[name] = found;
			return found;
		}

		// Brings a GameObject's subtree in line with its activity: Awake, OnEnable, OnDisable as Unity would.
		internal static void Refresh(GameObject go)
		{
			foreach (Transform t in go.transform.AllBelow(true))
				foreach (Component c in t.go.components.ToArray())
					RefreshComponent(c);
		}

		internal static void RefreshComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb == null || mb.destroyed) return;
			bool active = mb.go.activeInHierarchy;
			if (active && !mb.awoken)
			{
				mb.awoken = true;
				Call(mb, "Awake");
				if (mb.destroyed) return;
				active = mb.go.activeInHierarchy;
			}
			bool live = active && mb.enabledFlag;
			if (live != mb.live)
			{
				mb.live = live;
				Call(mb, live ? "OnEnable" : "OnDisable");
			}
			if (!active) StopCoroutines(mb, null);
		}

		internal static void Call(MonoBehaviour mb, string method)
		{
			Messages.Deliver(mb, method, null);
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		internal static void DestroyNow(Object o)
		{
			if (!Object.Alive(o)) return;
			GameObject g = o as GameObject;
			if ((object)g != null)
			{
				List<Transform> all = new List<Transform>(g.transform.AllBelow(true));
				foreach (Transform t in all)
					foreach (Component c in t.go.components.ToArray())
					{
						MonoBehaviour mb = c as MonoBehaviour;
						if ((object)mb != null && mb.live) { mb.live = false; Call(mb, "OnDisable"); }
					}
				foreach (Transform t in all)
					foreach (Component c in t.go.components.ToArray())
					{
						MonoBehaviour mb = c as MonoBehaviour;
						if ((object)mb != null && mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
					}
				if ((object)g.transform.parentT != null) g.transform.parentT.children.Remove(g.transform);
				roots.Remove(g);
				foreach (Transform t in all)
				{
					t.go.destroyed = true;
					foreach (Component c in t.go.components) c.destroyed = true;
				}
				return;
			}
			if (o is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
				return;
			}
			Component comp = o as Component;
			if ((object)comp != null)
			{
				MonoBehaviour mb = comp as MonoBehaviour;
				if ((object)mb != null)
				{
					if (mb.live) { mb.live = false; Call(mb, "OnDisable"); }
					if (mb.awoken) Call(mb, "OnDestroy");
				}
				comp.go.components.Remove(comp);
				comp.destroyed = true;
				return;
			}
			o.destroyed = true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string method)
		{
			if (routine == null)
			{
				Debug.LogError("StartCoroutine: routine is null");
				return null;
			}
			if (!mb.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.owner = mb;
			c.routine = routine;
			c.method = method;
			c.stack.Push(routine);
			coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour mb, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in coroutines)
				if ((object)c.owner == (object)mb && (match == null || match(c))) c.done = true;
		}

		static void Step(Coroutine c)
		{
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					c.done = true;
					return;
				}
				if (c.done) return;
				if (!more)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) c.done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator)
				{
					c.stack.Push((IEnumerator)y);
					continue;
				}
				c.wait = y;
				c.frame = Time.frameCount;
				if (y is WaitForSeconds) c.until = Time.time + ((WaitForSeconds)y).seconds;
				if (y is WaitForEndOfFrame) c.eofFrame = inFrame && !inEndOfFrame ? Time.frameCount : Time.frameCount + 1;
				return;
			}
		}

		static bool Ready(Coroutine c, bool endOfFrame)
		{
			object w = c.wait;
			if (w is WaitForEndOfFrame) return endOfFrame && c.eofFrame <= Time.frameCount;
			if (endOfFrame || c.frame >= Time.frameCount) return false;
			if (w is WaitForSeconds) return Time.time >= c.until;
			if (w is Coroutine) return ((Coroutine)w).done;
			if (w is WWW) return ((WWW)w).isDone;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			return true;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done) continue;
				if (c.owner.destroyed || !c.owner.go.activeInHierarchy) { c.done = true; continue; }
				if (Ready(c, endOfFrame)) Step(c);
			}
			coroutines.RemoveAll(c => c.done);
		}

		static void RunInvokes()
		{
			foreach (InvokeCall i in invokes.ToArray())
			{
				if (i.done) continue;
				if (i.owner.destroyed) { i.done = true; continue; }
				if (i.time > Time.time) continue;
				if (i.repeat > 0f) i.time += i.repeat;
				else i.done = true;
				if (!Messages.Deliver(i.owner, i.method, null))
					Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
			}
			invokes.RemoveAll(i => i.done);
		}
	}

	class InvokeCall
	{
		public MonoBehaviour owner;
		public string method;
		public float time, repeat;
		public bool done;
	}
}
