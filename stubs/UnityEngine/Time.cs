// Stand-in for UnityEngine's Time: a fixed 1/30 s a frame, advanced by Engine.Frame.
namespace UnityEngine
{
	public static class Time
	{
		static float scale = 1f;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		/// <summary>
		/// Advances only by the fixed frame step; Unity reads the real clock.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static int frameCount { get; private set; }

		public static float timeScale
		{
			get { return scale; }
			set { scale = value < 0f ? 0f : value; }
		}

		internal static void Advance()
		{
			frameCount++;
			deltaTime = Engine.FrameTime * scale;
			time += deltaTime;
			unscaledTime += Engine.FrameTime;
		}

		internal static void Reset()
		{
			time = deltaTime = unscaledTime = 0f;
			frameCount = 0;
			scale = 1f;
		}
	}
}
