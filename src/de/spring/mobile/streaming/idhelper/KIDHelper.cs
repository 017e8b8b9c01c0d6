/*
 * Produces a stable 16-character device key. On first use it creates an uppercase GUID and stores
 * it in local application settings under "#kid". Each call then hashes the stored value.
 */
using System;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage;

namespace de.spring.mobile.streaming.idhelper
{
    class KIDHelper
    {
        /// <summary>
        /// Encodes the text as UTF-8, hashes it with MD5 and returns the digest as lowercase hex.
        /// An MD5 digest is 16 bytes, so the result is 32 characters.
        /// </summary>
        private static string hashAndHex(string strMsg)
        {
            string strAlgName = HashAlgorithmNames.Md5;

            var msg = CryptographicBuffer.ConvertStringToBinary(strMsg, BinaryStringEncoding.Utf8);

            var HashAlgorithm = HashAlgorithmProvider.OpenAlgorithm(strAlgName);
            var hash = HashAlgorithm.HashData(msg);

            // A digest whose length differs from the algorithm's stated hash length is treated as
            // a failure, and an exception is thrown.
            if (hash.Length != HashAlgorithm.HashLength)
            {
                throw new System.Exception("There was an error creating the hash");
            }

            return CryptographicBuffer.EncodeToHexString(hash);
        }

        private static String getGUID()
        {
            return System.Guid.NewGuid().ToString().ToUpper();
        }

        public static string getKID()
        {
            var settings = ApplicationData.Current.LocalSettings;
            object kid = settings.Values["#kid"];

            string stringKid = "";
            if (kid != null)
                stringKid = kid.ToString();

            // An empty stored value is replaced and saved too, so later calls reuse the same GUID
            // and return the same key.
            if (stringKid.Equals(null) || stringKid.Length == 0)
            {
                stringKid = getGUID();
                settings.Values["#kid"] = stringKid;
            }

            string kidHex = hashAndHex(stringKid);

            // Keeps the first 16 hex characters, which is the first 8 bytes of the 16-byte digest.
            return kidHex.Substring(0, 16);
        }
    }
}
