/*
 * Checks harvesting, creature AI and spawners by moving the player and running frames. Helpers
 * place the player relative to a target: Equip fills the hotbar, Swing attacks into a target and
 * backs off, and SpawnerNear waits for a spawner's first mob. Results are read from the backpack,
 * skills, health bars, FMOD start counts and private fields read with Get. Most facts seed Unity's
 * Random, and random yields are asserted as ranges such as 5 to 7 wood per swing.
 */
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
    /// <summary>
    /// Counts only the big inventory, not the hotbar, summing stacks of every slot whose item has
    /// that name.
    /// </summary>
    int Backpack(string item) => player.GetComponent<PlayerInventory>().bigInventory.InventorySlots.Where(s => s.ItemData != null && s.ItemData.name == item).Sum(s => s.StackSize);
    /// <summary>
    /// Totals starts over every instance of the event path. Tests compare it before and after a
    /// step to count the starts that step added.
    /// </summary>
    static int Starts(string sound) => RuntimeManager.Instances.Where(i => i.path == "event:/" + sound).Sum(i => i.starts);

    /// <summary>Puts tools in the hotbar and takes the first in hand (key 1).</summary>
    void Equip(params string[] tools)
    {
        // One of each tool goes to the hotbar, and key 1 selects the first of them.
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
        // A performed attack callback starts the swing. The player is then set 0.4 units short of
        // the collider's centre on x and z for one frame, moved 6 units back on z, and left until
        // the attack ends, waiting at most 2 seconds.
        player.GetComponent<PlayerController>().InputAttack(new InputAction.CallbackContext(null, InputActionPhase.Performed, 1f));
        Vector3 at = target.GetComponent<Collider>().bounds.center;
        player.transform.position = new Vector3(at.x - 0.4f, 0, at.z - 0.4f);
        Frame();
        player.transform.position = new Vector3(at.x, 0, at.z - 6);
        World.RunUntil(() => !player.GetComponent<PlayerController>().IsAttacking(), 2);
    }

    Spawner SpawnerNear(string name, float distance)
    {
        Spawner spawner = GameObject.Find(name).GetComponent<Spawner>();
        // The player stands `distance` units south of the spawner on z, then waits up to 3 seconds
        // for the first mob.
        player.transform.position = new Vector3(spawner.transform.position.x, 0, spawner.transform.position.z - distance);
        World.RunUntil(() => spawner.nbMobsSpawn > 0, 3);
        return spawner;
    }

    /// <summary>
    /// The first child of that creature type. Which mob that is depends on spawn order.
    /// </summary>
    static T Mob<T>(Spawner spawner) where T : IA => spawner.GetComponentsInChildren<T>().First();
    static HealthBar Bar(IA ia) => ia.GetComponentInChildren<HealthBar>();
    /// <summary>
    /// The private detection image of the health bar, whose sprite and fill the wolf facts check.
    /// </summary>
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
        // One axe swing yields between 5 and 7 wood.
        Assert.InRange(wood, 5, 7);
        // The swing costs 15 of the starting 250 stamina, and ChopWood experience reaches level 5.
        Assert.Equal(250 - 15, hability.GetStaminaPlayer());
        Assert.Equal(5, hability.GetSkills((int)Skills.ChopWood).GetExpLevel());
        Assert.Equal(woodAxe + 1, Starts("Resource/WoodAxe"));
        // The tree holds 15 wood. What remains, 15 minus the yield, is stored both on the tree and
        // in the ResourceManager.
        Assert.Equal(15 - wood, tree.GetComponent<Resource>().amountHarvestedResources[0]);
        Assert.Contains(ResourceManager.instance.harvestedResources, r => r.amount1 == 15 - wood);
        Assert.NotNull(GameObject.Find("VFXImpactWood(Clone)"));
        Assert.Contains(UIManager._instance.GetComponentsInChildren<TMPro.TextMeshProUGUI>(), t => t.text == "Wood");

        int woodDestroy = Starts("Resource/WoodDestroy");
        // Stops when the destroyed tree turns falsy or after 5 more swings. By then all 15 wood is
        // in the backpack.
        for (int i = 0; tree && i < 5; i++) Swing(tree);
        Assert.Equal(15, Backpack("Wood"));
        Assert.NotNull(GameObject.Find("VFXResourceDestruction(Clone)"));
        Assert.Equal(woodDestroy + 1, Starts("Resource/WoodDestroy"));

        // The axe does nothing to a rock; the pickaxe (key 2) takes stone first.
        Swing(rock);
        // The axe leaves the rock's stone untouched. Key 2 selects the pickaxe, which gives 5 to 7
        // stone.
        Assert.Equal(0, Backpack("Stone"));
        Press(Key.Digit2);
        Swing(rock);
        Assert.InRange(Backpack("Stone"), 5, 7);
        Assert.Equal(5, hability.GetSkills((int)Skills.Mine).GetExpLevel());
    }

    [Fact]
    public void J22_a_killed_goat_becomes_a_corpse_the_knife_empties_and_its_spawner_forgets()
    {
        StartWorld();
        Random.InitState(22);
        Equip("Axe", "Knife");
        Spawner spawner = SpawnerNear("MeadowSpawner", 22);
        Goat goat = Mob<Goat>(spawner);
        // The id is kept because the goat object is destroyed later.
        uint netId = goat.netId;

        // At most six swings are allowed to kill the goat.
        for (int i = 0; goat.IAState != IA.State.DEAD && i < 6; i++) Swing(goat.gameObject);
        World.RunUntil(() => goat.GetComponent<ResourceCorpse>().enabled, 2);
        Frame();
        // A corpse loses its health bar, and its box collider becomes a trigger with centre x at
        // -0.5.
        Assert.Null(goat.GetComponentInChildren<HealthBar>());
        Assert.True(goat.GetComponent<BoxCollider>().isTrigger);
        Assert.Equal(-0.5f, goat.GetComponent<BoxCollider>().center.x);

        Press(Key.Digit2);
        // The mob count is taken before the knife empties the corpse, so the drop of one can be
        // checked.
        int mobs = spawner.nbMobsSpawn;
        for (int i = 0; goat && i < 5; i++) Swing(goat.gameObject);
        // The emptied corpse gives 5 Leather, 3 Fur and 2 Meat. The spawner drops its id from the
        // synced list and lowers its count by one.
        Assert.Equal(5, Backpack("Leather"));
        Assert.Equal(3, Backpack("Fur"));
        Assert.Equal(2, Backpack("Meat"));
        Assert.DoesNotContain(netId, spawner.syncSpawnedMobs);
        Assert.Equal(mobs - 1, spawner.nbMobsSpawn);
        Assert.NotNull(GameObject.Find("VFXPopProps(Clone)"));
    }

    [Fact]
    public void J23_stopping_the_host_saves_the_bamboo_group()
    {
        StartWorld();
        // The save file sits in a folder named by the lobby's hostAddress2 under dataFolder.
        string file = Path.Combine(dataFolder, SteamLobby.instance.hostAddress2, "WorldData_RessourcesBambou.txt");

        NetworkManager.singleton.StopHost();

        string[] lines = File.ReadAllLines(file);
        Assert.Equal(new[] { "Bamboo_1", "30", "0", "30" }, lines.Take(4));
        Assert.Equal(0.7071068f, float.Parse(lines[5]), 4);
        Assert.Equal("True", lines[13]);
        Assert.Equal(new[] { "Bamboo_2", "32", "0", "31" }, lines.Skip(14).Take(4));
        Assert.Equal("False", lines[27]);
        Assert.Equal(new[] { "Axe", "Axe" }, new[] { lines[12], lines[26] });
    }

    [Fact]
    public void J24_wolf_wanders_detects_chases_attacks_returns_and_dies()
    {
        StartWorld();
        Random.InitState(24);
        Spawner spawner = SpawnerNear("WolfSpawner", 22);
        Wolf wolf = Mob<Wolf>(spawner);
        Vector3 start = wolf.transform.position;
        // After 3 seconds the wolf has moved but is still within spawnRadius of its spawner.
        Run(3);
        Assert.NotEqual(start, wolf.transform.position);
        Assert.InRange(Vector3.Distance(wolf.transform.position, spawner.transform.position), 0, spawner.spawnRadius);

        // In its detection radius: the yellow eye fills, then turns red and the wolf attacks.
        player.transform.position = wolf.transform.position + new Vector3(0, -0.2f, -4);
        Run(0.3f);
        Assert.True(Eye(wolf).gameObject.activeSelf);
        Assert.Equal("YellowEye", Eye(wolf).sprite.name);
        World.RunUntil(() => wolf.IAState == IA.State.ALERT, 1);
        Assert.Equal("RedEye", Eye(wolf).sprite.name);
        Animator animator = wolf.GetComponentInChildren<Animator>();
        World.RunUntil(() => animator.firedTriggers.Contains("Fight"), 3);
        // Fires the "AIAttack" animation event directly. The wolf's hit takes 12 from the player's
        // 200 life.
        Host.Send(animator.GetComponent<AnimEventsIA>(), "AIAttack");
        Assert.Equal(200 - 12, player.GetComponent<PlayerHability>().GetLife());

        // Out of the spawner's circle: it calms down and comes back.
        player.transform.position = spawner.transform.position + new Vector3(0, -0.2f, -30);
        World.RunUntil(() => wolf.IAState == IA.State.BASIC, 3);
        World.RunUntil(() => Vector3.Distance(wolf.transform.position, spawner.transform.position) < spawner.spawnRadius, 10);

        // Hits lower its bar and kill it.
        Equip("Axe");
        Swing(wolf.gameObject);
        // One axe hit brings the wolf from 30 to 20 health, a fill of 20/30, about 0.667, checked
        // to 3 decimals.
        Assert.Equal(20f / 30, ((Image)Bar(wolf).Get("healthVisual")).fillAmount, 3);
        // At most four more swings kill it and fire its "Death" trigger.
        for (int i = 0; wolf.IAState != IA.State.DEAD && i < 4; i++) Swing(wolf.gameObject);
        Assert.Contains("Death", animator.firedTriggers);
        World.RunUntil(() => wolf.GetComponent<ResourceCorpse>().enabled, 2);

        // A demon, whose eyes are at the foot of its capsule, sees the player, attacks and takes life.
        CreatureX demon = Mob<CreatureX>(SpawnerNear("DemonSpawner", 22));
        player.transform.position = demon.transform.position + new Vector3(0, -0.2f, -4);
        Animator claws = demon.GetComponentInChildren<Animator>();
        World.RunUntil(() => claws.firedTriggers.Contains("Fight"), 5);
        int life = player.GetComponent<PlayerHability>().GetLife();
        Host.Send(claws.GetComponent<AnimEventsIA>(), "AIAttack");
        // A demon hit takes 15 life.
        Assert.Equal(life - 15, player.GetComponent<PlayerHability>().GetLife());

        // Another player nearer to it takes its aggro at the next check.
        GameObject guest = World.Join(1, "Guest");
        // At 2 units in front of the demon, the guest is nearer than the host at 4. targetNetId
        // must switch to the guest within 3 seconds.
        guest.transform.position = demon.transform.position + demon.transform.forward * 2;
        World.RunUntil(() => (uint)demon.Get("targetNetId") == guest.GetComponent<NetworkIdentity>().netId, 3);
    }

    [Fact]
    public void Goat_and_fox_flee_and_demons_sharpen_their_senses_at_night()
    {
        StartWorld();
        Random.InitState(5);
        foreach (string place in new[] { "MeadowSpawner", "FoxSpawner" })
        {
            // Each prey is approached to 4 units. Half a second after its alert, it is more than 5
            // units from the player.
            IA prey = SpawnerNear(place, 22).GetComponentInChildren<IA>();
            player.transform.position = prey.transform.position + new Vector3(0, -0.2f, -4);
            World.RunUntil(() => prey.IAState == IA.State.ALERT, 2);
            Run(0.5f);
            Assert.True(Vector3.Distance(prey.transform.position, player.transform.position) > 5);
        }

        Spawner lair = SpawnerNear("DemonSpawner", 22);
        CreatureX demon = Mob<CreatureX>(lair);
        // The demon's detection radius is 6 before timeOfDay passes 0.5. Once it has, one frame
        // later, the radius is 12 and the alert timer is 0.5.
        Assert.Equal(6f, demon.Get("detectionRadius"));
        Object.FindObjectOfType<DayNightCycle>().timeOfDay = 0.499f;
        World.RunUntil(() => Object.FindObjectOfType<DayNightCycle>().timeOfDay > 0.5f, 2);
        Frame();
        Assert.Equal(12f, demon.Get("detectionRadius"));
        Assert.Equal(0.5f, demon.Get("alertTimer"));
    }

    [Fact]
    public void J25_spawners_fill_up_by_batches_near_players_and_empty_far_from_them()
    {
        StartWorld();
        Random.InitState(25);
        Spawner spawner = GameObject.Find("WolfSpawner").GetComponent<Spawner>();
        // With the player far away, 1.5 seconds spawn nothing.
        Run(1.5f);
        Assert.Equal(0, spawner.nbMobsSpawn);

        player.transform.position = spawner.transform.position + new Vector3(0, -0.2f, -22);
        // At 22 units, 1.1 seconds bring a first batch of 2 wolves. Two more seconds bring the
        // count to 3, each a Wolf registered on the server.
        Run(1.1f);
        Assert.Equal(2, spawner.nbMobsSpawn);
        Run(1);
        Run(1);
        Assert.Equal(3, spawner.nbMobsSpawn);
        Assert.Equal(3, spawner.GetComponentsInChildren<Wolf>().Length);
        Assert.All(spawner.syncSpawnedMobs, id => Assert.NotNull(NetworkServer.spawned[id].GetComponent<Wolf>()));

        // With the player back at the origin, two frames despawn every mob and clear the synced
        // list.
        player.transform.position = Vector3.zero;
        Frame();
        Frame();
        Assert.Equal(0, spawner.nbMobsSpawn);
        Assert.Empty(spawner.syncSpawnedMobs);
        Assert.Empty(spawner.GetComponentsInChildren<Wolf>());

        // A second player: the list for two players, goats and wolves in the meadow.
        World.Join(1, "Guest");
        Frame();
        Assert.Equal(new[] { "Goat", "Wolf" }, GameObject.Find("MeadowSpawner").GetComponent<Spawner>().spawnableMobs.Select(m => m.id));
    }

    GameObject StartWorldAs(ChooseSkinPlayer skin)
    {
        World.Register();
        // The skin is written into the player prefab after Register and before Boot and Play, and
        // the player Play returns becomes the test's player.
        World.PlayerPrefab.GetComponent<ChoosePlayer>().choosePlayerSkin = skin;
        World.Boot();
        return player = World.Play();
    }

    void SpecialSkill() => player.GetComponent<PlayerController>().InputSpecialSkill(new InputAction.CallbackContext(null, InputActionPhase.Performed, 1f));

    [Fact]
    public void Stealth_is_never_targeted_and_the_detection_meter_drains_when_the_player_leaves()
    {
        StartWorldAs(ChooseSkinPlayer.RABBIT);
        Random.InitState(7);
        Spawner spawner = SpawnerNear("WolfSpawner", 22);
        Wolf wolf = Mob<Wolf>(spawner);

        // Stealth: the meter still fills, but the wolf takes no target and never attacks.
        SpecialSkill();
        player.transform.position = wolf.transform.position + new Vector3(0, -0.2f, -2);
        World.RunUntil(() => wolf.IAState == IA.State.ALERT, 2);
        Run(1.5f);
        // A targetNetId of 0 means the stealthy player is never taken as target, and the "Fight"
        // trigger never fires.
        Assert.Equal(0u, wolf.Get("targetNetId"));
        Assert.DoesNotContain("Fight", wolf.GetComponentInChildren<Animator>().firedTriggers);

        // Leaving before the meter is full drains it again.
        player.transform.position = spawner.transform.position + new Vector3(0, -0.2f, -22);
        World.RunUntil(() => wolf.IAState == IA.State.BASIC, 2);
        // Back from the spawner's circle, a 0.4 second stay fills the yellow eye to between 0.2
        // and 0.6. One second away then hides the eye, and the wolf stays BASIC.
        Run(1.1f);
        player.transform.position = wolf.transform.position + new Vector3(0, -0.2f, -4);
        Run(0.4f);
        Assert.Equal("YellowEye", Eye(wolf).sprite.name);
        Assert.InRange(Eye(wolf).fillAmount, 0.2f, 0.6f);
        player.transform.position = spawner.transform.position + new Vector3(0, -0.2f, -22);
        Run(1);
        Assert.False(Eye(wolf).gameObject.activeSelf);
        Assert.Equal(IA.State.BASIC, wolf.IAState);
    }

    [Fact]
    public void Harvest_takes_the_harvest_bonus_stops_at_what_is_left_and_needs_the_right_tool()
    {
        StartWorldAs(ChooseSkinPlayer.MONKEY);
        Random.InitState(3);
        Equip("Knife", "Axe", "Pickaxe");
        GameObject tree = GameObject.Find("Terrain").transform.Find("Trees").GetChild(1).gameObject;
        GameObject rock = GameObject.Find("Terrain").transform.Find("Rocks").GetChild(0).gameObject;

        // The knife is in slot 1 and takes no wood, so the tree keeps all 15.
        Swing(tree);
        Assert.Equal(0, Backpack("Wood"));
        Assert.Equal(15, tree.GetComponent<Resource>().amountHarvestedResources[0]);

        SpecialSkill();
        Press(Key.Digit2);
        // After the special skill the axe takes 10 to 12 wood. The next swing takes only what is
        // left, up to 15, and destroys the tree.
        Swing(tree);
        Assert.InRange(Backpack("Wood"), 10, 12);
        Swing(tree);
        Assert.Equal(15, Backpack("Wood"));
        Assert.False(tree);

        // A rock gives all its stone, then its flint.
        Press(Key.Digit3);
        // The pickaxe first takes all 8 stone while the rock still records 4 flint. The second
        // swing takes the 4 flint and destroys the rock.
        Swing(rock);
        Assert.Equal(8, Backpack("Stone"));
        Assert.Equal(0, Backpack("Flint"));
        Assert.Contains(ResourceManager.instance.harvestedResources, r => r.amount1 == 0 && r.amount2 == 4);
        Swing(rock);
        Assert.Equal(4, Backpack("Flint"));
        Assert.False(rock);
    }

    [Fact]
    public void Creature_attacks_miss_a_target_out_of_reach_and_a_corpse_takes_no_damage()
    {
        StartWorld();
        Random.InitState(9);
        Spawner spawner = SpawnerNear("WolfSpawner", 22);
        Wolf wolf = Mob<Wolf>(spawner);
        player.transform.position = wolf.transform.position + new Vector3(0, -0.2f, -4);
        Animator animator = wolf.GetComponentInChildren<Animator>();
        World.RunUntil(() => animator.firedTriggers.Contains("Fight"), 3);
        // The player steps to 8 units after "Fight" fires, so the attack event leaves life at 200.
        player.transform.position = wolf.transform.position + new Vector3(0, -0.2f, -8);
        Frame();
        Host.Send(animator.GetComponent<AnimEventsIA>(), "AIAttack");
        Assert.Equal(200, player.GetComponent<PlayerHability>().GetLife());

        Equip("Axe");
        for (int i = 0; wolf.IAState != IA.State.DEAD && i < 4; i++) Swing(wolf.gameObject);
        // Health stays at 0 after an extra swing on the corpse.
        Assert.Equal(0, wolf.CurrentHealth);
        Swing(wolf.gameObject);
        Assert.Equal(0, wolf.CurrentHealth);
    }

    [Fact]
    public void Monster_wanders_chases_the_player_in_front_and_returns_to_its_spawner()
    {
        StartWorld();
        Random.InitState(24);
        // A hand-built spawner at z 200 with radius 5 and trigger radius 10. The bare "Player"
        // object at z 240 starts outside both.
        GameObject spawner = new GameObject("MonsterSpawner");
        spawner.transform.position = new Vector3(0, 0, 200);
        Spawner area = spawner.AddComponent<Spawner>();
        area.spawnRadius = 5;
        area.spawnTriggerRadius = 10;
        Transform target = new GameObject("Player").transform;
        target.position = new Vector3(0, 0, 240);
        GameObject monster = new GameObject("Monster");
        monster.transform.SetParent(spawner.transform, false);
        monster.AddComponent<UnityEngine.AI.NavMeshAgent>().speed = 3;
        monster.AddComponent<Monster>();

        // After 4 seconds the monster has moved from the centre but stays inside the 5-unit
        // radius.
        Run(4);
        Assert.InRange(Vector3.Distance(monster.transform.position, spawner.transform.position), 0.1f, 5);

        // The target is placed 3 units ahead for one frame, then moved 20 further along that
        // direction. The monster must follow beyond 10 units from its spawner and stay within 20
        // of the target, then return under 5 and still be there a second later.
        target.position = monster.transform.position + monster.transform.forward * 3;
        Frame();
        target.position += monster.transform.forward * 20;
        float FromSpawner() => Vector3.Distance(monster.transform.position, spawner.transform.position);
        World.RunUntil(() => FromSpawner() > 10, 10);
        Assert.True(Vector3.Distance(monster.transform.position, target.position) < 20);
        World.RunUntil(() => FromSpawner() < 5, 10);
        Run(1);
        Assert.True(FromSpawner() < 5);
    }
}
