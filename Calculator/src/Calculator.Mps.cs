/*
 * Turns textual rule strings into expressions that Dynamic LINQ can parse, and applies per-zone
 * minimum and maximum overtime rules to temporary result rows. A rule string first has its
 * square-bracket and curly-brace segments replaced by numbers. Those numbers are sums over
 * `_results.DagligResultat`, computed by compiled lambdas. The string then has its DayNumber and
 * Between tests reduced to true/false, and its if keywords renamed. On the overtime side,
 * `ue_ot_minmaks_adskilt` picks the codes for zone -1 and zone 2, stamps matching rows, and calls
 * `ue_ot_minmaks_adskilt_for` for each zone, which in turn drives `ue_ot_maks_adskilt`. All of
 * these read and rewrite `_temporaryResultsList` and the shared `_flexBeforeWorkingHours` /
 * `_flexAfterWorkingHours` flags in place, so call order changes the outcome.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Grunndata;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Dynamic.Core;

namespace Calculator
{
    public partial class Calculator
    {
        /// <summary>
        /// The rewrite passes run in a fixed order: square brackets, curly braces, DayNumber,
        /// if→iif, then Between. Between must come last because `EvaluateBetween` hands its
        /// operands to DataTable.Compute, which only copes once the bracketed sums have become
        /// plain numbers.
        /// </summary>
        private string TransformRuleStringToLinq(string rule)
        {
            var updatedRule = rule;

            // Each pass takes the text from the first "[" to the first "]" and resolves it to a
            // number. The loop ends only when no "[" is left, so each "[" needs a later "]".
            while (updatedRule.Contains("["))
            {
                var indexStart = updatedRule.IndexOf("[");
                var indexEnd = updatedRule.IndexOf("]");

                // The snippet keeps both brackets, for example "[kategori_nr = 11]". This lets
                // `FindSumResults` see the opening bracket and choose the integer sum.
                var ruleSnippet = updatedRule.Substring(indexStart, indexEnd - indexStart + 1);

                var replacementText = FindSumResults(ruleSnippet);

                // Replace swaps every identical copy of the snippet at once, so a bracket repeated
                // in the rule is computed only once.
                updatedRule = updatedRule.Replace(ruleSnippet, replacementText);
            }

            // Curly-brace segments go through the same `FindSumResults` entry point, which routes
            // "{" to the double-valued `FindInnresultForExpression`.
            while (updatedRule.Contains("{"))
            {
                var indexStart = updatedRule.IndexOf("{");
                var indexEnd = updatedRule.IndexOf("}");

                var ruleSnippet = updatedRule.Substring(indexStart, indexEnd - indexStart + 1);

                var replacementText = FindSumResults(ruleSnippet);

                updatedRule = updatedRule.Replace(ruleSnippet, replacementText);
            }

            // `ConvertDayNumberString` resolves one DayNumber comparison per call, so it is
            // repeated until none remain.
            while (updatedRule.Contains("DayNumber"))
            {
                updatedRule = ConvertDayNumberString(updatedRule);
            }

            // Dynamic LINQ's conditional function is iif. Replace is case-sensitive, so each
            // spelling the rules may use is mapped separately.
            updatedRule = updatedRule.Replace("if", "iif");
            updatedRule = updatedRule.Replace("If", "iif");
            updatedRule = updatedRule.Replace("IF", "iif");

            updatedRule = HandleBetweenStatements(updatedRule);

            return updatedRule;
        }

        /// <summary>
        /// Scans the input from the front, one token at a time. A "[...]" segment becomes the
        /// integer sum from `FindIntegerSumForExpression`. A "{...}" segment becomes the minute
        /// value from `FindInnresultForExpression`. Every other character is copied as is. For
        /// example, "[a]+{b}" could become "42+90". An empty input returns an empty string.
        /// </summary>
        private string FindSumResults(string inString)
        {
            string tempString = string.Empty;

            while (inString.Length > 0)
            {
                int firstCharacterPosition = 0;
                // The position is always 0 because each branch removes what it consumed from the
                // front of inString, so the loop always looks at the next unread character.
                switch (inString[firstCharacterPosition])
                {
                    case '[':
                        int endPosition = 0;
                        // The segment ends at the first "]", so brackets cannot nest. The inner
                        // text, without the brackets, is what gets evaluated.
                        endPosition = inString.IndexOf("]");
                        var stringPart = inString.Substring(firstCharacterPosition + 1, endPosition - firstCharacterPosition - 1);
                        var sumResult = FindIntegerSumForExpression(stringPart);
                        // The whole segment, brackets included, is removed so the next loop pass
                        // starts right after it.
                        inString = inString.Remove(firstCharacterPosition, endPosition - firstCharacterPosition + 1);
                        tempString += sumResult;
                        break;

                    case '{':

                        var closingBracePosition = 0;
                        // The same rule applies as for square brackets: the segment runs to the
                        // first "}", and only the inner text is evaluated.
                        closingBracePosition = inString.IndexOf("}");
                        var braceExpression = inString.Substring(firstCharacterPosition + 1, closingBracePosition - firstCharacterPosition - 1);
                        var innResultSum = FindInnresultForExpression(braceExpression);
                        inString = inString.Remove(firstCharacterPosition, closingBracePosition - firstCharacterPosition + 1);
                        tempString += innResultSum;
                        break;

                    default:
                        // A character outside any bracket, such as an operator or a space, passes
                        // through unchanged.
                        tempString = tempString + inString[0].ToString();
                        inString = inString.Remove(0, 1);
                        break;
                }
            }

            return tempString;
        }

        /// <summary>
        /// Replaces the first DayNumber comparison with the literal true or false, decided against
        /// the weekday of BerDato. The snippet runs from the "D" of DayNumber up to the compared
        /// digit, or up to the closing parenthesis of an in-list.
        /// </summary>
        private string ConvertDayNumberString(string inString)
        {
            var retString = inString;
            if (retString.Contains("DayNumber"))
            {
                int indexOfDayNumber = retString.IndexOf("DayNumber");
                int endOfStringSnippet = 0;
                bool valueToBeReplaced = false;

                // With the standard DayOfWeek numbering, the + 1 makes Sunday 1 and Saturday 7; a
                // Wednesday, for example, gives 4.
                int dayNumberOfWeek = ((int)BerDato.DayOfWeek) + 1;

                // The code expects the call written as "DayNumber())". The operator is read from
                // the three characters right after that "())", for example " = " or " in".
                int startIndexOfCompareOperator = retString.IndexOf("())", indexOfDayNumber) + 3;

                var compareOperator = retString.Substring(startIndexOfCompareOperator, 3);

                if (compareOperator.Contains("="))
                {
                    // The equals case looks at most three characters from the "=" for the first
                    // digit. Only that single digit is compared, so "DayNumber()) = 4" on a
                    // Wednesday yields true.
                    int startIndex = retString.IndexOf("=", indexOfDayNumber);

                    for (int index = startIndex; index < startIndex + 3; index++)
                    {
                        if (Char.IsDigit(retString[index]))
                        {
                            string numberInString = retString[index].ToString();

                            // The snippet end is set at the first digit found, whether or not it
                            // matches. If no digit lies in the window, the end stays 0.
                            endOfStringSnippet = index;

                            if (dayNumberOfWeek == Convert.ToInt32(numberInString))
                            {
                                valueToBeReplaced = true;
                                break;
                            }

                            // Stops at the first digit even when it does not match, so the
                            // comparison becomes false.
                            break;
                        }
                    }
                }
                else if (compareOperator.Contains("in"))
                {
                    // For an in-list, the snippet ends at the first ")" after "in". For
                    // "DayNumber()) in (2,3,4)", numberField is "in (2,3,4", and a Tuesday (3) is
                    // found by a substring test, so the whole text becomes true.
                    int startOfNumberField = retString.IndexOf("in", startIndexOfCompareOperator);
                    endOfStringSnippet = retString.IndexOf(")", startOfNumberField);
                    var numberField = retString.Substring(startOfNumberField, endOfStringSnippet - startOfNumberField);

                    if (numberField.Contains(dayNumberOfWeek.ToString()))
                    {
                        valueToBeReplaced = true;
                    }
                }

                // Adds 1 so the final digit or closing parenthesis is included in what is
                // replaced. Every identical copy of the comparison is replaced at once.
                var stringToReplace = retString.Substring(indexOfDayNumber, endOfStringSnippet - indexOfDayNumber + 1);
                if (valueToBeReplaced)
                {
                    retString = retString.Replace(stringToReplace, "true");
                }
                else
                {
                    retString = retString.Replace(stringToReplace, "false");
                }
            }

            return retString;
        }

        /// <summary>
        /// Each pass takes the text from just after the last "(" before "Between" up to the next
        /// ",", evaluates it, and replaces it. For example, "iif(120 Between 60 and 480, 1, 0)"
        /// becomes "iif(true, 1, 0)".
        /// </summary>
        private string HandleBetweenStatements(string inString)
        {
            var retString = inString;

            while (retString.Contains("Between"))
            {
                var betweenPosition = retString.IndexOf("Between");

                // If there is no "(" before Between, LastIndexOf gives -1, so the expression
                // starts at the beginning of the string.
                var start = retString.LastIndexOf("(", betweenPosition) + 1;

                var endPosition = retString.IndexOf(",", betweenPosition);

                string expressionToBeTested = retString.Substring(start, endPosition - start);

                bool checkValueReturned = EvaluateBetween(expressionToBeTested);

                if (checkValueReturned)
                {
                    // The replacement removes the word Between from that text, which is what lets
                    // the while loop move on to the next occurrence.
                    retString = retString.Replace(expressionToBeTested, "true");
                }
                else
                {
                    retString = retString.Replace(expressionToBeTested, "false");
                }
            }

            return retString;
        }

        /// <summary>
        /// Splits "x Between a and b" on the first "Between" and the first lowercase "and". Each
        /// part is evaluated as arithmetic through DataTable.Compute.
        /// </summary>
        private bool EvaluateBetween(string inString)
        {
            var betweenPosition = inString.IndexOf("Between");
            var andPosition = inString.IndexOf("and");

            string firstNumber = inString.Substring(0, betweenPosition).Trim();
            int firstNumberValue = Convert.ToInt32((new DataTable()).Compute(firstNumber, null));

            // Adds 7, the length of "Between", to skip the keyword. Later, 3 is added to skip
            // "and". Convert.ToInt32 rounds any fractional computed value to an integer.
            string secondNumber = inString.Substring(betweenPosition + 7, andPosition - (betweenPosition + 7)).Trim();
            int secondNumberValue = Convert.ToInt32((new DataTable()).Compute(secondNumber, null));

            string thirdNumber = inString.Substring(andPosition + 3).Trim();
            int thirdNumberValue = Convert.ToInt32((new DataTable()).Compute(thirdNumber, null));

            // Both bounds are exclusive: "60 Between 60 and 480" is false, and "61 Between 60 and
            // 480" is true.
            if (firstNumberValue > secondNumberValue && firstNumberValue < thirdNumberValue)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Normalises the brace text into a C#-style condition. It then sums DagligResultatInn over
        /// the rows of `_results.DagligResultat` that match, and returns that sum times 60 as an
        /// integer string. Unlike the integer variant, this lambda is parsed and compiled again on
        /// every call.
        /// </summary>
        private string FindInnresultForExpression(string inString)
        {
            string expressionToBeUsedInChecking = inString;

            // Order matters here. `ReplaceEqualsign` must see "nr= " before the field names are
            // renamed, because the renamed forms end in "Nr" and would no longer match.
            expressionToBeUsedInChecking = ReplaceEqualsign(expressionToBeUsedInChecking);

            expressionToBeUsedInChecking = ReplaceAND(expressionToBeUsedInChecking);

            expressionToBeUsedInChecking = ReplaceKategori_nr(expressionToBeUsedInChecking);
            expressionToBeUsedInChecking = ReplaceJobb_nr(expressionToBeUsedInChecking);

            expressionToBeUsedInChecking = ReplaceDoubleMinusSign(expressionToBeUsedInChecking);

            // The condition becomes a ternary inside Sum. For example, "KategoriNr == 11" becomes
            // "Sum((KategoriNr == 11) ? DagligResultatInn: 0)", so non-matching rows add 0.
            expressionToBeUsedInChecking = "Sum((" + expressionToBeUsedInChecking + ") ? DagligResultatInn: 0)";

            // The lambda's parameter type is the list itself, so Sum runs over the list, and names
            // inside the condition resolve against each DagligResultatTabellCargo row.
            var lambdaExpression = DynamicExpressionParser.ParseLambda(typeof(List<DagligResultatTabellCargo>), typeof(double), expressionToBeUsedInChecking);
            var function = lambdaExpression.Compile();

            double result = Convert.ToDouble(function.DynamicInvoke(_results.DagligResultat));

            // Multiplies by 60 and rounds to the nearest integer: a sum of 1.5 becomes 90, and
            // 0.0125 becomes 1.
            int resultInMinutes = Convert.ToInt32(result * 60);

            return resultInMinutes.ToString();
        }

        /// <summary>
        /// Performs the same normalisation and wrapping as `FindInnresultForExpression`, but sums
        /// the integer DagligResultatResultatMin column. It returns that sum unchanged as a string.
        /// </summary>
        private string FindIntegerSumForExpression(string inString)
        {
            string expressionToBeUsedInChecking = inString;

            expressionToBeUsedInChecking = ReplaceEqualsign(expressionToBeUsedInChecking);

            expressionToBeUsedInChecking = ReplaceAND(expressionToBeUsedInChecking);

            expressionToBeUsedInChecking = ReplaceKategori_nr(expressionToBeUsedInChecking);
            expressionToBeUsedInChecking = ReplaceJobb_nr(expressionToBeUsedInChecking);

            expressionToBeUsedInChecking = ReplaceDoubleMinusSign(expressionToBeUsedInChecking);

            // The fully wrapped text is the cache key, so two rules differing only in spelling
            // (for example "Jobb_nr" versus "jobb_nr") end up under the same key after
            // normalisation.
            expressionToBeUsedInChecking = "Sum((" + expressionToBeUsedInChecking + ") ? DagligResultatResultatMin: 0)";

            // Use cached lambda compilation to avoid expensive re-compilation
            var compiledLambda = _lambdaCache.GetOrAdd(expressionToBeUsedInChecking, key =>
            {
                var lambdaExpression = DynamicExpressionParser.ParseLambda(typeof(List<DagligResultatTabellCargo>), typeof(int), key);
                return lambdaExpression.Compile();
            });

            // The lambda was built with result type int, so DynamicInvoke returns a boxed int, and
            // the direct cast unboxes it.
            int result = (int)compiledLambda.DynamicInvoke(_results.DagligResultat);

            return result.ToString();
        }

        /// <summary>
        /// Turns the single "=" used in rule text into the "==" equality operator. The second
        /// replace covers "kategori_nr= 11", written with no space before the sign, giving
        /// "kategori_nr == 11".
        /// </summary>
        private string ReplaceEqualsign(string inString)
        {
            string expressionToBeUsedInChecking = inString;

            if (expressionToBeUsedInChecking.Contains(" = "))
            {
                expressionToBeUsedInChecking = expressionToBeUsedInChecking.Replace(" = ", " == ");
            }

            if (expressionToBeUsedInChecking.Contains("nr= "))
            {
                expressionToBeUsedInChecking = expressionToBeUsedInChecking.Replace("nr= ", "nr == ");
            }

            return expressionToBeUsedInChecking;
        }

        /// <summary>
        /// Only the uppercase "AND" is converted to "&amp;&amp;". Other casings pass through
        /// untouched.
        /// </summary>
        private string ReplaceAND(string inString)
        {
            string expressionToBeUsedInChecking = inString;

            if (expressionToBeUsedInChecking.Contains("AND"))
            {
                expressionToBeUsedInChecking = expressionToBeUsedInChecking.Replace("AND", "&&");
            }

            return expressionToBeUsedInChecking;
        }

        /// <summary>
        /// Maps both the lowercase and the capitalised spelling to the row property name KategoriNr
        /// used by the parsed lambda.
        /// </summary>
        private string ReplaceKategori_nr(string inString)
        {
            string expressionToBeUsedInChecking = inString;

            if (expressionToBeUsedInChecking.Contains("kategori_nr"))
            {
                expressionToBeUsedInChecking = expressionToBeUsedInChecking.Replace("kategori_nr", "KategoriNr");
            }

            if (expressionToBeUsedInChecking.Contains("Kategori_nr"))
            {
                expressionToBeUsedInChecking = expressionToBeUsedInChecking.Replace("Kategori_nr", "KategoriNr");
            }

            return expressionToBeUsedInChecking;
        }

        /// <summary>
        /// Collapses every "--" into "-". For example, "JobbNr == --1" becomes "JobbNr == -1".
        /// </summary>
        private string ReplaceDoubleMinusSign(string inString)
        {
            string expressionToBeUsedInChecking = inString;

            if (expressionToBeUsedInChecking.Contains("--"))
            {
                expressionToBeUsedInChecking = expressionToBeUsedInChecking.Replace("--", "-");
            }

            return expressionToBeUsedInChecking;
        }


        /// <summary>
        /// Maps the three accepted spellings to the row property name JobbNr. Any other spelling is
        /// left as written.
        /// </summary>
        private string ReplaceJobb_nr(string inString)
        {
            string expressionToBeUsedInChecking = inString;

            if (expressionToBeUsedInChecking.Contains("jobb_nr"))
            {
                expressionToBeUsedInChecking = expressionToBeUsedInChecking.Replace("jobb_nr", "JobbNr");
            }

            if (expressionToBeUsedInChecking.Contains("Jobb_nr"))
            {
                expressionToBeUsedInChecking = expressionToBeUsedInChecking.Replace("Jobb_nr", "JobbNr");
            }

            if (expressionToBeUsedInChecking.Contains("Jobb_Nr"))
            {
                expressionToBeUsedInChecking = expressionToBeUsedInChecking.Replace("Jobb_Nr", "JobbNr");
            }

            return expressionToBeUsedInChecking;
        }
        /// <summary>
        /// Runs the stamp-processing steps in this fixed order. When `ue_behandle_stemp` returns 0,
        /// it stops immediately, so none of the later steps, including `generateMPSResults`, run.
        /// </summary>
        public void _ue_mps()

        {
            ue_avrund_stemp(true);
            int arbeidsplassIntervallRetur = ue_behandle_stemp(true);
            if (arbeidsplassIntervallRetur == 0)
            {
                return;
            }
            ue_pausesone(true);
            ue_tillegg_pause(true);
            ue_stemp_par_prod();
            ue_stemp_par_res_prod();
            this.multipleJobRegistrations();
            this.generateMPSResults();
        }
        /// <summary>
        /// Picks the overtime code for zone -1 and zone 2, stamps it onto the rows with category
        /// 11–15 in those zones, and applies minimum and maximum rules to each zone. It returns
        /// true only when `uof_FinnOtForEtter` succeeds and the two zones are not both governed by
        /// the same overtime code number.
        /// </summary>
        private bool ue_ot_minmaks_adskilt(int monstprod)
        {
            bool bOtMinMaksRader = false; // Return verdi
            bool bMinStartNormaltid = false;
            bool usesTransferRuleForRegistrationsBeforeWorkingHours;
            OvertidsKodeCargo otKodeForOtFoerForbruk;
            bool usesTransferRuleForRegistrationsAfterWorkingHours;
            OvertidsKodeCargo otKodeEtterForbruk;
            bool bMinStopNormaltid = false;
            bool bMinStartKalkulert = false;

            if (uof_FinnOtForEtter(out usesTransferRuleForRegistrationsBeforeWorkingHours, out otKodeForOtFoerForbruk,
                                                                    out usesTransferRuleForRegistrationsAfterWorkingHours, out otKodeEtterForbruk))
            {
                MinMaksCargo MinMaksForLengderOT = null;
                MinMaksCargo MinMaksForLengderKV = null;
                MinMaksCargo MinMaksForLengderOT_after = null;
                MinMaksCargo MinMaksForLengderKV_after = null;

                if (usesTransferRuleForRegistrationsBeforeWorkingHours)
                {
                    this._transferToCategoryForOvertimeBeforeWorkingHours = otKodeForOtFoerForbruk.OtOverTilKat;
                    _extraHoursCategoryUsedBeforeWorkingHours = otKodeForOtFoerForbruk.OtDeltid;

                    // `bMinStartNormaltid` becomes true when the before-zone minimum row has
                    // ForArbtid 1 and either MinBrukArbLengde is 1 or MinNorm has a non-zero time
                    // of day. This flag later decides which zone is processed first.
                    MinMaksForLengderOT = HentMinRad(monstprod, otKodeForOtFoerForbruk);

                    if (MinMaksForLengderOT != null)
                    {
                        if (MinMaksForLengderOT.ForArbtid == 1)
                        {
                            if (MinMaksForLengderOT.MinBrukArbLengde == 1)
                            {
                                bMinStartNormaltid = true;
                            }
                            else
                            {
                                if (MinMaksForLengderOT.MinNorm.TimeOfDay.TotalMinutes > 0)
                                {
                                    bMinStartNormaltid = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        bMinStartNormaltid = false;
                    }

                    MinMaksForLengderKV = HentMaxRad(monstprod, otKodeForOtFoerForbruk);
                }
                else
                {
                    usesTransferRuleForRegistrationsBeforeWorkingHours = false;
                    // With no transfer rule, the zone falls back to the overtime code numbered -1.
                    // First throws if OvertidskodeListe has no such code.
                    otKodeForOtFoerForbruk = _globalData.OvertidskodeListe.Values.First(x => x.OvertidskodeNr == -1);

                    if (_usesFixedOvertimeCode)
                    {
                        // A fixed overtime code replaces the fallback for the before zone unless
                        // its zone is 3. For the after zone, the exception below is zone 2.
                        if (_fixedOvertimeCodeZone != 3)
                        {
                            usesTransferRuleForRegistrationsBeforeWorkingHours = true;
                            otKodeForOtFoerForbruk = _fixedOvertimeCode;
                        }
                    }

                    // The fallback code is stamped at once on rows with category 11–15 in zone -1,
                    // even when the fixed code was not chosen.
                    foreach (var alleStempParRad in _temporaryResultsList.GetAllRowsOrderedByZone().Where(x => x.KategoriNr > 10 && x.KategoriNr < 16 && x.FravSone == -1))
                    {
                        alleStempParRad.OtKodeRad = otKodeForOtFoerForbruk;
                    }
                }

                if (usesTransferRuleForRegistrationsAfterWorkingHours)
                {
                    _extraHoursCategoryUsedAfterWorkingHours = otKodeEtterForbruk.OtDeltid;
                    this._transferToCategroryForOvertimeAfterWorkingHours = otKodeEtterForbruk.OtOverTilKat;
                }
                else
                {
                    otKodeEtterForbruk = _globalData.OvertidskodeListe.Values.First(x => x.OvertidskodeNr == -1);

                    if (_usesFixedOvertimeCode)
                    {
                        if (_fixedOvertimeCodeZone != 2)
                        {
                            usesTransferRuleForRegistrationsAfterWorkingHours = true;
                            otKodeEtterForbruk = _fixedOvertimeCode;
                        }
                    }

                    foreach (var alleStempParRad in _temporaryResultsList.GetAllRowsOrderedByZone().Where(x => x.KategoriNr > 10 && x.KategoriNr < 16 && x.FravSone == 2))
                    {
                        alleStempParRad.OtKodeRad = otKodeEtterForbruk;
                    }
                }

                bool flexRuleAfterHasChanged = false;
                // When both zones use transfer rules with the same code number, the code is stored
                // in `_lastUsedOvertimeCode` and the whole min/max block below is skipped. In that
                // case the method returns false.
                if (usesTransferRuleForRegistrationsBeforeWorkingHours && usesTransferRuleForRegistrationsAfterWorkingHours)
                {
                    if (otKodeForOtFoerForbruk.OvertidskodeNr == otKodeEtterForbruk.OvertidskodeNr)
                    {
                        flexRuleAfterHasChanged = true;
                        _lastUsedOvertimeCode = otKodeEtterForbruk;
                    }
                }

                if (!flexRuleAfterHasChanged)
                {
                    if (usesTransferRuleForRegistrationsBeforeWorkingHours)
                    {
                        // Re-stamps the before-zone rows. In the transfer-rule case, this is the
                        // first time they receive the code.
                        foreach (var alleStempParRad in _temporaryResultsList.GetAllRowsOrderedByZone().Where(x => x.KategoriNr > 10 && x.KategoriNr < 16 && x.FravSone == -1))
                        {
                            alleStempParRad.OtKodeRad = otKodeForOtFoerForbruk;
                        }
                    }

                    if (usesTransferRuleForRegistrationsAfterWorkingHours)
                    {
                        foreach (var alleStempParRad in _temporaryResultsList.GetAllRowsOrderedByZone().Where(x => x.KategoriNr > 10 && x.KategoriNr < 16 && x.FravSone == 2))
                        {
                            alleStempParRad.OtKodeRad = otKodeEtterForbruk;
                        }

                        MinMaksForLengderOT_after = HentMinRad(monstprod, otKodeEtterForbruk);


                        // `_noMinimumOvertimeRuleAfterWorkingHours` is set when the after-code's
                        // OtOverTilKat is not 2 and there is no usable minimum rule after working
                        // hours. That means no minimum row, a row with EtterArbtid other than 1,
                        // or MinBrukArbLengde 0 with a zero MinNorm. This method only ever sets
                        // the flag to true.
                        if (otKodeEtterForbruk.OtOverTilKat != 2)
                        {
                            if (MinMaksForLengderOT_after != null)
                            {
                                if (MinMaksForLengderOT_after.EtterArbtid == 1)
                                {
                                    if (MinMaksForLengderOT_after.MinBrukArbLengde == 0)
                                    {
                                        if (MinMaksForLengderOT_after.MinNorm.TimeOfDay.TotalMinutes == 0)
                                        {
                                            _noMinimumOvertimeRuleAfterWorkingHours = true;
                                        }
                                    }
                                }
                                else
                                {
                                    _noMinimumOvertimeRuleAfterWorkingHours = true;
                                }
                            }
                            else
                            {
                                _noMinimumOvertimeRuleAfterWorkingHours = true;
                            }
                        }

                        MinMaksForLengderKV_after = HentMaxRad(monstprod, otKodeEtterForbruk);

                    }

                    // When a before-zone minimum applies, zone 2 is processed before zone -1.
                    // Otherwise zone -1 goes first. Because both calls rewrite the shared row
                    // list, the order affects the result. In each zone, the maximum row is
                    // consulted only when no minimum row exists.
                    if (bMinStartNormaltid)
                    {
                        if (MinMaksForLengderOT_after != null)
                        {
                            if (MinMaksForLengderOT_after.EtterArbtid == 1)
                            {
                                ue_ot_minmaks_adskilt_for(otKodeEtterForbruk, monstprod, 2);
                                bMinStopNormaltid = true;
                            }
                        }
                        else
                        {
                            if (MinMaksForLengderKV_after != null)
                            {
                                if (MinMaksForLengderKV_after.EtterArbtid == 1)
                                {
                                    ue_ot_minmaks_adskilt_for(otKodeEtterForbruk, monstprod, 2);
                                    bMinStopNormaltid = true;
                                }
                            }
                        }

                        if (MinMaksForLengderOT != null)
                        {
                            if (MinMaksForLengderOT.ForArbtid == 1)
                            {
                                ue_ot_minmaks_adskilt_for(otKodeForOtFoerForbruk, monstprod, -1);
                                bMinStartKalkulert = true;
                            }
                        }
                        else
                        {
                            if (MinMaksForLengderKV != null)
                            {
                                if (MinMaksForLengderKV.ForArbtid == 1)
                                {
                                    ue_ot_minmaks_adskilt_for(otKodeForOtFoerForbruk, monstprod, -1);
                                    bMinStartKalkulert = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (MinMaksForLengderOT != null)
                        {
                            if (MinMaksForLengderOT.ForArbtid == 1)
                            {
                                ue_ot_minmaks_adskilt_for(otKodeForOtFoerForbruk, monstprod, -1);
                                bMinStartKalkulert = true;
                            }
                            else
                            {
                                // A before-zone minimum row that does not apply before working
                                // hours turns off flex for the before zone.
                                _flexBeforeWorkingHours = false;
                            }
                        }
                        else
                        {
                            if (MinMaksForLengderKV != null)
                            {
                                if (MinMaksForLengderKV.ForArbtid == 1)
                                {
                                    ue_ot_minmaks_adskilt_for(otKodeForOtFoerForbruk, monstprod, -1);
                                    bMinStartKalkulert = true;
                                }
                            }
                        }


                        if (MinMaksForLengderOT_after != null)
                        {
                            if (MinMaksForLengderOT_after.EtterArbtid == 1)
                            {
                                ue_ot_minmaks_adskilt_for(otKodeEtterForbruk, monstprod, 2);
                                bMinStopNormaltid = true;
                            }
                        }
                        else
                        {
                            if (MinMaksForLengderKV_after != null)
                            {
                                if (MinMaksForLengderKV_after.EtterArbtid == 1)
                                {
                                    ue_ot_minmaks_adskilt_for(otKodeEtterForbruk, monstprod, 2);
                                    bMinStopNormaltid = true;
                                }
                            }
                        }
                    }

                    // Runs `ue_deltid_mertid` only when `_otRuleZoneList` is set. The before zone
                    // takes rows in zone -1 plus zone 1, and the after zone takes rows in zone 2
                    // plus zone 1. Each call turns off flex for its zone afterwards.
                    if (_otRuleZoneList != null)
                    {
                        if (usesTransferRuleForRegistrationsBeforeWorkingHours)
                        {
                            if (!bMinStartKalkulert && (otKodeForOtFoerForbruk.OtDeltid == 2) && usesTransferRuleForRegistrationsAfterWorkingHours)
                            {
                                _flexBeforeWorkingHours = false;
                            }
                            List<IdsStempParTempRad> alleStempParTempRaderFOT = this._temporaryResultsList.GetAllRowsOrderedByZone().FindAll(x => x.FravSone == -1 || x.FravSone == 1);

                            ue_deltid_mertid(monstprod, alleStempParTempRaderFOT, otKodeForOtFoerForbruk, -1);
                            _flexBeforeWorkingHours = false;
                        }

                        if (usesTransferRuleForRegistrationsAfterWorkingHours)
                        {
                            if (!bMinStopNormaltid && (otKodeEtterForbruk.OtDeltid == 2) && usesTransferRuleForRegistrationsBeforeWorkingHours)
                            {
                                _flexAfterWorkingHours = false;
                            }
                            List<IdsStempParTempRad> alleStempParTempRaderETTERKV = this._temporaryResultsList.GetAllRowsOrderedByZone().FindAll(x => x.FravSone == 2 || x.FravSone == 1);

                            ue_deltid_mertid(monstprod, alleStempParTempRaderETTERKV, otKodeEtterForbruk, 2);
                            _flexAfterWorkingHours = false;
                            // After-zone flex is turned back on only when no minimum overtime rule
                            // applied after working hours.
                            if (_noMinimumOvertimeRuleAfterWorkingHours)
                            {
                                _flexAfterWorkingHours = true;
                            }
                        }
                    }
                    bOtMinMaksRader = true;
                }

            }
            return bOtMinMaksRader;
        }

        /// <summary>
        /// Applies one overtime code's minimum and maximum rows to a single zone (-1 or 2). The
        /// steps run in this order: minimum/maximum moves per category, part-time handling, then
        /// collapsing a zone whose total stays below the minimum length. It returns early when the
        /// zone has no rows, or when both OtRegnMin and OtRegnMaks are -2.
        /// </summary>
        private void ue_ot_minmaks_adskilt_for(OvertidsKodeCargo otkode, int monstprod, int sone)
        {
            bool bBruktDeltidIstempplassen = false;
            MinMaksCargo rMinMaksRadMIN = null;
            MinMaksCargo rMinMaksRadMAKS = null;
            int iMaksNormaltidOT = 0;
            int iMinOtTimer = 0;
            int iMinOtOverType = 0;
            bool bSkalKalkMaks = false;
            bool bSkalKalkMin = false;

            List<IdsStempParTempRad> alleStempParTempRader = this.HentRaderSone(monstprod, sone).ToList();
            if (alleStempParTempRader.Count > 0)
            {
                if (otkode != null)
                {
                    if (otkode.OtRegnMin == -2 && otkode.OtRegnMaks == -2)
                    {
                        return;
                    }
                    if (otkode.OtDeltid > 0)
                    {
                        bBruktDeltidIstempplassen = true;
                    }

                    rMinMaksRadMAKS = this.HentMaxRad(monstprod, otkode);
                    rMinMaksRadMIN = this.HentMinRad(monstprod, otkode);


                    // The maximum row supplies NormOverTil and a first MinOtGrense/MinOtTilKat. A
                    // minimum row, if present, overwrites the last two. Maximum rules are
                    // calculated only when OtRegnMaks is not -2 and the row applies to the zone
                    // being processed.
                    if (rMinMaksRadMAKS != null)
                    {
                        iMaksNormaltidOT = rMinMaksRadMAKS.NormOverTil;
                        iMinOtTimer = (int)rMinMaksRadMAKS.MinOtGrense.TimeOfDay.TotalMinutes;
                        iMinOtOverType = rMinMaksRadMAKS.MinOtTilKat;
                        if (otkode.OtRegnMaks != -2)
                        {
                            if ((sone == -1 && rMinMaksRadMAKS.ForArbtid == 1) || (sone == 2 && rMinMaksRadMAKS.EtterArbtid == 1))
                            {
                                bSkalKalkMaks = true;
                            }
                        }
                    }

                    // A zero NormOverTil falls back to 11. This value is passed to
                    // `uof_FlyttResultat` in the same position where `ue_ot_maks_adskilt` passes
                    // the target category.
                    if (iMaksNormaltidOT == 0)
                    {
                        iMaksNormaltidOT = 11;
                    }

                    if (rMinMaksRadMIN != null)
                    {
                        if (otkode.OtRegnMin != -2)
                        {
                            if ((sone == -1 && rMinMaksRadMIN.ForArbtid == 1) || (sone == 2 && rMinMaksRadMIN.EtterArbtid == 1))
                            {
                                bSkalKalkMin = true;
                            }
                        }
                        iMinOtTimer = (int)rMinMaksRadMIN.MinOtGrense.TimeOfDay.TotalMinutes;
                        iMinOtOverType = rMinMaksRadMIN.MinOtTilKat;
                    }


                    #region "KalkMin"
                    // For categories 10 to 13, `ue_ot_min_adskilt` decides whether the minimum
                    // still applies, and its result is also passed to the maximum step. After the
                    // loop, `bSkalKalkMin` holds the result for category 13, which then gates the
                    // length step below.
                    if (bSkalKalkMin)
                    {
                        for (int kategori = 10; kategori < 14; kategori++)
                        {
                            bSkalKalkMin = ue_ot_min_adskilt(sone, iMaksNormaltidOT, otkode, rMinMaksRadMIN, kategori, monstprod);
                            if (kategori == 10 && !bSkalKalkMin)
                            {
                                // If the minimum does not apply for category 10, a before-zone
                                // code other than -1 without part time moves the whole ResultatMin
                                // of the KategoriNr 1 row. For example, 45 minutes in that row all
                                // move, and before-zone flex is turned off.
                                if (otkode.OvertidskodeNr != -1 && sone == -1 && !bBruktDeltidIstempplassen)
                                {
                                    IdsStempParTempRad stempRad = alleStempParTempRader.Find(x => x.KategoriNr == 1);
                                    if (stempRad != null)
                                    {
                                        var minutesInStartPass = stempRad.ResultatMin;
                                        uof_FlyttResultat(sone, stempRad, minutesInStartPass, iMaksNormaltidOT, alleStempParTempRader, otkode);
                                        _flexBeforeWorkingHours = false;
                                    }
                                }
                            }
                            if (bSkalKalkMaks)
                            {
                                ue_ot_maks_adskilt(monstprod, sone, otkode, rMinMaksRadMAKS, kategori, bSkalKalkMin);
                            }
                        }
                    }
                    else
                    {
                        if (otkode.OvertidskodeNr != -1 && sone == -1 && !bBruktDeltidIstempplassen)
                        {
                            IdsStempParTempRad stempRad = alleStempParTempRader.Find(x => x.KategoriNr == 1);
                            if (stempRad != null)
                            {
                                var minutesInStartPass = stempRad.ResultatMin;
                                uof_FlyttResultat(sone, stempRad, minutesInStartPass, iMaksNormaltidOT, alleStempParTempRader, otkode);
                                _flexBeforeWorkingHours = false;
                            }
                        }
                        if (bSkalKalkMaks)
                        {
                            for (int kategori = 10; kategori < 14; kategori++)
                            {
                                ue_ot_maks_adskilt(monstprod, sone, otkode, rMinMaksRadMAKS, kategori, false);
                            }
                        }

                    }
                    #endregion

                    #region "Deltid"
                    // Part-time codes (OtDeltid > 0) process this zone plus zone 1. The call uses
                    // `_lastUsedOvertimeCode`, not otkode, and for monstprod 0 in a scheme with
                    // flex zones, it first turns off that zone's flex flag.
                    if (bBruktDeltidIstempplassen)
                    {
                        if (monstprod == 0 && this._schemeHasFlexitimeZones)
                        {
                            if (sone == -1)
                            {
                                _flexBeforeWorkingHours = false;
                            }
                            if (sone == 2)
                            {
                                _flexAfterWorkingHours = false;
                            }
                        }
                        List<IdsStempParTempRad> alleStPaTempRaderSOne = this._temporaryResultsList.GetAllRowsOrderedByZone().FindAll(x => x.FravSone == sone || x.FravSone == 1);

                        this.ue_deltid_mertid(monstprod, alleStPaTempRaderSOne, this._lastUsedOvertimeCode, sone);
                    }

                    #endregion

                    #region "Lengde"
                    if (bSkalKalkMin || bSkalKalkMaks)
                    {
                        // If the zone's rows total fewer minutes than MinOtGrense, they are merged
                        // into one copy of the first row, recategorised to MinOtTilKat. For
                        // example, a 60-minute limit with rows of 20 and 15 minutes gives a single
                        // 35-minute row with Resultat 35/60 ≈ 0.583 and BerTidsTypeNr 0.
                        if (iMinOtTimer > 0)
                        {
                            List<IdsStempParTempRad> stemppar = this.HentRaderSone(monstprod, sone).ToList();
                            int totMinOt = stemppar.Sum(x => x.ResultatMin);
                            if (iMinOtTimer > totMinOt)
                            {
                                long arbeidsplassNr = stemppar.First().JobbNr;
                                IdsStempParTempRad newR = stemppar.First().Copy();
                                newR.KategoriNr = iMinOtOverType;
                                newR.Resultat = totMinOt / 60.0;
                                newR.ResultatMin = totMinOt;
                                newR.BerTidsTypeNr = 0;
                                // Every original row of the zone is removed before the merged row
                                // is added, so the total minutes stay the same and are not counted
                                // twice.
                                for (int i = 0; i < stemppar.Count(); i++)
                                {
                                    _temporaryResultsList.Remove(stemppar[i]);
                                }
                                _temporaryResultsList.Add(newR);
                            }
                        }
                    }
                    #endregion

                }
            }
        }

        /// <summary>
        /// Caps one category in one zone and moves the excess onward. Normal time over the limit
        /// moves to NormOverTil, and overtime categories 11, 12 and 13 over MaksOt1/2/3 move to the
        /// next category number. A kategori equal to SystemOTKategoriKode.overtid is handled as
        /// normal time.
        /// </summary>
        private void ue_ot_maks_adskilt(int monstprod, int sone, OvertidsKodeCargo otkode, MinMaksCargo minmaksRad, int kategori, bool Mintimekrav)
        {
            int overtiKategori = kategori;
            int ot_maks = 0;
            int totMinOt = 0;
            int totMinMaksOt = 0;
            if (overtiKategori == (int)SystemOTKategoriKode.overtid)
            {
                overtiKategori = CalculatorConstants.Category1_NormalTime;
            }
            List<IdsStempParTempRad> alleStemppar = this._temporaryResultsList.GetAllRowsForJobType(monstprod);
            switch (overtiKategori)
            {
                case CalculatorConstants.Category1_NormalTime:
                    // The normal-time cap is either the work-hours length for monstprod or the
                    // MaksNorm time of day, in minutes. A cap of 0 means nothing is moved.
                    if (minmaksRad.MaksBrukArbLengde == 1)
                    {
                        ot_maks = GetWorkHoursLenght(monstprod);
                    }
                    else
                    {
                        ot_maks = (int)minmaksRad.MaksNorm.TimeOfDay.TotalMinutes;
                    }
                    if (ot_maks > 0)
                    {
                        int ot_mot_kat = minmaksRad.NormOverTil;
                        if (ot_mot_kat == 0)
                        {
                            ot_mot_kat = CalculatorConstants.Category11_Overtime50;
                        }
                        // The excess is the zone's normal time, including zone 1 rows and
                        // JukseNorm, minus the cap. For example, 540 − 480 = 60 minutes to move. A
                        // negative value means the zone is under the cap.
                        totMinMaksOt = FinnNormaltidIsonen(alleStemppar, sone);
                        totMinOt = totMinMaksOt - ot_maks;


                        List<IdsStempParTempRad> alleStempParTempRaderSOne = alleStemppar.FindAll(x => x.FravSone == sone);

                        // With monstprod 0 and flex zones, the zone's flex flag is cleared in
                        // every case except one: the zone is under the cap and Mintimekrav is
                        // true.
                        if (monstprod == 0 && this._schemeHasFlexitimeZones && totMinOt >= 0)
                        {

                            if (sone == -1)
                            {
                                _flexBeforeWorkingHours = false;
                            }
                            if (sone == 2)
                            {
                                _flexAfterWorkingHours = false;
                            }
                        }
                        else if (monstprod == 0 && this._schemeHasFlexitimeZones && totMinOt < 0 && !Mintimekrav) //Flex fører til tap
                        {
                            if (sone == -1)
                            {
                                _flexBeforeWorkingHours = false;
                            }
                            if (sone == 2)
                            {
                                _flexAfterWorkingHours = false;
                            }
                        }

                        if (totMinOt > 0)
                        {
                            List<IdsStempParTempRad> alleStempParTempRaderKat1 = alleStempParTempRaderSOne.FindAll(x => x.KategoriNr == CalculatorConstants.Category1_NormalTime);
                            //Flytt på sonen først
                            int normaltidIKategori = 0;
                            int ot_mot_kat_rad = 0;
                            // Zone -1 rows are walked in reverse list order. Each row gives up at
                            // most its own ResultatMin. With 60 minutes to move and rows of 40 and
                            // 30, the first row gives all 40 and the second gives 20.
                            if (alleStempParTempRaderKat1.Any())
                            {
                                if (sone == -1)
                                {
                                    alleStempParTempRaderKat1.Reverse();
                                }
                                foreach (var stempRad in alleStempParTempRaderKat1)
                                {
                                    // A row's own NormOverTil takes precedence as the target
                                    // category. Otherwise the minimum/maximum row's value is used,
                                    // defaulting to Category11_Overtime50.
                                    if (stempRad.NormOverTil > 0)
                                    {
                                        ot_mot_kat_rad = stempRad.NormOverTil;
                                    }
                                    else
                                    {
                                        ot_mot_kat_rad = ot_mot_kat;
                                    }

                                    normaltidIKategori = stempRad.ResultatMin;
                                    if (normaltidIKategori > totMinOt)
                                    {
                                        normaltidIKategori = totMinOt;
                                        totMinOt = 0;
                                    }
                                    else
                                    {
                                        totMinOt = totMinOt - normaltidIKategori;
                                    }

                                    uof_FlyttResultat(sone, stempRad, normaltidIKategori, ot_mot_kat_rad, alleStempParTempRaderSOne, otkode);

                                    if (totMinOt == 0)
                                    {
                                        break;
                                    }
                                }
                            }
                            #region Hvis fant ikke nok under sonen, flytt på hele perioden
                            // Whatever could not be taken from the zone's own normal-time rows is
                            // moved as one amount from a single normal-time row in the zone or in
                            // zone 1. That row is the first in the list for zone -1 and the last
                            // for zone 2.
                            if (totMinOt > 0)
                            {
                                List<IdsStempParTempRad> HELEPERIODEN = alleStemppar.FindAll(x => (x.FravSone == sone || x.FravSone == 1) && x.KategoriNr == CalculatorConstants.Category1_NormalTime);


                                if (HELEPERIODEN.Any())
                                {
                                    IdsStempParTempRad firstNormalTime = null;

                                    if (sone == -1)
                                    {


                                        firstNormalTime = HELEPERIODEN.FirstOrDefault(x => (x.FravSone == sone || x.FravSone == 1) && x.KategoriNr == CalculatorConstants.Category1_NormalTime);
                                    }
                                    else
                                    {
                                        firstNormalTime = HELEPERIODEN.LastOrDefault(x => (x.FravSone == sone || x.FravSone == 1) && x.KategoriNr == CalculatorConstants.Category1_NormalTime);
                                    }

                                    if (firstNormalTime != null)
                                    {
                                        if (firstNormalTime.NormOverTil > 0)
                                        {
                                            ot_mot_kat_rad = firstNormalTime.NormOverTil;
                                        }
                                        else
                                        {
                                            ot_mot_kat_rad = ot_mot_kat;
                                        }
                                        uof_FlyttResultat(sone, firstNormalTime, totMinOt, ot_mot_kat_rad, HELEPERIODEN, otkode);

                                    }
                                }
                            }
                            #endregion
                        }

                    }
                    break;
                case CalculatorConstants.Category11_Overtime50:
                    ot_maks = (int)minmaksRad.MaksOt1.TimeOfDay.TotalMinutes;
                    break;
                case CalculatorConstants.Category12_Overtime100:
                    ot_maks = (int)minmaksRad.MaksOt2.TimeOfDay.TotalMinutes;
                    break;
                case CalculatorConstants.Category13_Overtime133:
                    ot_maks = (int)minmaksRad.MaksOt3.TimeOfDay.TotalMinutes;
                    break;
                default:
                    break;
            }
            // For overtime categories, the zone's rows in that category are summed and compared
            // with the cap. For example, 150 minutes against a 120-minute MaksOt1 moves 30 minutes
            // from the first matching row to kategori + 1.
            if (kategori == CalculatorConstants.Category11_Overtime50 || kategori == CalculatorConstants.Category12_Overtime100 || kategori == CalculatorConstants.Category13_Overtime133)
            {
                if (ot_maks > 0)
                {
                    List<IdsStempParTempRad> alleStpaTempRaderSoneKat = alleStemppar.FindAll(x => x.FravSone == sone && x.KategoriNr == kategori);
                    if (alleStpaTempRaderSoneKat.Any())
                    {
                        totMinMaksOt = 0;
                        for (int i = 0; i < alleStpaTempRaderSoneKat.Count; i++)
                        {
                            totMinMaksOt = totMinMaksOt + alleStpaTempRaderSoneKat[i].ResultatMin;
                        }
                        totMinOt = totMinMaksOt - ot_maks;
                        if (totMinOt > 0)
                        {
                            uof_FlyttResultat(sone, alleStpaTempRaderSoneKat[0], totMinOt, kategori + 1, alleStpaTempRaderSoneKat, otkode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds ResultatMin and JukseNorm for every normal-time row in the given zone or in zone 1.
        /// For example, rows of 200+10 and 100+0 give 310. With no matching rows, it returns 0.
        /// </summary>
        private int FinnNormaltidIsonen(List<IdsStempParTempRad> alleStempParTempRader, int sone)
        {
            int NormaltidenIIsoneMinutter = 0;
            IEnumerable<IdsStempParTempRad> NormaltidenIIsone = alleStempParTempRader.Where(x => (x.FravSone == sone || x.FravSone == 1) && x.KategoriNr == CalculatorConstants.Category1_NormalTime);
            if (NormaltidenIIsone != null)
            {
                foreach (IdsStempParTempRad rad in NormaltidenIIsone)
                {
                    NormaltidenIIsoneMinutter = NormaltidenIIsoneMinutter + rad.ResultatMin + rad.JukseNorm;
                }
            }

            return NormaltidenIIsoneMinutter;
        }

    }
}
