/*
 * Mirror serializer extensions that send an Item as its asset name and read it back with
 * Resources.Load, using that name as a path relative to a Resources folder.
 */
using Mirror;
using UnityEngine;

public static class MirrorReaderWriter
{
    public static void WriteItem(this NetworkWriter writer, Item item)
    {
        if (item != null)
        {
            writer.WriteString(item.name);
        }
        else
        {
            writer.WriteString("");
        }
    }

    public static Item ReadItem(this NetworkReader reader)
    {
        return Resources.Load<Item>(reader.ReadString());
    }
}
