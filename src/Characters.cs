/*
 * An asset of character records looked up by id for an icon or display name, falling back to the
 * default icon or name when the list is null or no id matches.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "characters", menuName = "DataBase/Characters", order = 51)]
public class Characters : ScriptableObject
{
    public CharacterData[] list;
    public Sprite defaultIcon;
    public string defaultName;

    public Sprite GetIcon(string id)
    {
        if (list == null)
        {
            return defaultIcon;
        }
            
        // Linear search returns the first match, so with duplicate ids the earlier entry wins: two
        // entries with id "a" give the first one's data.
        for (int i = 0; i < list.Length; i++)
        {
            if(list[i].id == id)
            {
                return list[i].icon;
            }
        }

        return defaultIcon;
    }

    public string GetName(string id)
    {
        if (list == null)
        {
            return defaultName;
        }

        for (int i = 0; i < list.Length; i++)
        {
            if (list[i].id == id)
            {
                return list[i].uiName;
            }
        }

        return defaultName;
    }
}
