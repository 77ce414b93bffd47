/*
 * Displays a salary cap total, the amount used, and a progress bar whose fill tweens toward the
 * fraction passed to Refresh. Refresh may flash the bar white and then tweens it back to the color
 * captured in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class SalaryCapTrayUI : MonoBehaviour 
{
	public Image ProgressBarImage;
	public TextMeshProUGUI SalaryCapText;
	public TextMeshProUGUI SalaryCapValue;
	public TextMeshProUGUI RemainingSalaryValue;
	public TextMeshProUGUI RemainingSalaryText;

	public ParticleSystem UpdateSparkles;

	private string _id;
	private Color _originalProgressBarColor;
	private float _remainingSalary;

	public void Awake()
	{
		UpdateSparkles.gameObject.SetActive(false);
		UpdateSparkles.enableEmission = false;
		_originalProgressBarColor = ProgressBarImage.color;
	}

	public void SetId(string id)
	{
		_id = id;
	}

	public void Refresh(float remainingSalary, float totalSalary)
	{
		SalaryCapValue.text = "$" + totalSalary.ToString() + " m";
		// Despite the name, _remainingSalary and the shown value are the total minus the first
		// argument: Refresh(30, 100) shows "$70 m" and GetRemainingSalary returns 70, while the
		// bar fills to 0.3.
		_remainingSalary = totalSalary - remainingSalary;
		RemainingSalaryValue.text = "$" + (totalSalary - remainingSalary).ToString() + " m";

		//value between 0 and 1.
		var newProgress = remainingSalary / totalSalary;

		//reset the bar color if the object is active and the score makes sense.
		if (gameObject.activeSelf && newProgress > 0 && newProgress < 1)
		{
			// Only when the object is active and the fill is strictly between 0 and 1; the color
			// tween below then fades from white back to the original color over 0.6 s.
			ProgressBarImage.color = Color.white;
		}

		//tween the progress bar fill level.
		DOTween.To(() => ProgressBarImage.fillAmount, x => ProgressBarImage.fillAmount = x, newProgress, 0.5f).SetEase(Ease.OutExpo).SetId("AdjustSalaryCapProgress");

		//tween the progress bar color.
		DOTween.To(() => ProgressBarImage.color, x => ProgressBarImage.color = x, _originalProgressBarColor, 0.6f).SetEase(Ease.InExpo).SetId("AdjustSalaryBarColor" + _id);
	}

	public float GetRemainingSalary()
	{
		return _remainingSalary;
	}
}
