/*
 * Two access levels, read only or read and write; READ_ONLY is the zero default.
 */
namespace LORREDOR.UI.Interface
{
	public enum AccessMode
	{
		READ_ONLY,
		READ_AND_WRITE
	}
}
