/*
 * Icon toast: base.Configure fills the title, message and _data first, and then the icon texture
 * is set from that input.
 */
using UnityEngine;
using UnityEngine.UI;

public class IconToastView : BaseToastView<IconToastView.Input, bool>
{
    public RawImage Icon;

    public override void Configure(Input data)
    {
        base.Configure(data);

        Icon.texture = _data.Icon;
    }

    public class Input : BasicToastView.Input
    {
        public Texture Icon;
    }
}
