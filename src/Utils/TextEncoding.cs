/*
 * Implements IEncoding through Encoding.UTF8; GetBytes adds no byte order mark.
 */
using System.Text;

public class TextEncoding : IEncoding
{
    public byte[] GetUTF8Bytes(string text)
    {
        return Encoding.UTF8.GetBytes(text);
    }
}
