/*
 * Holds one tip text per object; Host's Describe prints any non-empty tip.
 */
using UnityEngine;

public class Tooltip : MonoBehaviour {

    public string tip;
}
