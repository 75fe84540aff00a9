/*
 * Offers symmetric string encryption with AES, a SHA-1 hex digest and an MD5-derived Guid.
 * EncryptStringToString and DecryptStringFromString wrap the byte versions in an uppercase hex
 * encoding, so a string encrypted by one comes back through the other given the same key and IV.
 * ComputeHashGuid alone goes through the Windows CryptoAPI functions declared at the top of the
 * class: it acquires a provider context, creates an MD5 hash, feeds it the input bytes and reads
 * back the 16-byte value.
 */
using System;
using System.IO;
using System.Numerics;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Autodesk.ProcessPower.Common
{
    public class Encryption
    {
        /// <summary>
        /// Windows CryptoAPI entry points, used only by ComputeHashGuid; each returns false on
        /// failure and keeps the Windows error code for Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true, CharSet =CharSet.Unicode)]
        static extern bool CryptAcquireContextW(
            ref IntPtr phProv,
            string szContainer,
            string szProvider,
            UInt32 dwProvType,
            UInt32 dwFlags);
        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool CryptCreateHash(
            IntPtr hProv,
            UInt32 Algid,
            IntPtr hKey,
            UInt32 dwFlags,
            ref IntPtr phHash);
        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool CryptHashData(
            IntPtr hHash,
            byte[] pbData,
            UInt32 dwDataLen,
            UInt32 dwFlags);

        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool CryptGetHashParam(
                IntPtr hHash,
                UInt32 dwParam,
                byte[] pbData,
                ref UInt32 dwDataLen,
                UInt32 dwFlags);

        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool CryptDestroyHash(IntPtr hHash);

        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool CryptReleaseContext(IntPtr hProv, UInt32 dwFlags);

        /// <summary>
        /// The text goes through a StreamWriter, so it is encoded as UTF-8, and Aes.Create brings
        /// its default CBC mode with PKCS7 padding; the key must be 16, 24 or 32 bytes and the IV
        /// 16 bytes, or CreateEncryptor throws. An empty string is rejected with the same
        /// ArgumentNullException as null.
        /// </summary>
        public static byte[] EncryptStringToBytes(string plainText, byte[] Key, byte[] IV)
        {
            // Check arguments.
            if (plainText == null || plainText.Length <= 0)
            {
                throw new ArgumentNullException();
            }
            if (Key == null || Key.Length == 0)
            {
                throw new ArgumentNullException();
            }
            if (IV == null || IV.Length == 0)
            {
                throw new ArgumentNullException();
            }
            byte[] encrypted;

            // Create an Aes object
            // with the specified key and IV.
            using (Aes aesAlg = Aes.Create())
            {
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(Key, IV);

                // Create the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                        // The bytes are taken only after the StreamWriter has been disposed,
                        // because disposing it closes the CryptoStream, which writes the final
                        // padded block; reading earlier would lose that block.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }

            // Return the encrypted bytes from the memory stream.
            return encrypted;
        }

        public static string EncryptStringToString(string plainText, byte[] Key, byte[] IV)
        {
            return ByteArrayToHexString(EncryptStringToBytes(plainText, Key, IV));
        }

        /// <summary>
        /// Needs the same key and IV that produced cipherText; ReadToEnd decodes the result as
        /// UTF-8 unless a byte order mark says otherwise.
        /// </summary>
        public static string DecryptStringFromBytes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            // Check arguments.
            if (cipherText == null || cipherText.Length == 0)
            {
                throw new ArgumentNullException();
            }
            if (Key == null || Key.Length == 0)
            {
                throw new ArgumentNullException();
            }
            if (IV == null || IV.Length == 0)
            {
                throw new ArgumentNullException();
            }

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            // Create an Aes object
            // with the specified key and IV.
            using (Aes aesAlg = Aes.Create())
            {
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(Key, IV);

                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return plaintext;
        }

        /// <summary>
        /// Takes hex text such as EncryptStringToString returns and decrypts it.
        /// </summary>
        public static string DecryptStringFromString(string plainText, byte[] Key, byte[] IV)     
        {
            return DecryptStringFromBytes(HexStringToByteArray(plainText), Key, IV);
        }

        /// <summary>
        /// Two uppercase hex digits per byte: bytes 0x0A and 0xFF give 0AFF.
        /// </summary>
        static string ByteArrayToHexString(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                sb.Append(string.Format("{0:X2}", bytes[i]));
            }
            return sb.ToString();
        }

        static byte[] HexStringToByteArray(string text)
        {
            // The even-length check runs before an optional 0x prefix is removed; the prefix is
            // two characters, so 0x0AFF passes and gives bytes 0x0A and 0xFF, while a non-hex pair
            // makes byte.Parse throw FormatException.
            if (text.Length % 2 != 0)
                throw new ArgumentException();
            if (text.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
                text = text.Substring(2);
            int count = text.Length / 2;
            byte[] res = new byte[count];
            for (int i = 0; i < count; ++i)
                res[i] = byte.Parse(text.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);

            return res;
        }

        /// <summary>
        /// Returns the SHA-1 digest as 40 uppercase hex characters, with BitConverter's dashes
        /// removed. The bytes come from Encoding.Default, so non-ASCII input can hash differently
        /// where the default encoding differs.
        /// </summary>
        public static string ComputeHashString(string input)
        {
            using (var sha1 = SHA1.Create())
            {
                byte[] strBytes = Encoding.Default.GetBytes(input);
                var hash = sha1.ComputeHash(strBytes);

                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }

        public static Guid ComputeHashGuid(string input)
        {
            // result starts as a random Guid and is replaced only when every CryptoAPI step
            // succeeds, so on failure each call returns a different value.
            Guid result = Guid.NewGuid();
            IntPtr phProv = IntPtr.Zero;
            if(CryptAcquireContextW(ref phProv, null, null, 1, 0xf0000000))
            {
                const UInt32 CALG_MD5 = 0x00008003;
                IntPtr hash = IntPtr.Zero;

                if(CryptCreateHash(phProv, CALG_MD5, IntPtr.Zero, 0, ref hash))
                {
                    byte[] strBytes = Encoding.Default.GetBytes(input);

                    if(CryptHashData(hash, strBytes, (UInt32)strBytes.Length, 0))
                    {
                        const UInt32 HP_HASHVAL = 0x0002;
                        byte[] valBuf = new byte[16];
                        UInt32 dwLen = 16;
                        if (CryptGetHashParam(hash, HP_HASHVAL, valBuf, ref dwLen, 0))
                        {
                            // The 16-byte MD5 digest becomes the Guid's bytes directly, so equal
                            // input bytes give equal Guids.
                            result = new Guid(valBuf);
                        }
                    }
                    // Handles are released in reverse order of creation, and each only if it was
                    // obtained.
                    CryptDestroyHash(hash);
                }
                CryptReleaseContext(phProv, 0);
            }
            return result;
        }
    }
}
