/*
 * Base for card views. Bind stores the card data, writes name, cost and description into optional
 * text labels, loads the set icon sprite, and asks the subclass to load its image unless that is
 * skipped. It then recolours every tintable. Tints are chosen per binding type from the card's
 * rarity or a play type and applied either to UI graphics or to mesh vertex colours. The Tintable
 * classes are serialized arrays configured on the view, each tagged with the binding type that
 * selects its colour.
 */
using UnityEngine.UI;
using System;
using System.Linq;
using OBDALIA.NBAEngine.Models;
using UnityEngine;

public abstract class CardView<TCardData> : MonoBehaviour, ICardView<TCardData>
    where TCardData : ICardData
{
    //Native fields

    #region Serialized Fields

    [SerializeField]
    public GameObject GameObjectContents;

    [SerializeField]
    public TMPro.TextMeshProUGUI Name;

    [SerializeField]
    public TMPro.TextMeshProUGUI Cost;

    [SerializeField]
    public TMPro.TextMeshProUGUI Description;

    [SerializeField]
    public Renderer CardImage;

    [SerializeField]
    public Image CardSprite;

    [SerializeField]
    public Image SetIcon;

    [SerializeField]
    public VertexTintable[] VertexTintables;

    [SerializeField]
    public GraphicTintable[] GraphicTintables;

    #endregion

    #region Bound Data

    /// <summary>
    /// May be null after Bind; the labels then keep their old text and every tint falls back to
    /// white.
    /// </summary>
    public TCardData CardData { get; protected set; }

    [HideInInspector]
    public EventHandler Events; 

    #endregion

    //Virtual/Abstract fields

    public abstract string MediaPath { get; }
    protected abstract ImageSize ImageSize { get; }

    //Public Properties
    public CardViewType ViewType { get; set; }

    //Virtual/Abstract methods
    protected abstract void LoadImage();
    
    //Public Methods

    public virtual void Bind(TCardData cardData, bool skipImage)
    {
        CardData = cardData;

        if (cardData != null)
        {
            SetValue(Name, cardData.Name);
            SetValue(Cost, cardData.Cost.ToString());
            SetValue(Description, cardData.Description);
            // No fallback path is given, so a missing icon leaves the current sprite in place.
            SetValue(SetIcon, string.Format("Textures/Cards/SetIcons/{0}", CardData.SetId), null);
        }

        if (!skipImage)
        {
            LoadImage();
        }

        ApplyTints();
    }
    
    /// <summary>
    /// Reapplies the current data without reloading the image, whereas Rebind with new data also
    /// reloads it.
    /// </summary>
    public void Rebind()
    {
        Bind(CardData, true);
    }

    public void Rebind(TCardData cardData)
    {
        Bind(cardData, false);
    }

    public void Show()
    {
        GameObjectContents.SetActive(true);
    }

    public void Hide()
    {
        GameObjectContents.SetActive(false);
    }

    public Material GetImageMaterial()
    {
        return CardImage.material;
    }

    //Protected methods

    protected void ApplyTints()
    {
        foreach (TintBindingType bindingType in (TintBindingType[])Enum.GetValues(typeof(TintBindingType)))
        {
            // Each enum value is visited once, and only tintables tagged with that value receive
            // its colour.
            var type = bindingType;
            var tint = GetTintColor(type);
            foreach (var vertexTintable in this.VertexTintables.Where(x => x.BindingType == type))
            {
                vertexTintable.Apply(tint);
            }
            foreach (var graphicTintable in this.GraphicTintables.Where(x => x.BindingType == type))
            {
                graphicTintable.Apply(tint);
            }
        }
    }

    protected virtual Color GetTintColor(TintBindingType bindingType)
    {
        // White is returned for null data and for any binding type not handled below.
        Color color = Color.white;
        if (CardData == null)
        {
            return color;
        }

        if (bindingType == TintBindingType.Default)
        {
            color = NBAUtil.GetRarityColor(CardData.Rarity);
        }
        else if (bindingType == TintBindingType.RarityWhiteGold)
        {
            // Rarity 5 and above tints yellow; lower rarities stay white.
            color = CardData.Rarity >= 5 ? new Color(1, 1, 0.06666667f, 1) : Color.white;
        }
        else if (bindingType == TintBindingType.Offense)
        {
            color = NBAUtil.GetPlayTypeColor(PlayType.Offense);
        }
        else if (bindingType == TintBindingType.Defense)
        {
            color = NBAUtil.GetPlayTypeColor(PlayType.Defense);
        }

        return color;
    }

    protected void SetValue(Text label, string value)
    {
        if (label != null)
        {
            label.text = value;
        }
    }

    protected void SetValue(TMPro.TextMeshProUGUI label, string value)
    {
        if (label != null)
        {
            label.text = value;
        }
    }

    /// <summary>
    /// Loads a texture into the material's main texture; a failed load retries once with the
    /// fallback, and that retry gets a null fallback so the recursion stops there.
    /// </summary>
    protected void SetValue(Material mat, string path, string fallbackPath = null)
    {
        if (mat == null)
        {
            return;
        }

        Texture img = Resources.Load<Texture>(path);
        if (img != null)
        {
            // The previous main texture is replaced but not destroyed, since Resources
            // assets may be reused elsewhere.
            mat.mainTexture = img;
        }
        else if (fallbackPath != null)
        {
            SetValue(mat, fallbackPath, null);
        }
    }

    /// <summary>
    /// Same single-fallback rule as the material overload; when both loads fail the image keeps its
    /// current sprite.
    /// </summary>
    protected void SetValue(Image img, string path, string fallbackPath = null)
    {
        if (img == null)
        {
            return;
        }

        Sprite sprite = Resources.Load<Sprite>(path);
        if (sprite != null)
        {
            img.sprite = sprite;
        }
        else if (fallbackPath != null)
        {
            SetValue(img, fallbackPath, null);
        }
    }
}

