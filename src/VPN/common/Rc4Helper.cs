/*
 * RC4 with the key AppConfig.rc4_key, wrapped in Base64 on both sides. Encrypt turns text into
 * Base64, runs RC4 over those bytes and Base64-encodes the result; Decrypt undoes the three steps
 * in reverse.
 */
using System;
using System.Text;

namespace VPN.common
{
    public class Rc4Helper
    {
        /// <summary>
        /// Key schedule: starts from the identity permutation 0 to 255 and swaps entries driven by
        /// the key bytes, repeating the key as needed.
        /// </summary>
        private static byte[] get_sbox(string key)
        {
            byte[] input = Encoding.UTF8.GetBytes(key);
            byte[] sbox = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                sbox[i] = (byte)i;
            }
            int j = 0;
            for (int i = 0; i < 256; i++)
            {
                j = (j + sbox[i] + input[i % input.Length]) % 256;
                byte temp = sbox[i];
                sbox[i] = sbox[j];
                sbox[j] = temp;
            }
            return sbox;
        }

        private static byte[] ToCryptBytes(byte[] data, string key)
        {
            byte[] result = new byte[data.Length];
            int i = 0;
            int j = 0;
            // A fresh table per call restarts the keystream, so each message is processed from the
            // start and the same routine both encrypts and decrypts by XOR.
            byte[] sbox = get_sbox(key);
            for (int pos = 0; pos < data.Length; pos++)
            {
                i = (i + 1) % 256;
                j = (j + sbox[i]) % 256;
                byte temp = sbox[i];
                sbox[i] = sbox[j];
                sbox[j] = temp;
                int m = (sbox[i] + sbox[j]) % 256;
                result[pos] = (byte)(data[pos] ^ sbox[m]);
            }
            return result;
        }

        public static string Encrypt(string data)
        {
            string base64_str = Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
            return Convert.ToBase64String(ToCryptBytes(Encoding.UTF8.GetBytes(base64_str), AppConfig.rc4_key));
        }

        public static string Decrypt(string data)
        {
            var decrypted = ToCryptBytes(Convert.FromBase64String(data), AppConfig.rc4_key);
            return Encoding.UTF8.GetString(Convert.FromBase64String(Encoding.UTF8.GetString(decrypted)));
        }
    }
}
