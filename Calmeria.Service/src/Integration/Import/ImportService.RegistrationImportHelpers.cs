using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Registrering;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Integration.Export;

namespace Calmeria.Service.Integration.Import
{
    /// <summary>
    /// Imports data from external systems and specifically two (?) import types;
    /// 1) standard outside text-file import based on XML-definitions, i.e. ConversionDefinitionCargo.
    /// 2) Other custom imports, for eample BPW-XML-files, Sykepengegrunnlag, ExternalData...
    /// </summary>
    public partial class ImportService : IntegrationBase
    {
        #region Members

        private readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ImportService));
        private bool _isValidXml = true;

        private readonly GrunndataService _grunndataService = new GrunndataService();
        private string _searchPattern = String.Empty;

        #endregion

        #region Private

        /// <summary>
        /// Validates a staffing code is valid, a none-error
        /// </summary>
        /// <param name="codeType"></param>
        /// <param name="conversionCode"></param>
        /// <param name="senderCode"></param>
        /// <returns>-1001 if code is not found!. Otherwise a valid code, e.g. empty, 0 or higher.</returns>
        private int FindInLists(KodeTypeEnum codeType, string conversionCode, string senderCode)
        {
            Log.TraceEntry(codeType, conversionCode, senderCode);
            int stemplingsKode = SupportLibrary.Constants.CONVERSION_CODE_ERROR;

            try
            {
                // A conversion code means the sender code must be mapped through the conversion
                // table; without one the sender code is taken to be the stamping code itself.
                if (!string.IsNullOrEmpty(conversionCode))   //Militry overtime => WinTid 4
                {
                    stemplingsKode = GetWintidCodefromlist(senderCode, conversionCode);
                }
                else //Normal XML-transfer
                {
                    // A non-numeric sender code throws here and is caught below, so the method
                    // returns the error code rather than failing the import.
                    stemplingsKode = Convert.ToInt32(senderCode);
                }

                // Only a code that converted can be checked against the lists; otherwise the error
                // code is returned unchanged.
                if (stemplingsKode != SupportLibrary.Constants.CONVERSION_CODE_ERROR)
                {

                    // Code types other than absence and overtime return the converted code without
                    // any list check.
                    switch (codeType)
                    {
                        case KodeTypeEnum.Fravaerskode:
                            //A code that is code must outside the range of 7 - 12 (working and break codes)
                            if (!_absenceCodeList.ContainsKey(stemplingsKode)) stemplingsKode = SupportLibrary.Constants.CONVERSION_CODE_ERROR;
                            break;
                        case KodeTypeEnum.Overtidskode:
                            if (!_overTimeCodeList.ContainsKey(stemplingsKode)) stemplingsKode = SupportLibrary.Constants.CONVERSION_CODE_ERROR;
                            break;                       
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only traced, so callers must test the result against
                // CONVERSION_CODE_ERROR rather than expect an exception.
                Log.TraceCatch(ex);
            }
            Log.TraceExit(stemplingsKode);
            return stemplingsKode;
        }

        /// <summary>
        /// Retreives a WinTid code (stemplingkode) from a list by looking at code column and table number
        /// </summary>
        /// <param name="kodeAvsender">Code table 112 and table 22</param>
        /// <param name="tabellNr">use fixed number,  1112 for break out info and 2202 overtime</param>
        /// <remarks>
        /// Hardcoded conversion codes must be avoided (like fanatical, to save another call to DB, which is already stored in memory in a List)!!!
        /// </remarks>
        /// <returns></returns>
        private int GetWintidCodefromlist(string kodeAvsender, string tabellNr)
        {
            //Fetching from list (in memory), which came from the database (see GrunndataService.ListKonvertingKoder() method)

            GrunndataService mySvc = new GrunndataService();
            int kode = SupportLibrary.Constants.CONVERSION_CODE_ERROR;
            // The first entry matching both table number and sender code wins; when nothing
            // matches, the error code is returned.
            foreach (KonversionKoderCargo cargo in mySvc.ListKonvertingKoder())
            {
                // Both comparisons are exact string equality, so case or padding differences in
                // either value give no match.
                if ((cargo.TabellNr == tabellNr) && (cargo.KodeAvsender == kodeAvsender))
                {
                    kode = cargo.KodeWintid;
                    break;
                }
            }
            return kode;
        }

        private EmployeePositionCargo GetEmployeePositionCargo(long positionId, int cardNo)
        {
            Log.TraceEntry(positionId, cardNo);
            //Could have used the already validated employee cargos
            EmployeeService myEmployeeService = new EmployeeService();
            EmployeePositionCargo result = null;
            try
            {
                // -1 marks an absent position id or card number; the position id takes priority,
                // and when both are -1 the result stays null.
                if (positionId != -1L)
                {
                    result = myEmployeeService.GetEmployeePositionCargo(positionId);
                }
                else if (cardNo != -1)
                {
                    result = myEmployeeService.GetPositionCargoByCardNumber(cardNo);
                }
            }
            catch (Exception ex)
            {
                // Lookup failures are only traced and give null, so callers must handle a null
                // position.
                Log.TraceCatch(ex);
            }
            
            Log.TraceExit(result);
            return result;
        }


        /// <summary>
        /// 14 chars like 01022011070000 is a valid tidtakst
        /// </summary>
        /// <param name="clockTime"></param>
        /// <returns></returns>
        private DateTime FormDate(string clockTime)
        {
            DateTime time1;
            // Any length other than 14 skips parsing and yields the WinTid minimum date; a null
            // clockTime throws here instead.
            if (clockTime.Length == 14)
            {
                // Layout is ddMMyyyyHHmmss, so "01022011070000" becomes 1 February 2011 07:00:00.
                // Non-digit text makes Convert.ToInt32 throw, and an impossible day or month makes
                // the DateTime constructor throw; neither is caught in this method.
                int dd = Convert.ToInt32(clockTime.Substring(0, 2));
                int mm = Convert.ToInt32(clockTime.Substring(2, 2));
                int yyyy = Convert.ToInt32(clockTime.Substring(4, 4));

                int hh = Convert.ToInt32(clockTime.Substring(8, 2));
                int mi = Convert.ToInt32(clockTime.Substring(10, 2));
                int ss = Convert.ToInt32(clockTime.Substring(12, 2));
                time1 = new DateTime(yyyy, mm, dd, hh, mi, ss);
            }
            else
            {
                time1 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            }
            return time1;
        }

        /// <summary>
        /// Assigns values to cargo
        /// </summary>
        /// <param name="registeringCargo"></param>
        /// <param name="stemplingType"></param>
        /// <param name="stemplingCode"></param>
        /// <param name="time1"></param>
        /// <returns></returns>
        private RegistreringCargo AssignToCargo(RegistreringCargo registeringCargo,
                                                string stemplingType,
                                                int stemplingCode,
                                                DateTime time1)
        {
            Log.TraceEntry(registeringCargo, stemplingType, stemplingCode, time1);
            // The same cargo instance is changed in place and also returned.
            registeringCargo.RegistrationType = stemplingType;
            registeringCargo.StempKode = stemplingCode;
            registeringCargo.RegistrationDateAndTime = time1;
            Log.TraceExit(registeringCargo);
            return registeringCargo;
        }


        #endregion
    }
}
