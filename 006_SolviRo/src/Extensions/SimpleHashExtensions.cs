/*
 * Produces and checks salted hashes kept as a single Base64 string: the digest of the UTF-8 text
 * plus salt, followed by the raw salt. ComputeHash builds that string and makes a fresh salt when
 * none is given. VerifyHash decodes the string, splits it at the digest length of the named
 * algorithm to recover the salt, and calls ComputeHash again to compare. Both calls must be given
 * the same algorithm name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SolviRo.Extensions
{
    public class SimpleHashExtensions
    {

        /// <summary>
        /// Returns Base64(digest(text bytes + salt) + salt); a null plainText makes the UTF-8
        /// encoding throw.
        /// </summary>
        public static string ComputeHash(string plainText, string hashAlgorithm, byte[] saltBytes)
        {
            if (saltBytes == null)
            {
                var withBlock = new Random();
                // Next with equal bounds returns that bound, so a generated salt is 32 bytes.
                int iSaltBlockSize = withBlock.Next(32, 32);
                saltBytes = new byte[iSaltBlockSize];
                var withBlock1 = new RNGCryptoServiceProvider();
                // Fills the salt with random bytes, none of them zero.
                withBlock1.GetNonZeroBytes(saltBytes);
            }

            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            // Length is text bytes plus salt bytes, text first; e.g. "abc" (3 bytes) with a
            // 32-byte salt gives 35.
            var plainTextWithSaltBytes = new byte[((plainTextBytes.Length + saltBytes.Length) - 1) + 1];
            int i;
            var loopTo = plainTextBytes.Length - 1;
            for (i = 0; i <= loopTo; i++)
                plainTextWithSaltBytes[i] = plainTextBytes[i];

            var loopTo1 = saltBytes.Length - 1;
            for (i = 0; i <= loopTo1; i++)
                plainTextWithSaltBytes[plainTextBytes.Length + i] = saltBytes[i];

            if (hashAlgorithm == null)
                hashAlgorithm = "";
            HashAlgorithm hash;
            // Matched case-insensitively; null, empty or any unlisted name falls to the default
            // branch, MD5 with a 16-byte digest.
            switch ((hashAlgorithm ?? "").ToUpper() ?? "")
            {
                case "SHA1":
                    {
                        hash = new SHA1Managed();
                        break;
                    }

                case "SHA256":
                    {
                        hash = new SHA256Managed();
                        break;
                    }

                case "SHA384":
                    {
                        hash = new SHA384Managed();
                        break;
                    }

                case "SHA512":
                    {
                        hash = new SHA512Managed();
                        break;
                    }

                default:
                    {
                        hash = new MD5CryptoServiceProvider();
                        break;
                    }
            }

            byte[] hashBytes = hash.ComputeHash(plainTextWithSaltBytes);

            // The salt follows the digest so it can be read back from the end; SHA256 with a
            // 32-byte salt gives 64 bytes, 88 Base64 characters.
            var hashWithSaltBytes = new byte[((hashBytes.Length + saltBytes.Length) - 1) + 1];
            var loopTo2 = hashBytes.Length - 1;
            for (i = 0; i <= loopTo2; i++)
                hashWithSaltBytes[i] = hashBytes[i];

            var loopTo3 = saltBytes.Length - 1;
            for (i = 0; i <= loopTo3; i++)
                hashWithSaltBytes[hashBytes.Length + i] = saltBytes[i];

            string hashValue = Convert.ToBase64String(hashWithSaltBytes);
            return hashValue;
        }

        /// <summary>
        /// True only when rehashing plainText with the salt stored in hashValue reproduces
        /// hashValue exactly; bad Base64, null input or any exception gives false.
        /// </summary>
        public static bool VerifyHash(string plainText, string hashAlgorithm, string hashValue)
        {
            bool VerifyHashRet = default;
            try
            {
                byte[] hashWithSaltBytes = Convert.FromBase64String(hashValue);
                if (hashAlgorithm == null)
                    hashAlgorithm = "";

                int hashSizeInBits, hashSizeInBytes;
                // These sizes mirror the algorithm choice in ComputeHash, with unlisted names
                // taken as MD5's 128 bits.
                switch ((hashAlgorithm ?? "").ToUpper() ?? "")
                {
                    case "SHA1":
                        {
                            hashSizeInBits = 160;
                            break;
                        }

                    case "SHA256":
                        {
                            hashSizeInBits = 256;
                            break;
                        }

                    case "SHA384":
                        {
                            hashSizeInBits = 384;
                            break;
                        }

                    case "SHA512":
                        {
                            hashSizeInBits = 512;
                            break;
                        }

                    default:
                        {
                            hashSizeInBits = 128;
                            break;
                        }
                }

                hashSizeInBytes = (int)Math.Round(hashSizeInBits / 8d);
                // A value shorter than one digest cannot hold a hash; equal length means an empty
                // salt, passed on as an empty array so no new salt is made.
                if (hashWithSaltBytes.Length < hashSizeInBytes)
                {
                    return false;
                }

                // Allocate array to hold original salt bytes retrieved from hash.
                var saltBytes = new byte[(hashWithSaltBytes.Length - hashSizeInBytes)];

                // Copy salt from the end of the hash to the new array.
                int i;
                // The salt starts right after the digest; e.g. 64 bytes under SHA256 give a
                // 32-byte salt from index 32.
                var loopTo = saltBytes.Length - 1;
                for (i = 0; i <= loopTo; i++)
                    saltBytes[i] = hashWithSaltBytes[hashSizeInBytes + i];

                // Compute a new hash string.
                string expectedHashString = ComputeHash(plainText, hashAlgorithm, saltBytes);

                // If the computed hash matches the specified hash,
                // the plain text value must be correct.
                VerifyHashRet = (hashValue ?? "") == (expectedHashString ?? "");
            }
            catch (Exception)
            {
                VerifyHashRet = false;
            }

            return VerifyHashRet;
        }
    }
}
