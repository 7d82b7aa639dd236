/*
 * Encrypts strings with an RSA public key and decrypts them with the private key, both held as XML
 * constants, turning text of any length into Base64 and back. Encrypt splits the UTF-8 bytes into
 * fixed-size chunks, encrypts each one and concatenates the ciphertexts. Decrypt converts the
 * Base64 to hex, slices it into fixed 128-byte blocks and decrypts each in order. Both methods
 * return an empty string on any exception, and Decrypt returns null when the decoded length is not
 * a multiple of its block size.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace Mailroom.Core.Services
{
    public class ServerEncryptionService
    {
        private const string strPrivateKey = "<RSAKeyValue>YOUR_RSA_PRIVATE_KEY_PLACEHOLDER</RSAKeyValue>";

        private const string strPublicKey = "<RSAKeyValue><Modulus>u1JOlfWUk/hke5wn5EzNCZVYJqMf3Aiyyo/Wh0rfKwrHcjruh39qjYFtCzjeC3zNJIEoTVRkwVhE5iEEfPX8+p/+TUByLfLoZIE/wRB95kMI6yMSihYqByMB81oz0+PM3LONkLgu5qGjo9H2ljZvSijDF06CoiRXrXKzbzhTgZ0=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Plaintext bytes per RSA block in Encrypt; only the last block may be shorter.
        /// </summary>
        private const int RSA_BLOCKSIZE = 58;
        /// <summary>
        /// Ciphertext bytes per block expected by Decrypt; each encrypted chunk must be exactly
        /// this long for the two methods to round-trip.
        /// </summary>
        private const int RSA_DECRYPTBLOCKSIZE = 128;
        /// <summary>
        /// Initial key size for the providers, before FromXmlString loads the stored key.
        /// </summary>
        private const int KeySize = 1024;

        public string GetstrPrivateKey()
        {
            return strPrivateKey;
        }

        public static string Encrypt(string strToEncrypt)
        {
            try
            {
                byte[] baData = Encoding.UTF8.GetBytes(strToEncrypt);
                //Teil 1
                int iRest = baData.Length % RSA_BLOCKSIZE;
                // Worked example: 130 bytes give iRest 14 and iNum 2, raised to 3 below, so the
                // chunks are 58, 58 and 14 bytes.
                int iNum = baData.Length / RSA_BLOCKSIZE;
                bool bNoRemainder = false;
                if (!iRest.Equals(0))
                {
                    iNum++;
                    // Set whenever a partial last chunk exists, so the final iteration copies only
                    // iRest bytes.
                    bNoRemainder = true;
                }
                //Teil2
                byte[] result = new byte[0];
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(KeySize);
                rsa.FromXmlString(strPublicKey);
                // Empty input gives iNum 0, so the loop does not run and an empty Base64 string is
                // returned.
                for (int i = 0; i <= iNum - 1; i++)
                {
                    int iaLength = iNum.Equals(i + 1) & bNoRemainder ? iRest : RSA_BLOCKSIZE;
                    int iStart = i * RSA_BLOCKSIZE;
                    byte[] baTemp = new byte[iaLength];
                    Array.Copy(baData, iStart, baTemp, 0, iaLength);
                    // The false argument selects PKCS#1 v1.5 padding, which Decrypt must use as
                    // well.
                    byte[] Encripted = rsa.Encrypt(baTemp, false);
                    int ol = result.Length;
                    // Appends this chunk's ciphertext in order so that Decrypt can slice the
                    // output back into blocks from the start.
                    Array.Resize(ref result, ol + Encripted.Length);
                    Encripted.CopyTo(result, ol);
                }
                rsa.Clear();
                return Convert.ToBase64String(result);
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string Decrypt(string strToDecrypt)
        {
            try
            {
                // The Base64 is decoded to bytes and written as hex with two characters per byte,
                // so i below is the byte count.
                string hex = BytesToHex(Convert.FromBase64String(Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(strToDecrypt))));
                int i = hex.Length / 2;
                // Example: 384 bytes pass as 3 blocks, while 200 bytes return null, unlike the
                // empty string returned on exceptions.
                if (!(i % RSA_DECRYPTBLOCKSIZE).Equals(0))
                {
                    return null;
                }
                int count = i / RSA_DECRYPTBLOCKSIZE;
                byte[] res = new byte[0];
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(KeySize);
                rsa.FromXmlString(strPrivateKey);
                for (int j = 0; j <= count - 1; j++)
                {
                    // 256 hex characters make one 128-byte block.
                    byte[] input = HexToBytes(hex.Substring(j * RSA_DECRYPTBLOCKSIZE * 2, 256));
                    byte[] dec = rsa.Decrypt(input, false);
                    int ol = res.Length;
                    Array.Resize(ref res, ol + dec.Length);
                    dec.CopyTo(res, ol);
                }
                rsa.Clear();
                return Encoding.UTF8.GetString(res);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Any parse error discards the whole result and returns an empty array; an odd trailing
        /// character is ignored.
        /// </summary>
        private static byte[] HexToBytes(string Hex)
        {
            try
            {
                int length = Hex.Length / 2;
                byte[] bytes = new byte[length];
                for (int i = 0; i <= length - 1; i++)
                {
                    string x = Hex.Substring(i * 2, 2);
                    bytes[i] = byte.Parse(x, System.Globalization.NumberStyles.HexNumber);
                }
                return bytes;
            }
            catch (Exception)
            {
                return new byte[0];
            }
        }

        /// <summary>
        /// X2 pads each byte to two uppercase hex digits, which HexToBytes relies on when it reads
        /// fixed pairs.
        /// </summary>
        private static string BytesToHex(byte[] bytes)
        {
            try
            {
                StringBuilder result = new StringBuilder();
                for (int i = 0; i <= bytes.Length - 1; i++)
                {
                    result.AppendFormat("{0:X2}", bytes[i]);
                }
                return result.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
