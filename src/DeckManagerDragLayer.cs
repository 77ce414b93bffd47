/*
 * Publishes the DeckManagerDragLayer whose Init ran last through the static Instance field.
 */
using UnityEngine;

public class DeckManagerDragLayer : MonoBehaviour
{
  public static DeckManagerDragLayer Instance;

  public void Init()
  {
    Instance = this;
  }
}
