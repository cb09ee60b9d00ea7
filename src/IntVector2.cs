namespace LevelGenerator
{
    /// <summary>
    /// A cell or block position on the level's grid. Two values are equal when x and z are.
    /// </summary>
    [System.Serializable]
    public struct IntVector2
    {
        public int x, z;

        public IntVector2(int x, int z)
        {
            this.x = x;
            this.z = z;
        }

        public static IntVector2 operator +(IntVector2 a, IntVector2 b)
        {
            return new IntVector2(a.x + b.x, a.z + b.z);
        }
    }
}
