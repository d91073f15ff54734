// Stand-in for Photon PUN: the room, the local player, views and RPC info, all set by the host.
namespace Photon.Realtime
{
    public class Player { public int ActorNumber; }
}

namespace Photon.Pun
{
    using Photon.Realtime;

    public static class PhotonNetwork
    {
        public static bool InRoom;
        public static string NickName;
        public static Player LocalPlayer = new Player { ActorNumber = 1 };
    }

    public class PhotonView { public int OwnerActorNr; }

    // Sender is null in default, as for a local call.
    public struct PhotonMessageInfo { public Player Sender; }
}
