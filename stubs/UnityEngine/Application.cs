// Stand-in for UnityEngine's Application: scenes through Engine.Scenes, the platform from Engine.Platform, paths on disk.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static int targetFrameRate = -1;
		public static bool runInBackground;

		public static RuntimePlatform platform { get { return Engine.Platform; } }

		public static bool isEditor
		{
			get
			{
				RuntimePlatform p = Engine.Platform;
				return p == RuntimePlatform.OSXEditor || p == RuntimePlatform.WindowsEditor || p == RuntimePlatform.LinuxEditor;
			}
		}

		public static string loadedLevelName { get { return Engine.loadedLevelName; } }

		public static string persistentDataPath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(AppContext.BaseDirectory, "persistent");
				Directory.CreateDirectory(p);
				return p;
			}
		}

		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }

		public static void LoadLevel(string name) { Load(name, false, false); }

		public static void LoadLevelAdditive(string name) { Load(name, true, false); }

		public static AsyncOperation LoadLevelAsync(string name) { return Load(name, false, true); }

		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Load(name, true, true); }

		static AsyncOperation Load(string name, bool additive, bool isAsync)
		{
			AsyncOperation op = new AsyncOperation();
			op.scene = name;
			op.additive = additive;
			op.isAsync = isAsync;
			Engine.RequestLoad(op);
			return op;
		}

		public static void Quit() { Engine.QuitRequested = true; }

		/// <summary>
		/// This only logs the address, while Unity opens it with the system's browser or handler.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
	}
}
