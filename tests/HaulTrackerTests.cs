using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using HaulTracker;
using Photon.Pun;
using UnityEngine;
using Xunit;

// The tests share one loaded plug-in and run one at a time, since its stats are static.
public class HaulTrackerTests
{
    private static readonly HaulTrackerPlugin Plugin = new HaulTrackerPlugin();

    static HaulTrackerTests() => Load(null);

    // Writes the settings file (none for null) and runs Awake as BepInEx does. The patches of an
    // earlier Awake are taken off first, since patching twice credits every haul twice.
    private static void Load(string language)
    {
        string path = "BepInEx/config/" + HaulTrackerPlugin.GUID + ".cfg";
        Directory.CreateDirectory("BepInEx/config");
        if (language == null) File.Delete(path);
        else File.WriteAllText(path, "[General]\nLanguage = " + language + "\n");
        new Harmony(HaulTrackerPlugin.GUID).UnpatchAll(HaulTrackerPlugin.GUID);
        Plugin.SendMessage("Awake");
    }

    // An empty scene out of a room, reset by a loading frame, then a level with these players; the
    // first is the local avatar.
    private static GameDirector Level(params PlayerAvatar[] players)
    {
        foreach (var obj in UnityEngine.Object.FindObjectsOfType<UnityEngine.Object>())
            UnityEngine.Object.Destroy(obj);
        PhotonNetwork.InRoom = false;
        PlayerAvatar.instance = players.FirstOrDefault();
        HaulUI.instance = null;
        ShopKeeper.instance = null;
        var director = GameDirector.instance = new GameDirector();
        Frame();
        director.currentState = GameState.Level;
        director.PlayerList.AddRange(players);
        return director;
    }

    private static PlayerAvatar Avatar(int actor, string name = null, float x = 0) => new PlayerAvatar
    {
        photonView = new PhotonView { OwnerActorNr = actor },
        playerTransform = new Transform { position = new Vector3(x, 0, 0) },
        playerName = name
    };

    // One frame as the game runs it: Update, then OnGUI. Returns what the overlay printed.
    private static string Frame(float seconds = 1f)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        Time.deltaTime = seconds;
        Plugin.SendMessage("Update");
        Plugin.SendMessage("OnGUI");
        return output.ToString();
    }

    [Fact]
    public void LoadedThroughAwakeItShowsTheExtractionPanel()
    {
        Level(Avatar(1));
        new ExtractionPoint { haulGoal = 5000, haulCurrent = 3200 };
        new ValuableObject { dollarValueCurrent = 1000.6f };
        new ValuableObject { dollarValueCurrent = 2000.6f };
        Assert.EndsWith("=== 经济面板 ===\n已提交: $3200 / 目标 $5000\n还差: $1800\n图上剩余: $3000\n", Frame());
    }

    [Fact]
    public void PatchesCreditTheRpcSenderElseTheLocalPlayer()
    {
        var director = Level(Avatar(1, "Ann"), Avatar(2, "Bo"));
        new ExtractionPoint();
        PhotonNetwork.NickName = "Nick";
        Frame();
        var vase = new ValuableObject { dollarValueCurrent = 800 };
        var fromBo = new PhotonMessageInfo { Sender = new Photon.Realtime.Player { ActorNumber = 2 } };
        vase.AddToDollarHaulListRPC(fromBo);
        vase.AddToDollarHaulListRPC();
        vase.AddToDollarHaulList();
        vase.dollarValueCurrent = 300;
        vase.RemoveFromDollarHaulList();
        vase.RemoveFromDollarHaulListRPC(fromBo);
        director.currentState = GameState.RunEnd;
        Assert.EndsWith("\nAnn: $1300\nBo: $500\n", Frame());
    }

    [Fact]
    public void RecapListsEachPlayersHaulUnderTheNicknameTheAvatarNameOrAPlaceholder()
    {
        var director = Level(Avatar(1, "ann_local"), Avatar(2, "Bo"), Avatar(3, ""));
        new ExtractionPoint();
        PhotonNetwork.InRoom = true;
        PhotonNetwork.NickName = "Ann";
        Frame();
        new ValuableObject { dollarValueCurrent = 850 }.AddToDollarHaulList();
        var info = new PhotonMessageInfo { Sender = new Photon.Realtime.Player { ActorNumber = 2 } };
        var clock = new ValuableObject { dollarValueCurrent = 1200 };
        clock.AddToDollarHaulListRPC(info);
        clock.RemoveFromDollarHaulListRPC(info);
        director.currentState = GameState.RunEnd;
        Assert.EndsWith("\nAnn: $850\nBo: $0\nP3: $0\n", Frame());
    }
}
