/*
 * Zenject placeholder factory that builds an ITechLog from an ILog argument.
 */
using Zenject;

public class TechLogFactory : PlaceholderFactory<ILog, ITechLog>
{
}
