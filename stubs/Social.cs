// Stand-ins for the sign-in and leaderboard service (Unity's Social API over Game Center or Google
// Play Games) and for the ad network (UnityEngine.Advertisements). Neither is rebuilt: the player is
// signed in at once, and each call prints what it gets.
using System;

namespace UnityEngine
{
    public static class Social
    {
        public static readonly SocialPlatforms.LocalUser localUser = new SocialPlatforms.LocalUser();

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Debug.Log($"Leaderboard {board}: score {score} reported");
            callback(localUser.authenticated);
        }

        public static void ShowLeaderboardUI() => Debug.Log("Leaderboard shown");
    }
}

namespace UnityEngine.SocialPlatforms
{
    public class LocalUser
    {
        /// <summary>Settable here, so that a test can sign the player out.</summary>
        public bool authenticated;

        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            callback(authenticated);
        }
    }
}

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        public static void Show() => Debug.Log("Interstitial ad shown");
    }
}
