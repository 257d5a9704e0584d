using System.IO;
using System.Linq;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class CreaturesTests : GameTest
{
    #region Helpers
    int Backpack(string item) => player.GetComponent<PlayerInventory>().bigInventory.InventorySlots.Where(s => s.ItemData != null && s.ItemData.name == item).Sum(s => s.StackSize);
    static int Starts(string sound) => RuntimeManager.Instances.Where(i => i.path == "event:/" + sound).Sum(i => i.starts);

    /// <summary>Puts tools in the hotbar and takes the first in hand (key 1).</summary>
    void Equip(params string[] tools)
    {
        foreach (string tool in tools) player.GetComponent<PlayerInventory>().AddItemToHotbar(World.Item(tool), 1);
        Press(Key.Digit1);
    }

    static void Press(Key key)
    {
        Keyboard.current.Press(key);
        Frame();
        Keyboard.current.Release(key);
        Frame();
    }

    /// <summary>Attacks and swings the tool in hand into the target, then steps back until the attack is over.</summary>
    void Swing(GameObject target)
    {
        player.GetComponent<PlayerController>().InputAttack(new InputAction.CallbackContext(null, InputActionPhase.Performed, 1f));
        Vector3 at = target.transform.position;
        player.transform.position = new Vector3(at.x - 0.4f, 0, at.z - 0.4f);
        Frame();
        player.transform.position = new Vector3(at.x, 0, at.z - 6);
        World.RunUntil(() => !player.GetComponent<PlayerController>().IsAttacking(), 2);
    }

    Spawner SpawnerNear(string name, float distance)
    {
        Spawner spawner = GameObject.Find(name).GetComponent<Spawner>();
        player.transform.position = new Vector3(spawner.transform.position.x, 0, spawner.transform.position.z - distance);
        World.RunUntil(() => spawner.nbMobsSpawn > 0, 3);
        return spawner;
    }

    static T Mob<T>(Spawner spawner) where T : IA => spawner.GetComponentsInChildren<T>().First();
    static HealthBar Bar(IA ia) => ia.GetComponentInChildren<HealthBar>();
    static Image Eye(IA ia) => (Image)Bar(ia).Get("detectionVisual");
    #endregion

    [Fact]
    public void J21_axe_chops_a_tree_and_pickaxe_breaks_a_rock_into_the_backpack()
    {
        StartWorld();
        Random.InitState(21);
        Equip("Axe", "Pickaxe");
        PlayerHability hability = player.GetComponent<PlayerHability>();
        GameObject tree = GameObject.Find("Terrain").transform.Find("Trees").GetChild(0).gameObject;
        GameObject rock = GameObject.Find("Terrain").transform.Find("Rocks").GetChild(0).gameObject;
        int woodAxe = Starts("Resource/WoodAxe");

        Swing(tree);

        int wood = Backpack("Wood");
        Assert.InRange(wood, 5, 7);
        Assert.Equal(250 - 15, hability.GetStaminaPlayer());
        Assert.Equal(5, hability.GetSkills((int)Skills.ChopWood).GetExpLevel());
        Assert.Equal(woodAxe + 1, Starts("Resource/WoodAxe"));
        Assert.Equal(15 - wood, tree.GetComponent<Resource>().amountHarvestedResources[0]);
        Assert.Contains(ResourceManager.instance.harvestedResources, r => r.amount1 == 15 - wood);
        Assert.NotNull(GameObject.Find("VFXImpactWood(Clone)"));
        Assert.Contains(UIManager._instance.GetComponentsInChildren<TMPro.TextMeshProUGUI>(), t => t.text == "Wood");

        int woodDestroy = Starts("Resource/WoodDestroy");
        while (tree) Swing(tree);
        Assert.Equal(15, Backpack("Wood"));
        Assert.NotNull(GameObject.Find("VFXResourceDestruction(Clone)"));
        Assert.Equal(woodDestroy + 1, Starts("Resource/WoodDestroy"));

        // The axe does nothing to a rock; the pickaxe (key 2) takes stone first.
        Swing(rock);
        Assert.Equal(0, Backpack("Stone"));
        Press(Key.Digit2);
        Swing(rock);
        Assert.InRange(Backpack("Stone"), 5, 7);
        Assert.Equal(5, hability.GetSkills((int)Skills.Mine).GetExpLevel());
    }
}
