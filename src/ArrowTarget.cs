using UnityEngine;

/// <summary>
/// Where a tutorial arrow points: an object, the side it points from and an offset.
/// </summary>
public class ArrowTarget
{
    public enum Direction { UP, DOWN, LEFT, RIGHT }

    public ArrowTarget(GameObject target, Direction dir, Vector2 offset)
    {
        Target = target;
        Dir = dir;
        Offset = offset;
    }

    public GameObject Target { get; private set; }
    public Direction Dir { get; private set; }
    public Vector2 Offset { get; private set; }
}
