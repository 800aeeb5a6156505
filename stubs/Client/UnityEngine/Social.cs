// Stand-in for the engine's social API (Social, UnityEngine.SocialPlatforms) and for the Google Play
// Games plug-in that signs the player in: the account comes from PLAYER_ID and PLAYER_NAME.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string id { get; }
        string userName { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }

    // The platform before any plug-in is activated: signing in always fails.
    class LocalUser : ILocalUser
    {
        public bool authenticated { get; protected set; }
        public string id { get; protected set; } = "0";
        public string userName { get; protected set; } = "Lerpz";
        public virtual void Authenticate(Action<bool> callback) { callback(false); }
    }

    class Local : ISocialPlatform
    {
        public ILocalUser localUser { get; } = new LocalUser();
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static SocialPlatforms.ISocialPlatform Active { get; set; } = new SocialPlatforms.Local();
        public static SocialPlatforms.ILocalUser localUser { get { return Active.localUser; } }
    }
}

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
        }
    }
}

namespace GooglePlayGames
{
    using UnityEngine.SocialPlatforms;

    public class PlayGamesPlatform : ISocialPlatform
    {
        public static PlayGamesPlatform Instance { get; private set; }
        public ILocalUser localUser { get; } = new PlayGamesUser();

        public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration) { Instance = new PlayGamesPlatform(); }

        /// <summary>Makes this the platform behind UnityEngine.Social.</summary>
        public static PlayGamesPlatform Activate()
        {
            if (Instance == null) Instance = new PlayGamesPlatform();
            UnityEngine.Social.Active = Instance;
            return Instance;
        }

        // Signs in PLAYER_ID (default player1) as PLAYER_NAME (default Player One); an empty id fails.
        class PlayGamesUser : ILocalUser
        {
            public bool authenticated { get; private set; }
            public string id { get; private set; }
            public string userName { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                string playerId = Environment.GetEnvironmentVariable("PLAYER_ID") ?? "player1";
                authenticated = playerId != "";
                if (authenticated)
                {
                    id = playerId;
                    userName = Environment.GetEnvironmentVariable("PLAYER_NAME") ?? "Player One";
                }
                Console.WriteLine(authenticated ? "signed in as " + id : "sign-in failed");
                callback(authenticated);
            }
        }
    }
}
