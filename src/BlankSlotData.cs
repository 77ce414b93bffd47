/*
 * Input for the blank slots' Create methods; SlotText starts empty.
 */
using System;
using UnityEngine;

public class BlankSlotData
{
	public Action<IBlankSlot> ButtonCallback;
	public string SlotText = string.Empty;
}
