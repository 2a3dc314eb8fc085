/// <summary>
/// Contract for asynchronously requesting the folder list matching a filter.
/// </summary>
public interface IFolderListRequester
{
    void Request(IFolderItemFilter filter, System.Action<System.Collections.Generic.List<IFolderItem>, System.Collections.Generic.List<string>> onFolderListReceivedCallback);
}
