using FMODUnity;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Build;

/// <summary>
/// Settings and sound, skills, day and night, minimap: the settings panels' icons and sounds, the menu and
/// day/night ambiences, the day/night modules, the stats panel, the minimap and a villager for it.
/// </summary>
public static partial class World
{
    #region Inspector calls
    // What the inspector's event lists call: a method without the event's argument, on the component
    // (bound to it, so that a cloned prefab calls its own clone).
    static void ChangeSpriteOn(this SliderSprite sprite, float _value) => sprite.ChangeSprite();
    static void ChangeSpriteOn(this ButtonSprite sprite, bool _value) => sprite.ChangeSprite();
    static void PlaySoundOn(this SoundCheckBox sound, bool _value) => sound.PlaySound();
    static void SetSensibilityMouseOn(this SettingManager setting, float _value) => setting.SetSensibilityMouse();
    static void BackToPause(this PauseManager pause) => pause.SwitchMenu((int)PauseManager.Menu.PAUSE);
    #endregion

    static partial void SettingsMainMenu(GameObject canvas)
    {
        Transform settingsMenu = canvas.transform.Find("SettingsMenu");
        SettingsPanel(settingsMenu).onClick.AddListener(() => canvas.GetComponent<MenuManagement>().SwitchMenu((int)MenuManagement.Menu.MAIN));
        settingsMenu.Find("Settings").GetComponent<SettingManager>().Set("Loadingmanager", GameObject.FindGameObjectWithTag("LoadingManager"));

        // The menu's ambience fades out once a world load starts.
        GameObject ambiance = Obj("MenuAmbiance");
        Ambiance(ambiance, "Ambiance/Menu", EmitterGameEvent.ObjectStart);
        ambiance.Add<SoundTransitionMenu>();
    }

    static partial void SettingsPlayerUI(GameObject ui, GameObject playerUI)
    {
        Button back = SettingsPanel(ui.transform.Find("SettingsMenu"));
        back.onClick.AddListener(ui.GetComponent<PauseManager>().BackToPause);

        // The stats tab shows with the backpack (the inventory controller shows and hides its children); its
        // panel lists the skills once the tab first shows.
        GameObject stats = Ui("Stats", ui.transform.Find("UI_Inventory/Controller"));
        GameObject statPanel = Ui("StatPanel", stats.transform);
        GameObject list = Ui("ListOfSkills", statPanel.transform);
        GameObject entry = Prefab("SkillEntry", ui: true);
        entry.Add<Image>();
        Ui("Name", entry.transform).Add<TextMeshProUGUI>();
        Ui("Level", entry.transform).Add<TextMeshProUGUI>();
        GameObject bar = Ui("ProgressBar", entry.transform);
        bar.Add<Image>();
        Ui("Fill", bar.transform).Add<Image>().fillAmount = 0;
        stats.Add<StatInitUI>().Set("listOfSkills", list).Set("skillPrefab", entry).Set("statPanel", statPanel);

        Minimap(playerUI.transform);
    }

    /// <summary>
    /// The settings panel's icons and sounds: a muted icon per volume slider, the mouse slider handing its value
    /// on, a toggle with its icon and sound, and a back button with its sound (returned for its other call).
    /// </summary>
    static Button SettingsPanel(Transform settingsMenu)
    {
        Transform panel = settingsMenu.Find("Settings");
        Sprite on = new Sprite { name = "SoundOn" }, off = new Sprite { name = "SoundOff" };
        foreach (string name in new[] { "SliderVolumeMaster", "SliderVolumeMusic", "SliderVolumeSoundEffect" })
        {
            Transform slider = panel.Find(name);
            SliderSprite sprite = slider.gameObject.Add<SliderSprite>();
            GameObject icon = Ui("Icon", slider);
            icon.Add<Image>();
            sprite.Set("sound_On", on).Set("sound_Off", off).Set("icon", icon);
            slider.GetComponent<Slider>().onValueChanged.AddListener(sprite.ChangeSpriteOn);
        }
        panel.Find("SliderMouse").GetComponent<Slider>().onValueChanged.AddListener(panel.GetComponent<SettingManager>().SetSensibilityMouseOn);

        GameObject toggle = Ui("ToggleFullscreen", settingsMenu.Find("GraphicsSettings"));
        Toggle box = toggle.Add<Toggle>();
        GameObject check = Ui("Icon", toggle.transform);
        check.Add<Image>();
        ButtonSprite buttonSprite = toggle.Add<ButtonSprite>().Set("button_On", new Sprite { name = "CheckOn" }).Set("button_Off", new Sprite { name = "CheckOff" }).Set("icon", check);
        SoundCheckBox checkSound = toggle.Add<SoundCheckBox>().Set("CheckBoxEventString", Sound("UI/CheckBox"));
        box.onValueChanged.AddListener(buttonSprite.ChangeSpriteOn);
        box.onValueChanged.AddListener(checkSound.PlaySoundOn);

        GameObject backObj = Ui("SettingsBackButton", settingsMenu);
        backObj.Add<Image>();
        Button back = backObj.Add<Button>();
        back.onClick.AddListener(backObj.Add<SoundButton>().Set("ButtonEventString", Sound("UI/Button")).PlaySound);
        return back;
    }

