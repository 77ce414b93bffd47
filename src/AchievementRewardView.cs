/*
 * Shows a popup for an earned achievement. Configure fills the texts from the achievement, shrinks
 * the panel to zero scale and makes the instruction text fully transparent. AnimateIn then grows
 * the panel and fades the instructions in once the grow finishes. AnimateOut plays a click sound
 * and slides the panel off to the left. Because Configure sets ClickAnywhereToClose, any click
 * closes the popup.
 */
using DG.Tweening;
using OBDALIA.ObjectRegistry;
using OBDALIA.Social;
using UnityEngine;
using UnityEngine.UI;

public class AchievementRewardView : BaseView<Achievement, bool>
{
    public RectTransform Panel;
    public Image CoinIcon;

    public TMPro.TextMeshProUGUI Value;
    public TMPro.TextMeshProUGUI Title;
    public TMPro.TextMeshProUGUI Message;
    public TMPro.TextMeshProUGUI Description;
    public TMPro.TextMeshProUGUI Instructions;
    
    public override void Configure(Achievement data)
    {
        base.Configure(data);

        ClickAnywhereToClose = true;
        
        Panel.localScale = Vector3.zero;

        // Shows the common-currency award of the first milestone only, so the goal needs at least
        // one milestone or this index throws.
        Value.text = _data.Goal.Milestones[0].Awards.Currencies.Common.ToString();
        Title.text = "ACHIEVEMENT REWARD";
        Message.text = _data.Name;
        Description.text = _data.RewardMessage;
        
        Instructions.color = new Color(Instructions.color.r, Instructions.color.g, Instructions.color.b, 0);
    }

    public override System.Collections.IEnumerator AnimateIn()
    {
        Sequence animateInSequence = DOTween.Sequence();

        var color = Instructions.color;
        color.a = 1;

        animateInSequence.Insert(0, Panel.DOScale(Vector3.one, .5f).SetEase(Ease.OutBack));
        // Starts at 0.5 seconds, when the 0.5-second scale tween ends, so the instructions fade in
        // only after the panel is full size.
        animateInSequence.Insert(.5f, DOTween.To(() => Instructions.color, x => Instructions.color = x, color, .5f));
        
        yield return animateInSequence.WaitForCompletion();
    }

    public override System.Collections.IEnumerator AnimateOut()
    {
        Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BUTTONCLICK);
        
        // Moves the panel to local x -700 over half a second, then waits a further quarter second
        // before the out-animation counts as done.
        yield return Panel.DOLocalMoveX(-700, .5f, false).SetEase(Ease.InCirc).WaitForCompletion();
        yield return new WaitForSeconds(.25f);
    }

    public override void OnDisplay(bool firstAppearance)
    {
    }

    public override void WillDestroy()
    {
    }
}
