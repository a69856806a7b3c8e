/*
 * Physics die. Roll drops it from a random spot with a random spin. Once the rigidbody sleeps, an
 * upward raycast finds the face marker above the die's centre, and that marker's DiceValue becomes
 * the die's result.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Defines;

public class DiceController : MonoBehaviour
{
    public UnitType unitType;

    /// <summary>
    /// -1 selects every layer for the face raycast.
    /// </summary>
    public LayerMask colliderLayer = -1;

    public float forceAmount;
    public float torqueAmount;
    public ForceMode forceMode;

    public Text diceValueText;

    private bool isRolling = false;
    private DiceSide currentValue;

    public void Roll()
    {
        // Height 9, with x in -1.4 to 0.9 and z in -1.4 to 0, local to the holder.
        gameObject.transform.localPosition = new Vector3(UnityEngine.Random.Range(-1.4f, 0.9f), 9.0f, UnityEngine.Random.Range(-1.4f, 0f));
        gameObject.transform.localRotation = UnityEngine.Random.rotation;
        Rigidbody rb = gameObject.GetComponent<Rigidbody>();
        rb.AddForce(UnityEngine.Random.onUnitSphere * forceAmount, forceMode);
        rb.AddTorque(UnityEngine.Random.onUnitSphere * torqueAmount, forceMode);
        isRolling = true;
    }

    public void Update()
    {
        if (isRolling)
        {
            Rigidbody rb = gameObject.GetComponent<Rigidbody>();
            // A sleeping body has been stopped by the physics engine, so the die has come to rest.
            if (rb.IsSleeping())
            {
                RaycastHit hit;
                // If the ray hits nothing, the previous value is kept, but the die still counts as
                // settled.
                if (Physics.Raycast(transform.position, UnityEngine.Vector3.up, out hit, Mathf.Infinity, colliderLayer))
                {
                    if (hit.collider != null)
                    {
                            // The hit collider must carry a DiceValue component, or this throws.
                            currentValue = hit.collider.GetComponent<DiceValue>().value;
                    }
                }
                isRolling = false;
            }
        }
    }

    public bool IsRolling()
    {
        return isRolling;
    }

    public DiceSide GetValue()
    {
        return currentValue;
    }
}

[Serializable]
public class DiceResult
{
    public UnitType unitType;
    public DiceSide diceSide;

    public DiceResult(UnitType unitType, DiceSide diceSide)
    {
        this.unitType = unitType;
        this.diceSide = diceSide;
    }

    public override String ToString()
    {
        return this.unitType.ToString() + ": " + this.diceSide.ToString();
    }
}
