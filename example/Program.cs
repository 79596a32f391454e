using UnityEngine;

// The start: plays the engine's part for the game's scripts.
public static class Program
{
    public static void Main()
    {
        Host.Frame(0.02f);
    }
}
