/*
 * Saves and loads an Army with the ES2 writer and reader. Map areas are stored by name and are
 * looked up again on load through the object named by GameController.gameObjectName, so that
 * object and its map areas must exist before Read runs. Fields are read in the order they were
 * written: units, source name, target flag and target name, weight, then success chance. A change
 * to Write needs the same change to Read.
 */
using UnityEngine;

public class ES2UserType_Army : ES2Type
{
    public ES2UserType_Army() : base(typeof(Army)) { }

    public override void Write(object obj, ES2Writer writer)
    {
        Army instance = (Army)obj;
        writer.Write(instance.units);
        writer.Write(instance.sourceMapArea.name);

        // an army still being created has no target yet
        bool hasTargetMapArea = instance.targetMapArea != null;
        writer.Write(hasTargetMapArea);
        if (hasTargetMapArea)
        {
            writer.Write(instance.targetMapArea.name);
        }

        writer.Write(instance.weight);
        writer.Write(instance.successChance);
    }

    public override object Read(ES2Reader reader)
    {
        Army instance = new Army();
        Read(reader, instance);
        return instance;
    }

    public override void Read(ES2Reader reader, object c)
    {
        GameController gameController = GameObject.Find(GameController.gameObjectName).GetComponent<GameController>();
        Army instance = (Army)c;
        instance.units = reader.ReadList<MapUnit>();
        instance.sourceMapArea = gameController.GetMapArea(reader.Read<string>());

        bool hasTargetMapArea = reader.Read<bool>();
        if (hasTargetMapArea)
        {
            instance.targetMapArea = gameController.GetMapArea(reader.Read<string>());
        }

        instance.weight = reader.Read<int>();
        instance.successChance = reader.Read<double>();
    }
}
