/*
 * Shows an in-game money overlay: a live panel while extracting and a run recap panel, with the
 * text in Chinese or English. Harmony postfixes on the ValuableObject haul-list methods add and
 * subtract each valuable's current value to per-player totals in the shared static dictionary.
 * Update reads the nearest extraction point, the haul UI and every valuable through reflection, at
 * most once a second, and clears all state whenever the director's state is 0 or 1. OnGUI only
 * reads the fields Update fills and draws them with DrawRight.
 */
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace HaulTracker;

[BepInPlugin(GUID, MODNAME, VERSION)]
public class HaulTrackerPlugin : BaseUnityPlugin
{
    public const string GUID = "norlevik.haultracker";
    public const string MODNAME = "HaulTracker";
    public const string VERSION = "0.2.0";

    // language config
    public static ConfigEntry<string> Language { get; private set; }

    /// <summary>
    /// Any value other than exactly "English", or a missing config entry, gives the Chinese text.
    /// </summary>
    private bool IsEnglish => Language != null && Language.Value == "English";

    // per-player stats
    private class PlayerStats { public long haul; public string name = "?"; }
    /// <summary>
    /// Keyed by Photon actor number; static so the static Harmony patch classes can reach it, with
    /// entries made on demand by Get.
    /// </summary>
    private static readonly Dictionary<int, PlayerStats> _players = new Dictionary<int, PlayerStats>();
    /// <summary>
    /// Keyed by Unity instance ID; holds each valuable's value from the previous scan so drops can
    /// be counted as loss.
    /// </summary>
    private static readonly Dictionary<int, float> _lastValue = new Dictionary<int, float>();

