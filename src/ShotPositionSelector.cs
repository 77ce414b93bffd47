/*
 * Declares shot position and selector components that, as shown, hold only private references to
 * rings, labels, a parent, an index and a position list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using OBDALIA.NBAEngine.Models;
using TC;
using DG.Tweening;

public class ShotPosition : MonoBehaviour
{
    Image _ring;
    Image _selected;
    TextMeshProUGUI _label;
    ShotPositionSelector _parent;
    int _index;
}

public class ShotPositionSelector : MonoBehaviour
{
    List<ShotPosition> _positions;
    CanvasGroup _cg;
}
