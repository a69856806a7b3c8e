/*
 * Names each achievement by a fixed lowercase key held in a public static read-only string field,
 * and offers a static Unlock method that takes one of those keys and needs no instance to call.
 */
using UnityEngine;

public class AchievementManager : MonoBehaviour
{
    public static readonly string americanWin = "american_win";
    public static readonly string britishWin = "british_win";
    public static readonly string multiplayerWin = "multiplayer_win";
    public static readonly string decimate = "decimate";
    public static readonly string highSeas = "high_seas";
    public static readonly string goneFishing = "gone_fishing";
    public static readonly string wardenOfTheNorth = "warden_of_the_north";
    public static readonly string johnButler = "john_butler";
    public static readonly string comteDeRochambeau = "comte_de_rochambeau";
    public static readonly string declarationOfIndependence = "declaration_of_independence";

    public static void Unlock(string achievement)
    {
    }
}
