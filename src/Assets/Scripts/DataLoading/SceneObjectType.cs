/// <summary>
/// Scene's object type.
/// </summary>
public enum SceneObjectType
{
  /// <summary>
  /// catalogItem is zero, so default(SceneObjectType) is catalogItem.
  /// </summary>
  catalogItem,
  modeledStore,
  shelf,
  bay,
  bayBackPanel,
  bayHeader,
  bayFooter,
  bayLeftSide,
  bayRightSide,
  verticalSeparator,
  hook
}
