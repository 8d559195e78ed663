/// <summary>
/// Data shared in a session that can name itself.
/// </summary>
public interface IArdentDataType
{
    string GetName();
}
