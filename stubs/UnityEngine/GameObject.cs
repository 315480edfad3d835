// Stand-in for UnityEngine's GameObject: headless, no rendering; components, activity, messages, placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal bool asset;
		internal bool dontDestroy;
		Transform m_transform;

		/// <summary>
		/// Any string is accepted here, while Unity rejects a tag that is not defined in its tag
		/// list.
		/// </summary>
		public string tag = "Untagged";
		public int layer;
		// Set on a stand-in for a prefab or scene object the project does not ship (see DESIGN.md "Scenes and prefabs").
		public bool IsPlaceholder;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type t in components) AddComponent(t);
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			this.asset = asset;
			m_transform = new Transform();
			m_transform.go = this;
			components.Add(m_transform);
			if (!asset) Engine.roots.Add(this);
		}

		// A blank prefab asset (not in the scene, like Resources.Load gives): Instantiate it for a live copy.
		public static GameObject CreatePlaceholder(string name)
		{
			GameObject go = new GameObject(name, true);
			go.IsPlaceholder = true;
			return go;
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_transform; } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public bool activeSelf { get { return activeSelfFlag; } }
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		internal bool ActiveChain
		{
			get
			{
				for (Transform t = m_transform; (object)t != null; t = t.parentT)
					if (!t.go.activeSelfFlag) return false;
				return true;
			}
		}

		internal bool IsAsset { get { return m_transform.root.go.asset; } }

		public bool activeInHierarchy { get { return !destroyed && ActiveChain && !IsAsset; } }

		public void SetActive(bool value)
		{
			if (activeSelfFlag == value) return;
			activeSelfFlag = value;
			Engine.Refresh(this);
		}

		public bool CompareTag(string tag) { return this.tag == tag; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(string className)
		{
			Type t = Engine.FindType(className);
			if (t == null)
			{
				Debug.LogError("AddComponent: no component type named '" + className + "'");
				return null;
			}
			return AddComponent(t);
		}

		public Component AddComponent(Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent: cannot add " + type);
				return null;
			}
			if (type == typeof(Transform)) return m_transform;
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type r in new Type[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (r != null && GetComponent(r) == null && !r.IsAbstract) AddComponent(r);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null)
			{
				Engine.behaviours.Add(mb);
				if (IsPlaceholder) Placeholders.Fill(mb);
			}
			Engine.RefreshComponent(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			// On a placeholder, a component that is not found is added and returned. Unity returns
			// null in this case.
			if (IsPlaceholder && !destroyed && typeof(Component).IsAssignableFrom(type))
			{
				Type concrete = Placeholders.Concrete(type);
				if (concrete != null) return AddComponent(concrete);
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in components)
				for (Type t = c.GetType(); t != null; t = t.BaseType)
					if (t.Name == type && !c.destroyed) return c;
			return null;
		}

		public T[] GetComponents<T>() { return Engine.Cast<T>(GetComponents(typeof(T))); }

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed) list.Add(c);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			Component[] all = GetComponentsInChildren(type, includeInactive);
			// When nothing is found below, this falls back to GetComponent. On a placeholder, that
			// adds the component instead of giving null as Unity would.
			return all.Length > 0 ? all[0] : GetComponent(type);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Engine.Cast<T>(GetComponentsInChildren(typeof(T), includeInactive)); }

		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			foreach (Transform t in m_transform.AllBelow(includeInactive))
				foreach (Component c in t.go.components)
					if (type.IsInstanceOfType(c) && !c.destroyed) list.Add(c);
			return list.ToArray();
		}

		public void SendMessage(string methodName) { Messages.Send(this, methodName, null, SendMessageOptions.RequireReceiver, 0); }
		public void SendMessage(string methodName, object value) { Messages.Send(this, methodName, value, SendMessageOptions.RequireReceiver, 0); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Messages.Send(this, methodName, value, options, 0); }
		public void SendMessage(string methodName, SendMessageOptions options) { Messages.Send(this, methodName, null, options, 0); }

		public void SendMessageUpwards(string methodName) { Messages.Send(this, methodName, null, SendMessageOptions.RequireReceiver, 1); }
		public void SendMessageUpwards(string methodName, object value) { Messages.Send(this, methodName, value, SendMessageOptions.RequireReceiver, 1); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { Messages.Send(this, methodName, value, options, 1); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { Messages.Send(this, methodName, null, options, 1); }

		public void BroadcastMessage(string methodName) { Messages.Send(this, methodName, null, SendMessageOptions.RequireReceiver, 2); }
		public void BroadcastMessage(string methodName, object value) { Messages.Send(this, methodName, value, SendMessageOptions.RequireReceiver, 2); }
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { Messages.Send(this, methodName, value, options, 2); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { Messages.Send(this, methodName, null, options, 2); }

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			bool rooted = name.StartsWith("/");
			string[] parts = name.Trim('/').Split(new char[] { '/' }, 2);
			foreach (GameObject go in Engine.AllSceneObjects())
			{
				if (go.name != parts[0] || !go.activeInHierarchy) continue;
				if (rooted && (object)go.transform.parentT != null) continue;
				if (parts.Length == 1) return go;
				Transform t = go.transform.Find(parts[1], false);
				if ((object)t != null && t.go.activeInHierarchy) return t.go;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		/// <summary>
		/// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in Engine.AllSceneObjects())
				if (go.tag == tag && go.activeInHierarchy) list.Add(go);
			return list.ToArray();
		}
	}

	// Marks a stand-in's field that a prefab always wires, so a placeholder gets a child for it.
	[AttributeUsage(AttributeTargets.Field)]
	sealed class PlaceholderChild : Attribute { }

	static class Placeholders
	{
		[ThreadStatic] static List<Type> chain;
		// The children made for fields, by owner and field, while the field still holds them.
		internal static List<KeyValuePair<FieldInfo, Component[]>> made = new List<KeyValuePair<FieldInfo, Component[]>>();

		internal static Type Concrete(Type t)
		{
			if (t == typeof(Renderer)) return typeof(MeshRenderer);
			if (t == typeof(Collider)) return typeof(BoxCollider);
			if (t.Name == "tk2dBaseSprite") return Type.GetType("tk2dSprite");
			if (t.IsAbstract || t.IsInterface || t == typeof(Component) || t == typeof(Behaviour)) return null;
			return t;
		}

		// A game type already on the object or above it is its owner: a link that code sets, not a part of the prefab.
		static bool OnAncestors(Transform t, Type ft)
		{
			if (ft.Assembly == typeof(GameObject).Assembly) return false;
			for (; (object)t != null; t = t.parentT)
				foreach (Component c in t.go.components)
					if (ft.IsInstanceOfType(c)) return true;
			return false;
		}

		// Serialized null references of a game behaviour on a placeholder get blank placeholder children named after the field.
		internal static void Fill(MonoBehaviour mb)
		{
			Type type = mb.GetType();
			if (chain == null) chain = new List<Type>();
			if (chain.Count > 4) return;
			chain.Add(type);
			try
			{
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
						if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly) continue;
						if (t.Assembly == typeof(GameObject).Assembly && !f.IsDefined(typeof(PlaceholderChild), false)) continue;
						if (Engine.EmptyFields.Contains(t.Name + "." + f.Name)) continue;
						Type ft = f.FieldType;
						if (f.GetValue(mb) == null)
						{
							// As a prefab deserializes: strings, arrays and lists are never null.
							if (ft == typeof(string)) f.SetValue(mb, "");
							else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(mb, Array.CreateInstance(ft.GetElementType(), 0));
							else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(mb, Activator.CreateInstance(ft));
						}
						IList list = f.GetValue(mb) as IList;
						if (list != null)
						{
							// A prefab's list of parts holds a row of them: ListLength blank children in a
							// blank container named after the field.
							Type et = ft.IsArray ? ft.GetElementType() : ft.GetGenericArguments()[0];
							if (list.Count > 0 || !Fillable(mb, et)) continue;
							Transform row = ((GameObject)MakeChild(mb.transform, f.Name, typeof(GameObject))).transform;
							Array parts = Array.CreateInstance(et, ListLength);
							for (int i = 0; i < ListLength; i++) parts.SetValue(MakeChild(row, f.Name + i, et), i);
							f.SetValue(mb, ft.IsArray ? parts : Activator.CreateInstance(ft, parts));
							continue;
						}
						if (Object.Alive(f.GetValue(mb) as Object) || !Fillable(mb, ft)) continue;
						object part = MakeChild(mb.transform, f.Name, ft);
						f.SetValue(mb, part);
						GameObject child = part as GameObject ?? ((Component)part).go;
						made.Add(new KeyValuePair<FieldInfo, Component[]>(f, new Component[] { mb, child.transform }));
					}
				}
			}
			finally { chain.RemoveAt(chain.Count - 1); }
		}

		const int ListLength = 8;

		// A part a prefab could hold: not the owner's own kind, and not a scene's controller, which
		// lives in its scene and never in a prefab.
		static bool Fillable(MonoBehaviour mb, Type ft)
		{
			if (ft != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(ft) || Concrete(ft) == null)) return false;
			if (chain.Contains(ft) || chain.Count > 4 || OnAncestors(mb.transform, ft)) return false;
			foreach (KeyValuePair<string, Type[]> scene in Engine.Scenes)
				foreach (Type controller in scene.Value)
					if (!scene.Key.Contains("/") && ft.IsAssignableFrom(controller)) return false;
			return true;
		}

		internal static object MakeChild(Transform parent, string name, Type ft)
		{
			GameObject child = new GameObject(name, true);
			child.IsPlaceholder = true;
			child.transform.SetParent(parent, false);
			child.asset = false;
			return ft == typeof(GameObject) ? (object)child : child.GetComponent(Concrete(ft));
		}

		// A made child whose field the game has since set to something else stood for nothing in the prefab: it goes.
		internal static void Sweep()
		{
			List<GameObject> orphans = new List<GameObject>();
			made.RemoveAll(e =>
			{
				Component owner = e.Value[0], child = e.Value[1];
				if (owner.destroyed || child.destroyed) return true;
				object v = e.Key.GetValue(owner);
				if ((object)v == child.go || v is Component && (object)((Component)v).go == child.go) return false;
				orphans.Add(child.go);
				return true;
			});
			foreach (GameObject go in orphans) Engine.DestroyNow(go);
		}
	}
}
