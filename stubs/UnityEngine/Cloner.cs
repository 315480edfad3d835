// Stand-in for Unity's Instantiate: deep copy of a GameObject tree, references inside it remapped to the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	static class Cloner
	{
		internal static Object Clone(Object original, Vector3? pos, Quaternion? rot)
		{
			if (!Object.Alive(original))
			{
				Debug.LogError("The Object you want to instantiate is null.");
				return null;
			}
			GameObject srcGo = original as GameObject;
			if ((object)srcGo == null && original is Component) srcGo = ((Component)original).go;
			if ((object)srcGo == null) return original.CloneRaw();

			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<Component> sources = new List<Component>();
			GameObject copy = CopyTree(srcGo, null, map, sources);
			foreach (Component src in sources) CopyFields(src, (Component)map[src], map);
			foreach (KeyValuePair<FieldInfo, Component[]> e in Placeholders.made.ToArray())
				if (map.ContainsKey(e.Value[0]) && map.ContainsKey(e.Value[1]))
					Placeholders.made.Add(new KeyValuePair<FieldInfo, Component[]>(e.Key, new Component[] { (Component)map[e.Value[0]], (Component)map[e.Value[1]] }));
			copy.name = srcGo.name + "(Clone)";
			copy.transform.localPosition = pos ?? srcGo.transform.position;
			copy.transform.localRotation = rot ?? srcGo.transform.rotation;
			copy.transform.localScale = srcGo.transform.localScale;
			copy.asset = false;
			Engine.roots.Add(copy);
			Engine.Refresh(copy);
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map, List<Component> sources)
		{
			GameObject dst = new GameObject(src.name, true);
			dst.asset = (object)parent == null;
			map[src] = dst;
			dst.tag = src.tag;
			dst.layer = src.layer;
			dst.hideFlags = src.hideFlags;
			dst.IsPlaceholder = src.IsPlaceholder;
			dst.activeSelfFlag = src.activeSelfFlag;
			Transform st = src.transform, dt = dst.transform;
			map[st] = dt;
			dt.localPosition = st.localPosition;
			dt.localRotation = st.localRotation;
			dt.localScale = st.localScale;
			if ((object)parent != null)
			{
				dt.parentT = parent;
				parent.children.Add(dt);
			}
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = dst;
				if (c is Behaviour) ((Behaviour)n).enabledFlag = ((Behaviour)c).enabledFlag;
				dst.components.Add(n);
				if (n is MonoBehaviour) Engine.behaviours.Add((MonoBehaviour)n);
				map[c] = n;
				sources.Add(c);
			}
			foreach (Transform child in st.children)
				if (!child.go.destroyed) CopyTree(child.go, dt, map, sources);
			return dst;
		}

		static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
		{
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Every instance field not marked NonSerialized is copied, private fields and
					// dictionaries included. Unity's Instantiate copies only the fields its
					// serializer keeps, so in a Unity clone the other fields hold their initial
					// values.
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					f.SetValue(dst, CloneValue(f.GetValue(src), map));
				}
		}

		static object CloneValue(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			object mapped;
			if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
			Type t = v.GetType();
			if (v is Array)
			{
				Array a = (Array)((Array)v).Clone();
				if (!t.GetElementType().IsPrimitive)
					for (int i = 0; i < a.Length; i++) a.SetValue(CloneValue(a.GetValue(i), map), i);
				return a;
			}
			// An object of a plain class is returned as it is, so the original and the clone share
			// it. Unity copies serializable class fields by value.
			if (!t.IsGenericType) return v;
			Type def = t.GetGenericTypeDefinition();
			if (def == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object o in (IList)v) list.Add(CloneValue(o, map));
				return list;
			}
			if (def == typeof(Dictionary<,>))
			{
				IDictionary d = (IDictionary)Activator.CreateInstance(t, t.GetProperty("Comparer").GetValue(v));
				foreach (DictionaryEntry e in (IDictionary)v) d[CloneValue(e.Key, map)] = CloneValue(e.Value, map);
				return d;
			}
			return v;
		}
	}
}
