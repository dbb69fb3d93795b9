/*
 * Client side of a solo raid feature on a GameSparks backend. Each public method records its
 * caller's callback in a private field and sends a LogEventRequest with a fixed event key through
 * GameSparksRequestManager.instance, naming a private handler for the response. Handlers parse the
 * response data into leaderboard, state, result or reward objects, clear their field, then call
 * the stored callback once. The four leaderboard queries share one callback type but each has its
 * own field and handler. A successful score submission also fires HintRetestBestRank.
 */
using System.Collections.Generic;
using GameSparks;
using GameSparks.Api;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;

public class GameSparksRaidManager : MonoBehaviour
{
    public delegate void SoloRaidCycleResultsCallback(bool success, SoloRaidResult raidResult);

    public delegate void SoloRaidCycleRewardsCallback(bool success, List<RewardTier> rewardTiers);

    public delegate void SoloRaidCycleStateCallback(bool success, SoloRaidState state, List<RewardTier> rewardTiers);

    public delegate void SoloRaidLeaderboardCallback(bool success, SoloRaidLeaderboard leaderboard);

    /// <summary>
    /// score and tier are 0 when the request fails or the response gives no value for them; the
    /// error object is passed through unchanged for inspection.
    /// </summary>
    public delegate void SoloRaidSubmitScoreCallback(bool success, int score, int tier, GameSparksError error);

    public static GameSparksRaidManager Instance
    {
        get { return m_instance; }
    }

    /// <summary>
    /// Unity hook.
    /// </summary>
    public void Awake()
    {
        // The first manager to wake becomes Instance, and later ones do not replace it; Instance
        // stays null until some manager's Awake has run.
        if (m_instance == null)
        {
            m_instance = this;
        }
    }

    public void HintRetestBestRank()
    {
        var evt = new LogEventRequest();
        evt.SetEventKey("SoloRaid_HintRetestBestRank");
        // Sent with no response handler, so its outcome is not reported to any caller.
        GameSparksRequestManager.instance.SendRequest(evt, null);
    }

    public void QueryGlobalSoloRaidLeaderboard(SoloRaidLeaderboardCallback callback)
    {
        m_querySoloRaidGlobalLeaderboardCallback = callback;

        LogEventRequest evt = new LogEventRequest();
        evt.SetEventKey("SoloRaid_GetLeaderboard");
        // The global and social boards use the same event key and differ only in the Social
        // attribute, which is sent as the text false or true rather than a bool.
        evt.SetEventAttribute("Social", "false");

        GameSparksRequestManager.instance.SendRequest(evt, OnQueryGlobalSoloRaidLeaderboard);
    }

    public void QuerySocialSoloRaidLeaderboard(SoloRaidLeaderboardCallback callback)
    {
        m_querySoloRaidSocialLeaderboardCallback = callback;

        LogEventRequest evt = new LogEventRequest();
        evt.SetEventKey("SoloRaid_GetLeaderboard");
        evt.SetEventAttribute("Social", "true");

        GameSparksRequestManager.instance.SendRequest(evt, OnQuerySocialSoloRaidLeaderboard);
    }

    public void QueryLocalSoloRaidLeaderboard(SoloRaidLeaderboardCallback callback)
    {
        m_querySoloRaidLocalLeaderboardCallback = callback;

        LogEventRequest evt = new LogEventRequest();
        // The country board has its own event key and no Social attribute; its result is delivered
        // through the local callback field.
        evt.SetEventKey("SoloRaid_GetCountryLeaderboard");

        GameSparksRequestManager.instance.SendRequest(evt, OnQueryLocalSoloRaidLeaderboard);
    }

    public void QueryPreviousSoloRaidLeaderboard(SoloRaidLeaderboardCallback callback)
    {
        m_querySoloRaidPreviousLeaderboardCallback = callback;

        LogEventRequest evt = new LogEventRequest();
        evt.SetEventKey("SoloRaid_GetPreviousLeaderboard");

        GameSparksRequestManager.instance.SendRequest(evt, OnQueryPreviousSoloRaidLeaderboard);
    }

    public void QuerySoloRaidCycleStatus(SoloRaidCycleStateCallback callback)
    {
        m_querySoloRaidCycleStateCallback = callback;

        var request = new LogEventRequest();
        request.SetEventKey("SoloRaid_GetCurrentState");

        GameSparksRequestManager.instance.SendRequest(request, OnQuerySoloRaidCycleStatus);
    }

