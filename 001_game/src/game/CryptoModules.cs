/*
 * Reads a profile file that was scrambled in place by a reversible XOR over three-byte blocks and
 * checks it against an MD5 hash stored in its first 16 bytes. LoadFileAndCheckHash unscrambles the
 * file through BlockDecodeFile, then GetContent splits off the hash, checks it and returns only
 * the payload that follows.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace game
{
    public class CryptoModules
    {
        private const int hashLength = 16;

        public static bool BlockEncodeFile(string path)
        {
            if (!System.IO.File.Exists(path)) { return false; }

            byte[] content = System.IO.File.ReadAllBytes(path);

            // Each full block of bytes a, b, c becomes a^b, b^c, a^b^c, any one or two trailing
            // bytes stay as they are, and the file is then overwritten in place.
            for (int i = 0; i < (content.Length / 3) * 3; i += 3)
            {
                content[i] = (byte)(content[i] ^ content[i + 1]);
                content[i + 1] = (byte)(content[i + 1] ^ content[i + 2]);
                content[i + 2] = (byte)(content[i] ^ content[i + 2]);
            }

            System.IO.File.WriteAllBytes(path, content);

            return true;
        }

        public static byte[] BlockDecodeFile(string path)
        {
            if (!System.IO.File.Exists(path)) { return null; }

            byte[] content = System.IO.File.ReadAllBytes(path);

            for (int i = 0; i < (content.Length / 3) * 3; i += 3)
            {
                // Reverses the encoding step by step: c comes back as (a^b)^(a^b^c), then b from
                // b^c, then a from a^b.
                content[i + 2] = (byte)(content[i] ^ content[i + 2]);
                content[i + 1] = (byte)(content[i + 1] ^ content[i + 2]);
                content[i] = (byte)(content[i] ^ content[i + 1]);              
            }

            return content;
        }

        public static byte[] LoadFileAndCheckHash(string pathToFile, out READ_PROFILE_RESULT errortype)
        {
            var all_bytes = GetContent(BlockDecodeFile(pathToFile));

            // A missing file also reaches this point as null, so it is reported as
            // HASH_DOES_NOT_MATCH as well.
            if (all_bytes == null)
            {
                errortype = READ_PROFILE_RESULT.HASH_DOES_NOT_MATCH ;
                return null;
            }

            errortype = READ_PROFILE_RESULT.READ_SUCCESS;
            return all_bytes;
        }

        private static byte[] GetContent(byte[] allBytes)
        {
            if (allBytes == null)
                return null;

            var gettenHash = allBytes.Take(hashLength).ToArray();
            var decodedContent = allBytes.Skip(hashLength).ToArray();

            var md5 = MD5.Create();

            var calculatedHash = md5.ComputeHash(decodedContent);

            if (!gettenHash.SequenceEqual(calculatedHash))
            {
                Debug.Log("Hash does not match");
                Debug.Log("hash1:" + Encoding.UTF8.GetString(gettenHash));
                Debug.Log("hash2:" + Encoding.UTF8.GetString(calculatedHash));
                return null;
            }

            return decodedContent;
        }



    }
}
