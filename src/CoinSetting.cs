/*
 * Plain holder of coin spawning options: an on/off flag, a cap, a time and a probability.
 */
using Photon.Pun;

public class CoinSetting
{
    public bool WillSpawnCoin = false;
    public int MaximumSpawnCoin = 0;
    public int SpawnCoinTime;
    public int SpawnCoinProb;
}
