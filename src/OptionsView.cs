/*
 * Settings panel for music and effects volume, help and a warm-ups shortcut. Configure wires the
 * controls and moves the panel 900 units to the right. OnDisplay loads the saved volumes into the
 * sliders and slides the panel back over 0.4 seconds. Each slider change writes both the audio
 * mixer parameter and PlayerPrefs, and WillDestroy saves PlayerPrefs to disk.
 */
using UnityEngine;
using UnityEngine.UI;
using OBDALIA.ObjectRegistry;
using TC.Data;
using DG.Tweening;
using NBAActions;

public class OptionsView : BaseView<bool, bool>
{
    public Slider MusicSlider;
    public Slider EffectsSlider;
    public Button HelpButton;
    public Button DoneButton;
    public Button WarmupsButton;
    public GameObject WarmupsUI;
    private Vector3 _originalPos;

    protected override bool DoesAndroidBackButtonForceClose()
    {
        return true;
    }

    public override void Configure(bool data)
    {
        base.Configure(data);

        MusicSlider.onValueChanged.AddListener(OnMusicSlide);
        EffectsSlider.onValueChanged.AddListener(OnEffectsSlide);
        HelpButton.onClick.AddListener(OnHelp);
        DoneButton.onClick.AddListener(OnDone);
        var tutTracker = Registry.Find<ITutorialTracker>();
        // Warm-ups are offered only after the tutorial is finished and when the current scene is
        // not Game; otherwise the button gets no listener.
        if (tutTracker.HasCompletedTutorial() && SceneTransition.GetCurrent() != "Game")
        {
            WarmupsUI.SetActive(true);
            WarmupsButton.onClick.AddListener(OnWarmups);
        }
        else
        {
            WarmupsUI.SetActive(false);
        }

        _originalPos = transform.localPosition;
        var offsetPos = _originalPos + new Vector3(900, 0, 0);
        transform.localPosition = offsetPos;

        _clickBlockerAlphaOverride = 0.8f;
    }

    public override void OnDisplay(bool firstAppearance)
    {
        // A missing key reads as 0. Setting a slider value fires its onValueChanged listener when
        // the value changes, so the mixer picks up the saved level too.
        MusicSlider.value = PlayerPrefs.GetFloat("BgmVolume");
        EffectsSlider.value = PlayerPrefs.GetFloat("SfxVolume");

        DOTween.To(() => transform.localPosition, x => transform.localPosition = x, _originalPos, 0.4f).SetEase(Ease.OutExpo);
    }

    public override void WillDestroy()
    {
        // The slider handlers only call PlayerPrefs.SetFloat; this Save writes those values to
        // disk.
        PlayerPrefs.Save();
    }

    public void OnDone()
    {
        Close();
    }

    public void OnMusicSlide(float value)
    {
        var audioManager = Registry.Find<AudioManager>();
        audioManager.MasterAudio.SetFloat("BgmVolume", value);
        PlayerPrefs.SetFloat("BgmVolume", value);
    }

    public void OnEffectsSlide(float value)
    {
        var audioManager = Registry.Find<AudioManager>();
        audioManager.MasterAudio.SetFloat("SfxVolume", value);
        PlayerPrefs.SetFloat("SfxVolume", value);
    }

    public void OnEffectsSliderUp()
    {
        var audioManager = Registry.Find<AudioManager>();
        audioManager.PlaySound(AudioSourceEnum.BUTTONCLICK);
    }

    public void OnHelp()
    {
        var audioManager = Registry.Find<AudioManager>();
        audioManager.PlaySound(AudioSourceEnum.BUTTONCLICK);

        // Opens an email composer with the player's account id in the body.
        EtceteraAndroid.showEmailComposer(
            "support@breakaway-help.example",
            "NBA Breakaway Support",
            "Account: " + Account.Instance.Id,
            true
        );
    }

    public void OnReset()
    {
    }

    public void OnWarmups()
    {
        SceneTransition.LoadSceneWithText("Practice", "LOADING WARM-UPS", true, false);
    }
}
