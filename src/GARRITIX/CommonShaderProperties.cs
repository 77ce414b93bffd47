/*
 * Serializable names for common texture shader properties, plus an Other entry.
 */
using System;

namespace GARRITIX
{
    [Serializable]
    public enum CommonShaderProperties
    {
        _MainTex,
        _BumpMap,
        _Cube,
        _DecalTex,
        _Detail,
        _ParallaxMap,
        Other
    }
}
