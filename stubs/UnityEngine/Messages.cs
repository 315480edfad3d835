// Stand-in for Unity's messaging: calls a behaviour's method by name, public or private, with 0 or 1 argument.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	static class Messages
	{
		static Dictionary<Type, Dictionary<string, MethodInfo[]>> cache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

		static MethodInfo[] Methods(Type type, string name)
		{
			Dictionary<string, MethodInfo[]> byName;
			if (!cache.TryGetValue(type, out byName)) cache[type] = byName = new Dictionary<string, MethodInfo[]>();
			MethodInfo[] found;
			if (byName.TryGetValue(name, out found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length > 1) continue;
					bool hidden = false;
					foreach (MethodInfo o in list)
						if (o.GetParameters().Length == ps.Length && (ps.Length == 0 || o.GetParameters()[0].ParameterType == ps[0].ParameterType)) hidden = true;
					if (!hidden) list.Add(m);
				}
			return byName[name] = list.ToArray();
		}

		static bool Fits(Type t, object value, out object converted)
		{
			converted = value;
			if (value == null) { converted = t.IsValueType ? Activator.CreateInstance(t) : null; return true; }
			if (t.IsInstanceOfType(value)) return true;
			try
			{
				if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(t) && !t.IsEnum)
				{
					converted = Convert.ChangeType(value, t);
					return true;
				}
			}
			catch (Exception) { }
			return false;
		}

		// Calls the method on one behaviour; false when it has no such method.
		internal static bool Deliver(Component target, string name, object value)
		{
			if (!(target is MonoBehaviour) || string.IsNullOrEmpty(name)) return false;
			MethodInfo[] ms = Methods(target.GetType(), name);
			if (ms.Length == 0) return false;
			MethodInfo chosen = null;
			object[] args = null;
			object conv;
			if (value != null)
				foreach (MethodInfo m in ms)
					if (m.GetParameters().Length == 1 && Fits(m.GetParameters()[0].ParameterType, value, out conv)) { chosen = m; args = new object[] { conv }; break; }
			if (chosen == null)
				foreach (MethodInfo m in ms)
					if (m.GetParameters().Length == 0) { chosen = m; args = new object[0]; break; }
			if (chosen == null)
			{
				chosen = ms[0];
				if (!Fits(chosen.GetParameters()[0].ParameterType, value, out conv))
				{
					Debug.LogError("Failed to call function " + name + " of class " + target.GetType().Name + ": wrong parameter type " + value.GetType().Name);
					return true;
				}
				args = new object[] { conv };
			}
			try
			{
				object r = chosen.Invoke(target, args);
				if (r is IEnumerator && !target.destroyed) Engine.StartCoroutine((MonoBehaviour)target, (IEnumerator)r, name);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (Exception e) { Debug.LogException(e); }
			return true;
		}

		// mode 0: the object; 1: the object and its parents; 2: the object and its active children.
		internal static void Send(GameObject go, string name, object value, SendMessageOptions options, int mode)
		{
			List<GameObject> targets = new List<GameObject>();
			if (mode == 1)
				for (Transform t = go.transform; (object)t != null; t = t.parentT) targets.Add(t.go);
			else if (mode == 2)
				foreach (Transform t in go.transform.AllBelow(false)) targets.Add(t.go);
			else targets.Add(go);
			bool received = false;
			foreach (GameObject target in targets)
			{
				if (!target.activeInHierarchy) continue;
				foreach (Component c in target.components.ToArray())
					if (!c.destroyed && Deliver(c, name, value)) received = true;
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver! (" + go.name + ")");
		}
	}
}
