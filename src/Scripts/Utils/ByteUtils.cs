/// <summary>
/// Compares two byte arrays element by element. The same reference, including two nulls, counts as
/// equal; a single null or a different length does not.
/// </summary>
public static class ByteUtils
{
    public static bool ByteArrayEquals(byte[] a, byte[] b)
    {
        if (ReferenceEquals(a, b))
        {
            return true;
        }
        if (a == null || b == null || a.Length != b.Length)
        {
            return false;
        }
        for (int i = 0; i < a.Length; i++)
        {
            if (a[i] != b[i])
            {
                return false;
            }
        }
        return true;
    }
}
