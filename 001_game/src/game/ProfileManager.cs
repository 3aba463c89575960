/*
 * Keeps the current player profile and a shared key-value settings store, both saved as XML
 * through XmlConfigHandler. CUserProfile holds per-player integers; ProfileManager exposes them
 * statically, appending the difficulty name for per-difficulty values such as level stars, and
 * writes the settings store on every SetString or DeleteKey. InstansePlayerPrefs should run before
 * Initialize, which registers the one surviving instance and loads the last player's profile; most
 * static members then need Instance set. The profile is written on quit or explicit save unless
 * marked unsavable.
 */
using UnityEngine;

namespace game
{
    [System.Serializable]
    public class CUserProfile
    {
        public DIFFICULTY_NAMES Difficulty;
        /// <summary>
        /// A fresh profile starts unsavable, so the default profile isn't written until
        /// createProfile names it.
        /// </summary>
        public bool IsUnsavable = true;
        public string User_name = "player";
        public XmlSerializableDictionaryStringInt propertyDictionary = new XmlSerializableDictionaryStringInt();

        public CUserProfile()
        {
            propertyDictionary.Add("sound_volume", 50);
            propertyDictionary.Add("music_volume", 50);
            propertyDictionary.Add("isSystemCursor", 0);
            propertyDictionary.Add("isShowHint", 1);
        }

        /// <summary>
        /// Only the two volume settings carry over from the sample; the cursor and hint flags
        /// reset, Difficulty and User_name keep their field defaults, and the copy is savable.
        /// </summary>
        public CUserProfile(CUserProfile sample)
        {
            propertyDictionary.Add("sound_volume", sample.propertyDictionary["sound_volume"]);
            propertyDictionary.Add("music_volume", sample.propertyDictionary["music_volume"]);
            propertyDictionary.Add("isSystemCursor", 0);
            propertyDictionary.Add("isShowHint", 1);
            IsUnsavable = false;
        }

        public int GetProperty(string _name)
        {
            // Missing names read as 0, so unset stars and flags count as zero.
            if (!propertyDictionary.ContainsKey(_name))
                return 0;
            return propertyDictionary[_name];
        }

        public void SetProperty(string _name, int _value)
        {
            // Removing first lets Add replace an existing value.
            propertyDictionary.Remove(_name);
            propertyDictionary.Add(_name, _value);
        }

        public void showValues()
        {
            foreach (var pair in propertyDictionary)
                Debug.Log(": " + pair.Key + "   " + pair.Value);
        }

        public void removeAllProperty()
        {
            propertyDictionary.Clear();
        }
    }

    public class ProfileManager : MonoBehaviour
    {
        private static ProfileManager Instance;
        private CUserProfile current_profile = new CUserProfile();
        public static XmlSerializableDictionary<string, string> playerPrefs;
        private static bool isInstance = false;
        private static string playerPrefsName = "common_settings";

        public static bool isExist() => isInstance;

        /// <summary>
        /// The first instance to initialize survives scene loads and loads the last player's
        /// profile; any later instance destroys its own GameObject, while repeat calls on the
        /// surviving one do nothing.
        /// </summary>
        public void Initialize()
        {
            if (!isInstance)
            {
                isInstance = true;
                DontDestroyOnLoad(this.gameObject);
                ProfileManager.Instance = this;
                // If playerPrefs isn't loaded yet, GetString returns the default, so the profile
                // named "New Player" is loaded.
                ProfileManager.loadProfile(ProfileManager.GetString("last_player_name", "New Player"));
            }
            else
            {
                if (ProfileManager.Instance == this)
                    return;
                Destroy(this.gameObject);
            }
        }

        public static void InstansePlayerPrefs()
        {
            READ_PROFILE_RESULT outResult;
            playerPrefs = XmlConfigHandler.LoadFromFile<XmlSerializableDictionary<string, string>>(playerPrefsName, out outResult);
            // A failed read leaves an empty store instead of whatever was returned.
            if (outResult != READ_PROFILE_RESULT.OK) 
            {
                Debug.Log("PrefsUnfounded");
                playerPrefs = new XmlSerializableDictionary<string, string>();
            }    
        }

        public DIFFICULTY_NAMES Difficulty
        {
            get => ProfileManager.Instance.current_profile.Difficulty;
            set => ProfileManager.Instance.current_profile.Difficulty = value;
        }

        public static string GetCurrentProfileName() => ProfileManager.Instance.current_profile.User_name;

        public static DIFFICULTY_NAMES CurrentProfileDifficulty
        {
            get
            {
                // The getter falls back to MEDIUM before any instance exists; the setter has no
                // such fallback.
                if (ProfileManager.Instance == null)
                    return DIFFICULTY_NAMES.MEDIUM;
                return ProfileManager.Instance.current_profile.Difficulty;
            }
            set
            {
                ProfileManager.Instance.current_profile.Difficulty = value;
            }
        }

        public static void SetString(string key, string value)
        {
            // Each SetString rewrites the whole settings file and needs playerPrefs loaded.
            if (ProfileManager.playerPrefs.ContainsKey(key))
                ProfileManager.playerPrefs.Remove(key);
            ProfileManager.playerPrefs.Add(key, value);
            SavePlayerPrefs();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            if (playerPrefs == null)
                return defaultValue;
            string outPlace;
            playerPrefs.TryGetValue(key, out outPlace);
            // A stored empty string reads as the default too.
            return string.IsNullOrEmpty(outPlace) ? defaultValue : outPlace;
        }

