// Stand-in for UnityToolbag's [Reorderable] inspector attribute: a marker.
namespace UnityToolbag
{
    public class ReorderableAttribute : UnityEngine.PropertyAttribute
    {
    }
}
