using TC.AppConfig;
using UnityEngine;

namespace OBDALIA.AppConfig
{
    /// <summary>
    /// A settings singleton whose subclasses react to being enabled.
    /// </summary>
    public class EditableScriptableSingleton<T> : ScriptableSingleton<T> where T : ScriptableObject
    {
        public virtual void OnEnable()
        {
        }
    }
}
