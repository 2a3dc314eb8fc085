/*
 * Four colorable surface groups: external walls, internal walls, floor and ceiling.
 */
namespace LORREDOR.Displayer.Commands.ModeledPointOfSale
{
    public enum ModeledPosColor
    {
        ExternalWalls,
        InternalWalls,
        Floor,
        Ceiling
    }
}
