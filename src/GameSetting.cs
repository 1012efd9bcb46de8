/*
 * Settings panel that ties the music and sound-effect toggles and sliders to PlayerPrefs and to
 * the global audio player. Start attaches the listeners before it restores saved values, so a
 * restored value that differs from a control's current one runs its handler. A mute toggle
 * disables its slider and drives it to 0. That assignment fires the slider handler, which saves
 * and applies the volume. Unmuting resets the slider to full volume 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameSetting : MonoBehaviour {

    public Toggle musicCloseToggle;
    public Slider musicVolumeSlider;
    public Toggle sfxCloseToggle;
    public Slider sfxVolumeSlider;
    public Button ExitBtn;

	// Use this for initialization
	void Start () {
        musicCloseToggle.onValueChanged.AddListener(musicCloseToggleChange);
        musicVolumeSlider.onValueChanged.AddListener(musicVolumeSliderChange);
        sfxCloseToggle.onValueChanged.AddListener(sfxCloseToggleChange);
        sfxVolumeSlider.onValueChanged.AddListener(sfxVolumeSliderChange);

        musicCloseToggle.isOn = PlayerPrefs.GetInt("musicCloseToggleValue", 0) > 0;
        // Missing keys fall back to unmuted and full volume 1.
        musicVolumeSlider.value = PlayerPrefs.GetFloat("musicVolumeSliderValue", 1);
        musicVolumeSlider.interactable = !musicCloseToggle.isOn;
        sfxCloseToggle.isOn = PlayerPrefs.GetInt("sfxCloseToggleValue", 0) > 0;
        sfxVolumeSlider.value = PlayerPrefs.GetFloat("sfxVolumeSliderValue", 1);
        sfxVolumeSlider.interactable = !sfxCloseToggle.isOn;

        // The panel is only hidden, so its listeners stay attached when it is shown again.
        ExitBtn.onClick.AddListener(()=> {
            gameObject.SetActive(false);
            GlobalAudioPlayer.PlaySFX("btn_click");
        });
    }

    void musicCloseToggleChange(bool value)
    {
        PlayerPrefs.SetInt("musicCloseToggleValue", value ? 1 : 0);
        musicVolumeSlider.interactable = !value;
        if (value)
        {
            // Assigning the slider fires musicVolumeSliderChange, which stores 0 and applies it.
            musicVolumeSlider.value = 0;
        }
        else
        {
            // Unmuting restores full volume rather than any earlier level.
            musicVolumeSlider.value = 1;
        }
    }

    void musicVolumeSliderChange(float value)
    {
        PlayerPrefs.SetFloat("musicVolumeSliderValue", musicVolumeSlider.value);
        GlobalAudioPlayer.audioPlayer.musicVolume = value;
        // If no MusicAudio exists yet, only the stored musicVolume changes.
        if (GlobalAudioPlayer.audioPlayer.MusicAudio)
        {
            GlobalAudioPlayer.audioPlayer.MusicAudio.volume = value;
        }
    }

    void sfxCloseToggleChange(bool value)
    {
        PlayerPrefs.SetInt("sfxCloseToggleValue", value ? 1 : 0);
        sfxVolumeSlider.interactable = !value;
        if (value)
        {
            sfxVolumeSlider.value = 0;
        }
        else
        {
            sfxVolumeSlider.value = 1;
        }

    }

    void sfxVolumeSliderChange(float value)
    {
        PlayerPrefs.SetFloat("sfxVolumeSliderValue", sfxVolumeSlider.value);
        // No audio source is adjusted here, only the shared sfxVolume value.
        GlobalAudioPlayer.audioPlayer.sfxVolume = value;
    }

}
