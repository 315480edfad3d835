// Stand-in for the Spine runtime's Slot: only the colour alpha the game sets.
namespace Spine
{
	public class Slot
	{
		public float A = 1f;
	}
}
