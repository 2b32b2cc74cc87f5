// Stand-in for UnityEngine.Gizmos: editor drawing aids; a player build draws none.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static void DrawIcon(Vector3 center, string name, bool allowScaling)
        {
        }
    }
}
