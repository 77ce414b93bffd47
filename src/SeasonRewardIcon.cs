/*
 * Displays one reward: up to three copies of the same sprite depending on quantity, optional sheen
 * overlays, and a prefixed quantity label, all set from a Parameters object in Bind.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SeasonRewardIcon : MonoBehaviour
{
    public TextMeshProUGUI QuantityText;

    public Image Icon1;
    public Image Icon2;
    public Image Icon3;

    public Image Sheen1;
    public Image Sheen2;
    public Image Sheen3;

    public void Bind(Parameters parameters)
    {
        // Quantity 1 shows one copy, 2 shows two, and 3 or more shows all three; the label still
        // prints the full amount, e.g. "x5".
        Icon1.gameObject.SetActive(parameters.Quanity > 0);
        Icon2.gameObject.SetActive(parameters.Quanity > 1);
        Icon3.gameObject.SetActive(parameters.Quanity > 2);

        Icon1.sprite = parameters.IconSprite;
        Icon2.sprite = parameters.IconSprite;
        Icon3.sprite = parameters.IconSprite;

        Sheen1.gameObject.SetActive(parameters.Sheen);
        Sheen2.gameObject.SetActive(parameters.Sheen);
        Sheen3.gameObject.SetActive(parameters.Sheen);

        Sheen1.sprite = parameters.IconSprite;
        Sheen2.sprite = parameters.IconSprite;
        Sheen3.sprite = parameters.IconSprite;

        QuantityText.text = parameters.Prefix + parameters.Quanity;
    }

    public class Parameters
    {
        public Sprite IconSprite;
        public string Prefix;
        public int Quanity;
        public bool Sheen;
    }
}
