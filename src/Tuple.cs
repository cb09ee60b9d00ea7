namespace LevelGenerator
{
    /// <summary>
    /// A pair with value equality, for keys such as the gate pairs in HierarchicalCell. It stands
    /// in this namespace because the files here have no using System, which would make Random
    /// ambiguous with UnityEngine.Random.
    /// </summary>
    public class Tuple<T1, T2> : System.Tuple<T1, T2>
    {
        public Tuple(T1 item1, T2 item2) : base(item1, item2)
        {
        }
    }
}
