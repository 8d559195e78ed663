/// <summary>
/// A row of a database table. GetBaseURI&lt;T&gt; creates one to read its table, so implementers
/// keep a parameterless constructor.
/// </summary>
public interface IDBDataType
{
    /// <summary>
    /// The table or view the row belongs to.
    /// </summary>
    string TableName();
}
