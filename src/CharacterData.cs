using UnityEngine;

/// <summary>
/// One entry of Characters: the id that dialogs name, and the icon and name the UI shows.
/// </summary>
[System.Serializable]
public class CharacterData
{
    public string id;
    public Sprite icon;
    public string uiName;
}