        public static void SetInt(string key, int value) => SetString(key, value.ToString());

        /// <summary>
        /// Values go through int.Parse, so a stored non-numeric string throws FormatException.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => int.Parse(GetString(key, defaultValue.ToString()));

        public static bool HasKey(string key) => playerPrefs.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            playerPrefs.Remove(key);
            SavePlayerPrefs();
        }

        public static bool GetStar1(int level) => ProfileManager.GetStar(0, level);

        public static bool GetStar2(int level) => ProfileManager.GetStar(1, level);

        public static bool GetStar3(int level) => ProfileManager.GetStar(2, level);

        public static bool GetHeart(int level) => ProfileManager.GetStar(3, level);

        /// <summary>
        /// A star counts as earned at a stored value of 100 or more; index 0 to 2 are the stars and
        /// 3 the heart.
        /// </summary>
        public static bool GetStar(int index, int level) => ProfileManager.GetStarValue(index, level) >= 100;

        public static int GetStar1Value(int level) => ProfileManager.GetStarValue(0, level);

        public static int GetStar2Value(int level) => ProfileManager.GetStarValue(1, level);

        public static int GetStar3Value(int level) => ProfileManager.GetStarValue(2, level);

        public static int GetHeartValue(int level) => ProfileManager.GetStarValue(3, level);

        public static int GetStarValue(int index, int level) => ProfileManager.GetProperty(GetStarName(index, level));

        public static void SetStarValue(int index, int level, int value) => ProfileManager.SetProperty(GetStarName(index, level), value);

        /// <summary>
        /// E.g. index 0, level 3 gives "Star_0_Lvl_3".
        /// </summary>
        private static string GetStarName(int index, int level) => string.Format("Star_{0}_Lvl_{1}", index, level);

        /// <summary>
        /// The difficulty name is appended, so each difficulty keeps its own values: "Star_0_Lvl_3"
        /// under MEDIUM is stored as "Star_0_Lvl_3MEDIUM". The common properties below skip the
        /// suffix.
        /// </summary>
        public static int GetProperty(string name) => ProfileManager.Instance.current_profile.GetProperty(name + ProfileManager.Instance.current_profile.Difficulty.ToString());
    
        public static void SetProperty(string name, int value) => ProfileManager.Instance.current_profile.SetProperty(name + ProfileManager.Instance.current_profile.Difficulty.ToString(), value);

        public static int GetCommonProperty(string name) => ProfileManager.Instance.current_profile.GetProperty(name);

        public static void SetCommonProperty(string name, int value) => ProfileManager.Instance.current_profile.SetProperty(name, value);

        public static void DeleteAllProperty()
        {
            Debug.Log("All property in profile \"" + ProfileManager.Instance.current_profile.User_name + "\" has been deleted!!!");
            ProfileManager.Instance.current_profile.removeAllProperty();
        }

        public static READ_PROFILE_RESULT checkProfile(string profile_name) => XmlConfigHandler.CheckProfile(profile_name);

        public static READ_PROFILE_RESULT loadProfile(string profile_name)
        {
            READ_PROFILE_RESULT outResult;
            CUserProfile loadedProfile = XmlConfigHandler.LoadFromFile<CUserProfile>(profile_name, out outResult);
            // When the load returns null, the current profile stays in place; the result code
            // tells the caller what happened.
            if (loadedProfile != null)
                ProfileManager.Instance.current_profile = loadedProfile;
            return outResult;
        }

        public static void SaveProfile()
        {
            // Unsavable profiles are skipped, so the default profile and deleted ones aren't
            // written.
            if (ProfileManager.Instance.current_profile.IsUnsavable)
                return;
            XmlConfigHandler.SaveToFile<CUserProfile>(ProfileManager.Instance.current_profile.User_name, ProfileManager.Instance.current_profile);
        }

        public static void deleteProfile(string name)
        {
            XmlConfigHandler.DeleteFile(name);
            if (ProfileManager.Instance.current_profile.User_name != name)
                return;
            // Marking the current profile unsavable stops later saves, including the one on quit,
            // from recreating the deleted file.
            ProfileManager.Instance.current_profile.IsUnsavable = true;
        }

        public static void createProfile(string name)
        {
            // The new profile inherits the volumes of the current one, is saved under its name and
            // then read back from that file.
            ProfileManager.Instance.current_profile = new CUserProfile(ProfileManager.Instance.current_profile);
            ProfileManager.Instance.current_profile.User_name = name;
            ProfileManager.Instance.current_profile.IsUnsavable = false;
            ProfileManager.SaveProfile();
            ProfileManager.loadProfile(name);
        }

        private void OnApplicationQuit()
        {
            ProfileManager.SaveProfile();
            SavePlayerPrefs();
        }

        private static void SavePlayerPrefs()
        {
            XmlConfigHandler.SaveToFile<XmlSerializableDictionary<string, string>>(playerPrefsName, ProfileManager.playerPrefs);
        }
    }
}