    public void QuerySoloRaidPreviousResults(SoloRaidCycleResultsCallback callback)
    {
        m_querySoloRaidPreviousResults = callback;

        var request = new LogEventRequest();
        request.SetEventKey("SoloRaid_GetPreviousResults");

        GameSparksRequestManager.instance.SendRequest(request, OnQuerySoloRaidPreviousResults);
    }

    public void SubmitSoloRaidScore(long score, int tier, SoloRaidSubmitScoreCallback callback = null)
    {
        m_submitScoreCallback = callback;

        var request = new LogEventRequest();
        request.SetEventKey("SoloRaid_SubmitScore");
        // The score goes out as a long attribute. The score handed back to the callback is the int
        // the server returns under score, not this argument.
        request.SetEventAttribute("Score", score);
        request.SetEventAttribute("Tier", tier);

        // This is the only request here sent with the extra null, true, true arguments to
        // SendRequest.
        GameSparksRequestManager.instance.SendRequest(request, OnSubmitSoloRaidScore, null, true, true);
    }

    public void QueryCycleRewards(SoloRaidCycleRewardsCallback callback)
    {
        m_queryRewardsCallback = callback;

        var request = new LogEventRequest();
        request.SetEventKey("SoloRaid_GetRewardsData");

        GameSparksRequestManager.instance.SendRequest(request, OnQueryCycleRewards);
    }

    void OnQueryGlobalSoloRaidLeaderboard(GameSparksError errors, LogEventResponse resp)
    {
        bool success = !errors.isError;

        // A default-built board is passed on failure or when result is absent, so these
        // leaderboard callbacks never receive null.
        SoloRaidLeaderboard board = new SoloRaidLeaderboard();

        if (success)
        {
            if (resp.ScriptData != null)
            {
                GSData raw = resp.ScriptData.GetGSData("result");
                if (raw != null)
                {
                    board = new SoloRaidLeaderboard(raw);
                }
            }
        }

        if (m_querySoloRaidGlobalLeaderboardCallback != null)
        {
            SoloRaidLeaderboardCallback cb = m_querySoloRaidGlobalLeaderboardCallback;
            m_querySoloRaidGlobalLeaderboardCallback = null;

            cb(success, board);
        }
    }

    void OnQuerySocialSoloRaidLeaderboard(GameSparksError errors, LogEventResponse resp)
    {
        bool success = !errors.isError;

        // Same parsing as the global handler; only the callback field differs.
        SoloRaidLeaderboard board = new SoloRaidLeaderboard();

        if (success)
        {
            if (resp.ScriptData != null)
            {
                GSData raw = resp.ScriptData.GetGSData("result");
                if (raw != null)
                {
                    board = new SoloRaidLeaderboard(raw);
                }
            }
        }

        if (m_querySoloRaidSocialLeaderboardCallback != null)
        {
            SoloRaidLeaderboardCallback cb = m_querySoloRaidSocialLeaderboardCallback;
            m_querySoloRaidSocialLeaderboardCallback = null;

            cb(success, board);
        }
    }

    void OnQueryLocalSoloRaidLeaderboard(GameSparksError errors, LogEventResponse resp)
    {
        bool success = !errors.isError;

        // Same parsing as the global handler, reporting through the local field.
        SoloRaidLeaderboard board = new SoloRaidLeaderboard();

        if (success)
        {
            if (resp.ScriptData != null)
            {
                GSData raw = resp.ScriptData.GetGSData("result");
                if (raw != null)
                {
                    board = new SoloRaidLeaderboard(raw);
                }
            }
        }

        if (m_querySoloRaidLocalLeaderboardCallback != null)
        {
            SoloRaidLeaderboardCallback cb = m_querySoloRaidLocalLeaderboardCallback;
            m_querySoloRaidLocalLeaderboardCallback = null;

            cb(success, board);
        }
    }

    void OnQueryPreviousSoloRaidLeaderboard(GameSparksError errors, LogEventResponse resp)
    {
        bool success = !errors.isError;

        // Same parsing as the global handler, reporting through the previous-board field.
        SoloRaidLeaderboard board = new SoloRaidLeaderboard();

        if (success)
        {
            if (resp.ScriptData != null)
            {
                GSData raw = resp.ScriptData.GetGSData("result");
                if (raw != null)
                {
                    board = new SoloRaidLeaderboard(raw);
                }
            }
        }

        if (m_querySoloRaidPreviousLeaderboardCallback != null)
        {
            SoloRaidLeaderboardCallback cb = m_querySoloRaidPreviousLeaderboardCallback;
            m_querySoloRaidPreviousLeaderboardCallback = null;

            cb(success, board);
        }
    }

