// Stand-in for UnityEngine.Hash128 (Unity engine): a 128-bit hash, built up by Append, printed as 32 hex digits.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Each Append runs MD5 over the previous 16-byte state followed by the new bytes, so the
    /// hashes do not match Unity's for the same input.
    /// </summary>
    [Serializable]
    public struct Hash128 : IEquatable<Hash128>
    {
        private ulong u64_0;
        private ulong u64_1;

        public void Append(string data)
        {
            Append(Encoding.Unicode.GetBytes(data ?? string.Empty));
        }

        public void Append(int val)
        {
            Append(BitConverter.GetBytes(val));
        }

        private void Append(byte[] data)
        {
            byte[] input = new byte[16 + data.Length];
            BitConverter.GetBytes(u64_0).CopyTo(input, 0);
            BitConverter.GetBytes(u64_1).CopyTo(input, 8);
            data.CopyTo(input, 16);
            byte[] hash = MD5.HashData(input);
            u64_0 = BitConverter.ToUInt64(hash, 0);
            u64_1 = BitConverter.ToUInt64(hash, 8);
        }

        public bool Equals(Hash128 other) => u64_0 == other.u64_0 && u64_1 == other.u64_1;
        public override bool Equals(object obj) => obj is Hash128 h && Equals(h);
        public override int GetHashCode() => u64_0.GetHashCode() ^ u64_1.GetHashCode();

        public override string ToString() => u64_0.ToString("x16") + u64_1.ToString("x16");
    }
}
