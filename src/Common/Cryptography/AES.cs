/*
 * Encrypts and decrypts UTF-8 text with RijndaelManaged, wrapping the ciphertext in Base64 for the
 * string forms. AESConfig chooses the key source: a PBKDF2 key from Rfc2898DeriveBytes with
 * Password and SALT, or the raw UTF-8 bytes of Password. It also sets a fixed IV or a random IV
 * stored in front of the ciphertext, along with block size, mode and padding. Both directions read
 * the same config, so decryption needs exactly the settings used to encrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Common.Cryptography
{
    /// <summary>
    /// AES encryption helpers.
    /// </summary>
    public static class AES
    {
        /// <summary>
        /// AES Config Data Class.
        /// </summary>
        public class AESConfig
        {
            #region {Variable} Private Variables
            /// <summary>
            /// The setters keep each string and its UTF-8 byte form in step.
            /// </summary>
            private string iv;
            private string salt;
            private byte[] _saltBytes;
            private byte[] _initVectorBytes;
            #endregion

            #region Properties
            /// <summary>
            /// True derives a 32-byte key from Password and SALT. False uses the UTF-8 bytes of
            /// Password directly, which Rijndael accepts only at 16, 24 or 32 bytes.
            /// </summary>
            public bool UseRfc2898 = true;
            /// <summary>
            /// True makes a fresh IV for each encryption and writes it before the ciphertext, where
            /// decryption reads it back.
            /// </summary>
            public bool RandomIV = false;

            public string IV
            {
                get { return iv; }
                set
                {
                    iv = value;
                    _initVectorBytes = Encoding.UTF8.GetBytes(iv);
                }
            }
            public string SALT
            {
                get { return salt; }
                set
                {
                    salt = value;
                    _saltBytes = Encoding.UTF8.GetBytes(salt);
                }
            }
            public string Password;
            /// <summary>
            /// Rijndael block size in bits: 128 in the second preset, 256 in the first.
            /// </summary>
            public int BlockSize;
            public CipherMode Mode;
            public PaddingMode Padding;

            public byte[] IVBytes { get { return _initVectorBytes; } }
            public byte[] SALTBytes { get { return _saltBytes; } }
            #endregion

            /// <summary>
            /// Applies the second preset so that IV and SALT are always set.
            /// </summary>
            public AESConfig()
            {
                UseConfig2();
            }

            /// <summary>
            /// IV and SALT keep the constructor's values, but this preset uses neither, because the
            /// key is raw and the IV is random.
            /// </summary>
            public void UseConfig1(string key)
            {
                UseRfc2898 = false;
                RandomIV = true;

                Password = key;
                BlockSize = 256;
                Mode = CipherMode.CBC;
                Padding = PaddingMode.ISO10126;
            }

            /// <summary>
            /// The IV string must encode to 16 bytes to fit the 128-bit block set here.
            /// </summary>
            public void UseConfig2()
            {
                UseRfc2898 = true;
                RandomIV = false;

                this.IV = "OFRna74m*aze01xY";
                this.SALT = "SALT_PLACEHOLDER";

                BlockSize = 128;
                Mode = CipherMode.CBC;
                Padding = PaddingMode.PKCS7;
            }
        }// end of AESConfig.

        /// <summary>
        /// Base64 form of EncryptToBytes, so the result can travel as text.
        /// </summary>
        public static string Encrypt(string plainText, AESConfig config)
        {
            return Convert.ToBase64String(EncryptToBytes(plainText, config));
        }

        public static byte[] EncryptToBytes(string plainText, AESConfig config)
        {
            // Convert to UTF-8 string.
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);

            return EncryptToBytes(plainTextBytes, config);
        }

        /// <summary>
        /// Builds the key, configures Rijndael from the config, and writes the optional IV prefix
        /// and then the padded ciphertext into one buffer.
        /// </summary>
        public static byte[] EncryptToBytes(byte[] plainTextBytes, AESConfig config)
        {
            int keySize = 256;
            byte[] keyBytes = config.UseRfc2898
            ? new Rfc2898DeriveBytes(config.Password, config.SALTBytes)
              .GetBytes(keySize / 8)
            : System.Text.Encoding.UTF8.GetBytes(config.Password);

            using (var symmetricKey = new RijndaelManaged())
            {
                symmetricKey.Mode = config.Mode;
                symmetricKey.Key = keyBytes;
                symmetricKey.Padding = config.Padding;

                if (config.RandomIV)
                {
                    symmetricKey.GenerateIV();
                }
                else
                {
                    symmetricKey.IV = config.IVBytes;
                }
                symmetricKey.BlockSize = config.BlockSize;

                using (var encryptor = symmetricKey.CreateEncryptor())
                {
                    using (var ms = new MemoryStream())
                    {
                        using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        {
                            if (config.RandomIV)
                            {
                                // Written straight to the memory stream, before any ciphertext, so
                                // the output is IV followed by ciphertext.
                                ms.Write(symmetricKey.IV, 0, symmetricKey.IV.Length);
                            }
                            cs.Write(plainTextBytes, 0, plainTextBytes.Length);
                            // Writes the final padded block; ToArray is read before the streams
                            // are disposed.
                            cs.FlushFinalBlock();

                            return ms.ToArray();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns spaces back into '+', which URL or form decoding may have changed into spaces.
        /// Trailing '\0' characters are trimmed from the result.
        /// </summary>
        public static string Decrypt(string cipherText, AESConfig config)
        {
            var cipherTextBytes = Convert.FromBase64String(cipherText.Replace(' ', '+'));

            return Decrypt(cipherTextBytes, config).TrimEnd('\0');
        }

        /// <summary>
        /// A buffer the size of the ciphertext always holds the plaintext, which is no longer than
        /// the ciphertext.
        /// </summary>
        public static string Decrypt(byte[] cipherTextBytes, AESConfig config)
        {
            var plainTextBytes = new byte[cipherTextBytes.Length];

            // Because of the "TrimEnd('\0')" , I don't need an exact number .
            int byteCount = DecryptToBytes(cipherTextBytes, plainTextBytes, config);

            return Encoding.UTF8.GetString(plainTextBytes, 0, byteCount);
        }

        /// <summary>
        /// Copies the decrypted bytes into an array of exactly the returned count.
        /// </summary>
        public static byte[] DecryptToBytes(byte[] cipherTextBytes, AESConfig config)
        {
            var plainTextBytes = new byte[cipherTextBytes.Length];

            int byteCount = DecryptToBytes(cipherTextBytes, plainTextBytes, config);

            byte[] ret = new byte[byteCount];
            Array.Copy(plainTextBytes, ret, byteCount);
            return ret;
        }

        /// <summary>
        /// Mirrors EncryptToBytes. In random-IV mode the IV is taken from the first block-sized
        /// bytes of the input, and the return value is the byte count the callers use to slice the
        /// buffer.
        /// </summary>
        public static int DecryptToBytes(byte[] cipherTextBytes, byte[] plainTextBytes, AESConfig config)
        {
            int keySize = 256;
            byte[] keyBytes = config.UseRfc2898
            ? new Rfc2898DeriveBytes(config.Password, config.SALTBytes)
              .GetBytes(keySize / 8)
            : System.Text.Encoding.UTF8.GetBytes(config.Password);

            using (var symmetricKey = new RijndaelManaged())
            {
                symmetricKey.Mode = config.Mode;
                symmetricKey.BlockSize = config.BlockSize;
                symmetricKey.Key = keyBytes;
                symmetricKey.Padding = config.Padding;

                if (config.RandomIV)
                {
                    byte[] IV = new byte[symmetricKey.IV.Length];
                    Array.Copy(cipherTextBytes, IV, IV.Length);
                    symmetricKey.IV = IV;
                }
                else
                {
                    symmetricKey.IV = config.IVBytes;
                }


                using (var decryptor = symmetricKey.CreateDecryptor())
                {
                    using (var ms = new MemoryStream(cipherTextBytes))
                    {

                        using (var cs = new CryptoStream(ms,
                          decryptor,
                          CryptoStreamMode.Read))
                        {
                            if (config.RandomIV)
                            {
                                // Read initial vector(32byte)  form the front of the cipherTextBytes.
                                cs.Read(new byte[32], 0, 32);
                            }

                            // A single Read call, whose count is what Decrypt and DecryptToBytes
                            // use.
                            int decryptedByteCount = cs.Read(plainTextBytes,
                              0,
                              plainTextBytes.Length);

                            return decryptedByteCount;
                        }
                    }
                }
            }
        }

    }// end of class AES.
}// end of namespace.
