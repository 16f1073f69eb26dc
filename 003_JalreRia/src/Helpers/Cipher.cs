using NLog;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace JalreRia.Helpers
{
    /// <summary>
    /// Password-based string encryption into Base64. Layout: 32 bytes salt, 32 bytes IV, then CBC
    /// cipher text; Decrypt needs exactly this layout and the same passphrase.
    /// </summary>
    internal class Cipher
    {
        #region Data

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        // Passphrase from which the key is derived.
        private string _passPhrase;

        // This constant is used to determine the keysize of the encryption algorithm in bits.
        // We divide this by 8 within the code below to get the equivalent number of bytes.
        private const int Keysize = 256;

        // Number of iterations used for the key derivation.
        private const int DerivationIterations = 1000;

        #endregion Data

        #region Constructor

        /// <summary>
        /// Text encrypted with this default passphrase can be read only by a Cipher built the same
        /// way, as InitializeClientID does for the client ID.
        /// </summary>
        public Cipher()
        {
            _passPhrase = "<passphrase>";
        }

        public Cipher(string passPhrase)
        {
            _passPhrase = passPhrase;
        }

        #endregion Constructor

        #region Public

        /// <summary>
        /// Returns null for null input and also on any logged failure, so callers cannot tell the
        /// two apart. The same text encrypts differently each time because salt and IV are fresh.
        /// </summary>
        public string Encrypt(string plainText)
        {
            if (plainText == null)
            {
                return null;
            }

            try
            {
                // Salt and IV is randomly generated each time, but is preprended to encrypted cipher text
                // so that the same Salt and IV values can be used when decrypting.  
                byte[] saltStringBytes = Generate256BitsOfRandomEntropy();
                // The IV must be 32 bytes because the block size below is 256 bits.
                byte[] ivStringBytes = Generate256BitsOfRandomEntropy();
                byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

                using (Rfc2898DeriveBytes password = new Rfc2898DeriveBytes(
                    _passPhrase,
                    saltStringBytes,
                    DerivationIterations))
                {
                    // 256 / 8 = 32 key bytes from PBKDF2 over the per-message salt with 1000
                    // iterations.
                    byte[] keyBytes = password.GetBytes(Keysize / 8);
                    using (RijndaelManaged symmetricKey = new RijndaelManaged())
                    {
                        // A 256-bit Rijndael block; AES, with its fixed 128-bit block, cannot read
                        // this data.
                        symmetricKey.BlockSize = Keysize;
                        symmetricKey.Mode = CipherMode.CBC;
                        symmetricKey.Padding = PaddingMode.PKCS7;
                        using (ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, ivStringBytes))
                        {
                            using (MemoryStream memoryStream = new MemoryStream())
                            {
                                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                                {
                                    cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                                    // Writes the final padded block so memoryStream holds the
                                    // complete cipher text before it is copied.
                                    cryptoStream.FlushFinalBlock();
                                    // Example: 5 UTF-8 bytes pad to one 32-byte block, giving 32 +
                                    // 32 + 32 = 96 bytes, which is 128 Base64 characters.
                                    byte[] cipherTextBytes = saltStringBytes;
                                    cipherTextBytes = cipherTextBytes.Concat(ivStringBytes).ToArray();
                                    cipherTextBytes = cipherTextBytes.Concat(memoryStream.ToArray()).ToArray();

                                    memoryStream.Close();
                                    cryptoStream.Close();

                                    return Convert.ToBase64String(cipherTextBytes);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error("cannot encrypt data: {0}", exception.Message);

                return null;
            }
        }

        /// <summary>
        /// Returns null for null input. Malformed Base64, a wrong passphrase, corrupt data or input
        /// under 64 bytes are logged and also give null.
        /// </summary>
        public string Decrypt(string cipherText)
        {
            if (cipherText == null)
            {
                return null;
            }

            try
            {
                // Get the complete stream of bytes that represent:
                // [32 bytes of Salt] + [32 bytes of IV] + [n bytes of CipherText]
                var cipherTextBytesWithSaltAndIv = Convert.FromBase64String(cipherText);

                // Get the saltbytes by extracting the first 32 bytes from the supplied cipherText bytes.
                var saltStringBytes = cipherTextBytesWithSaltAndIv.Take(Keysize / 8).ToArray();

                // Get the IV bytes by extracting the next 32 bytes from the supplied cipherText bytes.
                var ivStringBytes = cipherTextBytesWithSaltAndIv.Skip(Keysize / 8).Take(Keysize / 8).ToArray();

                // Get the actual cipher text bytes by removing the first 64 bytes from the cipherText string.
                var cipherTextBytes = cipherTextBytesWithSaltAndIv.Skip((Keysize / 8) * 2).Take(cipherTextBytesWithSaltAndIv.Length - ((Keysize / 8) * 2)).ToArray();

                using (Rfc2898DeriveBytes password = new Rfc2898DeriveBytes(
                    _passPhrase,
                    saltStringBytes,
                    DerivationIterations))
                {
                    byte[] keyBytes = password.GetBytes(Keysize / 8);
                    using (RijndaelManaged symmetricKey = new RijndaelManaged())
                    {
                        symmetricKey.BlockSize = Keysize;
                        symmetricKey.Mode = CipherMode.CBC;
                        symmetricKey.Padding = PaddingMode.PKCS7;
                        using (ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, ivStringBytes))
                        {
                            using (MemoryStream memoryStream = new MemoryStream(cipherTextBytes))
                            {
                                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                                {
                                    // Padding makes the cipher text at least as long as the plain
                                    // text; only decryptedByteCount bytes are decoded.
                                    byte[] plainTextBytes = new byte[cipherTextBytes.Length];
                                    int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

                                    memoryStream.Close();
                                    cryptoStream.Close();

                                    return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error("cannot decrypt data: {0}", exception.Message);

                return null;
            }
        }

        #endregion Public

        #region Private

        /// <summary>
        /// 32 random bytes, used for both salt and IV.
        /// </summary>
        private byte[] Generate256BitsOfRandomEntropy()
        {
            byte[] randomBytes = new byte[32];
            using (RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider())
            {
                // Fill the array with cryptographically secure random bytes.
                rngCsp.GetBytes(randomBytes);
            }
            return randomBytes;
        }

        #endregion Private
    }
}
