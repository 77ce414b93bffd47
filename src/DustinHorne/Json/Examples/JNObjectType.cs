/*
 * Lists two object kinds: a base class and a subclass.
 */
using UnityEngine;
using DustinHorne.Json.Examples;

namespace DustinHorne.Json.Examples
{
    public enum JNObjectType
    {
        BaseClass,
        SubClass,
    }
}
