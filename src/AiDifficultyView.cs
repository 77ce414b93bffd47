/*
 * Popup for picking an AI difficulty. Its result is 1, 2 or 3 for the chosen level, or -1 when the
 * player backs out. Configure stretches the view over its parent, wires the buttons, preselects
 * level 1, shows a hint and parks the view 900 units to the right. OnDisplay then slides it back
 * into place.
 */
using DG.Tweening;
using Pathfinding.Serialization.JsonFx;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using TC.Stateful2;
using Logger = OBDALIA.Utils.Logger;
using UnityEngine;
using UnityEngine.UI;

public class AiDifficultyView : BaseView<bool, int>
{
    public Button           EasyToggle;
    public GameObject       EasyOverlay;
    public Button           MediumToggle;
    public GameObject       MediumOverlay;
    public Button           HardToggle;
    public GameObject       HardOverlay;
    public Button           PlayButton;
    public Button           BackButton;
    public TMPro.TextMeshProUGUI  HintText;

    private Vector3 _originalPos;

    protected override bool DoesAndroidBackButtonForceClose()
    {
        return true;
    }

    public override void Configure(bool data)
    {
        base.Configure(data);

        var rectTransform = transform as RectTransform;
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.offsetMax = Vector2.zero;
        rectTransform.localScale = Vector3.one;

        PlayButton.onClick.AddListener(OnPlay);
        BackButton.onClick.AddListener(OnBack);
        EasyToggle.onClick.AddListener(OnEasyClicked);
        MediumToggle.onClick.AddListener(OnMediumClicked); 
        HardToggle.onClick.AddListener(OnHardClicked);
        
        // Level 1 is the default, so Play without touching a toggle returns 1.
        SetToggles(1);
        
        HintText.text = Hints.GetHint(null);

        _originalPos = this.transform.localPosition;
        // For example, an original position of (0, 0, 0) gives an off-screen start of (900, 0, 0).
        var offScreenPos = _originalPos + new Vector3(900, 0, 0);

        this.transform.localPosition = offScreenPos;
        _clickBlockerAlphaOverride = 0.70f;
    }

    protected void OnEasyClicked()
    {
        SetToggles(1);
    }

    protected void OnMediumClicked()
    {
        SetToggles(2);   
    }
    
    protected void OnHardClicked()
    {
        SetToggles(3);
    }
    
    /// <summary>
    /// Shows only the overlay that matches the level and stores the level as the result. Play
    /// returns this stored value.
    /// </summary>
    protected void SetToggles(int difficulty)
    {
        EasyOverlay.SetActive(difficulty == 1);
        MediumOverlay.SetActive(difficulty == 2);
        HardOverlay.SetActive(difficulty == 3);
        
        _result = difficulty;
    }
    
    public void OnPlay()
    {
        Close();
    }
    
    public void OnBack()
    {
        // -1 tells the caller that no difficulty was chosen.
        _result = -1;

        Close(); 
    }

    public override void OnDisplay(bool firstAppearance)
    {
        // Tweens from the off-screen position set in Configure back to the saved position over 0.4
        // seconds.
        DOTween.To(() => transform.localPosition, x => transform.localPosition = x, _originalPos, 0.4f).SetEase(Ease.OutExpo);
    }

    public override void WillDestroy()
    {
    }
}
