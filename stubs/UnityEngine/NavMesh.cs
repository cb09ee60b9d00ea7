// A plain stand-in for Unity's navigation mesh, which cannot run here. It bakes no geometry: a path
// is complete between any two points while some area is allowed (areaMask not 0), and invalid
// when none is.
namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete,
        PathPartial,
        PathInvalid
    }

    public class NavMeshPath
    {
        public NavMeshPathStatus status { get; internal set; }
    }

    public static class NavMesh
    {
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.status = areaMask != 0 ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
            return areaMask != 0;
        }
    }

    public class NavMeshSurface : MonoBehaviour
    {
        public int layerMask = -1;

        /// <summary>
        /// There is no geometry to bake in the stand-in.
        /// </summary>
        public void BuildNavMesh()
        {
        }
    }
}
