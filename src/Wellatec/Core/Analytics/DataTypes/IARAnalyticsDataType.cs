namespace Wellatec.Core.Analytics.DataTypes
{
    /// <summary>
    /// An analytics event row. GetBaseAnalyticsURI&lt;T&gt; creates one to read its table, so
    /// implementers keep a parameterless constructor.
    /// </summary>
    public interface IARAnalyticsDataType
    {
        /// <summary>
        /// The analytics table the event is posted to.
        /// </summary>
        string TableName();
    }
}
