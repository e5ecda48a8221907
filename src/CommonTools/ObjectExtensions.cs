namespace IXVEVO.CommonTools.CSI
{
    /// <summary>
    /// Null tests on any object.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// True when the object is not null.
        /// </summary>
        public static bool IsNotNull(this object o)
        {
            return o != null;
        }

        /// <summary>
        /// True when the object is null.
        /// </summary>
        public static bool IsNull(this object o)
        {
            return o == null;
        }
    }
}
