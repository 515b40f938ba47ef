/// <summary>
/// Supplies work items on request.
/// </summary>
internal interface IWorkItemSource
{
	IWorkItem GetWorkItem();
}
