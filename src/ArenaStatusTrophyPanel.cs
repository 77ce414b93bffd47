/*
 * Builds and animates a trophy model chosen by the session's win count. Configure clears the
 * container, spawns the matching prefab at zero scale and shrinks the shadow too. It must run
 * before either animation, because both read the stored trophy. AnimateIn grows trophy and shadow
 * to full size while slowing the spin from 1000 to 10. AnimateOut does the reverse in 0.2 seconds.
 */
using UnityEngine;
using System.Collections;
using OBDALIA.ObjectRegistry;
using CoreExtensions;
using TC.Data;
using System.Collections.Generic;
using DG.Tweening;

public class ArenaStatusTrophyPanel : MonoBehaviour {
  
  protected const string PREFAB_PREFIX = "Prefabs/Arena/Trophies/Trophy_";
  public Transform                         Container;
  public Transform                         Shadow;

  protected ArenaStatusTrophy              _trophy;

  public void Configure(ArenaSession arenaSession) {
    // Unity defers Destroy to the end of the frame, so the container can be iterated while its
    // children are destroyed. The old trophy is gone before the next render.
    foreach (Transform child in Container) {
      Destroy(child.gameObject);
    }
    // The win count is padded to two digits; for example, 3 wins loads
    // "Prefabs/Arena/Trophies/Trophy_03".
    var trophyPrefab = Resources.Load<GameObject>(PREFAB_PREFIX + arenaSession.WinCount.ToString("D2"));
    _trophy          = trophyPrefab.Instantiate(true).GetComponent<ArenaStatusTrophy>();
    _trophy.transform.SetParent(Container);
    _trophy.transform.localPosition          = Vector3.zero;
    _trophy.transform.localEulerAngles       = Vector3.zero;
    // Zero scale keeps the trophy and its shadow hidden until AnimateIn grows them.
    _trophy.transform.localScale             = Vector3.zero;
    Shadow.localScale                        = Vector3.zero;
  }

  public IEnumerator AnimateIn() {
    _trophy.Rotation.Speed = 1000.0F;
    var animation = DOTween.Sequence();
    animation.Insert(0.0F, _trophy.transform.DOScale(1.0F, 0.75F).SetEase(Ease.OutExpo));
    animation.Insert(0.0F, Shadow.DOScale(1.0F, 0.75F).SetEase(Ease.OutExpo));
    animation.Insert(0.0F, DOTween.To(() => _trophy.Rotation.Speed, x => _trophy.Rotation.Speed = x, 10.0F, 0.75F).SetEase(Ease.OutExpo));
    yield return animation.WaitForCompletion();
  }

  public IEnumerator AnimateOut() {
    var animation = DOTween.Sequence();
    animation.Insert(0.0F, _trophy.transform.DOScale(0.0F, 0.2F).SetEase(Ease.InExpo));
    animation.Insert(0.0F, Shadow.DOScale(0.0F, 0.2F).SetEase(Ease.InExpo));
    animation.Insert(0.0F, DOTween.To(() => _trophy.Rotation.Speed, x => _trophy.Rotation.Speed = x, 1000, 0.2F).SetEase(Ease.InExpo));
    yield return animation.WaitForCompletion();
  }

}
