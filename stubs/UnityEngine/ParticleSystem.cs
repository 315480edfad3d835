// Stand-in for UnityEngine's ParticleSystem: no particles, only playing state.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		bool playing;

		public bool isPlaying { get { return playing; } }

		public void Play() { Play(true); }
		public void Play(bool withChildren) { Set(true, withChildren); }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { Set(false, withChildren); }
		/// <summary>
		/// Simulate and Clear do nothing here, whereas in Unity they advance or remove particles.
		/// </summary>
		public void Simulate(float t, bool withChildren = true, bool restart = true) { }
		public void Clear() { }
		public void Clear(bool withChildren) { }

		void Set(bool play, bool withChildren)
		{
			playing = play;
			if (withChildren)
				foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.playing = play;
		}
	}
}
