/// <summary>
/// Image identified by an id, with its LodefURL and HidefURL addresses.
/// </summary>
public interface IImageLocation
{
	string Id { get; }

	string LodefURL { get; }

	string HidefURL { get; }
}
