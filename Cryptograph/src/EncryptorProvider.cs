/*
 * Encrypts and decrypts strings with DES, using a key and IV derived from a passphrase. Encrypt
 * and Decrypt both call CreateKeyAndIV first, which sets the key and IV on the shared algorithm
 * instance. Each then builds a transform, pulls the text's bytes through a CryptoStream in read
 * mode, and decodes the output with the current culture's ANSI code page. Encrypt URL-encodes its
 * output with UTF-8 and Decrypt URL-decodes its input the same way, so the two mirror each other.
 * A round trip needs the same passphrase and a culture with the same ANSI code page on both sides.
 */
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Web;
using System.Runtime.CompilerServices;
using System;

namespace Cryptograph
{
    [Serializable]
    public class EncryptorProvider
    {
        /// <summary>
        /// Holds the key and IV set by the latest CreateKeyAndIV call, and the transform created
        /// afterwards takes those values.
        /// </summary>
        private readonly SymmetricAlgorithm _CRypTo = new DESCryptoServiceProvider();
        private CryptoStream? _cs;
        private ICryptoTransform? _transform;
        private StreamReader? _sr;

        #region 构造函数

        /// <summary>
        /// 描述：加密与解密服务提供者实例化
        /// </summary>
        public EncryptorProvider()
        {
        }
        #endregion

        #region 加密方法

        /// <summary>
        /// 描述：加密方法
        /// </summary>
        /// <param name="text">要加密的文本</param>
        /// <param name="key">加密密钥</param>
        /// <returns>加密后的文本</returns>
        public string Encrypt(string text, string key)
        {
            CreateKeyAndIV(key);
            _cs = null;
            _sr = null;

            // Created only after CreateKeyAndIV, so the encryptor picks up the key and IV just
            // derived from this passphrase.
            _transform = _CRypTo.CreateEncryptor();

            Encoding encoding = GetEndCoding();

            byte[] bytes = encoding.GetBytes(text);
            MemoryStream ms = new MemoryStream(bytes, 0, bytes.Length);
            // In Read mode, each read from the CryptoStream pulls plaintext bytes from the memory
            // stream and yields transformed bytes.
            _cs = new CryptoStream(ms, _transform, CryptoStreamMode.Read);
            _sr = new StreamReader(_cs, encoding);
            // The encrypted bytes are decoded as text in the ANSI code page, and that text is then
            // URL-encoded with UTF-8.
            return HttpUtility.UrlEncode(_sr.ReadToEnd(), System.Text.Encoding.UTF8);
        }

        #endregion

        #region 解密方法

        /// <summary>
        /// 描述：解密方法
        /// </summary>
        /// <param name="text">需要解密的文本</param>
        /// <param name="key">加密是有的密钥</param>
        /// <returns>解密后的字符串</returns>
        public string Decrypt(string text, string key)
        {
            string _text = HttpUtility.UrlDecode(text, System.Text.Encoding.UTF8);
            CreateKeyAndIV(key);
            _cs = null;
            _sr = null;
            _transform = _CRypTo.CreateDecryptor();

            Encoding encoding = GetEndCoding();

            // Turns the URL-decoded text back into bytes with the same code page that Encrypt used
            // to decode them.
            byte[] bytes = encoding.GetBytes(_text);
            MemoryStream ms = new MemoryStream(bytes, 0, bytes.Length);
            _cs = new CryptoStream(ms, _transform, CryptoStreamMode.Read);
            _sr = new StreamReader(_cs, encoding);
            return _sr.ReadToEnd();
        }

        #endregion

        #region 创建密钥

        /// <summary>
        /// 描述：根据传入的密钥口令创建一个对称算法Key和IV
        /// </summary>
        /// <param name="key">密钥口令</param>
        private void CreateKeyAndIV(string key)
        {
            string _key = key;
            try
            {
                // For DES the only legal key size is 64 bits, so minLength and maxLength are both
                // 8 bytes.
                int minLength = _CRypTo.LegalKeySizes[0].MinSize / 8;
                int maxLength = _CRypTo.LegalKeySizes[0].MaxSize / 8;
                int skipLength = _CRypTo.LegalKeySizes[0].SkipSize / 8;
                // For example, "abc" is padded with spaces to "abc     ". "abcdefghij" is cut to
                // its first 7 characters and padded to "abcdefg ". An 8-character key goes through
                // the else branch unchanged.
                if (_key.Length < minLength)
                {
                    _key = _key.PadRight(minLength);
                    _CRypTo.KeySize = minLength * 8;
                }
                else if (_key.Length > maxLength)
                {
                    _key = _key.Substring(0, maxLength - 1).PadRight(maxLength);
                    _CRypTo.KeySize = maxLength * 8;
                }
                else
                {
                    while (_key.Length > minLength)
                    {
                        minLength += skipLength;
                    }
                    _key = _key.PadRight(minLength);
                    _CRypTo.KeySize = minLength * 8;
                }
                byte[] keyBytes = GetEndCoding().GetBytes(_key);
                int ivLength = 8;
                byte[] _ivKetBytes = null;
                // With an 8-byte key this test is false, so the IV is the first 8 bytes of the
                // key.
                if (_CRypTo.KeySize / 8 < ivLength)
                {
                    _ivKetBytes = GetEndCoding().GetBytes(_key.PadRight(ivLength));
                }
                else
                {
                    _ivKetBytes = keyBytes;
                }
                byte[] _ivBytes = new byte[ivLength];
                for (int i = 0; i < ivLength; i++)
                {
                    _ivBytes[i] = _ivKetBytes[i];
                }
                _CRypTo.Key = keyBytes;
                _CRypTo.IV = _ivBytes;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region 获取当前系统的语言编码

        /// <summary>
        /// 描述：获取当前系统的语言编码
        /// 注意：如果不获取编码，保存文件够后的编码就不正确，而且加密后的产生的字符串也不正确
        /// </summary>
        /// <returns>当前系统的语言编码</returns>
        private Encoding GetEndCoding()
        {
            // The code page comes from the thread's current culture, so the bytes produced for the
            // same text can differ between cultures.
            return System.Text.CodePagesEncodingProvider.Instance.GetEncoding(System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ANSICodePage);
        }

        #endregion
    }
}
