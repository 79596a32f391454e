using UnityEngine;

[System.Serializable]
public class PlayerData
{
    public static PlayerData Instance;

    public string key;
    public int levelNum;
    public int collectedParts;
    public int collectedNotes;

    public float Sound = 0.5f;
    public float Music = 0.35f;

    public PlayerData()
    {
        Init();
    }

    public void Init(InitPlayerData initData = null)
    {

    }

    /// <summary>
    /// Load data once
    /// </summary>
    /// <param name="_key"></param>
    /// <param name="initData"></param>
    /// <returns></returns>
    public PlayerData LoadData(string _key, InitPlayerData initData)
    {
        // GetString returns an empty string for a missing key, which leads to the defaults branch.
        string loaded_data = PlayerPrefs.GetString(_key);
        if (loaded_data != null && loaded_data.Length > 0)
        {
            PlayerData new_data = null;
            try
            {
                new_data = JsonUtility.FromJson<PlayerData>(loaded_data);
            }
            catch (System.ArgumentException)
            {
            }

            //create new data if json parsing is fail
            if(new_data == null)
            {
                // These lines are reached when parsing fails or yields null; the current object,
                // with its defaults, is saved under the key instead.
                key = _key;
                Init(initData);
                SaveData();
                Instance = this;
                return this;
            }
            else
            {
                // The parsed object is returned in place of this one, so callers must use the
                // return value.
                Instance = new_data;
                return new_data;
            }
            
        }
        else
        {
            key = _key;
            Init(initData);
            SaveData();
            Instance = this;
            return Instance;
        }
    }
    /// <summary>
    /// Save data to PlayerPrefs
    /// </summary>
    public void SaveData()
    {
        string jsonData = JsonUtility.ToJson(this);
        PlayerPrefs.SetString(key, jsonData);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Reset data and save to PlayerPrefs
    /// </summary>
    /// <param name="_key"></param>
    /// <param name="initData"></param>
    public void Reset(string _key, InitPlayerData initData)
    {
        // The key that was stored before is deleted, then the data is saved again under the new
        // key.
        PlayerPrefs.DeleteKey(key);
        PlayerPrefs.Save();

        key = _key;
        Init(initData);
        SaveData();
    }

    [System.Serializable]
    public class InitPlayerData
    {
        public int money;
    }
}

[System.Serializable]
public class String_Int
{
    public string id;
    public int value;


    public String_Int(string _id, int _value)
    {
        id = _id;
        value = _value;
    }
}
