/*
 * Checks the plug-in by running it against the stub host and comparing the overlay text it prints.
 * Load writes the settings file and reruns Awake. Level empties the scene, resets the statics and
 * runs a frame before switching to the level state. Frame sets the frame time, runs Update then
 * OnGUI, and captures the console. Each test builds its objects only after calling Level, because
 * Level destroys every object already made, and then changes states and values between frames.
 */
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

    /// <summary>
    /// Runs Awake once with no settings file before any test, so the overlay starts in its default
    /// Chinese text.
    /// </summary>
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
        // This also takes the plug-in out of the scene list, yet SendMessage still reaches it
        // because the stub calls the method directly.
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

    /// <summary>
    /// A missing or empty name shows in the recap as P and the actor number, as P1 and P3 in the
    /// tests below.
    /// </summary>
    private static PlayerAvatar Avatar(int actor, string name = null) => new PlayerAvatar
    {
        photonView = new PhotonView { OwnerActorNr = actor },
        playerTransform = new Transform(),
        playerName = name
    };

    // One frame as the game runs it: Update, then OnGUI. Returns what the overlay printed.
    private static string Frame(float seconds = 1f)
    {
        var output = new StringWriter();
        // The stub's GUI calls write to the console, so the returned text is only this frame's
        // overlay.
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
        // The gap is 5000 - 3200 = 1800, and on the map 1000.6 and 2000.6 show as 3000, each
        // without its fraction.
        Assert.EndsWith("=== 经济面板 ===\n已提交: $3200 / 目标 $5000\n还差: $1800\n图上剩余: $3000\n", Frame());
    }

    [Fact]
    public void RecapListsThePatchesCreditsToTheRpcSenderElseTheLocalPlayer()
    {
        var director = Level(Avatar(1, "Ann"), Avatar(2, "Bo"), Avatar(3, ""));
        new ExtractionPoint();
        // This name is not used, because the level is not in a room.
        PhotonNetwork.NickName = "Nick";
        Frame();
        var vase = new ValuableObject { dollarValueCurrent = 800 };
        var fromBo = new PhotonMessageInfo { Sender = new Photon.Realtime.Player { ActorNumber = 2 } };
        // Bo's RPC gives Bo 800, and the RPC without a sender and the plain call give the local
        // Ann 800 each. Removing at 300 then takes 300 from Ann, and Bo's removal RPC takes 300
        // from Bo, leaving 1300 and 500.
        vase.AddToDollarHaulListRPC(fromBo);
        vase.AddToDollarHaulListRPC();
        vase.AddToDollarHaulList();
        vase.dollarValueCurrent = 300;
        vase.RemoveFromDollarHaulList();
        vase.RemoveFromDollarHaulListRPC(fromBo);
        director.currentState = GameState.RunEnd;
        Assert.EndsWith("\nAnn: $1300\nBo: $500\nP3: $0\n", Frame());
    }

    [Fact]
    public void InARoomTheLocalPlayerIsNamedByTheNickname()
    {
        var director = Level(Avatar(1, "ann_local"));
        new ExtractionPoint();
        PhotonNetwork.InRoom = true;
        PhotonNetwork.NickName = "Ann";
        Frame();
        director.currentState = GameState.RunEnd;
        Assert.EndsWith("\nAnn: $0\n", Frame());
    }

    [Fact]
    public void LanguageIsEnglishOnlyForExactlyEnglish()
    {
        var director = Level(Avatar(1));
        new ExtractionPoint();
        try
        {
            Load("English");
            Assert.EndsWith("=== Economy Panel ===\nSubmitted: $0 / Goal: $0\nRemaining: $0\nOn Map: $0\n", Frame());
            // Lowercase english does not match, so the Chinese panel comes back.
            Load("english");
            Assert.Contains("=== 经济面板 ===", Frame());
            Load("English");
            director.currentState = GameState.RunEnd;
            Assert.EndsWith("=== Run Recap ===\nTotal Haul: $0\nTotal Loss: $0\nP1: $0\n", Frame());
        }
        finally
        {
            // Restores the default so later tests see the Chinese text.
            Load(null);
        }
    }

    [Fact]
    public void ExtractionPanelReadsTheNearestPointOrTheLargerHudValue()
    {
        var director = Level(Avatar(1));
        new ExtractionPoint { haulGoal = 9000, transform = { position = new Vector3(50, 0, 0) } };
        new ExtractionPoint { haulGoal = 5000, haulCurrent = 6000, transform = { position = new Vector3(10, 0, 0) } };
        HaulUI.instance = new HaulUI { currentHaulValue = 100 };
        // The player is at the origin, nearer the point at x=10. Its 6000 beats the HUD's 100, and
        // 5000 - 6000 shows as 0.
        Assert.Contains("$6000 / 目标 $5000\n还差: $0\n", Frame());
        HaulUI.instance.currentHaulValue = 7000;
        Assert.Contains("$7000 / 目标 $5000\n", Frame());
        // Without a local avatar the panel reads the 9000 point, the first one made, still with
        // the larger HUD value: 9000 - 7000 = 2000.
        PlayerAvatar.instance = null;
        Assert.Contains("$7000 / 目标 $9000\n还差: $2000\n", Frame());
        director.LevelCompleted = true;
        Assert.Contains("$0 / 目标 $0\n还差: $0\n", Frame());
    }

    [Fact]
    public void ExtractionPanelIsHiddenWithoutPointOrPlayersAndInTheShop()
    {
        var director = Level(Avatar(1));
        Assert.Empty(Frame());
        new ExtractionPoint();
        // A shopkeeper hides the panel even with a point present.
        ShopKeeper.instance = new ShopKeeper();
        Assert.Empty(Frame());
        ShopKeeper.instance = null;
        director.PlayerList.Clear();
        Assert.Empty(Frame());
    }

    [Fact]
    public void ScansRunAtMostOnceASecond()
    {
        Level(Avatar(1));
        var point = new ExtractionPoint();
        // This frame scans, so the first half-second frame still shows $0 and the second, making a
        // full second, shows $100.
        Frame();
        point.haulCurrent = 100;
        Assert.Contains("已提交: $0 /", Frame(0.5f));
        Assert.Contains("已提交: $100 /", Frame(0.5f));
    }

    [Fact]
    public void ValueLostAddsDropsOfMoreThanOneFromTheLastValueSeen()
    {
        var director = Level(Avatar(1));
        new ExtractionPoint();
        var vase = new ValuableObject();
        // 1000 is the first value seen. 850 adds 150, the drop of 1 to 849 adds nothing, the rise
        // to 900 adds nothing, and 800 adds 100, for 250.
        foreach (float value in new[] { 1000f, 850f, 849f, 900f, 800f })
        {
            vase.dollarValueCurrent = value;
            Frame();
        }
        director.currentState = GameState.RunEnd;
        Assert.Contains("全局损失: $250\n", Frame());
    }

    [Fact]
    public void RecapShowsAtTheRunsEndTheHaulWithTheSubmissionCountedOnceOnCompletion()
    {
        var director = Level(Avatar(1));
        new ExtractionPoint { haulCurrent = 2000 };
        Frame();
        // The point's 2000 is added on completion, and the recap's $2000 shows it was counted once
        // over the following frames.
        director.LevelCompleted = true;
        Frame();
        // Leaving shows no overlay, and RunOver shows the recap as RunEnd does.
        director.currentState = GameState.Leaving;
        Assert.Empty(Frame());
        director.currentState = GameState.RunOver;
        Assert.EndsWith("=== 本局结算 ===\n全局搬运: $2000\n全局损失: $0\nP1: $0\n", Frame());
    }

    [Fact]
    public void LoadingClearsTheTotalsTheLossAndThePlayers()
    {
        var director = Level(Avatar(1));
        new ExtractionPoint { haulCurrent = 700 };
        var vase = new ValuableObject { dollarValueCurrent = 1000 };
        Frame();
        vase.dollarValueCurrent = 500;
        vase.AddToDollarHaulList();
        Frame();
        // The Loaded frame clears the haul, the 500 loss and the player lines, so the recap ends
        // after the loss.
        director.currentState = GameState.Loaded;
        Frame();
        director.currentState = GameState.RunEnd;
        Assert.EndsWith("=== 本局结算 ===\n全局搬运: $0\n全局损失: $0\n", Frame());
    }
}
