/*
 * Ordered bone transforms that HairPhysic animates together as one curl.
 */
using System.Collections.Generic;
using UnityEngine;

public class Curl : MonoBehaviour
{
    public List<Transform> chain;
}
