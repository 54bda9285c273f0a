namespace ModPlusAPI.UserInfo
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Симметричное шифрование строк (AES) ключом, выведенным из парольной фразы и соли. Парольную
    /// фразу, соль и вектор инициализации передает вызывающий код
    /// </summary>
    internal static class Crypto
    {
        /// <summary>
        /// Зашифровать текст; результат - Base64
        /// </summary>
        public static string Encrypt(string plainText, string passPhrase, string saltValue, string hashAlgorithm,
            int passwordIterations, string initVector, int keySize)
        {
            using (var aes = CreateAes(passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize))
            using (var encryptor = aes.CreateEncryptor())
            using (var memoryStream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(plainText);
                    cryptoStream.Write(bytes, 0, bytes.Length);
                }

                return Convert.ToBase64String(memoryStream.ToArray());
            }
        }

        /// <summary>
        /// Расшифровать текст, зашифрованный <see cref="Encrypt"/> с теми же параметрами
        /// </summary>
        public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm,
            int passwordIterations, string initVector, int keySize)
        {
            using (var aes = CreateAes(passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize))
            using (var decryptor = aes.CreateDecryptor())
            using (var cryptoStream = new CryptoStream(new MemoryStream(Convert.FromBase64String(cipherText)), decryptor, CryptoStreamMode.Read))
            using (var reader = new StreamReader(cryptoStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The vector must be one AES block (16 ASCII characters); any other length is refused by
        /// the cipher.
        /// </summary>
        private static Aes CreateAes(string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations,
            string initVector, int keySize)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Key = Rfc2898DeriveBytes.Pbkdf2(
                Encoding.UTF8.GetBytes(passPhrase),
                Encoding.ASCII.GetBytes(saltValue),
                passwordIterations,
                new HashAlgorithmName(hashAlgorithm),
                keySize / 8);
            aes.IV = Encoding.ASCII.GetBytes(initVector);
            return aes;
        }
    }
}
