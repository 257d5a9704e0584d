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
    static InputAction.CallbackContext Performed(Vector2 v = default) => new InputAction.CallbackContext(null, InputActionPhase.Performed, v);
    static EventRecord Sound(string path) => RuntimeManager.Instances.Last(r => r.path == "event:/" + path);
    static Transform UI(string path) => UIManager._instance.transform.Find(path);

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
        Assert.Equal(0.5f, Slider("SliderVolumeMaster").value);

        Slider("SliderVolumeMaster").value = 0.8f;
        Slider("SliderVolumeMusic").value = 0.25f;
        Slider("SliderVolumeSoundEffect").value = 0;
        Assert.Equal(0.8f * 0.25f, SoundManager.Instance.GetVolumeForMusic());
        Assert.Equal(0, SoundManager.Instance.GetVolumeForSoundEffect());
        Image effectsIcon = settings.Find("SliderVolumeSoundEffect/Icon").GetComponent<Image>();
        Assert.Equal("SoundOff", effectsIcon.sprite.name);
        Slider("SliderVolumeSoundEffect").value = 0.5f;
        Assert.Equal("SoundOn", effectsIcon.sprite.name);
        Assert.Equal(0.4f, SoundManager.Instance.GetVolumeForSoundEffect(), 5);

        // No player yet: the sensitivity waits in the loading manager, and the player takes it in the world.
        Slider("SliderMouse").value = 0.3f;
        Assert.Equal(0.3f, LoadingManager.Instance.sensiMouse);

        Toggle fullscreen = canvas.transform.Find("SettingsMenu/GraphicsSettings/ToggleFullscreen").GetComponent<Toggle>();
        fullscreen.isOn = false;
        Assert.Equal("CheckOff", fullscreen.transform.Find("Icon").GetComponent<Image>().sprite.name);
        Assert.Equal((1, 0.4f), (Sound("UI/CheckBox").starts, Sound("UI/CheckBox").volume), new ToleranceComparer());
        canvas.transform.Find("SettingsMenu/SettingsBackButton").GetComponent<Button>().Click();
        Assert.Equal((1, 0.4f), (Sound("UI/Button").starts, Sound("UI/Button").volume), new ToleranceComparer());
        Assert.True(canvas.transform.Find("MainMenu").gameObject.activeSelf);

        // While the world loads, effects are silent.
        canvas.GetComponent<MenuManagement>().PlayGame();
        World.RunUntil(() => SoundManager.Instance.transitionLoading, 5);
        Assert.Equal(0, SoundManager.Instance.GetVolumeForSoundEffect());
        player = World.Play();
        Assert.Equal(0.4f, SoundManager.Instance.GetVolumeForSoundEffect(), 5);
        PlayerController controller = player.GetComponent<PlayerController>();
        Assert.Equal(0.3f, controller.sensi);

        // The player's own sounds, from its animation events.
        Host.Send(player.GetComponentInChildren<AnimEvenPlayer>(), "PlayStepSound");
        Host.Send(player.GetComponentInChildren<AnimEvenPlayer>(), "PlayAttackSound");
        Assert.Equal((1, 0.4f), (Sound("Step").starts, Sound("Step").volume), new ToleranceComparer());
        Assert.Equal(player.transform.position, Sound("Step").position);
        Assert.Equal(1, Sound("Attack").starts);

        // The pause menu's slider: the player takes the sensitivity at once.
        UIManager._instance.GetComponent<PauseManager>().SwitchMenu((int)PauseManager.Menu.SETTINGS);
        Frame();
        UI("SettingsMenu/Settings/SliderMouse").GetComponent<Slider>().value = 0.9f;
        Assert.Equal(0.9f, controller.sensi);
        UI("SettingsMenu/SettingsBackButton").GetComponent<Button>().Click();
        Assert.Equal(PauseManager.Menu.PAUSE, UIManager._instance.GetComponent<PauseManager>().currentMenuState);
        Assert.Equal(0.4f, Sound("UI/Button").volume, 5);
    }

    class ToleranceComparer : System.Collections.Generic.IEqualityComparer<(int, float)>
    {
        public bool Equals((int, float) a, (int, float) b) => a.Item1 == b.Item1 && Mathf.Abs(a.Item2 - b.Item2) < 1e-4f;
        public int GetHashCode((int, float) v) => v.Item1;
    }
}
