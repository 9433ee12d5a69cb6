namespace DarkSouls3.DataTypes {
    /// <summary>
    /// Three floats, such as a position, a rotation in degrees or a scale.
    /// </summary>
    public struct Vector3 {
        public float x;
        public float y;
        public float z;
    }
}
