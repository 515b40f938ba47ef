/// <summary>
/// A unit of work that can be polled for completion, read for its result and reset.
/// </summary>
internal interface IWorkItem
{
	bool IsCompleted();

	object GetResult();

	void Reset();
}
