// Stand-in for UnityEngine's Resources and TextAsset: files shipped under <output>/Resources load as TextAssets, prefabs as placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] data = new byte[0];

		public TextAsset() { }

		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }

		internal TextAsset(string name, byte[] data) { this.name = name; this.data = data; }

		public string text
		{
			get
			{
				int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(data, skip, data.Length - skip);
			}
		}

		public byte[] bytes { get { return data; } }

		public override string ToString() { return text; }
	}

	public static class Resources
	{
		internal static Dictionary<string, Object> prefabs = new Dictionary<string, Object>();

		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		static string FindFile(string path)
		{
			string full = Path.Combine(Root, path);
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			string file = Path.GetFileName(full);
			foreach (string f in Directory.GetFiles(dir))
				if (Path.GetFileNameWithoutExtension(f) == file || Path.GetFileName(f) == file) return f;
			return null;
		}

		static string LastSegment(string path)
		{
			int i = path.LastIndexOf('/');
			return i >= 0 ? path.Substring(i + 1) : path;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (string.IsNullOrEmpty(path)) return null;
			Type type = systemTypeInstance ?? typeof(Object);
			string file = type.IsAssignableFrom(typeof(TextAsset)) ? FindFile(path) : null;
			if (file != null) return new TextAsset(LastSegment(path), File.ReadAllBytes(file));
			bool wantsGo = type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
			// Unity returns null for a missing asset; here an Object or GameObject request always
			// gets a placeholder, cached per path until it is destroyed.
			if (wantsGo)
			{
				Object cached;
				if (!prefabs.TryGetValue(path, out cached) || !cached) prefabs[path] = cached = GameObject.CreatePlaceholder(LastSegment(path));
				GameObject go = (GameObject)cached;
				return typeof(Component).IsAssignableFrom(type) ? (Object)go.GetComponent(type) : go;
			}
			// A missing TextAsset or other constructible type likewise comes back as a new empty
			// object instead of null.
			if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return null;
			Object o = (Object)Activator.CreateInstance(type);
			o.name = LastSegment(path);
			return o;
		}

		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in LoadAll(path, typeof(T))) list.Add((T)o);
			return list.ToArray();
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> list = new List<Object>();
			string dir = Path.Combine(Root, path ?? "");
			if (!Directory.Exists(dir) || !systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return list.ToArray();
			List<string> files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
			files.Sort(StringComparer.Ordinal);
			foreach (string f in files)
				list.Add(new TextAsset(Path.GetFileNameWithoutExtension(f), File.ReadAllBytes(f)));
			return list.ToArray();
		}
	}
}
