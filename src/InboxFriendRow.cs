/*
 * One friend in the inbox list: shows name, presence status with an online tint and a profile
 * picture downloaded asynchronously, and passes clicks to a callback with the friend and status.
 * Height and YPosition let the parent section stack rows by editing the RectTransform.
 */
using OBDALIA.Renrevel.Account;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class InboxFriendRow : MonoBehaviour
{
    public RawImage ProfilePicture;
    public TextMeshProUGUI Name;
    public TextMeshProUGUI StatusText;
    public Image StatusIcon;
    public Color OnlineColour;

    public Button ClickButton;


    public float Height
    {
        get
        {
            return _rectTransform.sizeDelta.y;
        }
        set
        {
            Vector2 size = _rectTransform.sizeDelta;
            size.y = value;
            _rectTransform.sizeDelta = size;
        }
    }
    public float YPosition
    {
        set
        {
            Vector2 pos = _rectTransform.anchoredPosition;
            pos.y = value;
            _rectTransform.anchoredPosition = pos;
        }
    }

    /// <summary>
    /// Becomes true once a download has finished for a profile with a picture URL; while false,
    /// OnEnable starts the download again.
    /// </summary>
    protected bool _pictureObtained;
    protected RectTransform _rectTransform
    {
        get
        {
            // Looked up on every access instead of being cached.
            return GetComponent<RectTransform>();
        }
    }

    public Peer FriendData { get; protected set; }
    public PresenceStatus StatusData { get; protected set; }

    public System.Action<Peer, PresenceStatus> OnClickCallback { get; protected set; }

    private void OnEnable()
    {
        if (!_pictureObtained)
        {
            StartCoroutine(SetProfilePicture());
        }
    }

    public void Initialize(System.Action<Peer, PresenceStatus> onClickCallback)
    {
        OnClickCallback = onClickCallback;

        ClickButton.onClick.AddListener(OnClick);

        _pictureObtained = false;
    }

    public void Configure(Peer friend, PresenceStatus status)
    {
        FriendData = friend;
        StatusData = status;
        _pictureObtained = false;

        // Configure resets the flag and downloads again, so a changed picture URL is picked up.
        StartCoroutine(SetProfilePicture());

        Name.text = friend.Profile.Name;
        StatusText.text = status.ToString();
        // Any status except ONLINE shows a white icon.
        StatusIcon.color = (status == PresenceStatus.ONLINE) ? OnlineColour : Color.white;
    }

    protected IEnumerator SetProfilePicture()
    {
        if (FriendData != null && FriendData.Profile != null && !string.IsNullOrEmpty(FriendData.Profile.Picture))
        {
            WWW pictureRequest = new WWW(FriendData.Profile.Picture);
            yield return pictureRequest;

            // On error the previous texture stays, yet the row is still marked done, so no retry
            // follows.
            if (pictureRequest.error == null)
            {
                ProfilePicture.texture = pictureRequest.texture;
            }

            _pictureObtained = true;
        }
    }


    protected void OnClick()
    {
        // Passes the friend and status stored by the latest Configure.
        OnClickCallback(FriendData, StatusData);
    }
}