[Serializable]
public abstract class Tintable
{
    public TintBindingType BindingType;

    public abstract void Apply(Color tint);
}

[Serializable]
public class VertexTintable : Tintable
{
    public MeshFilter Tintable;
    public bool MultiplyColor;

    /// <summary>
    /// Shared mesh captured on the first Apply and used to restore the untinted colours before each
    /// later tint.
    /// </summary>
    Mesh _original;

    public override void Apply(Color tint)
    {
        // Reading MeshFilter.mesh gives a per-object copy, and on later calls the previous copy is
        // swapped back to the original and destroyed, so MultiplyColor starts from the original
        // colours each time: grey 0.5 times tint 0.5 gives 0.25 on every call, not 0.125 on the
        // second.
        if (_original == null)
        {
            _original = Tintable.sharedMesh;
        }
        else if (this.Tintable != null && this.Tintable.mesh != null)
        {
            Mesh previous = this.Tintable.sharedMesh;
            this.Tintable.mesh = _original;
            if (previous != null && previous != _original)
            {
                UnityEngine.Object.Destroy(previous);
            }
        }

        Mesh mesh = this.Tintable.mesh;
        // A mesh without vertex colours gets a fresh array of all-zero colours, so MultiplyColor
        // on it yields transparent black.
        var vertexColors = mesh.colors.Length > 0 ? mesh.colors : new Color[mesh.vertexCount];
        if (MultiplyColor)
        {
            for (int i = 0; i < vertexColors.Length; ++i)
            {
                vertexColors[i] = vertexColors[i] * tint;
            }
        }
        else
        {
            for (int i = 0; i < vertexColors.Length; ++i)
            {
                vertexColors[i] = tint;
            }
        }
        mesh.colors = vertexColors;

        this.Tintable.mesh = mesh;
    }
}

[Serializable]
public class GraphicTintable : Tintable
{
    public Graphic Tintable;

    /// <summary>
    /// Replaces the graphic's colour outright; this class has no multiply option.
    /// </summary>
    public override void Apply(Color tint)
    {
        this.Tintable.color = tint;
    }
}
