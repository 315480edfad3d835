// Stand-in for UnityEngine's AudioSource and AudioClip: silent, keeps what is set.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		bool playing;
		float started;

		public bool isPlaying { get { return playing && (object)clip != null && Time.time - started < clip.length; } }

		public void Play()
		{
			playing = true;
			started = Time.time;
		}

		public void Stop() { playing = false; }
	}
}
