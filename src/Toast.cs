/*
 * Static entry points that show a toast through ToasterViewManager, one with only text and one
 * with an icon. DisplayTime sets how long each shown toast stays before it closes itself.
 */
using DG.Tweening;
using UnityEngine;

public class Toast
{
    /// <summary>
    /// Seconds read by BaseToastView.ClearToast when each toast is displayed, so a change affects
    /// toasts shown later.
    /// </summary>
    public static float DisplayTime = 3.0f;

    public static void SimpleMessage(string title, string message)
    {
        ToasterViewManager.Instance.Display<BasicToastView.Input, bool>(ToasterViewManagerViews.BASIC_TOAST_VIEW, new BasicToastView.Input {
            Title = title,
            Message = message,
        });
    }

    public static void IconMessage(Texture icon, string title, string message)
    {
        ToasterViewManager.Instance.Display<IconToastView.Input, bool>(ToasterViewManagerViews.ICON_TOAST_VIEW, new IconToastView.Input {
            Icon = icon,
            Title = title,
            Message = message,
        });
    }
}
