/*
 * Setting TintColor tints every particle system under this object, inactive ones included, except
 * those listed in Blacklist.
 */
using System;
using System.Linq;
using UnityEngine;

public class ParticleTinter : MonoBehaviour {
    public ParticleSystem[] Blacklist;
    private Color _tintColor;

    public Color TintColor {
        get {
            return this._tintColor;
        }
        set {
            this._tintColor = value;
            var childParSystems = this.gameObject.GetComponentsInChildren<ParticleSystem>(true);
            foreach(var childPartSystem in childParSystems) {
                if(Blacklist.Contains(childPartSystem)) {
                    continue;
                }
                // This multiplies instead of replacing, so tints compound: setting grey 0.5 twice
                // turns a channel of 1 into 0.25.
                childPartSystem.startColor *= this._tintColor;
            }
        }
    }
}
