/*
 * Holds unit-count images assigned in the inspector, plus a static name for the object that
 * carries this component.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteManager : MonoBehaviour {

    public static string gameObjectName = "SpriteManager";

    [Header("Unit Types")]
    public Image[] unitCount;

}
