/*
 * Turns password text into substituted text and back, one character at a time, using a fixed
 * character table. The static constructor pairs the character at each index of the first string
 * with the character at the same index of the second. It fills Encrypt in that direction and
 * Decrypt in reverse, and both public methods look each character up in the matching dictionary.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Calmeria.Cargo.Sikkerhet
{
   [Serializable()]
   public class BrukerPassordManager
   {
      #region Private static fields
      private const String UserInCryptString = " @£${[]}<zxcvbnm,.-'æølkjhgfdsaqwertyuiopå¨\\+0987654321|>ZXCVBNM;:_*ÆØLKJHGFDSAQWERTYUIOPÅ`?=)(/&%¤#!§";
      private const String UserOutCryptString = " +0987654321|>@£${[]}<zxcvbnm,.-'æølkjhgfdsaqwertyuiopå¨\\*ÆØLKJHGFDSA=)(/&%¤#!§ZXCVBYUIONM;:_QWERTPÅ`?";
      private static readonly Dictionary< char, char> Encrypt;
      private static readonly Dictionary< char, char> Decrypt;
      #endregion // Private static fields
      #region Default static constructor.
      static BrukerPassordManager()
      {
         Encrypt = new Dictionary< char, char>();
         Decrypt = new Dictionary< char, char>();
         // The second string must be at least as long as the first, and neither string may repeat
         // a character. Otherwise indexing or Dictionary.Add throws, and the type cannot
         // initialise.
         for ( int i = 0; i < UserInCryptString.Length; i++ ) {
            Encrypt.Add( UserInCryptString[i], UserOutCryptString[i]);
            Decrypt.Add( UserOutCryptString[i], UserInCryptString[i]);
         }
      }
      #endregion // Default static constructor.
      #region Public static methods. 
      /// <summary>
      /// Kryper brukerpassordet.
      /// </summary>
      public static string EncryptUserPassord( string clearPassword) {
         StringBuilder encrypt = new StringBuilder( clearPassword.Length);
         foreach ( char c in clearPassword ) {
            // A character missing from the table is written as a space, so DecryptUserPassword
            // cannot restore it. A null input throws on Length.
            encrypt.Append( Encrypt.ContainsKey( c) ? Encrypt[c] : ' ');
         }
         return encrypt.ToString();
      }
      /// <summary>
      /// Dekrypterer brukerpassordet.
      /// </summary>
      public static string DecryptUserPassword( string encryptedPassword) {
         StringBuilder decrypt = new StringBuilder( encryptedPassword.Length);
         foreach ( char c in encryptedPassword ) {
            // A character with no reverse entry also becomes a space; output length always equals
            // input length.
            decrypt.Append( Decrypt.ContainsKey( c) ? Decrypt[c] : ' ');
         }
         return decrypt.ToString();
      }
      #endregion // Public static methods.
   }
}
