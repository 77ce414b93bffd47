using UnityEngine;


/// <summary>
/// Hands its own GameObject to ObjMgr for destruction Delay seconds after Start.
/// </summary>
public class DestroyAfterDelay : MonoBehaviour
{
	public float Delay = 1f;


	protected void Start()
	{
		ObjMgr.Instance.Destroy(gameObject, this.Delay);
	}
}
