/*
 * Exercises settings and in-game feedback: volume and mouse sliders, skill experience and its
 * pop-ups, special abilities by skin, the day and night cycle with its ambiences and creature
 * values, and the minimap. Sounds are checked through recorded FMOD event instances found by path,
 * reading their start count and volume after each action. UI elements are reached by path under
 * the UI manager or the menu canvas. Extra players are joined after a skin is set on the player
 * prefab, and one test stops the host to start a new world in another data folder.
 */
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class SettingsTests : GameTest
{
    /// <summary>
    /// A Performed context carrying a vector; the default zero stops movement.
    /// </summary>
    static InputAction.CallbackContext Performed(Vector2 v = default) => new InputAction.CallbackContext(null, InputActionPhase.Performed, v);
    /// <summary>
    /// Takes the latest instance for the path, so each check reads the newest play of that sound.
    /// </summary>
    static EventRecord Sound(string path) => RuntimeManager.Instances.Last(r => r.path == "event:/" + path);
    static Transform UI(string path) => UIManager._instance.transform.Find(path);
    static T UI<T>(string path) => UI(path).GetComponent<T>();
    /// <summary>
    /// Volume is compared to five decimal places.
    /// </summary>
    static void Played(string path, int starts, float volume) { Assert.Equal(starts, Sound(path).starts); Assert.Equal(volume, Sound(path).volume, 5); }

    [Fact]
    public void J4_settings_sliders_set_volumes_and_sensitivity_and_sounds_play_at_the_effects_volume()
    {
        World.Register();
        World.Boot();
        GameObject canvas = GameObject.Find("MainMenuCanvas");
        canvas.GetComponent<MenuManagement>().SwitchMenu((int)MenuManagement.Menu.SETTINGS);
        Frame();
        Transform settings = canvas.transform.Find("SettingsMenu/Settings");
        Slider Slider(string name) => settings.Find(name).GetComponent<Slider>();

        Slider("SliderVolumeMaster").value = 0.8f;
        Slider("SliderVolumeMusic").value = 0.25f;
        Slider("SliderVolumeSoundEffect").value = 0;
        // Music volume is master times music: 0.8 × 0.25 = 0.2.
        Assert.Equal(0.8f * 0.25f, SoundManager.Instance.GetVolumeForMusic());
        Image effectsIcon = settings.Find("SliderVolumeSoundEffect/Icon").GetComponent<Image>();
        Assert.Equal("SoundOff", effectsIcon.sprite.name);
        Slider("SliderVolumeSoundEffect").value = 0.5f;
        Assert.Equal("SoundOn", effectsIcon.sprite.name);
        // Effects volume is master times effects: 0.8 × 0.5 = 0.4.
        Assert.Equal(0.4f, SoundManager.Instance.GetVolumeForSoundEffect(), 5);

        // No player yet: the sensitivity waits in the loading manager, and the player takes it in the world.
        Slider("SliderMouse").value = 0.3f;
        Assert.Equal(0.3f, LoadingManager.Instance.sensiMouse);

        Toggle fullscreen = canvas.transform.Find("SettingsMenu/GraphicsSettings/ToggleFullscreen").GetComponent<Toggle>();
        fullscreen.isOn = false;
        Assert.Equal("CheckOff", fullscreen.transform.Find("Icon").GetComponent<Image>().sprite.name);
        // The checkbox sound plays once at the effects volume, 0.4.
        Played("UI/CheckBox", 1, 0.4f);
        canvas.transform.Find("SettingsMenu/SettingsBackButton").GetComponent<Button>().Click();
        Played("UI/Button", 1, 0.4f);

        // While the world loads, effects are silent.
        canvas.GetComponent<MenuManagement>().PlayGame();
        World.RunUntil(() => SoundManager.Instance.transitionLoading, 5);
        // While the world loads, effects report zero volume.
        Assert.Equal(0, SoundManager.Instance.GetVolumeForSoundEffect());
        player = World.Play();
        // Back at 0.4 once the player is in the world.
        Assert.Equal(0.4f, SoundManager.Instance.GetVolumeForSoundEffect(), 5);
        PlayerController controller = player.GetComponent<PlayerController>();
        Assert.Equal(0.3f, controller.sensi);

        // The player's own sounds, from its animation events.
        Host.Send(player.GetComponentInChildren<AnimEvenPlayer>(), "PlayStepSound");
        Played("Step", 1, 0.4f);

        // The pause menu's slider: the player takes the sensitivity at once.
        UIManager._instance.GetComponent<PauseManager>().SwitchMenu((int)PauseManager.Menu.SETTINGS);
        Frame();
        UI<Slider>("SettingsMenu/Settings/SliderMouse").value = 0.9f;
        Assert.Equal(0.9f, controller.sensi);
        UI<Button>("SettingsMenu/SettingsBackButton").Click();
        // A start count of 1 again: this press has its own new instance, and Sound reads the last
        // one.
        Played("UI/Button", 1, 0.4f);
    }

    [Fact]
    public void J8_actions_raise_skills_with_popups_stats_and_special_abilities()
    {
        StartWorld();
        PlayerHability hability = player.GetComponent<PlayerHability>();
        PlayerController controller = player.GetComponent<PlayerController>();
        // Index 0 is Run; as the stats list below shows, 1 is Jump, 4 Block and 5 Punch.
        SkillsPlayer run = hability.GetSkills(0);

        // Running gives 5 experience a second; the first level needs 20, the next 24.
        Keyboard.current.Press(Key.LeftShift);
        controller.InputMove(Performed(new Vector2(0, 1)));
        // At 5 experience a second the first 20 take about 4 s.
        World.RunUntil(() => run.GetLevel() == 1, 6);
        Keyboard.current.Release(Key.LeftShift);
        controller.InputMove(Performed());
        // Experience restarts at 0 after the level, with 24 needed next.
        Assert.Equal((0, 24), (run.GetExpLevel(), run.GetMaxExpLevel()));
        Frame();
        Transform popUp = UI("PlayerUI/SkillPanel/RunPopUp");
        Assert.Equal("Lvl 1", popUp.Find("Level").GetComponent<TMP_Text>().text);
        Run(1.9f);
        Assert.True(popUp != null);
        Run(0.2f);
        // The pop-up is still there at 1.9 s and gone at 2.1 s.
        Assert.True(popUp == null);

        Run(0.5f);
        controller.InputJump(Performed());
        Run(1);
        // One jump gives 5 experience.
        Assert.Equal(5, hability.GetSkills(1).GetExpLevel());

        // A punch on the training dummy, and a wolf's bite while blocking.
        player.transform.SetPositionAndRotation(World.TrainingGround + new Vector3(0, 0, 1.6f), Quaternion.identity);
        Frame();
        controller.InputAttack(Performed());
        // The hand is pushed 0.6 forward so the punch reaches the dummy, then moved back.
        controller.handInPlayerRig.transform.localPosition += Vector3.forward * 0.6f;
        Frame();
        Assert.Equal(5, hability.GetSkills(5).GetExpLevel());
        controller.handInPlayerRig.transform.localPosition -= Vector3.forward * 0.6f;
        player.transform.position = World.WolfSpawnerPosition + new Vector3(0, -0.2f, -22);
        World.RunUntil(() => Object.FindObjectOfType<Wolf>() != null, 2);
        Wolf wolf = Object.FindObjectOfType<Wolf>();
        Frame();
        // The wolf is put 2 units behind the player, facing it, and given the player as target
        // directly.
        wolf.transform.position = player.transform.position + new Vector3(0, 0.2f, -2);
        wolf.transform.rotation = Quaternion.identity;
        wolf.Set("targetNetId", player.GetComponent<NetworkIdentity>().netId);
        controller.InputBlock(Performed());
        Host.Send(wolf.GetComponentInChildren<AnimEventsIA>(), "AIAttack");
        // Blocking the bite gives 5 Block experience.
        Assert.Equal(5, hability.GetSkills(4).GetExpLevel());
        Assert.Equal(188, hability.GetLife());

        // Special abilities by skin: this one's Track lights outlines, a Stealth player is not targeted.
        GameObject wood = Object.Instantiate(World.Item("Wood").prefab, new Vector3(0, 1.6f, 0), Quaternion.identity);
        NetworkServer.Spawn(wood);
        // The outline is the last shared material of the first renderer found.
        Material Outline(Component c) => c.GetComponentInChildren<Renderer>().sharedMaterials.Last();
        controller.InputSpecialSkill(Performed());
        Frame();
        // The host's skin ability lights outlines on both the wolf and the wood.
        Assert.Equal(1, Outline(wolf).GetInt("_SkillActive"));
        Assert.Equal(1, Outline(wood.transform).GetInt("_SkillActive"));
        World.PlayerPrefab.GetComponent<ChoosePlayer>().choosePlayerSkin = ChooseSkinPlayer.RABBIT;
        GameObject rabbit = World.Join(1, "Rabbit");
        player.transform.position = Vector3.zero;
        rabbit.GetComponent<PlayerController>().InputSpecialSkill(Performed());
        // Clears the wolf's target so it must choose again; Set returns the object, so calls
        // chain.
        wolf.Set("targetNetId", 0u).Set("isTargeting", false);
        rabbit.transform.position = wolf.transform.position + new Vector3(0, -0.2f, 2);
        Frame();
        Assert.True((bool)wolf.Get("playerInRange"));
        // The rabbit is in range, yet with stealth active the wolf takes no target.
        Assert.Equal(0u, (uint)wolf.Get("targetNetId"));

        // The stats tab opens with the backpack: every skill with its level and progress, the special one without a bar.
        controller.Inventory(new InputAction.CallbackContext(null, InputActionPhase.Started, default));
        Frame();
        Transform skills = UI("UI_Inventory/Controller/Stats/StatPanel/ListOfSkills");
        Assert.Equal(new[] { "Run", "Jump", "Mine", "Chop", "Block", "Punch", "Fight", "Track" }, skills.Cast<Transform>().Select(t => t.Find("Name").GetComponent<TMP_Text>().text));
        Assert.Equal("1", skills.Find("RunSkill/Level").GetComponent<TMP_Text>().text);
        // 5 of the 20 Block experience: 0.25.
        Assert.Equal(0.25f, skills.Find("BlockSkill/ProgressBar/Fill").GetComponent<Image>().fillAmount);
        Assert.False(skills.Find("TrackSkill/ProgressBar").gameObject.activeSelf);
        Run(0.5f);
        controller.InputJump(Performed());
        Run(0.3f);
        // Two jumps give 10 of 20: 0.5.
        Assert.Equal(0.5f, skills.Find("JumpSkill/ProgressBar/Fill").GetComponent<Image>().fillAmount);

        // The ability runs 30 s, its icon dimmed with the seconds left, then cools down 10 s.
        Image icon = UI<Image>("PlayerUI/SpecialAbility/Icon");
        TMP_Text seconds = UI<TMP_Text>("PlayerUI/SpecialAbility/Cooldown");
        // "25s" means about 5 s of the 30 s have passed; the icon is at alpha 0.4.
        World.RunUntil(() => seconds.text == "25s", 6, 0.1f);
        Assert.Equal(0.4f, icon.color.a);
        World.RunUntil(() => !hability.isSpecialSkillActive(), 26, 0.1f);
        // Once the ability ends the text is empty but the icon stays dimmed for the cooldown.
        Assert.Equal(("", 0.4f), (seconds.text, icon.color.a));
        Assert.Equal(0, Outline(wood.transform).GetInt("_SkillActive"));
        controller.InputSpecialSkill(Performed());
        // Pressing during the cooldown does not start the ability again.
        Assert.False(hability.isSpecialSkillActive());
        Host.Run(9.8f, 0.1f);
        Assert.Equal(0.4f, icon.color.a);
        Run(0.3f);
        // Still dimmed at 9.8 s, full alpha after 10.1 s.
        Assert.Equal(1, icon.color.a);

        // AttackSpeed doubles the attack animation's speed.
        World.PlayerPrefab.GetComponent<ChoosePlayer>().choosePlayerSkin = ChooseSkinPlayer.FELINE;
        GameObject feline = World.Join(2, "Feline");
        feline.GetComponent<PlayerController>().InputSpecialSkill(Performed());
        var slice = ScriptableObject.CreateInstance<SliceEnd>();
        foreach (GameObject p in new[] { player, feline })
        {
            Animator animator = p.GetComponentsInChildren<Animator>().Last();
            // The state behaviour is called directly on each player's last animator.
            slice.OnStateEnter(animator, default, 1);
            // Only the feline, with its ability active, gets speed 2; exit sets both back to 1.
            Assert.Equal(p == feline ? 2 : 1, animator.speed);
            slice.OnStateExit(animator, default, 1);
            Assert.Equal(1, animator.speed);
        }

        // Harvest, on a world whose player has that skin: picked-up resources get the bonus.
        NetworkManager.singleton.StopHost();
        // A new data folder, so the world that follows starts with no save.
        Application.persistentDataPath = System.IO.Path.Combine(dataFolder, "harvest");
        World.Register();
        World.PlayerPrefab.GetComponent<ChoosePlayer>().choosePlayerSkin = ChooseSkinPlayer.MONKEY;
        World.Boot();
        player = World.Play();
        NetworkServer.Spawn(Object.Instantiate(World.Item("Wood").prefab, new Vector3(0, 1.6f, 0), Quaternion.identity));
        Frame();
        player.GetComponent<PlayerController>().InputSpecialSkill(Performed());
        player.GetComponent<PlayerController>().InputInteraction(Performed());
        Frame();
        // The monkey's ability makes the one picked-up wood object give 6, seen in both pop-up and
        // inventory.
        Assert.Equal("x6", UI<TMP_Text>("PlayerUI/LootPanel/WoodPopUp/Quantity").text);
        Assert.True(player.GetComponent<PlayerInventory>().isInventoryContainsItemWithAmount(World.Item("Wood"), 6));
    }

    [Fact]
    public void J31_the_cycle_drives_moon_sky_ambiences_and_demons()
    {
        World.Register();
        World.Boot();
        EventRecord menu = Sound("Ambiance/Menu");
        Assert.Equal(0.25f, menu.volume);
        GameObject.Find("MainMenuCanvas").GetComponent<MenuManagement>().PlayGame();
        World.RunUntil(() => SoundManager.Instance.transitionLoading, 5);
        Frame();
        Frame();
        // The menu ambience fades while loading, reaching 0.21 after two frames and dropping
        // further once in the world.
        Assert.Equal(0.21f, menu.volume, 3);
        player = World.Play();
        Assert.True(menu.volume < 0.21f);

        DayNightCycle cycle = Object.FindObjectOfType<DayNightCycle>();
        float before = cycle.timeOfDay;
        Host.Run(6, 0.1f);
        // 6 s move timeOfDay by 6 / 600 = 0.01, so a full cycle takes 600 s.
        Assert.Equal(before + 6f / 600, cycle.timeOfDay, 3);

        Light moon = GameObject.Find("Moon").GetComponent<Light>();
        cycle.timeOfDay = 0.25f;
        Frame();
        Assert.Equal(0.05f, moon.intensity, 2);
        Assert.Equal(new Color(1f, 0.9f, 0.7f), moon.color);
        Assert.Equal(new Color(0.4f, 0.7f, 1f), RenderSettings.skybox.GetColor("_SkyTint"));

        // Dusk: the day ambience fades out, then the night one fades in to the music volume.
        GameObject day = GameObject.Find("AmbianceDay");
        EventRecord daySound = Sound("Ambiance/Day"), nightSound = Sound("Ambiance/Night");
        Assert.Equal(0.25f, daySound.volume);
        Assert.False(nightSound.playing);
        // Just past 0.5 starts dusk.
        cycle.timeOfDay = 0.501f;
        Run(0.1f);
        // After 0.1 s the day ambience is partway faded, between 0.1 and 0.2.
        Assert.InRange(daySound.volume, 0.1f, 0.2f);
        World.RunUntil(() => !day.activeSelf, 1);
        Assert.False(daySound.playing);
        Assert.True(nightSound.playing);
        World.RunUntil(() => !SoundManager.Instance.inTransition, 1);
        // The night ambience fades in to 0.25, the same volume the day one had.
        Assert.Equal(0.25f, nightSound.volume);
        Assert.Equal(0.55f, moon.intensity, 2);
        Assert.Equal(new Color(0.05f, 0.05f, 0.2f), RenderSettings.skybox.GetColor("_SkyTint"));

        // Demons take their night detection values, and their day ones back at dawn.
        player.transform.position = World.DemonSpawnerPosition + new Vector3(0, -0.2f, -22);
        World.RunUntil(() => Object.FindObjectOfType<CreatureX>() != null, 2);
        CreatureX demon = Object.FindObjectOfType<CreatureX>();
        Frame();
        // Demons spawned at night take 12 and 0.5.
        Assert.Equal((12f, 0.5f), ((float)demon.Get("detectionRadius"), (float)demon.Get("alertTimer")));
        cycle.timeOfDay = 0.99f;
        // From 0.99 the time wraps past 1 to below 0.5, bringing dawn.
        World.RunUntil(() => cycle.timeOfDay < 0.5f, 10, 0.1f);
        Frame();
        // At dawn they go back to 6 and 1.
        Assert.Equal((6f, 1f), ((float)demon.Get("detectionRadius"), (float)demon.Get("alertTimer")));
        World.RunUntil(() => day.activeSelf && !SoundManager.Instance.inTransition, 1);
        Assert.False(nightSound.playing);
    }

    [Fact]
    public void J32_minimap_shows_the_player_npcs_and_other_players_and_zooms()
    {
        StartWorld();
        Minimap minimap = Object.FindObjectOfType<Minimap>();
        Transform map = minimap.map.transform, icons = map.Find("Icons");
        GameObject icon = (GameObject)minimap.Get("playerIcon");
        // The host's default skin gives a dog icon.
        Assert.StartsWith("DogIcon", icon.name);

        // The map moves under the player's icon: world (x, z) is ((x - 50), (z + 50)) * 1024 / 200 on the map.
        player.transform.position = new Vector3(10, 0, 20);
        player.transform.rotation = Quaternion.Euler(0, 90, 0);
        Frame();
        // Trace: (10 - 50, 20 + 50) = (-40, 70); the map moves the opposite way, to (40, -70),
        // times 1024 / 200 = 5.12.
        Assert.Equal(new Vector2(40, -70) * 5.12f, map.GetComponent<RectTransform>().anchoredPosition);
        // A yaw of 90 shows as 270 about z on the map.
        Assert.Equal(270, icon.transform.localRotation.eulerAngles.z, 2);

        NPC[] npcs = GameObject.Find("Terrain_Village").GetComponentsInChildren<NPC>();
        // One icon per NPC in the village.
        Assert.Equal(npcs.Length, icons.Cast<Transform>().Count(t => t.name.StartsWith("NpcIcon")));
        // Found by place: (10, 60) × 5.12 matches world x = 60, z = 10 under the same rule.
        Transform villagerIcon = icons.Cast<Transform>().First(t => t.name.StartsWith("NpcIcon") && (Vector2)t.localPosition == new Vector2(10, 60) * 5.12f);

        // A second player: its icon follows it, and an arrow points to it while it is out of range.
        GameObject other = World.Join(1, "Other");
        Run(0.1f);
        // The host's own icon is not under Icons, so the guest's is the only dog icon there.
        Transform otherIcon = icons.Cast<Transform>().Single(t => t.name.StartsWith("DogIcon"));
        MinimapArrow arrow = minimap.GetComponentsInChildren<MinimapArrow>().Single(a => a.Target != null);
        Assert.Same(otherIcon.gameObject, arrow.Target);
        // 2 m to the right is in range, so the arrow is hidden.
        other.transform.position = new Vector3(12, 0, 20);
        Frame();
        Assert.False(arrow.GetComponentInChildren<Image>().enabled);
        other.transform.position = new Vector3(40, 0, 20);
        Frame();
        // (40 - 50, 20 + 50) = (-10, 70), times 5.12; 30 m away it is out of range and the arrow
        // shows.
        Assert.Equal(new Vector2(-10, 70) * 5.12f, (Vector2)otherIcon.localPosition);
        Assert.True(arrow.GetComponentInChildren<Image>().enabled);
        Assert.Equal(270, arrow.transform.localRotation.eulerAngles.z, 2);
        NetworkServer.connections[1].Disconnect();
        Run(0.1f);
        Assert.Null(arrow.Target);
        // Disconnecting removes the icon and clears the arrow's target.
        Assert.True(otherIcon == null);

        // A guest whose skin comes only after another guest joined gets one icon and one arrow.
        World.PlayerPrefab.GetComponent<ChoosePlayer>().enabled = false;
        ChoosePlayer choosing = World.Join(2, "Choosing").GetComponent<ChoosePlayer>();
        World.PlayerPrefab.GetComponent<ChoosePlayer>().enabled = true;
        GameObject dog = World.Join(3, "Dog");
        choosing.enabled = true;
        choosing.Call("CmdSetSkinPlayer", ChooseSkinPlayer.RABBIT); // as its client sends it from Start
        Run(0.1f);
        Assert.Single(icons.Cast<Transform>(), t => t.name.StartsWith("RabbitIcon"));
        // Two targeted arrows: one for the rabbit, one for the dog.
        Assert.Equal(2, minimap.GetComponentsInChildren<MinimapArrow>().Count(a => a.Target != null));
        GameObject dogIcon = icons.Cast<Transform>().Single(t => t.name.StartsWith("DogIcon")).gameObject;
        MinimapArrow dogArrow = minimap.GetComponentsInChildren<MinimapArrow>().Single(a => a.Target == dogIcon);

        // Zoom one step at a time between 1 and 4; icons keep their size and NPC icons scale their place.
        PlayerController controller = player.GetComponent<PlayerController>();
        for (int i = 0; i < 4; i++) controller.InputZoomInMap(Performed());
        Assert.Equal(4, map.localScale.x);
        // Icons are counter-scaled to world scale 1 at zoom 4.
        Assert.Equal(1, icons.lossyScale.x, 4);
        // NPC icon places scale with the zoom: ×4.
        Assert.Equal(new Vector2(10, 60) * 5.12f * 4, (Vector2)villagerIcon.localPosition);
        controller.InputZoomOutMap(Performed());
        Assert.Equal(3, map.localScale.x);
        for (int i = 0; i < 4; i++) controller.InputZoomOutMap(Performed());
        // Four zoom-outs from 3 stop at 1.
        Assert.Equal(1, map.localScale.x);

        // At zoom 2 the map shows half as far: a guest 10 m to the right is out of range, one 2 m away is in range.
        controller.InputZoomInMap(Performed());
        dog.transform.position = new Vector3(20, 0, 20);
        Frame();
        Assert.True(dogArrow.GetComponentInChildren<Image>().enabled);
        Assert.Equal(270, dogArrow.transform.localRotation.eulerAngles.z, 2);
        dog.transform.position = new Vector3(12, 0, 20);
        Frame();
        Assert.False(dogArrow.GetComponentInChildren<Image>().enabled);
    }

    [Fact]
    public void Skill_levels_need_more_each_time_and_raise_effects_at_5_10_and_50_only_and_pop_ups_queue()
    {
        StartWorld();
        PlayerHability hability = player.GetComponent<PlayerHability>();
        SkillsPlayer run = hability.GetSkills(0), block = hability.GetSkills(4);
        // Each pass fills the current requirement, moving one level at a time.
        void LevelTo(SkillsPlayer s, int level) { while (s.GetLevel() < level) s.SetExp(s.GetMaxExpLevel()); }
        LevelTo(run, 4);
        // At level 4 running costs 15 stamina and the next level needs 38.
        Assert.Equal((15, 38), (hability.GetStaminaConsume(Skills.Run), run.GetMaxExpLevel()));
        LevelTo(run, 5);
        Assert.Equal(14, hability.GetStaminaConsume(Skills.Run));
        LevelTo(run, 9);
        // The second effect stays 0 until level 10.
        Assert.Equal(0, run.GetSecondEffect().GetValueEffet());
        LevelTo(run, 10);
        LevelTo(block, 10);
        Assert.Equal((0.5f, 3f), (run.GetSecondEffect().GetValueEffet(), block.GetSecondEffect().GetValueEffet()));
        LevelTo(run, 50);
        Assert.Equal((5, 7f), (hability.GetStaminaConsume(Skills.Run), run.GetSecondEffect().GetValueEffet()));
        run.SetExp(run.GetMaxExpLevel());
        // Filling a level at 50 leaves the level at 50.
        Assert.Equal(50, run.GetLevel());

        // Three pop-ups at a time, the oldest first; a skill shown again restarts its 2 s with its new level.
        foreach (string name in new[] { "Run", "Jump", "Mine", "Chop" }) hability.skillPopUp.AddToMainList(name, 3);
        Frame();
        Transform panel = UI("PlayerUI/SkillPanel");
        Assert.Equal(new[] { "RunPopUp", "JumpPopUp", "MinePopUp" }, panel.Cast<Transform>().Select(t => t.name).OrderBy(n => n.Length));
        Run(1);
        // Run is shown again 1 s in, with level 4.
        hability.skillPopUp.AddToMainList("Run", 4);
        Run(1.1f);
        // At 2.1 s Jump and Mine have gone, Chop has come from the queue, and Run is still shown
        // with its restarted time.
        Assert.Equal(new[] { "RunPopUp", "ChopPopUp" }, panel.Cast<Transform>().Select(t => t.name));
        Assert.Equal("Lvl 4", panel.Find("RunPopUp/Level").GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void Volumes_follow_the_master_the_muted_icon_shows_at_zero_only_and_ambiences_keep_the_music_volume()
    {
        StartWorld();
        UIManager._instance.GetComponent<PauseManager>().SwitchMenu((int)PauseManager.Menu.SETTINGS);
        Frame();
        Slider master = UI<Slider>("SettingsMenu/Settings/SliderVolumeMaster");
        Image icon = master.transform.Find("Icon").GetComponent<Image>();
        master.value = 0.001f;
        // The icon shows sound on for any level above zero; effects are 0.001 × 0.5 = 0.0005.
        Assert.Equal(("SoundOn", 0.0005f), (icon.sprite.name, SoundManager.Instance.GetVolumeForSoundEffect()));
        master.value = 0;
        Frame();
        // At master 0 the ambience volume is 0 and the icon shows sound off.
        Assert.Equal(("SoundOff", 0f), (icon.sprite.name, Sound("Ambiance/Day").volume));
        master.value = 1;
        UI<Slider>("SettingsMenu/Settings/SliderVolumeMusic").value = 0.8f;
        Frame();
        // Master 1 times music 0.8: the day ambience follows at 0.8.
        Assert.Equal(0.8f, Sound("Ambiance/Day").volume);
        // Effects are 1 × 0.5.
        Assert.Equal(0.5f, SoundManager.Instance.GetVolumeForSoundEffect());
    }
}
