/// <summary>
/// Folder elements with parent id and colour, plus a folder filter by catalog or
/// personal-guidelines request type.
/// </summary>
public enum FolderItemRequestType
{
    CATALOG,
    PERSONAL_GUIDELINES
}

public interface IFolderItem : IElement
{
	string ParentId { get; }
	string Color { get; }
}

public interface IFolderItemFilter : IElementFilter
{
    FolderItemRequestType? FoldersRequestType { get; }

    string GuidelineId { get; }

    string Composite3dId { get; }
}
