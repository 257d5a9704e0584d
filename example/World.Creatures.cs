using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using static Build;

/// <summary>
/// Creatures, spawners and resources: the harvesting tools, trees and rocks with their resource manager,
/// the terrain whose bamboo is saved, the wolves, foxes, goats and demons with their spawners.
/// </summary>
public static partial class World
{
    #region Places
    // Far from the player's spawn point (the origin), so that other areas' tests meet none of them.
    public static readonly Vector3 WolfSpawnerPosition = new Vector3(120, 0.2f, 0);
    public static readonly Vector3 MeadowSpawnerPosition = new Vector3(0, 0.2f, 120);
    public static readonly Vector3 FoxSpawnerPosition = new Vector3(0, 0.2f, -120);
    public static readonly Vector3 DemonSpawnerPosition = new Vector3(-120, 0.2f, 0);
    #endregion

    public static GameObject WolfPrefab, FoxPrefab, GoatPrefab, DemonPrefab;

    static partial void CreaturesAssets()
    {
        Item("Axe").prefab = Tool("Axe");
        Item("Pickaxe").prefab = Tool("Pickaxe");
        Item("Knife").prefab = Tool("Knife");
        Item("Axe").damage = 10;
        Item("Pickaxe").damage = 8;
        Item("Knife").damage = 6;
        Resources.Register("VFX/Props/POP_VFX", Vfx("PopProps"));

        WolfPrefab = Creature<Wolf>("Wolf", "CorpseWolf", 30, 12, a => a.Set("attackSpeed", 1f).Set("attackRange", 2.5f)
            .Set("fmodAttackEvent", Sound("Wolf/Attack")).Set("fmodHurtEvent", Sound("Wolf/Hurt")));
        FoxPrefab = Creature<Fox>("Fox", "CorpseFox", 20, 0, a => a.Set("IABehaviour", Enum("PASSIVE")));
        GoatPrefab = Creature<Goat>("Goat", "CorpseGoat", 25, 0, a => a.Set("IABehaviour", Enum("PASSIVE")));
        DemonPrefab = Creature<CreatureX>("Demon_Red", "Corpse_demon_red", 60, 15, a => a.Set("attackSpeed", 1.5f).Set("attackRange", 2.5f)
            .Set("nightDetectionRadius", 12f).Set("nightAlertTimer", 0.5f)
            .Set("fmodLaughEvent", Sound("Demon/Laugh")).Set("fmodHurtEvent", Sound("Demon/Hurt")));
    }

    static object Enum(string behaviour) => System.Enum.Parse(typeof(IA).GetNestedType("Behaviour", System.Reflection.BindingFlags.NonPublic), behaviour);

    static partial void CreaturesWorld()
    {
        GameObject manager = Obj("@ResourceManager");
        manager.Add<NetworkIdentity>();
        ResourceManager resources = manager.Add<ResourceManager>();
        resources.Set("vfxDestruction", Vfx("ResourceDestruction")).Set("vfxImpactWood", Vfx("ImpactWood")).Set("vfxImpactRock", Vfx("ImpactRock"));
        resources.StonePickaxe = Sound("Resource/StonePickaxe");
        resources.WoodAxe = Sound("Resource/WoodAxe");
        resources.StoneDestroy = Sound("Resource/StoneDestroy");
        resources.WoodDestroy = Sound("Resource/WoodDestroy");

        // The terrain: 0 the trees, 1 the rocks, 2 the region R1 whose first child is the bamboo group it saves.
        GameObject terrain = Obj("Terrain");
        terrain.Add<NetworkIdentity>();
        Transform trees = Obj("Trees", terrain.transform).transform;
        Transform rocks = Obj("Rocks", terrain.transform).transform;
        GameObject r1 = Obj("R1", terrain.transform);
        Transform bamboo = Obj("Bambou", r1.transform).transform;
        terrain.Add<SaveterrainScript>().R1 = r1;

        Tree("Tree", trees, new Vector3(20, 0, -20), 15);
        Tree("Tree", trees, new Vector3(26, 0, -20), 15);
        Rock("Rock", rocks, new Vector3(-20, 0, -20));
        Tree("Bamboo_1", bamboo, new Vector3(30, 0, 30), 6).transform.rotation = Quaternion.Euler(0, 90, 0);
        Tree("Bamboo_2", bamboo, new Vector3(32, 0, 31), 6).GetComponent<Resource>().isMainResource = false;

        Spawner("WolfSpawner", WolfSpawnerPosition, 3, 2, new[] { WolfPrefab }, new[] { WolfPrefab, DemonPrefab });
        Spawner("MeadowSpawner", MeadowSpawnerPosition, 2, 2, new[] { GoatPrefab }, new[] { GoatPrefab, WolfPrefab });
        Spawner("FoxSpawner", FoxSpawnerPosition, 1, 1, new[] { FoxPrefab }, new[] { FoxPrefab, FoxPrefab });
        Spawner("DemonSpawner", DemonSpawnerPosition, 1, 1, new[] { DemonPrefab }, new[] { DemonPrefab });
    }

    #region Tools and resources
    /// <summary>A tool held in the hand: a trigger (with a kinematic body) that hits what it enters while its holder attacks.</summary>
    static GameObject Tool(string name)
    {
        GameObject tool = Prefab(name + "InHand");
        tool.Add<NetworkIdentity>();
        tool.Add<AutoRoot>();
        BoxCollider blade = tool.Add<BoxCollider>();
        blade.isTrigger = true;
        blade.size = new Vector3(0.3f, 0.8f, 0.3f);
        tool.Add<Rigidbody>().isKinematic = true;
        tool.Add<Weapon>();
        return tool;
    }

