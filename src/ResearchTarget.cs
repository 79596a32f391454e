/*
 * Holds the text ResearchDetector shows when touching this object.
 */
using UnityEngine;

public class ResearchTarget : MonoBehaviour
{
    public string message;
}