    void OnQuerySoloRaidCycleStatus(GameSparksError errors, LogEventResponse resp)
    {
        bool success = !errors.isError;

        SoloRaidState state = new SoloRaidState();
        List<RewardTier> rewards = new List<RewardTier>();
        if (success)
        {
            // On success the state is built from BaseData, while rewards come only from ScriptData
            // under raid, settings, rewards.
            state = new SoloRaidState(resp.BaseData);

            // Each level is null-checked before descending. A raid without settings or rewards
            // still reports success, with an empty tier list.
            if (resp.ScriptData != null && resp.ScriptData.GetGSData("raid") != null)
            {
                GSData raidData = resp.ScriptData.GetGSData("raid");
                if (raidData.GetGSData("settings") != null && raidData.GetGSData("settings").GetGSDataList("rewards") != null)
                {
                    rewards = RewardTier.GetRewardsFromJSON(raidData.GetGSData("settings").GetGSDataList("rewards"));
                }
            }
        }

        if (m_querySoloRaidCycleStateCallback != null)
        {
            SoloRaidCycleStateCallback cb = m_querySoloRaidCycleStateCallback;
            m_querySoloRaidCycleStateCallback = null;

            cb(success, state, rewards);
        }
    }

    void OnQuerySoloRaidPreviousResults(GameSparksError errors, LogEventResponse resp)
    {
        bool success = !errors.isError;

        // Unlike the leaderboard handlers, a missing result leaves raidResult null, so callers can
        // get null even when success is true.
        SoloRaidResult raidResult = null;
        if (success)
        {
            if (resp.ScriptData != null)
            {
                GSData responseData = resp.ScriptData.GetGSData("result");
                if (responseData != null)
                {
                    raidResult = new SoloRaidResult(responseData);
                }
            }
        }

        if (m_querySoloRaidPreviousResults != null)
        {
            SoloRaidCycleResultsCallback cb = m_querySoloRaidPreviousResults;
            m_querySoloRaidPreviousResults = null;

            cb(success, raidResult);
        }
    }

    void OnSubmitSoloRaidScore(GameSparksError errors, LogEventResponse resp)
    {
        bool success = !errors.isError;

        int? score = 0;
        int? tier = 0;
        if (success)
        {
            // GetInt yields nullable ints, and a missing value becomes 0 below; a response with a
            // score but no tier reports tier 0.
            score = resp.ScriptData.GetInt("score");
            tier = resp.ScriptData.GetInt("tier");

            // Fired only after a successful submit, before the callback runs, and its own result
            // is not reported.
            HintRetestBestRank();
        }

        if (m_submitScoreCallback != null)
        {
            SoloRaidSubmitScoreCallback cb = m_submitScoreCallback;
            m_submitScoreCallback = null;

            cb(success, score.HasValue ? score.Value : 0, tier.HasValue ? tier.Value : 0, errors);
        }
    }

    void OnQueryCycleRewards(GameSparksError errors, LogEventResponse resp)
    {
        bool success = !errors.isError;

        // rewards stays null on failure, whereas the cycle-state handler hands back an empty list.
        List<RewardTier> rewards = null;
        if (success)
        {
            rewards = RewardTier.GetRewardsFromJSON(resp.ScriptData.GetGSDataList("rewards"));
        }

        if (m_queryRewardsCallback != null)
        {
            SoloRaidCycleRewardsCallback cb = m_queryRewardsCallback;
            m_queryRewardsCallback = null;

            cb(success, rewards);
        }
    }

    private static GameSparksRaidManager m_instance = null;

    /// <summary>
    /// One slot per query kind. Calling the same query again before its response overwrites the
    /// slot, and the first response to arrive goes to whatever callback is stored then.
    /// </summary>
    private SoloRaidLeaderboardCallback m_querySoloRaidGlobalLeaderboardCallback;

    private SoloRaidLeaderboardCallback m_querySoloRaidLocalLeaderboardCallback;

    private SoloRaidLeaderboardCallback m_querySoloRaidSocialLeaderboardCallback;

    private SoloRaidLeaderboardCallback m_querySoloRaidPreviousLeaderboardCallback;

    private SoloRaidCycleStateCallback m_querySoloRaidCycleStateCallback;

    private SoloRaidCycleResultsCallback m_querySoloRaidPreviousResults;

    private SoloRaidCycleRewardsCallback m_queryRewardsCallback;

    /// <summary>
    /// Null when SubmitSoloRaidScore is called without a callback; the response is then parsed but
    /// nobody is notified.
    /// </summary>
    private SoloRaidSubmitScoreCallback m_submitScoreCallback;
}
