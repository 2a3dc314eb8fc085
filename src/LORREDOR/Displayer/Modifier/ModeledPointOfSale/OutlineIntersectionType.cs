/*
 * Classifies an outline intersection as none, point, edge or opening; None is zero.
 */
namespace LORREDOR.Displayer.Modifier.ModeledPointOfSale
{
	public enum OutlineIntersectionType
	{
		None,
		Point,
		Edge,
		Opening
	}
}
