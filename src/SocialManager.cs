/*
 * Handles platform sign-in, a queue of social requests, and a profile-picture cache. Start deletes
 * stale cached pictures and signs in unless saved data records a sign-out; the sign-in callback
 * stores the result and reruns the achievement checks in GameSettings. Update polls for requests
 * every 30 seconds on early scenes when logged in; IsFBInitializedAndLogged returns false here, so
 * that poll never runs. PopNextAppRequest takes requests from the end of fbRequests and routes
 * each one to a multiplayer join, a lobby check in DatabaseHandler, or HandleAppRequest, which can
 * chain back to PopNextAppRequest. AssignPicture fills Images from memory, from disk, or from the
 * web.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;

using UnityEngine.Networking;

public class SocialManager : Singleton<SocialManager> {

    
    [System.Serializable]
    public struct CharAchievement
    {
        public int charID;
        public string achievID;
    }


    public CharAchievement[] charAchievements;

    /// <summary>
    /// Set by the sign-in callback and cleared by SignOut; the Report methods return at once while
    /// it is false.
    /// </summary>
    public bool isSignedIn = false; 
    private Action loginCallback;

    private static readonly string leaderboardID = "YOUR_LEADERBOARD_ID";
    private static readonly string[] achievements = {
        "YOUR_ACHIEVEMENT_ID_1", 
        "YOUR_ACHIEVEMENT_ID_2", 
        "YOUR_ACHIEVEMENT_ID_3", 
        "YOUR_ACHIEVEMENT_ID_4", 
        "YOUR_ACHIEVEMENT_ID_5"
    };

	private static readonly string leaderboardIDiOS = "com.brarozo.flingfighters.highscores";
	private static readonly string[] achievementsiOS = {
		"com.brarozo.flingfighters.achievements.area1", 
		"com.brarozo.flingfighters.achievements.area2", 
		"com.brarozo.flingfighters.achievements.area3", 
		"com.brarozo.flingfighters.achievements.area4", 
		"com.brarozo.flingfighters.achievements.area5",
		"com.brarozo.flingfighters.achievements.hero"
	};

    /// <summary>
    /// Starting at 25 against the 30-second threshold puts the first poll about 5 seconds after
    /// start.
    /// </summary>
    private float fbRequestsTimer = 25f; // Make 25 because of faster initial synchro

    public string socialName = string.Empty;

    public FacebookProfile myFBProfile = new FacebookProfile();

    public List<FacebookProfile> fbFriends = new List<FacebookProfile>();
    public List<FacebookRequest> fbRequests = new List<FacebookRequest>();

    public Dictionary<long, PictureCache> pictureCache = new Dictionary<long, PictureCache>();

    private void Start() {
        CleanOldCachedPictures();

        // gpgsSignedOut is persisted, so a player who signed out is not signed in again
        // automatically.
        if (!Singleton<GameSettings>.Instance.saveData.gpgsSignedOut)
             SignIn();
    }
	
    public void SignIn()
    {
		// Authenticate completes asynchronously, and every field below is set inside its callback.
		Social.localUser.Authenticate((bool success) => {
            Debug.Log("Authenticate-succes:" + success);

            isSignedIn = success;

            socialName = Social.localUser.userName;

            Debug.Log("jmeno " + Social.localUser.userName + " gcid " + Social.localUser.id);

            Singleton<GameSettings>.Instance.CheckCharacterAchievements();
            Singleton<GameSettings>.Instance.CheckAreaAchievements();
            // A failed sign-in is saved as signed out, so the next Start skips the automatic
            // attempt.
            Singleton<GameSettings>.Instance.saveData.gpgsSignedOut = !success;
             
        });
    }

    public void SignOut() {
        isSignedIn = false;

        Singleton<GameSettings>.Instance.saveData.gpgsSignedOut = true;
    }

    /// <summary>
    /// Show the build in leaderboard
    /// </summary>
    public void ShowLeaderboard()
    {
        if (!isSignedIn) {
            SignIn();
        }
    }

    /// <summary>
    /// Show the built in achievements gui
    /// </summary>
    public void ShowAchievements()
    {
        Debug.Log("ShowAchievements");
        if (!isSignedIn) {
            SignIn();
        }
    }

    public void ReportCharacterUnlockedAchievement(int charID)
    {
        if (!isSignedIn)
            return;
    }

    public void ReportAreaAchievementProgress(int achID, double progress)
    {
        if (!isSignedIn)
            return;
    }

    public void ReportScoreProgress(long score)
    {
        if (!isSignedIn)
            return;
    }

    void Update()
    {
        fbRequestsTimer += Time.deltaTime;

        // After each poll the timer resets to 0, so later polls come about 30 seconds apart.
        if (fbRequestsTimer > 30) {
            fbRequestsTimer = 0f;

            if (IsFBInitializedAndLogged()) {
                // Polling happens only in scenes with build index 0 or 1, and only while the UI
                // controller exists.
                if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex < 2 && Singleton<UIScreenController>.Instance != null) {
                    ReadAllRequests();
                }
            }
        }
    }

    #region Login/Logout

    public void LoginFacebook(Action callback = null)
    {
        loginCallback = callback;
    }

    public void LogoutFacebook(Action callback = null)
    {
    }

    void OnFBInitComplete()
    {
    }

    public void InviteToChallenge(int id)
    {
    }

    public bool InviteToMultiplayer(string roomName)
    {
        return false;
    }

    public void GetData()
    {
    }

    void OnFBHideUnity(bool isGameShown)
    {
    }
        
    /// <summary>
    /// Local or global synchronization - acts like 'cooldown' of synchro
    /// </summary>
    public void ReadAllRequests()
    {
    }

    public void PopNextAppRequest() {
        if (fbRequests.Count > 0) {
            // The last request is handled first, so the queue is consumed newest-first if requests
            // are appended in arrival order.
            if (fbRequests[fbRequests.Count - 1].isMultiplayerRequest) {
                HandleMultiplayerRequest(fbRequests[fbRequests.Count - 1]);
            } else if (fbRequests[fbRequests.Count - 1].lobbyID > -1) {
                Singleton<DatabaseHandler>.Instance.RequestLobbyAlive(fbRequests[fbRequests.Count - 1]);
            } else {
                HandleAppRequest(fbRequests[fbRequests.Count - 1], false);
            }
        }
    }

    public void HandleMultiplayerRequest(FacebookRequest request) {
        // The first entry with a matching requestID is removed; the decrement has no effect
        // because the loop breaks right after.
        for (int i = 0; i < fbRequests.Count; ++i) {
            if (fbRequests[i].requestID == request.requestID) {
                fbRequests.RemoveAt(i--);

                break;
            }
        }

        if (Singleton<UIScreenController>.Instance != null) {
            UILobby lobby = Singleton<UIScreenController>.Instance.currentScreen as UILobby;

            // If the lobby is already showing and Photon is connected, the request is simply
            // dropped, since it was already removed above.
            if (lobby != null && PhotonNetwork.connected) {
                return;
            }

            // OnConnectedToMaster in PhotonController joins or creates this room because
            // roomNameWaiting is non-empty.
            PhotonController.Instance.roomNameWaiting = request.roomName;
            Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Lobby);
        }
            
       
    }

    public void HandleAppRequest(FacebookRequest fr, bool isAlive) {
        bool found = false;
        
        // Remove seen request
        for (int i = 0; i < fbRequests.Count; i++) {
            if (fbRequests[i].requestID == fr.requestID) {
                fbRequests.RemoveAt(i--);

                found = true;

                break;
            }
        }

        // By default lobbyId differs from fr.lobbyID: a request for lobby 250 gives 150. Only an
        // active Facebook challenge can make the two equal.
        int lobbyId = fr.lobbyID - 100;

        // Lobby id for active challenge
        if (Singleton<GameSettings>.Instance.ContainsChallenge(ChallengeType.Facebook)) {
            lobbyId = Singleton<GameSettings>.Instance.GetChallengeData(ChallengeType.Facebook).id;
        }

        // The popup appears only for a live request still in the queue, outside the player's
        // current challenge lobby, and after the challenge tutorial. Otherwise handling moves on
        // to the next queued request.
        if (isAlive && found && fr.lobbyID != lobbyId && Singleton<GameSettings>.Instance.saveData.challengeTutorialShowed) {
            Singleton<PopupManager>.Instance.ShowInviteChallengePopup(fr);
        } else {
            PopNextAppRequest();
        }
    }

    /// <summary>
    /// Should be called segregate from LoggedIn state (During initialization)
    /// </summary>
    public bool IsFBInitializedAndLogged()
    {
        return false;
    }
    #endregion

    #region Picture Cache

    public void AssignPicture(Image image, long id) {
        // The empty entry goes in before loading starts; until isCached is set, later calls for
        // the same id start another load.
        if(!pictureCache.ContainsKey(id)) {
            pictureCache.Add(id, new PictureCache());

            StartCache(image, id);
        } else {
            if (pictureCache[id].isCached) {
                // Each assignment builds a new sprite covering the whole texture, with its pivot
                // at the center.
                image.sprite = Sprite.Create(pictureCache[id].picture, new Rect(0f, 0f, pictureCache[id].picture.width, pictureCache[id].picture.height), new Vector2(.5f, .5f));
                image.color = Color.white;
                image.enabled = true;
            } else {
                StartCache(image, id);
            }
        }
    }

    void StartCache(Image image, long id) {
        StartCoroutine(IE_Cache(image, id));
    }

    IEnumerator IE_Cache(Image image, long id) {
        var loadedFromFile = false;

        // Check if cached file exists
        var fileInfo = new FileInfo(Application.persistentDataPath + "/fb_pictures/" + id + ".png");
        WWW www = null;

        // Cached pictures live at persistentDataPath/fb_pictures/<id>.png.
        if (fileInfo.Exists) {
            www = new WWW("file://" + Application.persistentDataPath + "/fb_pictures/" + id + ".png");

            yield return www;
        }

        // The web is used when no file exists, or when the file load reported an error and
        // produced no texture.
        if (www == null || (www.error != null && www.texture == null)) {
            // Requests a 100 by 100 square profile picture from the Graph API.
            www = new WWW("http://graph.facebook.com/" + id + "/picture?type=square&width=100&height=100");

            yield return www;
        } else {
            loadedFromFile = true;
        }

        if (string.IsNullOrEmpty(www.error) && www.texture != null) // No error, texture is loaded and id is contained in cache
        {
            if (pictureCache.ContainsKey(id)) {
                PictureCache pc = pictureCache[id];
                pc.picture = www.texture;
                pc.isCached = true;

                pictureCache[id] = pc;

                // Unity's null check catches an Image destroyed while the download was running.
                if (image != null) {
                    image.sprite = Sprite.Create(pictureCache[id].picture, new Rect(0f, 0f, pictureCache[id].picture.width, pictureCache[id].picture.height), new Vector2(.5f, .5f));
                    image.color = Color.white;
                    image.enabled = true;
                }

                // Only web downloads are written to disk; a picture read from its file is not
                // written again.
                if (!loadedFromFile) {
                    Functions.SaveTextureToFile(www.texture, "/fb_pictures/" + id + ".png");
                }
            }
        }
    }
    


    /// <summary>
    /// Deletes pictures older than 3 days, except the player's own picture
    /// </summary>
    public void CleanOldCachedPictures() {
        //DIRECTORY PATH
        var folderPath = Application.persistentDataPath+"/fb_pictures/";
        
        
        // CREATE AVAILABLE DIRECTORY OBJECT
        var folder = new DirectoryInfo(folderPath);
        
        // Errors are swallowed, including the one GetFiles raises when the folder does not exist
        // yet.
        try
        {
            // INITIALIZE AVAILABLE FILE OBJECT
            var file = folder.GetFiles();

            for(int i = 0; i < file.Length; i++) {
                // Age is counted from the file's creation time, and the player's own picture is
                // kept whatever its age.
                if (file[i].CreationTimeUtc + TimeSpan.FromDays(3) < System.DateTime.UtcNow
                    && !file[i].Name.Equals(Singleton<GameSettings>.Instance.playerData.fbID + ".png")) {

                    file[i].Delete();
                }
            }
        }
        catch (Exception)
        {
        }
    }

    #endregion
}
