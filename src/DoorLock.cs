/*
 * A lock entry on a Door: the object hidden when it opens and the key mark that opens it.
 */
using System;
using UnityEngine;

[Serializable]
public class DoorLock
{
    public GameObject gameObject;
    public string mark;
    public bool opened = false;
}
