/*
 * Hides its own game object on any frame in which the left mouse button is held down.
 */
using UnityEngine;

public class FactionChangeButtonController : MonoBehaviour
{
    void Update()
    {
        if (Input.GetMouseButton(0))
        {
            gameObject.SetActive(false);
        }
    }

}
