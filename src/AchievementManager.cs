using UnityEngine;

/// <summary>
/// Persistent singleton that connects to Google Play and unlocks achievements.
/// </summary>
public class AchievementManager : SingletonPersistent<AchievementManager>
{
    public GPAchievement achievementFreeLivid;
    public GPAchievement achievementFreeLarium;
    public GPAchievement achievementFreeLotus;
    public GPAchievement achievementLocal9;
    public GPAchievement achievementIreneMonkeyFish;

    void Start()
    {

    }

    public void Init()
    {

    }

    void Awake()
    {
        // Subscribes in Awake so connection results that arrive before Start are still handled.
        GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;
    }

    // Initialize the Achievement Manager by connecting to the service
    public void InitializeAchievementManager()
    {
        // Connects only when Google Play is turned on in GameManager and the connection is not yet
        // initialized.
        if (SingletonPersistent<GameManager>.Instance.useGooglePlay && SA_Singleton<GooglePlayConnection>.instance.isInitialized == false)
        {
            SA_Singleton<GooglePlayConnection>.instance.connect();
        }
    }

    // Resets all achievements
    public void ResetAchievements()
    {
        // Reset all achievements
        SA_Singleton<GooglePlayManager>.instance.ResetAllAchievements();
    }

    // Give the player their first achievement
    public void CompleteFirstAchievement()
    {
        // Unlocks by string id directly, without the sign-in check that UpdateAchievement makes.
        SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById("ACHIEVEMENT_ID_FREE_LARIUM");
    }

    // Clear the default Google Plus account
    public void ClearAccount()
    {
        SA_Singleton<GooglePlusAPI>.instance.ClearDefaultAccount();
    }

    // Signs the player in to Google Play, assuming they are currently signed out.
    public void SignIntoGooglePlay()
    {
        // Connects only from the disconnected or uninitialized state; in any other state the
        // player is told they are already signed in.
        if ((GooglePlayConnection.state == GPConnectionState.STATE_DISCONNECTED) || (GooglePlayConnection.state == GPConnectionState.STATE_UNINITIALIZED))
        {
            SA_Singleton<GooglePlayConnection>.instance.connect();
        }
        else
        {
            // already signed in
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "You are already Signed In.", true);
        }
    }

    // Signs the player out of Google Play, assuming they are currently signed in needing assistance in logging into an account.
    public void SignOutOfGooglePlay()
    {
        // Call the sign out clearing the default Google Plus account
        if ((GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED) || (GooglePlayConnection.state == GPConnectionState.STATE_CONNECTING))
        {
            SA_Singleton<GooglePlusAPI>.instance.ClearDefaultAccount();
            // The flag records that the player chose to sign out; a successful connection sets it
            // back to 0.
            PlayerPrefs.SetInt("NoToGooglePlayLogin", 1);
            PlayerPrefs.Save();

            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "You have just Signed Out.", true);
        }
        else
        {
            // already signed off
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "You are already Signed Out.", true);
        }
    }

    // Action for connecting to Google Play
    private void ActionConnectionResultReceived(GooglePlayConnectionResult result)
    {
        // Check for null result
        if (result == null)
        {
            Debug.Log("GooglePlayConnectionResult is null...");
            return;
        }

        // Check if the connection succeeded
        if (result.IsSuccess)
        {
            PlayerPrefs.SetInt("NoToGooglePlayLogin", 0);
            PlayerPrefs.Save();
            Debug.Log("Connected to Google Play!");
            // Loading achievements also grants any the player has already earned.
            LoadGoogleAchievements();
        }
        else
        {
            Debug.Log("Connection to Google Play failed with code: " + result.code.ToString());
        }
    }

    public void TurnOffGooglePlayLogin()
    {
        PlayerPrefs.SetInt("NoToGooglePlayLogin", 1);
        PlayerPrefs.Save();
    }

    // This function grabs a reference to all the achievements we've created on Google Play and stores a reference to them here.
    public void LoadGoogleAchievements()
    {
        // Grab all achievements from Google Play Services
        achievementFreeLivid = SA_Singleton<GooglePlayManager>.instance.GetAchievement("ACHIEVEMENT_ID_FREE_LIVID"); // Livid
        achievementFreeLarium = SA_Singleton<GooglePlayManager>.instance.GetAchievement("ACHIEVEMENT_ID_FREE_LARIUM"); // Larium
        achievementFreeLotus = SA_Singleton<GooglePlayManager>.instance.GetAchievement("ACHIEVEMENT_ID_FREE_LOTUS"); // Lotus
        achievementLocal9 = SA_Singleton<GooglePlayManager>.instance.GetAchievement("ACHIEVEMENT_ID_LOCAL9"); // Local 9
        achievementIreneMonkeyFish = SA_Singleton<GooglePlayManager>.instance.GetAchievement("ACHIEVEMENT_ID_MONKEY_FISH"); // Monkey Fish

        CheckForNotGottenAchievements();
    }

    // This function updates an achievement in Google Play.
    public void UpdateAchievement(AchievementsListed _achievement)
    {
        // Check if signed
        if (SA_Singleton<GooglePlayConnection>.instance.isInitialized == false)
        {
            return;
        }

        // Call the active achievement
        switch (_achievement)
        {
            case (AchievementsListed.FreeLivid): // Free Livid
                // Unlock the achievement
                SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById("ACHIEVEMENT_ID_FREE_LIVID");
                break;

            case (AchievementsListed.FreeLarium): // Free Larium
                // Unlock the achievement
                SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById("ACHIEVEMENT_ID_FREE_LARIUM");
                break;

            case (AchievementsListed.FreeLotus): // Free Lotus
                // Unlock the achievment
                SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById("ACHIEVEMENT_ID_FREE_LOTUS");
                break;

            case (AchievementsListed.Local9): // Local 9 Levels
                // Unlock the achievement
                SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById("ACHIEVEMENT_ID_LOCAL9");
                break;

            case (AchievementsListed.IreneMonkeyFish): // Monkey Fish Levels
                // Unlock the achievement
                SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById("ACHIEVEMENT_ID_MONKEY_FISH");
                break;
        }

        // Log that we unlocked an achievement
        Debug.Log("Achievement unlocked: " + _achievement);
    }
    // This function shows the built in Google Play achievement user interface
    public void ShowAchievementUI()
    {
        SA_Singleton<GooglePlayManager>.instance.ShowAchievementsUI();
    }

    // This function checks for any not completed achievements and then updates them accordingly
    public void CheckForNotGottenAchievements()
    {
        // Owning creature 0, 1 or 2 grants the matching free creature achievement; repeat unlocks
        // are sent again on every connection.
        if (SingletonPersistent<GameManager>.Instance.DoesPlayerHaveCreature(0))
        {
            UpdateAchievement(AchievementsListed.FreeLivid);
        }
        if (SingletonPersistent<GameManager>.Instance.DoesPlayerHaveCreature(1))
        {
            UpdateAchievement(AchievementsListed.FreeLarium);
        }
        if (SingletonPersistent<GameManager>.Instance.DoesPlayerHaveCreature(2))
        {
            UpdateAchievement(AchievementsListed.FreeLotus);
        }
    }

    // This function checks if the achievement has been completed yet.
    public bool AchievementIsComplete(GPAchievement _achievement)
    {
        // Complete only when the steps are exactly equal; _achievement must not be null, and an
        // unloaded achievement field will be null.
        if (_achievement.currentSteps == _achievement.totalSteps)
        {
            return true;
        }

        return false;
    }
}