    /// <summary>
    /// May be null if the field is not found, so every reader checks for null first.
    /// </summary>
    private static readonly FieldInfo _fCurValue =
        typeof(ValuableObject).GetField("dollarValueCurrent",
            BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

    private static readonly FieldInfo _fHaulCurrent =
        typeof(ExtractionPoint).GetField("haulCurrent",
            BindingFlags.NonPublic | BindingFlags.Instance);

    private static readonly FieldInfo _fHaulUIValue =
        typeof(HaulUI).GetField("currentHaulValue",
            BindingFlags.NonPublic | BindingFlags.Instance);

    private static readonly FieldInfo _fPlayerName =
        typeof(PlayerAvatar).GetField("playerName",
            BindingFlags.NonPublic | BindingFlags.Instance);

    /// <summary>
    /// Built lazily inside OnGUI, because GUI.skin can only be used during OnGUI.
    /// </summary>
    private static GUIStyle _style;

    // timing
    private float _timer;

    // runtime values
    private long _mapRemaining;

    /// <summary>
    /// Accumulates across scans and is only reset when the state is 0 or 1.
    /// </summary>
    private long _valueLost;
    private long _totalHaul;
    private long _lastSubmitted;

    /// <summary>
    /// Makes the final-haul capture run once per completion.
    /// </summary>
    private bool _captured;
    private int _submitted;
    private int _goal;

    /// <summary>
    /// Returns the actor's entry, creating it with a placeholder name, e.g. actor 3 gets "P3" until
    /// Update finds a real name.
    /// </summary>
    private static PlayerStats Get(int actor)
    {
        if (!_players.TryGetValue(actor, out var p))
        {
            p = new PlayerStats { name = "P" + actor };
            _players[actor] = p;
        }
        return p;
    }

    // Mod entry
    private void Awake()
    {
        Language = Config.Bind(
            "General",
            "Language",
            "Chinese",
            "Language: Chinese or English");

        // PatchAll applies every nested [HarmonyPatch] class; a failure is swallowed, so the
        // overlay still runs but per-player hauls stay at zero.
        try
        {
            new Harmony(GUID).PatchAll();
        }
        catch {}
    }

    // Logic loop
    private void Update()
    {
        var d = GameDirector.instance;
        if (d == null) return;

        int s = (int)d.currentState;

        // clear cache
        if (s == 0 || s == 1)
        {
            // State 0 or 1 wipes every counter, so nothing carries over into the next run.
            _players.Clear();
            _lastValue.Clear();

            _valueLost = 0;
            _mapRemaining = 0;
            _totalHaul = 0;
            _lastSubmitted = 0;

            _captured = false;
            _submitted = 0;
            _goal = 0;

            return;
        }

        // capture final haul after completion; the running total may already hold it
        if (d.LevelCompleted && !_captured)
        {
            // _submitted still holds the value from the last scan before completion.
            _totalHaul = System.Math.Max(_totalHaul, _submitted);
            _captured = true;
        }

        // Clearing the flag lets the next completion be captured again.
        if (!d.LevelCompleted)
            _captured = false;

        // extraction
        if (s != 2) return;

        // _timer starts at 0, so the first tick in state 2 scans at once, then every second after
        // that.
        _timer -= Time.deltaTime;
        if (_timer > 0) return;
        _timer = 1f;

        // update player names
        foreach (var a in d.PlayerList)
        {
            if (a == null || a.photonView == null) continue;

            var p = Get(a.photonView.OwnerActorNr);

            // A null or empty reflected name keeps the earlier one.
            if (_fPlayerName != null)
            {
                string n = _fPlayerName.GetValue(a) as string;
                if (!string.IsNullOrEmpty(n))
                    p.name = n;
            }
        }

        // The local player's Photon nickname overrides the reflected name.
        if (PhotonNetwork.InRoom && !string.IsNullOrEmpty(PhotonNetwork.NickName))
            Get(PhotonNetwork.LocalPlayer.ActorNumber).name = PhotonNetwork.NickName;

        // find nearest extraction
        _submitted = 0;
        // Zeroed first so old values do not linger when no extraction point is found.
        _goal = 0;

        var avatar = PlayerAvatar.instance;
        ExtractionPoint ep = null;
        float best = float.MaxValue;

        // Inactive objects are included; without a player transform, the first point found is
        // taken.
        foreach (var p in FindObjectsOfType<ExtractionPoint>(true))
        {
            if (avatar == null || avatar.playerTransform == null)
            {
                ep = p;
                break;
            }

            float dist = Vector3.Distance(
                avatar.playerTransform.position,
                p.transform.position);

            if (dist < best)
            {
                best = dist;
                ep = p;
            }
        }

        if (ep != null)
        {
            _submitted = (_fHaulCurrent != null)
                ? (int)_fHaulCurrent.GetValue(ep)
                : 0;

            _goal = ep.haulGoal;
        }

        // The haul UI value wins when it is larger than the extraction point's.
        if (HaulUI.instance != null && _fHaulUIValue != null)
        {
            int ui = (int)_fHaulUIValue.GetValue(HaulUI.instance);

            if (ui > _submitted)
                _submitted = ui;
        }

        // _totalHaul only rises: reading 4000 and then 0 leaves it at 4000.
        if (_submitted > _totalHaul)
            _totalHaul = _submitted;

        _lastSubmitted = _submitted;

        // map value + lost value
        _mapRemaining = 0;

        if (_fCurValue != null)
        {
            foreach (var v in FindObjectsOfType<ValuableObject>())
            {
                if (v == null) continue;

                int id = v.GetInstanceID();
                float value = (float)_fCurValue.GetValue(v);

                _mapRemaining += (long)value;

                // A valuable seen for the first time only sets its baseline and counts no loss.
                if (!_lastValue.TryGetValue(id, out var old))
                {
                    _lastValue[id] = value;
                    continue;
                }

                // Drops of 1 or less are ignored: 500 to 499.5 adds nothing, while 500 to 350 adds
                // 150. Rises only move the baseline.
                if (value < old - 1f)
                    _valueLost += (long)(old - value);

                _lastValue[id] = value;
            }
        }
    }

    // Overlay
    private void OnGUI()
    {
        var d = GameDirector.instance;
        if (d == null) return;

        int s = (int)d.currentState;

        if (_style == null)
        {
            _style = new GUIStyle(GUI.skin.label)
            {
                fontSize = 16,
                normal = { textColor = Color.white }
            };
        }

        // Unlike the scan in Update, this only finds active extraction points.
        var ep = FindObjectOfType<ExtractionPoint>();
        bool shop = ShopKeeper.instance != null;

        // extraction panel
        if (s == 2)
        {
            // The panel is hidden with no players, no active extraction point, or a shopkeeper
            // present.
            if (d.PlayerList == null || d.PlayerList.Count == 0 ||
                ep == null || shop)
                return;

            // After completion, submitted and goal show as 0.
            int sub = d.LevelCompleted ? 0 : _submitted;
            int goal = d.LevelCompleted ? 0 : _goal;
            // Goal 10000 with 6500 submitted gives 3500; a haul above the goal is clamped to 0.
            long remain = Mathf.Max(0, goal - sub);

            var lines = IsEnglish
                ? new List<string>
                {
                    "=== Economy Panel ===",
                    $"Submitted: ${sub} / Goal: ${goal}",
                    $"Remaining: ${remain}",
                    $"On Map: ${_mapRemaining}"
                }
                : new List<string>
                {
                    "=== 经济面板 ===",
                    $"已提交: ${sub} / 目标 ${goal}",
                    $"还差: ${remain}",
                    $"图上剩余: ${_mapRemaining}"
                };

            DrawRight(string.Join("\n", lines));
            return;
        }

        // recap panel
        if (s != 4 && s != 5)
            return;

        if (d.PlayerList == null || d.PlayerList.Count == 0)
            return;

        var lines2 = IsEnglish
            ? new List<string>
            {
                "=== Run Recap ===",
                $"Total Haul: ${_totalHaul}",
                $"Total Loss: ${_valueLost}"
            }
            : new List<string>
            {
                "=== 本局结算 ===",
                $"全局搬运: ${_totalHaul}",
                $"全局损失: ${_valueLost}"
            };

        // One line per tracked actor, in dictionary order, after the totals.
        foreach (var p in _players.Values)
            lines2.Add($"{p.name}: ${p.haul}");

        DrawRight(string.Join("\n", lines2));
    }

    /// <summary>
    /// Sizes a box to the text and anchors it near the top right: its left edge is 60 px before the
    /// text width from the screen edge, and it sits 120 px from the top.
    /// </summary>
    private void DrawRight(string text)
    {
        var size = _style.CalcSize(new GUIContent(text));

        float x = Screen.width - size.x - 60;

        var rect = new Rect(
            x,
            120,
            size.x + 24,
            size.y + 20);

        // Draws a semi-transparent black backing, then resets the colour so the label is drawn in
        // white.
        GUI.color = new Color(0, 0, 0, 0.65f);
        GUI.Box(rect, GUIContent.none);

        GUI.color = Color.white;

        GUI.Label(
            new Rect(
                rect.x + 12,
                rect.y + 10,
                rect.width - 20,
                rect.height - 16),
            text,
            _style);
    }

    // Haul patches
    [HarmonyPatch(typeof(ValuableObject), "AddToDollarHaulListRPC")]
    static class AddRpcPatch
    {
        /// <summary>
        /// Runs after the RPC and credits the sender's actor, or the local player when there is no
        /// sender.
        /// </summary>
        public static void Postfix(
            ValuableObject __instance,
            PhotonMessageInfo _info)
        {
            if (_fCurValue == null)
                return;

            // Skips the update unless the reflected value is a boxed float.
            if (!(_fCurValue.GetValue(__instance) is float fv))
                return;

            int actor = _info.Sender?.ActorNumber
                       ?? PhotonNetwork.LocalPlayer.ActorNumber;

            // Adds the value as it is at this moment, truncated to whole dollars.
            Get(actor).haul += (long)fv;
        }
    }

    [HarmonyPatch(typeof(ValuableObject), "RemoveFromDollarHaulListRPC")]
    static class RemoveRpcPatch
    {
        public static void Postfix(
            ValuableObject __instance,
            PhotonMessageInfo _info)
        {
            if (_fCurValue == null)
                return;

            if (!(_fCurValue.GetValue(__instance) is float fv))
                return;

            int actor = _info.Sender?.ActorNumber
                       ?? PhotonNetwork.LocalPlayer.ActorNumber;

            // Subtracts the value current at removal, so a value change between adding and
            // removing stays in the player's total.
            Get(actor).haul -= (long)fv;
        }
    }

    [HarmonyPatch(typeof(ValuableObject), "AddToDollarHaulList")]
    static class AddLocalPatch
    {
        /// <summary>
        /// The local variants always credit the local player's actor number.
        /// </summary>
        public static void Postfix(ValuableObject __instance)
        {
            if (_fCurValue == null)
                return;

            if (!(_fCurValue.GetValue(__instance) is float fv))
                return;

            int actor = PhotonNetwork.LocalPlayer.ActorNumber;

            Get(actor).haul += (long)fv;
        }
    }

    [HarmonyPatch(typeof(ValuableObject), "RemoveFromDollarHaulList")]
    static class RemoveLocalPatch
    {
        public static void Postfix(ValuableObject __instance)
        {
            if (_fCurValue == null)
                return;

            if (!(_fCurValue.GetValue(__instance) is float fv))
                return;

            int actor = PhotonNetwork.LocalPlayer.ActorNumber;

            Get(actor).haul -= (long)fv;
        }
    }
}
