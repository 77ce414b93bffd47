using CoreExtensions;
using TC;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PackTraySlot : MonoBehaviour
{
    public TextMeshPro QuantityLabel;
    int _quantity;
    public string SeriesId;

    public Transform PackStandInAnchor;
    GameObject _standInPack;

    bool _decrementPending;

    public int Quantity
    {
        get { return _quantity; }
        set
        {
            // The assignment inside the condition runs only when the old quantity is 0, so Reset
            // fires only on a rise from zero (for example 0 to 3), reactivating the pack with the
            // new count.
            if ((_quantity == 0) && (_quantity = value) > 0)
            {
                Reset();
            }
            _quantity = value;
            UpdatePackUI();
        }
    }

    public DraggablePack Pack { get; private set; }

    public void Configure(DraggablePack pack, int quantity, string seriesId)
    {
        Pack = pack;

        if (null == _standInPack)
        {
            _standInPack = Instantiate(Pack.gameObject);
            // The copy keeps the visuals but loses its DraggablePack, so it cannot start drags or
            // raise callbacks of its own.
            Destroy(_standInPack.GetComponent<DraggablePack>());
        }

        _standInPack.transform.SetParent(PackStandInAnchor, false);
        _standInPack.SetLayerRecursively(PackStandInAnchor.gameObject.layer);

        Quantity = quantity;
        SeriesId = seriesId;

        // Removing the handler before adding it keeps repeated Configure calls from subscribing it
        // twice.
        Pack.OnDragBeginCallback -= OnDragBegin;
        Pack.OnDragBeginCallback += OnDragBegin;

        Pack.OnDragCanceledCallback -= OnDragCanceled;
        Pack.OnDragCanceledCallback += OnDragCanceled;

        UpdatePackUI();
    }

    public void Reset()
    {
        Pack.ResetPosition();
        Pack.gameObject.SetActive(Quantity > 0);
        _decrementPending = false;
        UpdatePackUI();
    }

    public void PackOpened()
    {
        --Quantity;
        _decrementPending = false;
        Reset();
    }

    void OnDragBegin()
    {
        _decrementPending = true;
        UpdatePackUI();
        Messenger.Broadcast("PackOpening_OnPackDragStart");
    }

    void OnDragCanceled()
    {
        _decrementPending = false;
        UpdatePackUI();
        Messenger.Broadcast("PackOpening_OnPackDragCancel");
    }

    private void UpdatePackUI()
    {
        int visibleQuantity = Quantity - (_decrementPending ? 1 : 0);
        QuantityLabel.text = visibleQuantity.ToString();
        QuantityLabel.gameObject.SetActive(visibleQuantity > 0);

        if (null != _standInPack)
        {
            _standInPack.SetActive((visibleQuantity > 0) && _decrementPending);
        }
    }
}
