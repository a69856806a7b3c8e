/*
 * Collects, for one colony, the map areas that belong to it, the subset that hold cities, and the
 * other colonies that border it by land or by water, and it sums per-side values over those areas.
 * The constructor makes a single pass over every map area supplied by the GameController it finds
 * in the scene by name, so that object must already exist. The colour table is static and shared
 * by all instances, and it is built once by the static constructor.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColonyData  {

    protected GameState gs;
    protected GameController gc;
    public Defines.Colony colony;

    /// <summary>
    /// One colour per colony, all with alpha 0. Only five colours are distinct, and later colonies
    /// reuse them through lookups.
    /// </summary>
    public static Dictionary<Defines.Colony, Color32> colonyColors;

    public List<MapArea> mapAreas = new List<MapArea>();
    public List<MapArea> mapAreasWithCities = new List<MapArea>();

    /// <summary>
    /// Distinct colonies other than this one that touch any of its areas. The Contains checks in
    /// the constructor keep each colony here at most once.
    /// </summary>
    public List<Defines.Colony> landNeighbours = new List<Defines.Colony>();
    public List<Defines.Colony> waterNeighbours = new List<Defines.Colony>();

    public ColonyData(GameState gameState, Defines.Colony colony)
    {
        this.gs = gameState;
        gc = GameObject.Find(GameController.gameObjectName).GetComponent<GameController>();

        this.colony = colony;

        // Areas of other colonies are skipped. A colony with no areas ends with empty lists, and
        // its weight and counts come out as 0.
        List<MapArea> mapAreas = gc.GetMapAreas();
        for (int i = 0; i < mapAreas.Count; i++)
        {
            MapArea ma = mapAreas[i];
            if (ma.colony == colony)
            {
                this.mapAreas.Add(ma);
                if (ma.hasCity)
                {
                    this.mapAreasWithCities.Add(ma);
                }

                for (int j = 0; j < ma.landNeighbours.Count; j++)
                {
                    // Neighbours are stored as objects, so each one's MapArea component is fetched
                    // to read its colony. Neighbours inside the same colony are ignored.
                    MapArea ma2 = ma.landNeighbours[j].GetComponent<MapArea>();
                    if (ma2.colony != colony && !this.landNeighbours.Contains(ma2.colony))
                    {
                        this.landNeighbours.Add(ma2.colony);
                    }
                }
                for (int j = 0; j < ma.waterNeighbours.Count; j++)
                {
                    MapArea ma2 = ma.waterNeighbours[j].GetComponent<MapArea>();
                    if (ma2.colony != colony && !this.waterNeighbours.Contains(ma2.colony))
                    {
                        this.waterNeighbours.Add(ma2.colony);
                    }
                }

            }
        }

    }

    static ColonyData()
    {
        colonyColors = new Dictionary<Defines.Colony, Color32>();
        colonyColors.Add(Defines.Colony.Georgia, new Color32(103, 136, 163, 0));
        colonyColors.Add(Defines.Colony.SouthCarolina, new Color32(204, 108, 108, 0));
        colonyColors.Add(Defines.Colony.NorthCarolina, new Color32(129, 127, 121, 0));
        colonyColors.Add(Defines.Colony.Virginia, new Color32(117, 156, 136, 0));
        colonyColors.Add(Defines.Colony.Maryland, new Color32(163, 132, 113, 0));

        // These entries look up colours that were added above, so the first five Add calls must
        // come first; otherwise the indexer throws KeyNotFoundException. Adding any colony twice
        // makes Add throw.
        colonyColors.Add(Defines.Colony.Pennsylvania, colonyColors[Defines.Colony.SouthCarolina]);
        colonyColors.Add(Defines.Colony.Delaware, colonyColors[Defines.Colony.Georgia]);
        colonyColors.Add(Defines.Colony.NewJersey, colonyColors[Defines.Colony.NorthCarolina]);
        colonyColors.Add(Defines.Colony.NewYork, colonyColors[Defines.Colony.Virginia]);

        colonyColors.Add(Defines.Colony.Connecticut, colonyColors[Defines.Colony.Maryland]);
        colonyColors.Add(Defines.Colony.RhodeIsland, colonyColors[Defines.Colony.SouthCarolina]);
        colonyColors.Add(Defines.Colony.Massachusetts, colonyColors[Defines.Colony.Georgia]);
        colonyColors.Add(Defines.Colony.NewHampshire, colonyColors[Defines.Colony.NorthCarolina]);

        colonyColors.Add(Defines.Colony.Quebec, colonyColors[Defines.Colony.Maryland]);
        colonyColors.Add(Defines.Colony.Maine, colonyColors[Defines.Colony.SouthCarolina]);
        colonyColors.Add(Defines.Colony.NovaScotia, colonyColors[Defines.Colony.Georgia]);
    }

    /// <summary>
    /// Adds up MapArea.GetWeight for the side over every area of the colony, and returns 0 when the
    /// colony has no areas.
    /// </summary>
    public double GetWeight(Defines.Side side)
    {
        double w = 0;
        for (int i = 0; i < mapAreas.Count; i++)
        {
            MapArea ma = mapAreas[i];
            w += ma.GetWeight(side);
        }
        return w;
    }

    public int GetMapAreaCount()
    {
        return mapAreas.Count;
    }

    /// <summary>
    /// Counts the areas that hold at least one unit of the side. For example, three areas holding
    /// 2, 0 and 1 units give 2.
    /// </summary>
    public int GetOccupiedMapAreaCount(Defines.Side side)
    {
        int count = 0;
        for (int i = 0; i < mapAreas.Count; i++)
        {
            MapArea ma = mapAreas[i];
            if (ma.GetUnitTypeCount(side) > 0)
            {
                count++;
            }
        }
        return count;
    }


}
