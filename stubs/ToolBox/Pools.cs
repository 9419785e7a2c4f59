// Stand-in for the ToolBox.Pools namespace: the game imports it but calls nothing in it, so it only holds this marker.
namespace ToolBox.Pools
{
    internal static class PoolsNamespace
    {
    }
}
