/// <summary>
/// Contract for an object that can be started.
/// </summary>
internal interface IStartable
{
	void Start();
}
