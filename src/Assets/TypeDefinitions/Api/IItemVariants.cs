/// <summary>
/// Anything that exposes a set of variant info lists.
/// </summary>
public interface IItemVariants
{
    IVariantInfoLists VariantInfoLists { get; }
}
