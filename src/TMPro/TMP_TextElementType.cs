using UnityEngine;
using System;

namespace TMPro
{
    /// <summary>
    /// Enum which defines the type of element (either character or sprite) 
    /// </summary>
    public enum TMP_TextElementType { Character, Sprite }
}
