// Stand-in for UnityEngine's MonoBehaviour: coroutines, Invoke; its messages are run by Engine.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, live;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			for (System.Type t = GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != methodName || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) continue;
					int n = m.GetParameters().Length;
					if (n > 1) continue;
					IEnumerator routine = (IEnumerator)m.Invoke(this, n == 0 ? new object[0] : new object[] { value });
					return Engine.StartCoroutine(this, routine, methodName);
				}
			Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
			return null;
		}

		public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, c => c.method == methodName); }

		public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, c => c.routine == routine); }

		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }

		public void StopAllCoroutines() { Engine.StopCoroutines(this, null); }

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, 0f); }

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			InvokeCall i = new InvokeCall();
			i.owner = this;
			i.method = methodName;
			i.time = Time.time + time;
			i.repeat = repeatRate;
			Engine.invokes.Add(i);
		}

		public void CancelInvoke() { CancelInvoke(null); }

		public void CancelInvoke(string methodName)
		{
			foreach (InvokeCall i in Engine.invokes)
				if ((object)i.owner == this && (methodName == null || i.method == methodName)) i.done = true;
		}

		public bool IsInvoking() { return IsInvoking(null); }

		public bool IsInvoking(string methodName)
		{
			foreach (InvokeCall i in Engine.invokes)
				if (!i.done && (object)i.owner == this && (methodName == null || i.method == methodName)) return true;
			return false;
		}

		public static void print(object message) { Debug.Log(message); }
	}
}
