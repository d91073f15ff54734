// Stand-in for the game's own classes: only the fields and methods HaulTracker reads or patches.
// The host sets every value; the patched methods are empty and kept from inlining so Harmony's patches run.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

// 0 and 1 load a level, 2 is the level, 4 and 5 end the run.
public enum GameState { Loading, Loaded, Level, Leaving, RunEnd, RunOver }

public class GameDirector : MonoBehaviour
{
    public static GameDirector instance;
    public GameState currentState;
    public bool LevelCompleted;
    public List<PlayerAvatar> PlayerList = new List<PlayerAvatar>();
}

public class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;
    public PhotonView photonView;
    public Transform playerTransform;
    internal string playerName;
}

public class ExtractionPoint : MonoBehaviour
{
    public int haulGoal;
    internal int haulCurrent;
}

public class HaulUI : MonoBehaviour
{
    public static HaulUI instance;
    internal int currentHaulValue;
}

public class ShopKeeper : MonoBehaviour
{
    public static ShopKeeper instance;
}

public class ValuableObject : MonoBehaviour
{
    public float dollarValueCurrent;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddToDollarHaulList() {}

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveFromDollarHaulList() {}

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddToDollarHaulListRPC(PhotonMessageInfo _info = default) {}

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveFromDollarHaulListRPC(PhotonMessageInfo _info = default) {}
}
