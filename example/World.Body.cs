using Mirror;
using UnityEngine;
using UnityEngine.UI;
using static Build;

/// <summary>
/// The player's body: what is held in the hand and worn, the punch hitbox, the thrown spear, the loot
/// chest left at death, the respawn button, and a training ground with a dummy, a corpse and a bed.
/// </summary>
public static partial class World
{
    /// <summary>Where the body's objects stand in the world, away from the spawn point.</summary>
    public static readonly Vector3 TrainingGround = new Vector3(-20, 0, 0);

    static GameObject meatLoot;

    static partial void BodyAssets()
    {
        // The axe, pickaxe and knife are the creatures area's (World.Creatures.cs).
        foreach (var (tool, damage) in new[] { ("Spear", 12), ("Hammer", 4) })
        {
            Item item = Item(tool);
            item.damage = damage;
            item.prefab = HandItem(tool);
            item.prefab.Add<BoxCollider>().isTrigger = true;
            item.prefab.Add<Weapon>();
        }
        // The spear's attack is the throw; the code knows it by its id.
        Item("Spear").id = "T_5";

        foreach (var (food, buff, timer, tic) in new[] { ("Berry", 20, 10, 5), ("Meat", 40, 15, 10), ("Water", 50, 20, 0) })
        {
            Item item = Item(food);
            item.buff = buff;
            item.timerBuff = timer;
            item.amountByTic = tic;
            item.prefab = HandItem(food);
            item.prefab.Add<Food>();
        }

        foreach (string gear in new[] { "Helmet", "Chestplate", "Pants", "Boots" })
            Item(gear).prefab = Cloth(gear);

        meatLoot = WorldItem("Meat", false);
    }

    /// <summary>A model held in the hand, spawned on the network and kept under the hand.</summary>
    static GameObject HandItem(string name)
    {
        GameObject go = Prefab(name + "Hand");
        go.Add<NetworkIdentity>();
        go.Add<AutoRoot>();
        return go;
    }

    /// <summary>A cloth worn on a body slot: its skinned mesh follows the player's hips bones.</summary>
    static GameObject Cloth(string name)
    {
        GameObject go = Prefab(name + "Cloth");
        go.Add<NetworkIdentity>();
        go.Add<AutoRootCloths>();
        GameObject mesh = Obj("Mesh", go.transform);
        SkinnedMeshRenderer skin = mesh.Add<SkinnedMeshRenderer>();
        skin.bones = new[] { Obj("Spine", mesh.transform).transform, Obj("Head", mesh.transform).transform };
        go.Add<ArmurSetHips>().Set("GoToSetHip", mesh);
        return go;
    }

    static partial void BodyPlayer(GameObject player)
    {
        PlayerController controller = player.GetComponent<PlayerController>();

        // The hand's trigger is the fist: an empty hand punches with it. Its kinematic body, as the tools in hand
        // have, lets it touch creatures that have none.
        controller.handInPlayerRig.Add<Rigidbody>().isKinematic = true;
        controller.handInPlayerRig.Add<Punch>();

        GameObject hips = Obj("Hips", player.transform);
        Obj("Head", Obj("Spine", hips.transform).transform);
        controller.Hips = hips;

        GameObject spear = Prefab("SpearThrown");
        spear.transform.localScale = Vector3.one * 9;
        spear.Add<NetworkIdentity>();
        CapsuleCollider shaft = spear.Add<CapsuleCollider>();
        shaft.isTrigger = true;
        shaft.radius = 0.02f;
        shaft.height = 0.2f;
        spear.Add<MeshCollider>().enabled = false;
        spear.Add<Spear>().Set("Ground", (LayerMask)(1 << GroundLayer));
        controller.Set("prefabsSpearthrowed", spear);

        controller.playerStuffPrefab = LootChest();

        player.transform.Find("FpsCamera").GetComponent<camerafpsScript>().playerBody = player.transform;
    }

    /// <summary>The chest left where a player died, holding its backpack.</summary>
    static GameObject LootChest()
    {
        GameObject chest = Prefab("PlayerStuff");
        chest.Add<NetworkIdentity>();
        chest.Add<Animator>();
        chest.Add<ChestInventory>().Set("inventorySize", 24).Set("bagPrefab", Bag());
        GameObject lid = Obj("Lid", chest.transform, layer: InteractableLayer);
        lid.Add<BoxCollider>().center = new Vector3(0, 0.5f, 0);
        return chest;
    }

    static partial void BodyWorld()
    {
        Vector3 o = TrainingGround;

        GameObject dummy = Obj("Dummy");
        dummy.transform.position = o + new Vector3(0, 0, 3);
        BoxCollider dummyBox = dummy.Add<BoxCollider>();
        dummyBox.center = new Vector3(0, 1, 0);
        dummyBox.size = new Vector3(0.6f, 2, 0.6f);
        dummy.Add<Rigidbody>().isKinematic = true;
        dummy.Add<Dummy>().Set("HP", 100);

        GameObject corpse = Obj("Corpse");
        corpse.transform.position = o + new Vector3(4, 0, 3);
        BoxCollider corpseBox = corpse.Add<BoxCollider>();
        corpseBox.center = new Vector3(0, 0.5f, 0);
        corpseBox.size = new Vector3(1.2f, 1, 0.6f);
        corpse.Add<Rigidbody>().isKinematic = true;
        meatLoot.transform.position = corpse.transform.position + new Vector3(0, 0.5f, -1);
        corpse.Add<Corpse>().Set("totalHealth", 12).Set("loots", new[] { meatLoot });

        GameObject bed = Obj("Bed");
        bed.transform.position = o + new Vector3(-8, 0, 3);
        bed.Add<NetworkIdentity>();
        BoxCollider frame = bed.Add<BoxCollider>();
        frame.center = new Vector3(0, 0.15f, 0);
        frame.size = new Vector3(1, 0.3f, 2);
        frame.enabled = false;
        bed.Add<buildingComponent>().componentType = buildingComponent.buildingComponentType.bed;
        bed.Add<BuildingObjectInteraction>();
        GameObject mattress = Obj("Mattress", bed.transform, layer: InteractableLayer);
        BoxCollider top = mattress.Add<BoxCollider>();
        top.center = new Vector3(0, 0.4f, 0);
        top.size = new Vector3(1, 0.2f, 2);
    }
}
