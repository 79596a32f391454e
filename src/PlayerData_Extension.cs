/*
 * Save-data helpers: a serializable vehicle record, plus extension methods that treat a
 * List<String_Int> as an id-keyed table and count vehicle records. Every lookup is a linear scan
 * that stops at the first matching id.
 */
using System;
using System.Collections.Generic;

[System.Serializable]
public class Vehicle_SaveData
{
    public string vehicleID;
    public string materialID;
    public UnityEngine.Vector3 lastPosition;
    public UnityEngine.Vector3 lastEuler;
    public List<int> brokenPartsIndexes = new List<int>();

    public Vehicle_SaveData(string _vehicleID)
    {
        vehicleID = _vehicleID;
    }

    /// <summary>
    /// Compares only the vehicle and material ids; position, rotation and broken parts are ignored.
    /// </summary>
    public bool IsEqual(Vehicle_SaveData other)
    {
        return vehicleID == other.vehicleID && materialID == other.materialID;
    }
}

public static class PlayerData_Extension
{
    //STRING_INT

    public static bool HasID(this List<String_Int> list, string _id)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].id == _id)
            {
                return true;
            }
        }
        return false;
    }

    public static String_Int GetData(this List<String_Int> list, string _id)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].id == _id)
            {
                return list[i];
            }
        }
        return null;
    }

    /// <summary>
    /// A missing id and a stored 0 both return 0; HasID tells them apart.
    /// </summary>
    public static int GetInt(this List<String_Int> list, string _id)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].id == _id)
            {
                return list[i].value;
            }
        }
        return 0;
    }

    /// <summary>
    /// Adds to the first entry with the id, or appends one holding addValue. With ("coins", 5)
    /// present, adding 3 gives 8, while adding "gems" with 2 appends a new entry.
    /// </summary>
    public static void AddDataUnique(this List<String_Int> list, string _id, int addValue)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if( list[i].id == _id )
            {
                list[i].value += addValue;
                return;
            }
        }
        var data = new String_Int(_id, addValue);
        list.Add(data);
    }

    //SAVE_DATA
    public static int Purchased(this List<Vehicle_SaveData> list, string _id)
    {
        // Counts records with this vehicle id, so one vehicle saved with two materials counts 2.
        var x = 0;
        for (int i = 0; i < list.Count; i++)
        {
            if( list[i].vehicleID == _id )
            {
                x++;
            }
        }
        return x;
    }
}
