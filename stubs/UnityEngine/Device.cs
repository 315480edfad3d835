// Stand-in for UnityEngine's SystemInfo, Screen, Input, QualitySettings and Handheld: a headless device whose only input is a key the start presses.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class SystemInfo
	{
		internal static string id;

		public static string deviceUniqueIdentifier
		{
			get
			{
				if (id != null) return id;
				// The identifier is a random one, made once and kept in a file under
				// persistentDataPath, not read from the hardware as in Unity.
				string file = Path.Combine(Application.persistentDataPath, "device_id.txt");
				if (File.Exists(file)) id = File.ReadAllText(file).Trim();
				if (string.IsNullOrEmpty(id))
				{
					id = Guid.NewGuid().ToString("N");
					File.WriteAllText(file, id);
				}
				return id;
			}
		}

		public static string deviceModel { get { return "Headless"; } }
		public static int systemMemorySize { get { return 2048; } }
		public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
	}

	public static class Screen
	{
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
		public static float dpi { get { return 160f; } }
		public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
	}

	public static class Input
	{
		internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

		// Pressed between frames, a key is down for the whole of the next frame.
		public static void PressKey(KeyCode key) { down.Add(key); }

		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		/// <summary>
		/// Named keys and held keys always give false in this stub, even for a key that PressKey
		/// set, unlike Unity.
		/// </summary>
		public static bool GetKeyDown(string name) { return false; }
		public static bool GetKey(KeyCode key) { return false; }
		public static bool GetKey(string name) { return false; }
		public static int touchCount { get { return 0; } }
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.LandscapeLeft; } }
	}

	public static class QualitySettings
	{
		static int level = 5;

		public static string[] names { get { return new string[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }

		public static int GetQualityLevel() { return level; }

		public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }

		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = Mathf.Clamp(index, 0, 5); }
	}

	public static class Handheld
	{
		public static void Vibrate() { }
	}
}
