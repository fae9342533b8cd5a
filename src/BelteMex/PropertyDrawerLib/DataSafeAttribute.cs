/*
 * Records key and algorithm settings for an inspector field, together with text-area options, and
 * decrypts Base64 text with them. The attribute only stores parallel keys and cryptos arrays.
 * DataSafeFunction.Decrypt walks those arrays as layers of symmetric decryption.
 */
using BelteMex.ProgramTool.Command;
using System;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

namespace BelteMex.PropertyDrawerLib
{
    public class DataSafeAttribute : PropertyAttribute
    {
       public int LineCount
        {
            get; private set;
        }

        public bool UseTextArea
        {
            get;private set;
        }


        /// <summary>
        /// Parallel to cryptos: entry i is the key used with algorithm type i.
        /// </summary>
        string[] keys;
        Type[] cryptos;

        public DataSafeAttribute(string[] keys, Type[] cryptos)
        {
            this.UseTextArea = false;
            this.keys = keys;
            this.cryptos = cryptos;
        }        
        
        /// <summary>
        /// Requests a text area with the given line count. The other constructor leaves LineCount
        /// at zero.
        /// </summary>
        public DataSafeAttribute(int lineCount,string[] keys, Type[] cryptos)
        {
            this.LineCount = lineCount;
            this.UseTextArea = true;
            this.keys = keys;
            this.cryptos = cryptos;
        }

        public string[] Keys
        {
            get
            {
                return keys;
            }
        }

        public Type[] Cryptos
        {
            get
            {
                return cryptos;
            }
        }


    }


    public static class DataSafeFunction
    {

        /// <summary>
        /// Base64-decodes the input, then decrypts layer by layer from the last key/type pair to
        /// the first, each output feeding the next layer; pairs with a null key or type are
        /// skipped, and cryptos must be at least as long as keys. With hashing, the key is the
        /// 16-byte MD5 digest of the key's UTF-8 text; otherwise it is the raw UTF-8 bytes, which
        /// must fit the algorithm's key sizes. Each type must derive from SymmetricAlgorithm and
        /// have a public parameterless constructor. If no pair applies, the decoded bytes are
        /// returned as UTF-8 text.
        /// </summary>
        public static string Decrypt(string cipherString, string[] keys, Type[] cryptos, bool useHashing)
        {
            var rs = Convert.FromBase64String(cipherString);

            byte[] toEncryptArray = rs;

            byte[] keyArray;

            for (int i = keys.Length-1; i >= 0; i--)
            {
                var key = keys[i];
                var type = cryptos[i];
                if (key != null && type != null)
                {
                    if (useHashing)
                    {
                        MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                        keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(key));
                        hashmd5.Clear();
                    }
                    else
                        keyArray = UTF8Encoding.UTF8.GetBytes(key);
                    SymmetricAlgorithm crypto = (SymmetricAlgorithm)type.GetConstructor(new Type[0]).Invoke(null);
                    if (crypto != null)
                    {
                        crypto.Key = keyArray;
                        crypto.Mode = CipherMode.ECB;
                        crypto.Padding = PaddingMode.PKCS7;
                        ICryptoTransform cTransform = crypto.CreateDecryptor();
                        rs = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                        crypto.Clear();
                        toEncryptArray = rs;
                    }
                }
            }

            return Encoding.UTF8.GetString(rs);
        }


    }

}
