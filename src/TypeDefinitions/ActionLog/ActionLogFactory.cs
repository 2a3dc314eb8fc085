/*
 * Zenject placeholder factory that builds an IActionLog from one string argument.
 */
using Zenject;

public class ActionLogFactory : PlaceholderFactory<string, IActionLog>
{
}
