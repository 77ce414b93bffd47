/*
 * A collapsible friends section of the inbox. Rows are created from a prefab, stacked downward
 * beneath the header at a running height, and shown or hidden together when the header is clicked.
 * _totalHeight grows by each row's height plus Spacing and sizes the section when open, while
 * _minHeight, the header's starting height, sizes it when closed. The title shows the tracked
 * online count against the total of all friend accounts from the account service.
 */
using System.Collections.Generic;
using OBDALIA.Renrevel.Account;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InboxFriendSection : MonoBehaviour
{
    protected const string FRIEND_ROW_PATH = "Prefabs/DialogUI/Misc/InboxFriendRow";

    public Image StatusIcon;
    public TextMeshProUGUI OnlineCount;
    public Button ClickButton;
    public RectTransform Header;
    public LayoutElement Layout;

    public float Spacing;

    protected bool _open;
    protected int _onlineCount;

    protected Dictionary<string, InboxFriendRow> _friendList;

    protected float _totalHeight;
    protected float _minHeight;
    protected IAccountService _accountService;

    /// <summary>
    /// Throws if no row was added for the friend's id.
    /// </summary>
    public Texture GetFriendPicture(Peer friend)
    {
        return _friendList[friend.Id].ProfilePicture.texture;
    }

    private void Awake()
    {
        _accountService = OBDALIA.ObjectRegistry.Registry.Find<IAccountService>();
        _friendList = new Dictionary<string, InboxFriendRow>();
        // The header's starting height is the collapsed size, and rows start below it.
        _minHeight = Header.sizeDelta.y;
        _totalHeight = _minHeight;
        Layout.minHeight = _minHeight;
        ClickButton.onClick.AddListener(OnClick);

        UpdateTitle();
    }

    protected void UpdateTitle()
    {
        int totalFriends = 0;
        // Counts the entries in every array of friend accounts, not only the rows shown here.
        foreach (var allFriends in _accountService.FriendAccounts.Values)
            totalFriends += allFriends.Length;

        OnlineCount.text = string.Format("FRIENDS - <#FF0000>{0}/{1} ONLINE", _onlineCount, totalFriends);
    }

    public void AddFriendRow(Peer friend, PresenceStatus status, System.Action<Peer, PresenceStatus> onClickCallback)
    {
        InboxFriendRow friendRow = CreateFriendRow(friend, status, onClickCallback);
        friendRow.transform.SetParent(transform);
        friendRow.transform.SetAsLastSibling();
        friendRow.transform.localScale = Vector3.one;
        friendRow.transform.localPosition = Vector3.zero;

        // With a 40 header, Spacing 5 and 60-high rows, row one sits at -40 and the total becomes
        // 105; row two sits at -105 and the total becomes 170.
        friendRow.YPosition = -_totalHeight;
        _totalHeight += Spacing + friendRow.Height;

        // A duplicate friend id throws, so HasFriendRow tells an add apart from an update.
        _friendList.Add(friend.Id, friendRow);

        if (status == PresenceStatus.ONLINE)
        {
            _onlineCount++;
        }
        UpdateTitle();

        // A new row follows the section's current open or closed state.
        friendRow.gameObject.SetActive(_open);
    }

    public void UpdateFriendRow(Peer friend, PresenceStatus status)
    {
        if (HasFriendRow(friend))
        {
            InboxFriendRow friendRow = _friendList[friend.Id];
            
            // Only a direct ONLINE to OFFLINE or OFFLINE to ONLINE change adjusts the count.
            if (friendRow.StatusData == PresenceStatus.ONLINE && status == PresenceStatus.OFFLINE)
            {
                _onlineCount--;
            }
            else if (friendRow.StatusData == PresenceStatus.OFFLINE && status == PresenceStatus.ONLINE)
            {
                _onlineCount++;
            }
            UpdateTitle();
            // Reconfiguring also refreshes the status text, icon colour and picture.
            friendRow.Configure(friend, status);
        }
    }

    public bool HasFriendRow(Peer friend)
    {
        return _friendList.ContainsKey(friend.Id);
    }

    protected InboxFriendRow CreateFriendRow(Peer friend, PresenceStatus friendStatus, System.Action<Peer, PresenceStatus> onFriendCallback)
    {
        // Instantiated without a parent; AddFriendRow reparents and places it.
        GameObject friendRowObject =
        ObjMgr.Instance.InstantiateFromResources(FRIEND_ROW_PATH, (Transform)null, default(Vector3));
        InboxFriendRow friendRow = friendRowObject.GetComponent<InboxFriendRow>();
        friendRow.Initialize(onFriendCallback);
        friendRow.Configure(friend, friendStatus);
        return friendRow;
    }

    protected void OnClick()
    {
        _open = !_open;

        // The icon turns to 0 degrees when open and 90 when closed.
        int r = (_open) ? 0 : 90;
        // The layout height and header height both switch between the full stacked height and the
        // collapsed header height.
        Layout.minHeight = ((_open) ? _totalHeight : _minHeight);

        Vector2 size = Header.sizeDelta;
        size.y = (_open) ? _totalHeight : _minHeight;
        Header.sizeDelta = size;

        StatusIcon.transform.eulerAngles = new Vector3(0, 0, r);

        foreach (InboxFriendRow friendRow in _friendList.Values)
        {
            friendRow.gameObject.SetActive(_open);
        }
    }
}
