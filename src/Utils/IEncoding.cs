/// <summary>
/// Contract for turning a string into its UTF-8 bytes.
/// </summary>
public interface IEncoding
{
    byte[] GetUTF8Bytes(string text);
}
