/*
 * Grid layout, count-tab and drag settings that a card page applies to its grid and slots.
 */
using UnityEngine;

public class BaseCardPageConfig
{
    public DeckManagerPages PageManager;

    public Vector2 CellSpacing;
    public bool ShowCountTabs;

    public int ColumnCount = 2;
    public Vector2 CellSize = new Vector2(0.0f, 0.0f);
    
    public bool IsDraggingEnabled = true;
}
