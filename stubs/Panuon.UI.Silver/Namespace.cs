// Stand-in for the Panuon.UI.Silver WPF control library: the scanning UI only imports its
// namespace and uses none of its controls, so this holds the namespace and nothing else.
namespace Panuon.UI.Silver
{
    internal static class Namespace
    {
    }
}
