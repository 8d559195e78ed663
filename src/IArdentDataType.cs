/// <summary>
/// Data shared in a session that can name itself (each implementer has GetName).
/// </summary>
public interface IArdentDataType
{
}
