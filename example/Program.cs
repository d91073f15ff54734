// Plays the host's part: loads HaulTracker as BepInEx does, then runs one level as the game does,
// a frame a second, and prints the overlay of each frame.
using System;
using HaulTracker;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

var plugin = new HaulTrackerPlugin();
plugin.SendMessage("Awake");
// One second a frame, since scans run at most once a second.
Time.deltaTime = 1f;

var director = GameDirector.instance = new GameDirector();
int frameNumber = 0;
void Frame(string what)
{
    Console.WriteLine($"-- frame {++frameNumber}: {what}");
    plugin.SendMessage("Update");
    plugin.SendMessage("OnGUI");
}

Frame("loading");

director.currentState = GameState.Level;
// In a room the local player is shown by NickName, so ann_local appears as Ann.
PhotonNetwork.InRoom = true;
PhotonNetwork.NickName = "Ann";
PlayerAvatar Avatar(int actor, string name, Vector3 at) => new PlayerAvatar
{
    photonView = new PhotonView { OwnerActorNr = actor },
    playerTransform = new Transform { position = at },
    playerName = name
};
director.PlayerList.Add(PlayerAvatar.instance = Avatar(1, "ann_local", new Vector3(0, 0, 0)));
director.PlayerList.Add(Avatar(2, "Bo", new Vector3(30, 0, 0)));
// Ann, at the origin, is 10 from this point and 50 from the other, so the panel reads this one.
var near = new ExtractionPoint { haulGoal = 4000, transform = { position = new Vector3(10, 0, 0) } };
new ExtractionPoint { haulGoal = 9000, transform = { position = new Vector3(50, 0, 0) } };
HaulUI.instance = new HaulUI();
var vase = new ValuableObject { dollarValueCurrent = 1000f };
var clock = new ValuableObject { dollarValueCurrent = 1200.7f };
new ValuableObject { dollarValueCurrent = 2500f };
Frame("level starts");

// A drop of 150 from the last value seen is added to the loss.
vase.dollarValueCurrent = 850f;
Frame("the vase is dropped and loses value");

// Not an RPC, so the haul is credited to the local player, Ann.
vase.AddToDollarHaulList();
near.haulCurrent += 850;
Frame("Ann puts the vase into the nearest extraction point");

// Credited to the sender, actor 2, which is Bo.
clock.AddToDollarHaulListRPC(new PhotonMessageInfo { Sender = new Player { ActorNumber = 2 } });
near.haulCurrent += 1200;
// The panel shows the larger of this HUD value and the point's haul.
HaulUI.instance.currentHaulValue = near.haulCurrent;
Frame("Bo's RPC puts the clock in");

director.LevelCompleted = true;
Frame("level completed");

director.currentState = GameState.RunEnd;
Frame("end of the run");
