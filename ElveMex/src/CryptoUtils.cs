/*
 * Encrypts UTF-8 strings with AES in CTR mode through BouncyCastle and returns Base64 text.
 * Decrypt reverses Encrypt because both build the cipher from the same key bytes and the same
 * 16-byte counter block.
 */
using System;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace ElveMex
{
    public class CryptoUtils
    {

        static string keyString = "YOUR_32_CHARACTER_AES_KEY_HERE!!";
        public static string Encrypt(string plain)
        {
            byte[] plainBytes = Encoding.UTF8.GetBytes(plain);
            // AES accepts only 16-, 24- or 32-byte keys, so a keyString of any other UTF-8 byte
            // length makes cipher initialisation fail.
            byte[] keyBytes = Encoding.UTF8.GetBytes(keyString);
            IBufferedCipher cipher = CipherUtilities.GetCipher("AES/CTR/NoPadding");
            cipher.Init(true, new ParametersWithIV(ParameterUtilities.CreateKeyParameter("AES", keyBytes), new byte[16]));
            // CTR without padding keeps the output as long as the input. For example, 5 plain
            // bytes give 5 cipher bytes, which become 8 Base64 characters.
            return Convert.ToBase64String(cipher.DoFinal(plainBytes));
        }

        public static string Decrypt(string encrypted)
        {
            // Throws FormatException when the input is not valid Base64.
            byte[] encryptedBytes = Convert.FromBase64String(encrypted);
            byte[] keyBytes = Encoding.UTF8.GetBytes(keyString);
            IBufferedCipher cipher = CipherUtilities.GetCipher("AES/CTR/NoPadding");
            // Passing false selects decryption. The counter block must equal the one Encrypt used,
            // or the output is wrong.
            cipher.Init(false, new ParametersWithIV(ParameterUtilities.CreateKeyParameter("AES", keyBytes), new byte[16]));
            byte[] decipheredBytes = cipher.DoFinal(encryptedBytes);
            return Encoding.UTF8.GetString(decipheredBytes, 0, decipheredBytes.Length);
        }
    }
}
