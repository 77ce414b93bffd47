/*
 * Returns a copy of a Unity Color with only its alpha replaced.
 */
using UnityEngine;

namespace TC
{
    public static class Util
    {
        public static Color ColorWithAlpha(this Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }
    }
}
