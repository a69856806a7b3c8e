/*
 * Marks a die face collider with the face it reports.
 */
using UnityEngine;
using Defines;

public class DiceValue : MonoBehaviour
{
    public DiceSide value;
}
