// An object an ObjectPoolEx hands out; it is told its pool so it can go back to it.
public interface IPoolableObject
{
	/// <summary>
	/// The pool this object is given back to when it is done.
	/// </summary>
	void SetObjectPool(ObjectPoolEx pool);
}
