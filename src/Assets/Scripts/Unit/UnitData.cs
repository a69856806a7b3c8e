/*
 * Stores a unit's type, side and militia flag and drives its Animator. On Start the animator gets
 * a random start offset and a speed multiplier between 0.8 and 1.2. It also has a roughly even
 * chance of being mirrored, which varies otherwise identical units. Every setter and trigger does
 * nothing when no animator is assigned.
 */
using UnityEngine;

public class UnitData : MonoBehaviour
{
    public Defines.UnitType type;
	public Defines.Side side;

	// Animator
	public Animator animator;
	public bool isMilitia;

	public static float deathAnimationLength = 1.967f;
	public static float hitAnimationLength = 0.5f;
	public static float shootAnimationLength = 3.3f;
	public static float reloadAnimationLength = 4.367f;

	void Start()
	{
		if(animator != null) 
		{
			animator.SetFloat("StartOffset", Random.value);
			animator.SetFloat("SpeedMultiplier", Random.Range(0.8f, 1.2f));
			animator.SetBool("Militia", isMilitia);
			if(Random.value >= 0.5)
				animator.SetBool("Mirror", true);
		}
	}

	public void SetWalking(bool state)
	{
		if(animator != null)
			animator.SetBool("Walking", state);
	}
	public void SetFleeing(bool state)
	{
		if(animator != null)
			animator.SetBool("Flee", state);
	}

	public void Shoot() {
		if(animator != null)
			animator.SetTrigger("Shoot");
	}

	public void Death() {
		if(animator != null)
			animator.SetTrigger("Death");
	}

	public void Salute() {
		if(animator != null)
			animator.SetTrigger("Salute");
	}

	public void Hit() {
		if(animator != null)
			animator.SetTrigger("Hit");
	}
}
