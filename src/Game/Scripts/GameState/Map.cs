/*
 * A scene component whose Start method is empty, so it adds no behaviour.
 */
using UnityEngine;

public class Map : MonoBehaviour
{
    void Start()
    {
       
    }

   

}
