// A stand-in for the Windows Runtime: buffers, hex and UTF-8 conversion and hashing, on .NET's own.
using System;
using System.Security.Cryptography;
using System.Text;
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    sealed class Buffer : IBuffer
    {
        internal readonly byte[] bytes;

        internal Buffer(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public uint Length => (uint)this.bytes.Length;
    }
}

namespace Windows.Security.Cryptography
{
    public enum BinaryStringEncoding
    {
        Utf8
    }

    public static class CryptographicBuffer
    {
        public static IBuffer ConvertStringToBinary(string value, BinaryStringEncoding encoding)
        {
            return new Windows.Storage.Streams.Buffer(Encoding.UTF8.GetBytes(value));
        }

        public static string EncodeToHexString(IBuffer buffer)
        {
            return Convert.ToHexStringLower(((Windows.Storage.Streams.Buffer)buffer).bytes);
        }
    }
}

namespace Windows.Security.Cryptography.Core
{
    public static class HashAlgorithmNames
    {
        public static string Md5 => "MD5";
    }

    public sealed class HashAlgorithmProvider
    {
        public uint HashLength => MD5.HashSizeInBytes;

        public static HashAlgorithmProvider OpenAlgorithm(string algorithm)
        {
            // Any name but MD5 throws here, unlike the Windows Runtime, which also opens SHA1 and
            // the SHA-2 algorithms.
            if (algorithm != HashAlgorithmNames.Md5)
                throw new ArgumentException("Only MD5 is stood in for: " + algorithm);
            return new HashAlgorithmProvider();
        }

        public IBuffer HashData(IBuffer data)
        {
            return new Windows.Storage.Streams.Buffer(MD5.HashData(((Windows.Storage.Streams.Buffer)data).bytes));
        }
    }
}
