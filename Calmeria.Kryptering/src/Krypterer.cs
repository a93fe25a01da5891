/*
 * Encrypts and decrypts strings with DES for COM callers. Krypter turns the text into ANSI bytes,
 * reads them through an encryptor stream and URL-encodes the result. Dekrypter URL-decodes, turns
 * the text back into ANSI bytes and reads them through a decryptor stream. Both first call
 * CreateKeyAndIV, which fits the key string to the algorithm's legal size and sets Key and IV on
 * the shared algorithm instance. The transform, stream and reader fields are replaced on every
 * non-empty call, so all calls on one instance share them.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace Calmeria.Kryptering
{
    /// <summary>
    /// With ClassInterfaceType.None, COM clients reach this class only through IKrypterer.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class Krypterer : IKrypterer
    {
        private CryptoStream? _cs;
        private ICryptoTransform? _transform;
        private StreamReader? _sr;
        /// <summary>
        /// CreateKeyAndIV sets KeySize, Key and IV on this one instance before each transform is
        /// created from it.
        /// </summary>
        private readonly SymmetricAlgorithm _CRypTo = new DESCryptoServiceProvider();

        public Krypterer()
        {
        }

        // The culture's ANSI code page, as EncryptorProvider takes it (Encoding.Default is not that under Mono).
        private static Encoding AnsiEncoding => CodePagesEncodingProvider.Instance.GetEncoding(System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ANSICodePage);

        public string Krypter(string tekst,
            string nokkel)
        {
            string returDATA = tekst;

            // Null or empty text is returned unchanged, and the key is never processed.
            if (tekst is not null && tekst.Length > 0)
            {
                CreateKeyAndIV(nokkel);

                _transform = _CRypTo.CreateEncryptor();

                // convert writer output to byte array

                byte[] byteText = AnsiEncoding.GetBytes(tekst);

                // create memory stream
                var ms = new MemoryStream(byteText, 0, byteText.Length);
                // In read mode the encryptor pulls plaintext from the memory stream, so ReadToEnd
                // yields the ciphertext decoded as ANSI characters.
                _cs = new CryptoStream(ms, _transform, CryptoStreamMode.Read);
                _sr = new StreamReader(_cs, AnsiEncoding);

                // The URL encoding keeps the ciphertext characters transportable as text, and
                // Dekrypter removes it first.
                returDATA = HttpUtility.UrlEncode(_sr.ReadToEnd(), Encoding.UTF8);
            }

            return returDATA;
        }

        public string Dekrypter(string tekst,
            string nokkel)
        {
            string returDATA = tekst;
            if (tekst is not null && tekst.Length > 0)
            {
                string encodeddata = HttpUtility.UrlDecode(tekst, Encoding.UTF8);
                CreateKeyAndIV(nokkel);

                _transform = _CRypTo.CreateDecryptor();

                // convert data to byte array
                byte[] barray = AnsiEncoding.GetBytes(encodeddata);

                // create a memory stream
                var ms = new MemoryStream(barray, 0, barray.Length);

                // create crypto stream
                _cs = new CryptoStream(ms, _transform, CryptoStreamMode.Read);

                // convert stream to a string

                _sr = new StreamReader(_cs, AnsiEncoding);
                returDATA = _sr.ReadToEnd();
            }

            return returDATA;
        }

        private void CreateKeyAndIV(string key)
        {
            string keystring = key;
            try
            {
                // Sizes are converted from bits to bytes so they compare with the character count,
                // and only the first legal-size entry is used.
                int LegalKeyMinSize = _CRypTo.LegalKeySizes[0].MinSize / 8;
                int LegalKeyMaxSize = _CRypTo.LegalKeySizes[0].MaxSize / 8;
                int LegalKeySkipSize = _CRypTo.LegalKeySizes[0].SkipSize / 8;

                // fix up string length
                if (keystring.Length < LegalKeyMinSize)
                {
                    // For DES, whose legal size is 64 bits, the key "abc" becomes "abc" plus five
                    // spaces, eight characters.
                    keystring = keystring.PadRight(LegalKeyMinSize);
                    _CRypTo.KeySize = LegalKeyMinSize * 8;
                }
                else if (keystring.Length > LegalKeyMaxSize)
                {
                    // A longer key keeps its first MaxSize-1 characters and is padded back to
                    // MaxSize, so a ten-character DES key keeps seven characters plus one space.
                    keystring = keystring.Substring(0, LegalKeyMaxSize - 1);
                    keystring = keystring.PadRight(LegalKeyMaxSize);
                    _CRypTo.KeySize = LegalKeyMaxSize * 8;
                }
                else
                {
                    // An eight-character DES key skips this loop because its length already equals
                    // the minimum.
                    while (keystring.Length > LegalKeyMinSize)
                    {
                        LegalKeyMinSize += LegalKeySkipSize;
                    }
                    keystring = keystring.PadRight(LegalKeyMinSize);
                    _CRypTo.KeySize = LegalKeyMinSize * 8;
                }

                // convert key to byte
                byte[] byteKey = AnsiEncoding.GetBytes(keystring);
                int intIVSize = 8;
                byte[] byteIVfromKey = null;

                intIVSize = 8;
                // A DES key is eight bytes, so this branch is not taken and the IV comes straight
                // from the key bytes.
                if ((_CRypTo.KeySize/8) < intIVSize)
                {
                    byteIVfromKey = AnsiEncoding.GetBytes(keystring.PadRight(intIVSize));
                }
                else
                {
                    byteIVfromKey = byteKey;
                }

                // convert key to byte
                var byteIV = new byte[intIVSize]; // IV must have a length of 8 bytes
                for (int i = 0;
                    i < intIVSize;
                    i++)
                {
                    // Only the first eight key bytes are copied, so a given key always yields the
                    // same IV.
                    byteIV[i] = byteIVfromKey[i];
                }

                _CRypTo.Key = byteKey;
                _CRypTo.IV = byteIV;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IKrypterer
    {
        /// <summary>
        /// The DispIds fix the dispatch identifiers that late-bound COM callers use for each
        /// method.
        /// </summary>
        [DispId(1)]
        string Krypter(string tekst,
            string nokkel);

        [DispId(2)]
        string Dekrypter(string tekst,
            string nokkel);
    }
}
