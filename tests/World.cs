using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from an empty world: no objects, scenes, keys, time or saved settings.
public abstract class World
{
    protected World()
    {
        Host.Reset();
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "game-tests-prefs.json");
        File.Delete(PlayerPrefs.FilePath);
        PlayerData.Instance = null;
        Player.all.Clear();
        Mirror.all.Clear();
    }

    protected static T Make<T>(string name = "object") where T : Component
    {
        return new GameObject(name).AddComponent<T>();
    }

    // A prefab: built under an inactive holder, so it gets no messages.
    protected static GameObject Prefab(string name)
    {
        var holder = new GameObject("prefabs");
        holder.SetActive(false);
        var prefab = new GameObject(name);
        prefab.transform.SetParent(holder.transform);
        return prefab;
    }

    protected static AudioClip Clip(string name, float seconds)
    {
        return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);
    }

    protected static void Run(float seconds)
    {
        Host.Run(seconds, 0.02f);
    }
}
