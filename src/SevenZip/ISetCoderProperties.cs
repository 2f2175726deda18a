namespace SevenZip
{
    /// <summary>
    /// The two arrays are parallel: properties[i] is the value for propIDs[i].
    /// </summary>
    public interface ISetCoderProperties
    {
        /// <summary>
        /// Sets coder properties.
        /// </summary>
        void SetCoderProperties(CoderPropID[] propIDs, object[] properties);
    }
}
