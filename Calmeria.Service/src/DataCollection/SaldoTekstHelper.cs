/*
 * Builds the string that sets SaldoTekst number 1 to 4. It picks a prefix by number from one of
 * three tables, then adds the text in the form the terminal mode needs.
 */
using System;
using SupportLibrary.ApplikasjonsInnstillinger;

namespace Calmeria.Service.DataCollection
{
    public class SaldoTekstHelper
    {
        public static string GenerateUpdateSaldoTekstString(bool isHexTerminal, bool isCompatibleMode, string saldoTekst, int saldoTekstNumber)
        {
            // Index 0 is filler, so saldoTekstNumber indexes the tables directly.
            string[] saldoBaseIsoNumbers = new string[5] { "dummy for padding the index", ">3T69", ">3T70", ">3T71", ">3T72" };
            string[] saldoBaseNumbers = new string[5] { "dummy for padding the index", ">3i01", ">3i02", ">3i03", ">3i04" };
            string[] saldoBaseNumbersCompact = new string[5] { "dummy for padding the index", ">3I01", ">3I02", ">3I03", ">3I04" };

            string language = WebApplikasjonsInnstillinger.GetInstance().Spraak;
            // Takes the last two characters of the Spraak setting; a setting shorter than two
            // characters makes Substring throw.
            string languageCode = language.Substring(language.Length - 2, 2);

            if (saldoTekstNumber < 1 || saldoTekstNumber > 4)
            {
                throw new ArgumentException("SaldoTekstNumber must be between 1 and 4", "saldoTekstNumber");
            }

            saldoTekst = BCommHelper.ReplaceNorwegianCharacters(saldoTekst);

            string result;
            // The hex branch wins when both flags are true, and only it pads the text to 20
            // characters.
            if (isHexTerminal)
                result = saldoBaseIsoNumbers[saldoTekstNumber] + BCommHelper.ConvertStringToHexString(saldoTekst.PadRight(20));
            else if (isCompatibleMode)
                result = saldoBaseNumbersCompact[saldoTekstNumber] + saldoTekst;
            else
                result = saldoBaseNumbers[saldoTekstNumber] + languageCode + "    " + saldoTekst;

            return result;
        }
    }
}
