using System;
using System.Security.Cryptography;
using System.Text;

namespace aqua.Utils
{
    /// <summary>
    /// Checksums in the form that the process-engine server reads
    /// </summary>
    public static class HashUtil
    {
        /// <summary>
        /// MD5 of the bytes, each byte written as lower-case hex without zero padding. The text is
        /// therefore not the standard form of an MD5 hash, but it is the one the server expects.
        /// </summary>
        public static String GetIncorrectMD5Hash(byte[] _content)
        {
            StringBuilder _hash = new StringBuilder();
            using (MD5 _md5 = MD5.Create())
            {
                foreach (byte _b in _md5.ComputeHash(_content))
                {
                    _hash.Append(_b.ToString("x"));
                }
            }
            return _hash.ToString();
        }
    }
}
