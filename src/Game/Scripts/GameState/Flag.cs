/*
 * Flag records where a flag should appear and what it marks. Its Init spawns the flag prefab at a
 * named scene object and registers the spawned FlagData in the game state's lookup by colony or by
 * map area. FlagData then shows a side by swapping the materials on the cloth and the counter, and
 * it randomises the wave animation when it starts.
 */
using UnityEngine;
using System;

public class Flag
{

    public string spawnName;
    public Defines.FlagType type;
    public string target;
    private GameObject flag;

    /// <summary>
    /// For Colony flags, target is parsed as a Colony enum name, and Enum.Parse throws on an
    /// unknown name. For MapArea flags, the area is looked up by name. Dictionary.Add throws if a
    /// second flag is registered for the same key. Any other flag type is placed but not
    /// registered. The object named by spawnName must exist, or reading its position throws.
    /// </summary>
    public void Init(GameState gs)
    {
        flag = Utils.Instantiate(gs.gc.flagPrefab, gs.gc.flagContainer);
        GameObject spawn = GameObject.Find(spawnName);
        flag.transform.position = spawn.transform.position;
        switch (type)
        {
            case Defines.FlagType.Colony:
                gs.flagByColony.Add((Defines.Colony)Enum.Parse(typeof(Defines.Colony), target), flag.GetComponent<FlagData>());
                break;
            case Defines.FlagType.MapArea:
                gs.flagByMapArea.Add(gs.gc.GetMapArea(target), flag.GetComponent<FlagData>());
                break;
        }
    }

}

public class FlagData : MonoBehaviour
{

    public Animator animator;

    public Material flagUS;
    public Material flagGB;
    public Material flagNeutral;
    public GameObject flagCloth;

    public GameObject counter;
    public Material counterUS;
    public Material counterGB;
    public Material counterNeutral;

    void Start()
    {

        if (animator != null)
        {
            // The random start offset and a speed between 0.8 and 1.2 keep flags from animating in
            // step with one another.
            animator.SetFloat("StartOffset", UnityEngine.Random.value);
            animator.SetFloat("SpeedMultiplier", UnityEngine.Random.Range(0.8f, 1.2f));
        }
    }

    /// <summary>
    /// Any side other than these three, such as None, leaves the current materials unchanged.
    /// </summary>
    public void SetSide(Defines.Side side)
    {
        switch (side)
        {
            case Defines.Side.British:
                flagCloth.GetComponent<Renderer>().material = flagGB;
                counter.GetComponent<Renderer>().material = counterGB;
                break;
            case Defines.Side.American:
                flagCloth.GetComponent<Renderer>().material = flagUS;
                counter.GetComponent<Renderer>().material = counterUS;
                break;
            case Defines.Side.Neutral:
                flagCloth.GetComponent<Renderer>().material = flagNeutral;
                counter.GetComponent<Renderer>().material = counterNeutral;
                break;
        }
    }
}
