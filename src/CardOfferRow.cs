/*
 * Renders one market offer as a list row. Bind picks a sign and colour from the offer type, writes
 * the amount and a shortened creation date, and keeps the offer for later lookup, while selection
 * is read live from the Toggle on the same GameObject.
 */
using OBDALIA.Renrevel.Market;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardOfferRow : MonoBehaviour
{
    public TextMeshProUGUI AmountText;
    public TextMeshProUGUI DateText;

    public Color GreenColour;
    public Color RedColour;

    public CardOfferRow() { }

    public MarketOffer Offer { get; protected set; }

    public bool IsSelected
    {
        get
        {
            return _toggle.isOn;
        }
    }

    protected Toggle _toggle
    {
        get
        {
            return GetComponent<Toggle>();
        }
    }

    #region DataView Lifecycle

    public void Bind(MarketOffer offer)
    {
        string textPrefix;
        Color textColour;

        // BID shows as a red minus and ASK as a green plus; any other type gets no sign and black
        // text.
        switch (offer.OfferType)
        {
            case MarketOfferType.BID:
                textPrefix = "-";
                textColour = RedColour;
                break;

            case MarketOfferType.ASK:
                textPrefix = "+";
                textColour = GreenColour;
                break;

            default:
                textPrefix = string.Empty;
                textColour = Color.black;
                break;
        }

        AmountText.text = textPrefix + offer.Amount;
        AmountText.color = textColour;

        var date = offer.CreatedAt.ToShortDateString();
        // Shorten the year to two digits
        var yearIndex = date.IndexOf(offer.CreatedAt.Year.ToString("D4"));
        // Only the first match of the four-digit year loses its leading two characters; a short
        // date without a four-digit year is left as is.
        if (yearIndex >= 0) date = date.Remove(yearIndex, 2);
        DateText.text = date;
        Offer = offer;
    }

    #endregion 
}
