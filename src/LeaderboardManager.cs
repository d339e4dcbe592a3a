/*
 * Wraps LootLocker leaderboard calls in coroutines. A guest session is started and its player id
 * is stored in PlayerPrefs; then a score is submitted unless it is zero, and the score list is
 * fetched and written into two text fields. Each step starts the next from inside the SDK
 * callback. Each coroutine waits on a local done flag set by that callback, so it stays alive
 * until the response arrives. Start runs the chain with score 0, which only refreshes the list;
 * Upload sets the player name and runs the chain with a real score.
 */
using LootLocker.Requests;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardManager : MonoBehaviour
{
    public bool dev = false;
    public string[] leaderboardID;
    public TextMeshProUGUI playerNames;
    public TextMeshProUGUI playerScores;
    public bool justDont = false;
    public void SetPlayerName(string name)
    {
        // The name request is fired without waiting, and its response is ignored.
        LootLockerSDKManager.SetPlayerName(name, response =>
        {
        });
    }
    public IEnumerator GuestSession(int score, string LID)
    {
        bool done = false;
        LootLockerSDKManager.StartGuestSession((response) =>
        {
            if (response.success)
            {

                // UploadScoreToLeaderboard reads this saved id, so it must be stored before that
                // coroutine starts.
                PlayerPrefs.SetString("PlayerID", response.player_id.ToString());

                done = true;
                StartCoroutine(UploadScoreToLeaderboard(score, LID));
            }
            else
            {
                done = true;
            }

        });
        yield return new WaitWhile(() => done == false);
    }
    public IEnumerator UploadScoreToLeaderboard(int score, string LID)
    {
        bool done = false;

        // A zero score skips submission and only displays the current list, which is how Load
        // refreshes without posting.
        if(score == 0)
        {
            StartCoroutine(ShowLeaderboardScores(LID));
            done = true;
        }
        else
        {
            LootLockerSDKManager.SubmitScore(PlayerPrefs.GetString("PlayerID"), score, LID, (response) =>
            {
                if (response.success)
                {
                    done = true;
                    StartCoroutine(ShowLeaderboardScores(LID));
                }
                else
                {

                    done = true;
                    // The list is shown whether or not the submission succeeded.
                    StartCoroutine(ShowLeaderboardScores(LID));
                }
            });
        }
        yield return new WaitWhile(() => done == false);

    }
    public IEnumerator ShowLeaderboardScores(string LID)
    {
        bool done = false;
        LootLockerSDKManager.GetScoreList(LID, 1000, 0, (response) =>
        {
            if (response.success)
            {
                string tempMembers = "Names:\n";
                string tempScores = "Scores:\n";

                LootLockerLeaderboardMember[] members = response.items;
                if (members.Length > 0)
                {
                    for (int i = 0; i < members.Length; i++)
                    {
                        // Entries with a score of zero or below are left out of both columns.
                        if (members[i].score > 0)
                        {
                            if (members[i].player.name != "")
                            {
                                if (members[i].player.name == "root")
                                {
                                    
                                    string pid = members[i].player.id.ToString();
                                    // Players named "root", or with no name, get "Guest" plus the
                                    // id's characters at positions 2, 4, 1, 5, 3 and 6, so the id
                                    // string needs at least seven characters.
                                    tempMembers += "Guest" + (pid)[2] + (pid)[4] + (pid)[1] + (pid)[5] + (pid)[3] + (pid)[6];
                                }
                                else
                                   tempMembers += members[i].player.name;
                            }
                            else
                            {
                                string pid = members[i].player.id.ToString();
                                        tempMembers += "Guest" + (pid)[2] + (pid)[4] + (pid)[1] + (pid)[5] + (pid)[3] + (pid)[6];
                            }
                            tempScores += GetFormattedTime(members[i].score) + "s\n";

                            tempMembers += "\n";
                        }

                    }
                }
                done = true;
                if (playerNames != null)
                {
                    // The texts are replaced only when at least one entry was added, so an empty
                    // or failed fetch keeps the previous list; playerScores must be assigned
                    // whenever playerNames is.
                    if(tempMembers != "Names:\n")
                    {
                        playerNames.SetText(tempMembers);
                        playerScores.SetText(tempScores);
                    }
                }
            }
            else
            {
                done = true;
            }
        });
        yield return new WaitWhile(() => done == false);
    }
  
    public void Start()
    {
        if (justDont)
        {
            return;
        }
        PlayerPrefs.SetInt("Hell", 0);
        Load();
    }

    public void Load()
    {
        StartCoroutine(GuestSession(0, leaderboardID[0]));
    }
    public void Upload(string name, int score)
    {

        SetPlayerName(name);
        StartCoroutine(GuestSession(score, leaderboardID[0]));
    }
    private string GetFormattedTime(int score)
    {
        var (minutes, seconds, hundredths) = ConvertScore(score);
        // Scores are in hundredths of a second: 12345 gives 2 minutes, 3 seconds and 45
        // hundredths, shown as 2:03.45.
        return $"{minutes}:{seconds:00}.{hundredths:00}";
    }

    private (int minutes, int seconds, int hundredths) ConvertScore(int score)
    {
        int minutes = score / 6000;
        int remainingHundredths = score % 6000;

        int seconds = remainingHundredths / 100;
        int hundredths = remainingHundredths % 100;

        return (minutes, seconds, hundredths);
    }


}
