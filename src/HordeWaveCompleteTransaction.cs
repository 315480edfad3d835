/// <summary>
/// Tells the server a horde wave was won: it grants the wave's reward and moves the run on.
/// </summary>
public class HordeWaveCompleteTransaction : BaseTransaction
{
    public HordeWaveCompleteTransaction(int wave)
        : base("horde", "waveComplete")
    {
        Args["wave"] = wave;
    }
}
