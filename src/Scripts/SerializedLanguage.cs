/// <summary>
/// Plain pair of a language string and its raw byte contents.
/// </summary>
public class SerializedLanguage
{
    public string m_Language;
    public byte[] m_Contents;
}
