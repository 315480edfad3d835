// Stand-in for UnityEngine's Transform: the hierarchy and position/rotation/scale, headless.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentT;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		internal Transform() { }

		public Transform parent { get { return parentT; } set { SetParent(value, true); } }

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if ((object)p == (object)parentT) return;
			for (Transform t = p; (object)t != null; t = t.parentT)
				if ((object)t == (object)this) { Debug.LogError("SetParent: cannot parent " + name + " under its own child"); return; }
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			if ((object)parentT != null) parentT.children.Remove(this);
			else Engine.roots.Remove(go);
			parentT = p;
			if ((object)p != null) p.children.Add(this);
			else if (!go.asset && !go.destroyed) Engine.roots.Add(go);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = (object)p != null ? p.lossyScale : Vector3.one;
				localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			Engine.Refresh(go);
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		public Transform root { get { Transform t = this; while ((object)t.parentT != null) t = t.parentT; return t; } }

		public int childCount { get { return children.Count; } }

		/// <summary>
		/// An index out of range throws the list's ArgumentOutOfRangeException; Unity throws a
		/// UnityException.
		/// </summary>
		public Transform GetChild(int index) { return children[index]; }

		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }

		// A placeholder holds the parts the code finds on it: a missing child gets a blank placeholder of that name.
		public Transform Find(string name) { return Find(name, true); }

		internal Transform Find(string name, bool placeholderParts)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform found = null;
				if (part == "..") found = t.parentT;
				else if (part == "" || part == ".") found = t;
				else
					foreach (Transform c in t.children)
						if (c.name == part) { found = c; break; }
				if ((object)found == null && placeholderParts && t.go.IsPlaceholder && !t.go.destroyed && part != "..") found = ((GameObject)Placeholders.MakeChild(t, part, typeof(GameObject))).transform;
				if ((object)found == null) return null;
				t = found;
			}
			return t;
		}

		public Transform FindChild(string name) { return Find(name); }

		// Self first, then descendants depth-first; inactive subtrees are skipped unless asked for.
		internal IEnumerable<Transform> AllBelow(bool includeInactive)
		{
			if (!includeInactive && !go.ActiveChain) return new Transform[0];
			return Walk(includeInactive);
		}

		IEnumerable<Transform> Walk(bool includeInactive)
		{
			yield return this;
			foreach (Transform c in new List<Transform>(children))
				if (includeInactive || c.go.activeSelfFlag)
					foreach (Transform t in c.Walk(includeInactive)) yield return t;
		}

		public Vector3 lossyScale
		{
			get { return (object)parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale); }
		}

		public Vector3 position
		{
			get { return (object)parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
			set { localPosition = (object)parentT == null ? value : parentT.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (object)parentT == null ? localRotation : parentT.rotation * localRotation; }
			set { localRotation = (object)parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}

		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale;
			Vector3 v = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
		}

		public void Translate(Vector3 t) { position += rotation * t; }

		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }

		public void Rotate(Vector3 eulers) { localRotation = localRotation * Quaternion.Euler(eulers); }

		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
	}
}
