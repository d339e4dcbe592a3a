// Stand-in for the LootLocker SDK (LootLocker.Requests), the online leaderboard service, which can't be
// reached here: an in-memory service with one guest player per run; callbacks run synchronously.
using System;
using System.Collections.Generic;

namespace LootLocker.Requests
{
    /// <summary>
    /// Keeps every leaderboard in static dictionaries shared by all calls in a run.
    /// StartGuestSession creates the guest id once. SetPlayerName and SubmitScore report failure
    /// until a session is active. GetScoreList needs no session and pages through a sorted copy of
    /// a board. Reset, called from the host's package reset, clears everything and reseeds the id
    /// generator, so guest ids repeat after each reset.
    /// </summary>
    public class LootLockerResponse
    {
        public bool success;
    }

    public class LootLockerGuestSessionResponse : LootLockerResponse
    {
        public int player_id;
    }

    public class PlayerNameResponse : LootLockerResponse { }

    public class LootLockerPlayer
    {
        public int id;
        public string name = "";
    }

    public class LootLockerLeaderboardMember
    {
        public int score;
        public LootLockerPlayer player;
    }

    public class LootLockerSubmitScoreResponse : LootLockerResponse { }

    public class LootLockerGetScoreListResponse : LootLockerResponse
    {
        public LootLockerLeaderboardMember[] items = new LootLockerLeaderboardMember[0];
    }

    public static class LootLockerSDKManager
    {
        private class Entry { public string memberId; public int score; public long order; }

        private static System.Random ids = new System.Random(7);
        private static int guestId;            // 0 until the first guest session of the run
        private static bool sessionActive;
        private static long submitCounter;
        private static readonly Dictionary<int, string> playerNames = new Dictionary<int, string>();
        private static readonly Dictionary<string, List<Entry>> boards = new Dictionary<string, List<Entry>>();

        public static void StartGuestSession(Action<LootLockerGuestSessionResponse> onComplete)
        {
            if (guestId == 0)
            {
                do guestId = ids.Next(1000000, 10000000); while (playerNames.ContainsKey(guestId));
                playerNames[guestId] = "";
            }
            sessionActive = true;
            onComplete?.Invoke(new LootLockerGuestSessionResponse { success = true, player_id = guestId });
        }

        public static void SetPlayerName(string name, Action<PlayerNameResponse> onComplete)
        {
            if (!sessionActive)
            {
                onComplete?.Invoke(new PlayerNameResponse { success = false });
                return;
            }
            playerNames[guestId] = name ?? "";
            onComplete?.Invoke(new PlayerNameResponse { success = true });
        }

        public static void SubmitScore(string memberId, int score, string leaderboardKey, Action<LootLockerSubmitScoreResponse> onComplete)
        {
            if (!sessionActive || string.IsNullOrEmpty(leaderboardKey))
            {
                onComplete?.Invoke(new LootLockerSubmitScoreResponse { success = false });
                return;
            }
            Put(leaderboardKey, memberId, score);
            onComplete?.Invoke(new LootLockerSubmitScoreResponse { success = true });
        }

        public static void GetScoreList(string leaderboardKey, int count, int after, Action<LootLockerGetScoreListResponse> onComplete)
        {
            List<Entry> sorted = Sorted(leaderboardKey);
            var items = new List<LootLockerLeaderboardMember>();
            for (int i = Math.Max(0, after); i < sorted.Count && items.Count < count; i++)
            {
                Entry e = sorted[i];
                int.TryParse(e.memberId, out int pid);
                string pname = playerNames.TryGetValue(pid, out string n) ? n : "";
                items.Add(new LootLockerLeaderboardMember
                {
                    score = e.score,
                    player = new LootLockerPlayer { id = pid, name = pname ?? "" }
                });
            }
            onComplete?.Invoke(new LootLockerGetScoreListResponse { success = true, items = items.ToArray() });
        }

        // Host: puts another player's score on a board (e.g. to show a populated leaderboard).
        public static void AddScore(string leaderboardKey, int playerId, string playerName, int score)
        {
            playerNames[playerId] = playerName ?? "";
            Put(leaderboardKey, playerId.ToString(), score);
        }

        internal static void Reset()
        {
            ids = new System.Random(7);
            guestId = 0;
            sessionActive = false;
            submitCounter = 0;
            playerNames.Clear();
            boards.Clear();
        }

        private static void Put(string key, string memberId, int score)
        {
            if (!boards.TryGetValue(key, out List<Entry> board)) boards[key] = board = new List<Entry>();
            board.RemoveAll(e => e.memberId == memberId);
            board.Add(new Entry { memberId = memberId ?? "", score = score, order = submitCounter++ });
        }

        private static List<Entry> Sorted(string key)
        {
            var list = key != null && boards.TryGetValue(key, out List<Entry> board) ? new List<Entry>(board) : new List<Entry>();
            // Boards are always ranked lowest score first, with earlier submissions ahead on ties;
            // on the LootLocker service each leaderboard's sort direction is a setting.
            list.Sort((a, b) => a.score != b.score ? a.score.CompareTo(b.score) : a.order.CompareTo(b.order));
            return list;
        }
    }
}

namespace StandIn
{
    public static partial class Host
    {
        static partial void ResetPackages()
        {
            UnityEngine.AudioListener.volume = 1f;
            UnityEngine.Gizmos.color = new UnityEngine.Color(1f, 1f, 1f, 1f);
            global::LootLocker.Requests.LootLockerSDKManager.Reset();
        }
    }
}
