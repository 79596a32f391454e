using UnityEngine;

/// <summary>
/// One line of a dialog: who speaks it, by the id of a Characters entry, and what is said.
/// </summary>
[System.Serializable]
public class Dialog
{
    public string characterID;
    [TextArea]
    public string text;
}
