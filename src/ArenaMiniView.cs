/*
 * Base class for the arena screens. Each screen takes the arena service and returns a ViewType
 * that tells ArenaMainController which screen to open next. Configure saves the white bar's colour
 * so subclasses can restore it when animating out. It also makes both titles transparent so they
 * can fade in.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public abstract class ArenaMiniView : MiniView<IArenaService, ArenaMiniView.ViewType>
{
    public enum ViewType
    {
        NULL,
        PURCHASE,
        DRAFT,
        STATUS,
        DECK
    }
    
    public Image TopBarImage;
    public Button BackButton;
    
    public TMPro.TextMeshProUGUI Title;
    public TMPro.TextMeshProUGUI SubTitle;
    public Image WhiteBar;
    protected Color _whiteBarOriginalColor;

    /// <summary>
    /// Removes the back-button listeners that subclasses add in Configure. Subclass overrides call
    /// this first.
    /// </summary>
    protected override void Reset()
    {
        BackButton.onClick.RemoveAllListeners();
    }
    
    public override void Configure(IArenaService data)
    {
        base.Configure(data);
        
        _whiteBarOriginalColor = WhiteBar.color;
        
        Title.color = new Color(Title.color.r, Title.color.g, Title.color.b, 0.0f);
        SubTitle.color = new Color(SubTitle.color.r, SubTitle.color.g, SubTitle.color.b, 0.0f);
    }
}