    /// <summary>An ambience: its emitter plays on the given event, and SoundAmbiance keeps it at the music volume.</summary>
    static SoundAmbiance Ambiance(GameObject go, string sound, EmitterGameEvent play)
    {
        StudioEventEmitter emitter = go.Add<StudioEventEmitter>();
        emitter.EventReference = Sound(sound);
        emitter.PlayEvent = play;
        emitter.StopEvent = EmitterGameEvent.ObjectDisable;
        return go.Add<SoundAmbiance>();
    }

    static partial void SettingsWorld()
    {
        // The day/night modules sit on the cycle, which hands them its light each frame.
        GameObject cycle = GameObject.Find("Day Night Cycle");
        GameObject moon = Obj("Moon", cycle.transform);
        Light moonLight = moon.Add<Light>();
        Gradient moonColor = new Gradient();
        moonColor.SetKeys(new[] { new GradientColorKey(new Color(1f, 0.9f, 0.7f), 0), new GradientColorKey(new Color(0.6f, 0.7f, 1f), 1) }, new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
        cycle.Add<MoonModule>().Set("moon", moonLight).Set("moonColor", moonColor).Set("baseIntensity", 0.5f);
        Gradient sky = new Gradient(), horizon = new Gradient();
        sky.SetKeys(new[] { new GradientColorKey(new Color(0.05f, 0.05f, 0.2f), 0), new GradientColorKey(new Color(0.4f, 0.7f, 1f), 1) }, new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
        horizon.SetKeys(new[] { new GradientColorKey(new Color(0.1f, 0.1f, 0.1f), 0), new GradientColorKey(new Color(0.9f, 0.8f, 0.6f), 1) }, new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
        cycle.Add<SkyboxModule>().Set("skyColor", sky).Set("horizonColor", horizon);
        RenderSettings.skybox = new Material { name = "Skybox" };

        // Day and night ambiences, cross-faded by the cycle's time.
        GameObject ambiance = Obj("Ambiance");
        GameObject day = Obj("AmbianceDay", ambiance.transform), night = Obj("AmbianceNight", ambiance.transform);
        Ambiance(day, "Ambiance/Day", EmitterGameEvent.ObjectEnable);
        Ambiance(night, "Ambiance/Night", EmitterGameEvent.ObjectEnable);
        ambiance.Add<SoundCycleDayNight>().Set("Day", day).Set("Night", night).Set("Cycle", cycle.GetComponent<DayNightCycle>());

        GameObject villager = Obj("Villager", GameObject.Find("Terrain_Village").transform);
        villager.transform.position = new Vector3(60, 0, 10);
        villager.Add<NetworkIdentity>();
        villager.Add<CapsuleCollider>();
        villager.Add<NPC>().npcName = "Villager";
    }

    /// <summary>
    /// The minimap: the map image (its sprite's texture gives the pixel size), the icons on it, the local
    /// player's icon at its centre, and the arrows towards other players out of range.
    /// </summary>
    static void Minimap(Transform playerUI)
    {
        GameObject minimap = Ui("Minimap", playerUI);
        GameObject mapObj = Ui("Map", minimap.transform);
        Image map = mapObj.Add<Image>();
        map.sprite = new Sprite { name = "MapSprite", texture = new Texture2D(1024, 1024) };
        GameObject icons = Ui("Icons", mapObj.transform);

        GameObject Icon(string name)
        {
            GameObject icon = Prefab(name, ui: true);
            icon.Add<Image>().sprite = new Sprite { name = name };
            return icon;
        }
        var iconPrefabs = new System.Collections.Generic.List<GameObject> { Icon("PlayerIcon"), Icon("NpcIcon"), Icon("DogIcon"), Icon("RabbitIcon"), Icon("MonkeyIcon"), Icon("TigerIcon") };

        var pointers = new GameObject[3];
        for (int i = 0; i < pointers.Length; i++)
        {
            pointers[i] = Ui("Arrow" + i, minimap.transform);
            pointers[i].Add<MinimapArrow>();
            Ui("Image", pointers[i].transform).Add<Image>().enabled = false;
        }
        minimap.Add<Minimap>().Set("map", map).Set("mapSize", new Vector2(200, 200)).Set("minimapIcon", iconPrefabs)
            .Set("icons", icons).Set("pointers", pointers);
    }
}
