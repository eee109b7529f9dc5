// Stand-in for the PCLCrypto package, which NuGet does not serve here: only the members that the app
// calls, with the work handed to System.Security.Cryptography. AesEcb is AES in ECB mode without padding.
using System.Security.Cryptography;
using System.Text;

namespace PCLCrypto
{
    public enum SymmetricAlgorithm
    {
        AesEcb,
    }

    public interface ICryptographicKey
    {
    }

    public interface ISymmetricKeyAlgorithmProvider
    {
        ICryptographicKey CreateSymmetricKey(byte[] keyMaterial);
    }

    public static class WinRTCrypto
    {
        class AesEcbProvider : ISymmetricKeyAlgorithmProvider
        {
            public ICryptographicKey CreateSymmetricKey(byte[] keyMaterial)
            {
                return new AesEcbKey { Key = keyMaterial };
            }
        }

        class AesEcbKey : ICryptographicKey
        {
            public byte[] Key;

            public ICryptoTransform Transform(bool encrypt)
            {
                Aes aes = Aes.Create();
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                aes.Key = Key;
                return encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor();
            }
        }

        public static class SymmetricKeyAlgorithmProvider
        {
            /// <summary>
            /// Ignores the algorithm argument and always gives AES in ECB mode, whereas PCLCrypto
            /// returns a provider for the algorithm asked for.
            /// </summary>
            public static ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm)
            {
                return new AesEcbProvider();
            }
        }

        public static class CryptographicEngine
        {
            public static byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv)
            {
                return ((AesEcbKey)key).Transform(true).TransformFinalBlock(data, 0, data.Length);
            }

            public static byte[] Decrypt(ICryptographicKey key, byte[] data, byte[] iv)
            {
                return ((AesEcbKey)key).Transform(false).TransformFinalBlock(data, 0, data.Length);
            }
        }

        public static class CryptographicBuffer
        {
            public static byte[] CreateFromByteArray(byte[] value)
            {
                return (byte[])value.Clone();
            }

            public static byte[] ConvertStringToBinary(string value, Encoding encoding)
            {
                return encoding.GetBytes(value);
            }

            public static string ConvertBinaryToString(Encoding encoding, byte[] buffer)
            {
                return encoding.GetString(buffer);
            }

            public static void CopyToByteArray(byte[] buffer, out byte[] value)
            {
                value = (byte[])buffer.Clone();
            }
        }
    }
}
