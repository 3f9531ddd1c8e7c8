/*
 * Provides AES-128 in CBC mode with PKCS7 padding over byte arrays, plus string helpers that go
 * from UTF-8 to encryption to Base64 and back. For example, "abc" becomes 3 bytes, then 16 cipher
 * bytes, then 24 Base64 characters. Every call builds a fresh AesManaged and disposes it in
 * finally, so no state is shared between calls. The one-argument overloads use the built-in IV and
 * key, and the three-argument overloads replace both. Data decrypts only with the same IV and key
 * it was encrypted with.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace DTPlusCameraCommon.Crypto
{
    public static class CryptoUtil
    {
        /// <summary>
        /// 初期化ベクトル
        /// </summary>
        private static readonly string IV = "<AES_IV_16CHARS>";
        /// <summary>
        /// 暗号化キー
        /// </summary>
        private static readonly string Key = "<AES_KEY_16CHAR>";
        /// <summary>
        /// 暗号化キー長(128bit)
        /// </summary>
        private static readonly int KeyLength = 128;
        /// <summary>
        /// ブロックサイズ(128bit)
        /// </summary>
        private static readonly int BlockSize = 128;

        /// <summary>
        /// AES暗号のパラメータを設定したAesManagedを生成する
        /// </summary>
        /// <returns>AesManaged</returns>
        /// <exception cref="CryptographicException">AES暗号のパラメータが不正な場合</exception>
        private static AesManaged CreateAesManagedObj()
        {
            // The initializer sets KeySize and BlockSize before Key and IV. With PKCS7, the output
            // is the input rounded up to the next multiple of 16 bytes and always grows: 20 bytes
            // become 32, and 16 bytes also become 32.
            return new AesManaged
            {
                // 暗号化キー長
                KeySize = KeyLength,
                // ブロックサイズ
                BlockSize = BlockSize,
                // 暗号化モード
                Mode = CipherMode.CBC,
                // 初期化ベクトル
                IV = Encoding.UTF8.GetBytes(IV),
                // 暗号化キー
                Key = Encoding.UTF8.GetBytes(Key),
                // パディングモード
                Padding = PaddingMode.PKCS7
            };
        }

        /// <summary>
        /// AES暗号を使い文字列を暗号化する
        /// </summary>
        /// <param name="baseData_">入力データ</param>
        /// <returns>暗号データ</returns>
        public static byte[] Encrypt(byte[] baseData_)
        {
            // A null input throws InvalidOperationException rather than ArgumentNullException. An
            // empty array is allowed and encrypts to one 16-byte padding block.
            if (baseData_ == null)
            {
                throw new InvalidOperationException();
            }

            AesManaged aesManagedObj = null;

            try
            {
                // データの暗号化
                aesManagedObj = CreateAesManagedObj();
                // TransformFinalBlock processes the whole input and its padding in one call, so
                // the entire plaintext must be in memory.
                return aesManagedObj.CreateEncryptor().TransformFinalBlock(baseData_, 0, baseData_.Length);
            }
            catch (Exception)
            {
                // Rethrown unchanged, and the finally block still disposes the AesManaged
                // instance.
                throw;
            }
            finally
            {
                if (aesManagedObj != null)
                {
                    aesManagedObj.Dispose();
                }
            }
        }

        /// <summary>
        /// AES暗号を使い文字列を暗号化する
        /// </summary>
        /// <param name="baseData_">入力データ</param>
        /// <param name="iv_">初期値</param>
        /// <param name="key_">キー</param>
        /// <returns>暗号データ</returns>
        public static byte[] Encrypt(byte[] baseData_, string iv_, string key_)
        {
            if (baseData_ == null)
            {
                throw new InvalidOperationException();
            }

            AesManaged aesManagedObj = null;

            try
            {
                // データの暗号化
                aesManagedObj = CreateAesManagedObj();
                // Overrides the built-in IV and key after creation. iv_ must encode to 16 bytes,
                // and key_ to 16, 24 or 32 bytes, or the setter throws CryptographicException. A
                // null string throws from GetBytes.
                aesManagedObj.IV = Encoding.UTF8.GetBytes(iv_);
                aesManagedObj.Key = Encoding.UTF8.GetBytes(key_);
                return aesManagedObj.CreateEncryptor().TransformFinalBlock(baseData_, 0, baseData_.Length);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (aesManagedObj != null)
                {
                    aesManagedObj.Dispose();
                }
            }
        }


        /// <summary>
        /// AES暗号を使い暗号文抗戦する
        /// </summary>
        /// <param name="encData_">暗号化されたデータ</param>
        /// <returns>平分データ</returns>
        public static byte[] Decrypt(byte[] encData_)
        {
            if (encData_ == null)
            {
                throw new InvalidOperationException();
            }

            AesManaged aesManagedObj = null;

            try
            {
                // データの復号化
                aesManagedObj = CreateAesManagedObj();
                // A wrong key or IV, altered data, or a length that is not a multiple of 16
                // normally fails the block or padding check and throws CryptographicException.
                return aesManagedObj.CreateDecryptor().TransformFinalBlock(encData_, 0, encData_.Length);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (aesManagedObj != null)
                {
                    aesManagedObj.Dispose();
                }
            }
        }


        /// <summary>
        /// AES暗号を使い暗号文抗戦する
        /// </summary>
        /// <param name="encData_">暗号化されたデータ</param>
        /// <param name="iv_">初期値</param>
        /// <param name="key_">キー</param>
        /// <returns>平分データ</returns>
        public static byte[] Decrypt(byte[] encData_, string iv_, string key_)
        {
            if (encData_ == null)
            {
                throw new InvalidOperationException();
            }

            AesManaged aesManagedObj = null;

            try
            {
                // データの復号化
                aesManagedObj = CreateAesManagedObj();
                aesManagedObj.IV = Encoding.UTF8.GetBytes(iv_);
                aesManagedObj.Key = Encoding.UTF8.GetBytes(key_);
                // Decrypts only data produced by the three-argument Encrypt with the same iv_ and
                // key_.
                return aesManagedObj.CreateDecryptor().TransformFinalBlock(encData_, 0, encData_.Length);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (aesManagedObj != null)
                {
                    aesManagedObj.Dispose();
                }
            }
        }

        /// <summary>
        /// 文字列をBase64文字に含まれる16bit表現に変換し、返し値を返却する。
        /// </summary>
        /// <param name="baseData_">対象の文字列</param>
        /// <returns>変換値</returns>
        public static string EncToBase64(string baseData_)
        {
            // Base64エンコードして返す
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(baseData_)));
        }

        /// <summary>
        /// Base64で16bit表現化された文字列を文字列に戻して返す
        /// </summary>
        /// <param name="encData_">変換対象の文字列</param>
        /// <returns>変換値</returns>
        public static string DecFromBase64(string encData_)
        {
            // Base64デコードして返す
            return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(encData_)));
        }

    }
}