    static GameObject Tree(string name, Transform parent, Vector3 position, int wood)
    {
        GameObject tree = Obj(name, parent, layer: 8);
        tree.transform.position = position;
        BoxCollider trunk = tree.Add<BoxCollider>();
        trunk.center = new Vector3(0, 3, 0);
        trunk.size = new Vector3(1, 6, 1);
        Resource resource = tree.Add<Resource>();
        resource.toolRequired = new[] { Item("Axe") };
        resource.isMainResource = true;
        resource.harvestedResources = new List<Item> { Item("Wood") };
        resource.amountHarvestedResources = new List<int> { wood };
        return tree;
    }

    static GameObject Rock(string name, Transform parent, Vector3 position)
    {
        GameObject rock = Obj(name, parent, layer: 6);
        rock.transform.position = position;
        BoxCollider body = rock.Add<BoxCollider>();
        body.center = new Vector3(0, 1, 0);
        body.size = new Vector3(2, 2, 2);
        Resource resource = rock.Add<Resource>();
        resource.toolRequired = new[] { Item("Pickaxe") };
        resource.isMainResource = true;
        resource.harvestedResources = new List<Item> { Item("Stone"), Item("Flint") };
        resource.amountHarvestedResources = new List<int> { 8, 4 };
        return rock;
    }
    #endregion

    #region Creatures
    /// <summary>
    /// A creature: 0 its model (animator, animation events; its mesh ends with the outline material),
    /// 1 its health bar; a collider and the corpse's resources (enabled when it dies) on the root.
    /// </summary>
    static GameObject Creature<T>(string name, string corpseName, int health, int damage, System.Action<T> init) where T : IA
    {
        GameObject creature = Prefab(name, layer: 10);
        creature.Add<NetworkIdentity>();
        creature.Add<NetworkTransform>();
        creature.Add<NavMeshAgent>();
        GameObject model = Obj("Model", creature.transform, layer: 10);
        Animator animator = model.Add<Animator>();
        model.Add<AnimEventsIA>();
        Obj("Mesh", model.transform).Add<SkinnedMeshRenderer>().sharedMaterials = new[] { new Material(), OutlineMaterial() };
        creature.Add<NetworkAnimator>().animator = animator;
        if (typeof(T) == typeof(CreatureX))
        {
            CapsuleCollider capsule = creature.Add<CapsuleCollider>();
            capsule.center = new Vector3(0, 1, 0);
            capsule.height = 2;
        }
        else
        {
            BoxCollider box = creature.Add<BoxCollider>();
            box.center = new Vector3(0, 0.5f, 0);
            box.size = new Vector3(0.6f, 0.8f, 1.2f);
        }

        ResourceCorpse corpse = creature.Add<ResourceCorpse>();
        corpse.toolRequired = new[] { Item("Knife") };
        corpse.harvestedResources = new List<Item> { Item("Leather"), Item("Fur"), Item("Meat") };
        corpse.amountHarvestedResources = new List<int> { 5, 3, 2 };
        corpse.enabled = false;

        T ia = creature.Add<T>();
        ia.Set("totalHealth", health).Set("speed", 2f).Set("alertSpeed", 5f).Set("pathRadius", 4f).Set("repositionRadius", 2f)
            .Set("detectionRadius", 6f).Set("visionDistance", 15f).Set("visionAngle", 90f).Set("alertTimer", 1f).Set("tempTimer", 1f)
            .Set("unAlertTimer", 1f).Set("aggroCheckTimer", 2f).Set("damage", damage).Set("IAName", name)
            .Set("corpse", Prefab(corpseName)).Set("VFXHit", Vfx(name + "Hit")).Set("fmodStepEvent", Sound(name + "/Step"));
        init(ia);
        HealthBar(creature.transform);
        return creature;
    }

    /// <summary>The bar over a creature: its name, its health and the detection eye.</summary>
    static void HealthBar(Transform creature)
    {
        GameObject bar = Ui("HealthBar", creature);
        bar.transform.localPosition = new Vector3(0, 2, 0);
        GameObject icon = Ui("Detection", bar.transform);
        icon.SetActive(false);
        bar.Add<HealthBar>().Set("nameIA", Ui("Name", bar.transform).Add<TextMeshProUGUI>()).Set("healthVisual", Ui("Health", bar.transform).Add<Image>())
            .Set("detectionIcon", icon).Set("detectionVisual", icon.Add<Image>())
            .Set("yellowEye", new Sprite { name = "YellowEye" }).Set("redEye", new Sprite { name = "RedEye" });
    }

    /// <summary>A spawner with its mob lists for one and for two or more players.</summary>
    static GameObject Spawner(string name, Vector3 position, int max, int perSpawn, GameObject[] onePlayer, GameObject[] morePlayers)
    {
        GameObject go = Obj(name);
        go.transform.position = position;
        go.Add<NetworkIdentity>();
        Spawner spawner = go.Add<Spawner>();
        spawner.spawnRadius = 5;
        spawner.spawnTriggerRadius = 25;
        spawner.despawnDistance = 40;
        spawner.Set("nbMaxMobs", max).Set("nbMobsPerSpawn", perSpawn).Set("spawnTimer", 1f);
        List<Mobs> Mobs(GameObject[] mobs) => mobs.Select(m => new Mobs { id = m.name, mob = m, spawnChance = 100 }).ToList();
        spawner.spawnableMobsFor1p = Mobs(onePlayer);
        spawner.spawnableMobsFor2p = Mobs(morePlayers);
        spawner.spawnableMobsFor3p = Mobs(morePlayers);
        spawner.spawnableMobsFor4p = Mobs(morePlayers);
        return go;
    }
    #endregion
}
