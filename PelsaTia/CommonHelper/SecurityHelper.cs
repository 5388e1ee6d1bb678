using System;
using System.IO;
using System.Web;
using System.Security.Cryptography;
using System.Text;

namespace PelsaTia.CommonHelper
{
    /// <summary>
    /// Hash helpers plus a request-path guard. Output formats differ by algorithm: MD5 is lowercase
    /// hex, while SHA1 and SHA256 are Base64.
    /// </summary>
    public class SecurityHelper
    {
        /// <summary>
        /// generate Hash code by SHA256 by default
        /// </summary>
        /// <param name="strPlain">plain text</param>
        /// <returns>Generated HashCode </returns>
        public static string GenerateHash(string strPlain)
        {
            // The default is SHA256. Its 32-byte digest always comes back as a 44-character Base64
            // string.
            return EncryptBySHA256(strPlain);
        }
        /// <summary>
        /// generate Hash code 
        /// </summary>
        /// <param name="strPlain">plain text</param>
        /// <param name="hashType">encryption hash type eg. MD5, SHA1,SHA256</param>
        /// <returns>Generated HashCode </returns>
        public static string GenerateHash(string strPlain, HashType hashType)
        {
            string HashData = "";
            switch (hashType)
            {
                case HashType.MD5:
                    HashData = EncryptByMD5(strPlain);
                    break;
                case HashType.SHA1:
                    HashData = EncryptBySHA1(strPlain);
                    break;
                case HashType.SHA256:
                    HashData = EncryptBySHA256(strPlain);
                    break;
                // Any HashType value other than the three listed hashes with SHA1.
                default:
                    HashData = EncryptBySHA1(strPlain);
                    break;
            }

            return HashData;
        }

        /// <summary>
        /// Compare Hased text and original text
        /// </summary>
        /// <param name="OriginalString">Original plain string</param>
        /// <param name="HashString">Hashed string</param>        
        /// <param name="hshType">hash type SHA1, MD5....</param>
        /// <returns> whether the original string hashes into given hashed string</returns>

        public static bool CheckHash(string OriginalString, string HashString, HashType hshType)
        {
            // This is an exact, case-sensitive string comparison. HashString must be in the format
            // the chosen type produces, such as lowercase hex for MD5, or it never matches.
            return GenerateHash(OriginalString, hshType) == HashString;
        }

        /// <summary>
        /// MD5 encryption
        /// </summary>
        /// <param name="str">plain string</param>
        /// <returns>hashed string</returns>
        public static string EncryptByMD5(string str)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            // MD5 encodes with Encoding.Default (the machine's code page), while the SHA methods
            // use UTF-8. Non-ASCII input can therefore hash differently between the two families
            // and between machines.
            byte[] inputBytes = System.Text.Encoding.Default.GetBytes(str);
            byte[] hashBytes = md5.ComputeHash(inputBytes);
            // Convert the encrypted bytes back to a string (base 16) 
            string hashString = "";
            for (int i = 0; i < hashBytes.Length; i++)
            {
                // ToString("x") drops the leading zero for bytes below 16, so PadLeft restores it:
                // 0x0A gives "a", which becomes "0a". The result is always 32 characters.
                hashString += hashBytes[i].ToString("x").PadLeft(2, '0');
            }
            return hashString;
        }

        /// <summary>
        /// SHA256 encryption
        /// </summary>
        /// <param name="str">plain string</param>
        /// <returns>hashed string</returns>
        public static string EncryptBySHA256(string str)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            SHA256Managed sha256 = new SHA256Managed();
            byte[] hash = sha256.ComputeHash(bytes);
            return Convert.ToBase64String(hash);
        }

        /// <summary>
        /// Map a virtual path taken from a request, kept inside the folder topURL
        /// </summary>
        /// <param name="url">virtual path from the request</param>
        /// <param name="topURL">virtual path of the folder it must stay in</param>
        /// <returns>physical path</returns>
        public static string MapPathInside(string url, string topURL)
        {
            // This needs a live request. Outside one, HttpContext.Current is null and this line
            // throws.
            HttpServerUtility server = HttpContext.Current.Server;
            // GetFullPath collapses ".." segments before the prefix check, so "docs/../web.config"
            // is compared by where it really points.
            string path = Path.GetFullPath(server.MapPath(url));
            // Exactly one trailing separator is forced onto top. Without it, a sibling such as
            // C:\site\docs2\a.htm would pass the check for C:\site\docs.
            string top = Path.GetFullPath(server.MapPath(topURL)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The check is case-sensitive. The top folder itself (C:\site\docs with no separator)
            // is also rejected with a 403.
            if (!path.StartsWith(top))
                throw new HttpException(403, "Path outside " + topURL);
            return path;
        }

        /// <summary>
        /// SHA1 encryption
        /// </summary>
        /// <param name="str">plain string</param>
        /// <returns>hashed string</returns>
        public static string EncryptBySHA1(string str)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            SHA1Managed sha1 = new SHA1Managed();
            byte[] hash = sha1.ComputeHash(bytes);
            // The 20-byte SHA1 digest becomes a 28-character Base64 string.
            return Convert.ToBase64String(hash);
        }
    }
}
