/*
 * Sets one statistics row's name and value labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatRowController : MonoBehaviour
{
    public Text statName;
    public Text statValue;

    public void Init(string name, string value) {
    	statName.text = name;
    	statValue.text = value;
    }
}
