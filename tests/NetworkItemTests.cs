/*
 * Checks that an Item written to a NetworkWriter and read back resolves, through the name it was
 * registered under, to the same instance with its damage, and that a null item reads back as null.
 */
using Mirror;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class NetworkItemTests
{
    [Fact]
    public void J33_an_item_crosses_the_network_as_its_name_and_none_as_none()
    {
        Host.Reset();
        var axe = ScriptableObject.CreateInstance<Item>();
        axe.name = "Axe";
        axe.damage = 12;
        Resources.Register("Axe", axe);

        var writer = new NetworkWriter();
        writer.WriteItem(axe);
        writer.WriteItem(null);
        var reader = new NetworkReader(writer.ToArray());

        Item read = reader.ReadItem();
        Assert.Same(axe, read);
        Assert.Equal(12, read.damage);
        Assert.Null(reader.ReadItem());
    }
}
