using UnityEngine;

public class Shell : MonoBehaviour, IPoolableObject
{
	public void AddToPool()
	{
		this.pool.Add(base.gameObject);
	}

	/// <summary>
	/// Stores the pool and returns this object to it 5 seconds later.
	/// </summary>
	public void SetObjectPool(ObjectPoolEx pool)
	{
		this.pool = pool;
		base.Invoke("AddToPool", 5f);
	}

	private ObjectPoolEx pool;
}
