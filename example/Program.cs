using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The start: plays the engine's part. It loads "StartScene", then reads one command a line:
/// new, continue, w, a, s, d, space, next, close, restart, menu, quit. New and continue are the
/// start menu's buttons, restart and menu the level's. After each it runs the frames the command
/// needs and prints the active scene, each living player's cell and keys, the HUD
/// counters and the dialog line or note that shows.
/// </summary>
public static class Program
{
    private const float FrameTime = 0.02f;

    private static readonly Dictionary<string, KeyCode> moves = new Dictionary<string, KeyCode>
    {
        { "w", KeyCode.W }, { "a", KeyCode.A }, { "s", KeyCode.S }, { "d", KeyCode.D }
    };

    public static void Main()
    {
        Scenes.Register();
        UnityEngine.SceneManagement.SceneManager.LoadScene("StartScene");
        Host.Frame(FrameTime);
        Console.WriteLine(Status());

        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            string command = line.Trim();
            if ((command == "new" || command == "continue")
                && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "StartScene")
            {
                if (command == "new")
                    GameManager.Instance.NewGame();
                else
                    GameManager.Instance.ContinueGame();
                Host.Run(0.5f, FrameTime);
            }
            else if (moves.TryGetValue(command, out KeyCode key) || command == "space")
            {
                // A move holds its key for one frame, then lets the step (and a door's finish)
                // run out.
                key = command == "space" ? KeyCode.Space : key;
                Input.Press(key);
                Host.Frame(FrameTime);
                Input.Release(key);
                Host.Run(command == "space" ? FrameTime : 1f, FrameTime);
            }
            else if (command == "next" && UI_Dialog.main != null)
            {
                UI_Dialog.main.Next();
                Host.Frame(FrameTime);
            }
            else if (command == "close" && UI_NoteView.main != null)
            {
                if (UI_NoteView.main.Showed)
                    UI_NoteView.main.Hide();
                if (UI_BookView.main.Showed)
                    UI_BookView.main.Hide();
                Host.Frame(FrameTime);
            }
            else if ((command == "restart" || command == "menu") && LevelManager.main != null)
            {
                if (command == "restart")
                    LevelManager.main.Restart();
                else
                    LevelManager.main.ToStartMenu();
                Host.Run(0.5f, FrameTime);
            }
            else if (command.Length > 0)
            {
                Console.WriteLine("commands: new, continue, w, a, s, d, space, next, close, restart, menu, quit");
                continue;
            }
            Console.WriteLine(Status());
        }
    }

    private static string Status()
    {
        var parts = new List<string> { UnityEngine.SceneManagement.SceneManager.GetActiveScene().name };
        foreach (Player player in Player.all)
        {
            if (!player.IsDeath)
            {
                Vector3 p = player.transform.position;
                string keys = player.collectedKeys.Count > 0 ? " keys: " + string.Join(",", player.collectedKeys) : "";
                parts.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} ({1:0.#}, {2:0.#}){3}", player.name, p.x, p.z, keys));
            }
        }
        if (LevelManager.main != null)
        {
            parts.Add(LevelManager.main.partsCounterTMP.text);
            parts.Add(LevelManager.main.notesCounterTMP.text);
        }
        if (UI_Dialog.main != null && UI_Dialog.main.Showed)
        {
            parts.Add(UI_Dialog.main.nameTMP.text + ": " + UI_Dialog.main.messageTMP.text);
        }
        if (UI_NoteView.main != null && UI_NoteView.main.Showed)
        {
            parts.Add("note: " + UI_NoteView.main.messageTMP.text);
        }
        return string.Join(" | ", parts);
    }
}
