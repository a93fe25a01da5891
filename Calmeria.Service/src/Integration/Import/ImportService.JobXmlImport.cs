/*
 * Imports jobs from an XML file. ParseJobXml loads the file, checks the Type in the Header if one
 * is present, and turns each Job element into a JobbCargo that JobbService creates or updates. Up
 * to five pfield cargos are saved along with each job. A record's key comes from JobId; when JobId
 * is missing or blank, it comes from an existing job matched on the pfield numbers, or else from a
 * key built from the current time. Every record is checked field by field and saved only if all
 * checks pass, so one bad record is logged and skipped while the others go on. Work-center groups
 * gathered from saved records go to IntegrationServiceNortavel once, after the loop.
 */
namespace Calmeria.Service.Integration.Import
{
    // PSA - Import
    // ReSharper disable one AssignNullToNotNullAttribute
    using Jobb;
    using SupportLibrary.Logging;
    using SupportLibrary.SupportLib;
    using Calmeria.Cargo;
    using Calmeria.Cargo.Felles;
    using Calmeria.Cargo.Jobb;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml;

    /*
        Header XML format looks like 
        <?xml version="1.0" encoding="UTF-8"?>
        <Header>
            <Date>01.01.2021 13:24:09</Date>
            <Sender>ExternalSystem</Sender>
            <Type>Job Import</Type>
        </Header>
        <Job>
            <JobId>411763</JobId>
            <JobNumber>12</JobNumber>
            <JobName>Skruv</JobName>
            <Pfield1No>Vær</Pfield1No>
            <Pfield1Name>Vær</Pfield1Name>
            <Pfield2No>Lav</Pfield2No>
            <Pfield2Name>Lav</Pfield2Name>
            <Pfield3No>Lavce</Pfield3No>
            <Pfield3Name>LavceName</Pfield3Name>
            <Pfield4No>Lavce4</Pfield4No>
            <Pfield4Name>Lavce4Name</Pfield4Name>
            <Pfield5No>Lavce</Pfield5No>
            <Pfield5Name>Lavce Name</Pfield5Name>
            <JobStatus>0</JobStatus>
            <JobBudget>200</JobBudget>
            <JobPlannedStartDate>01/31/2021</JobPlannedStartDate>
            <JobPlannedEndDate>09/25/2020</JobPlannedEndDate>
            <JobCardPrintedOut>1</JobCardPrintedOut>
            <JobCompleted>70</JobCompleted>
            <Finished>0</Finished>
            <Approved>1</Approved>
            <Transferred>1</Transferred>
            <JobProducedNumber>0</JobProducedNumber>
            <ResponsibleEmployeeId>43</ResponsibleEmployeeId>
        </Job>
     */
    public partial class ImportService : IntegrationBase
    {
        #region Methods

        /// <summary>
        /// Returns true only when three things hold: the header check passes, every Job record
        /// imports, and no exception reaches the outer catch. A rejected record makes the result
        /// false but does not stop the records after it. The method reads the shared lookups
        /// _pfieldList1 to _pfieldList5 and _jobliste from the rest of the partial class. It adds
        /// each newly saved job to _jobliste, so later records in the same file can see it.
        /// </summary>
        private bool ParseJobXml(FileInfo file)
        {
            Log.TraceEntry(file);
            string fileFullPath = file.FullName;
            // validXMLFile decides whether the Job loop runs at all. isTransactionSuccessfull is
            // the return value; it starts true and is only ever cleared, at the header check, on a
            // rejected record, or in the outer catch.
            bool validXMLFile = true;
            bool isTransactionSuccessfull = true;
            // With XmlResolver set to null, XmlDocument does not fetch outside resources that the
            // file refers to, such as external DTDs or entities.
            XmlDocument xmlDoc = new XmlDocument { XmlResolver = null };
            Calmeria.Service.Jobb.JobbService jobService = new Calmeria.Service.Jobb.JobbService();
            // These counters feed the summary log after the loop, where the failed count is total
            // minus success. totalTransaction also serves as the 1-based record number in the
            // per-record error messages.
            int totalTransaction = 0, successTransaction = 0;
            // The key of the job the current record maps to. It is reset to zero for each record,
            // and zero means no key has been chosen yet.
            long keyStarter = 0;

            // Maps a work-center value to a map of pfield1 number to pfield1 name. It is filled
            // only from records that were saved, and it is sent to the Nortavel update in one call
            // after all records.
            Dictionary<string, Dictionary<string, string>> nortavelData = new Dictionary<string, Dictionary<string, string>>();
            string workCenter = null;

            try
            {
                // Load xml document from path
                xmlDoc.Load(fileFullPath);

                // Check for xml root element "Header / Type"
                XmlNodeList xmlHeaderList = xmlDoc.GetElementsByTagName("Header");
                // A file with no Header element at all is still accepted and its Job records are
                // parsed. Only a Header whose Type child holds some other text rejects the file.
                if (xmlHeaderList.Count > 0)
                {
                    // Loop each element and check for node with name as "Type" and check its value is "Job Import"
                    foreach (XmlNode node in xmlHeaderList[0])
                    {
                        // Date and Sender are accepted but their values are not used. Header
                        // children with any other name fall through the switch with no effect.
                        switch (node.Name)
                        {
                            case "Date":
                                break;

                            case "Sender":
                                break;

                            case "Type":
                                // The comparison is ordinal and ignores case, so "job import"
                                // passes. Any other spelling or extra whitespace, such as "Job
                                // Import " with a trailing space, fails.
                                if (string.Compare(node.InnerText, "Job Import", StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    Log.Error("Invalid Job Import Type - Invalid XML File: " + fileFullPath);
                                    validXMLFile = false;
                                }
                                break;
                        }
                        // Leaving the header loop on a bad Type keeps validXMLFile false. No Job
                        // element is then read and the method returns false.
                        if (!validXMLFile)
                        {
                            isTransactionSuccessfull = false;
                            break;
                        }
                    }
                }

                // Begining of XML Job parse		
                if (validXMLFile)
                {
                    // GetElementsByTagName returns Job elements at any depth, in document order,
                    // not just children of the root. Elements with other names such as JobId do
                    // not match, because the name must be exact.
                    XmlNodeList xmlJobList = xmlDoc.GetElementsByTagName("Job");

                    // Temporary vars so that keys generated within the same second stay unique
                    int tempSecond = -1;
                    // Both values live across all records of this file. tempSecond holds the
                    // seconds value of the last key built from the time. tempMiSecond is the
                    // counter added to the next such key within that same second.
                    int tempMiSecond = 0;

                    foreach (XmlNode node in xmlJobList)
                    {
                        // Counts only PfieldNNo elements that carry text. A record with none of
                        // them is rejected after the child loop, even if its other fields are
                        // valid.
                        int columnValuesStoredInDB = 0;
                        // One flag is shared by all five pfields. Each PfieldNNo sets or clears
                        // it, and a PfieldNName applies its text only while the flag is set. So
                        // each Name element must come after its own No element, as in the sample
                        // above.
                        bool validPfield = false;
                        // Any failed field check clears this flag. Once it is false the child loop
                        // stops, and nothing from the record is saved.
                        bool isValidXMLRecord = true;
                        // Stays true when the record has a JobId with text. It turns false when
                        // JobId is missing or empty, which switches key lookup over to the pfield
                        // numbers.
                        bool isJobNameExistOrBlank = true;
                        // Decides between building a new JobbCargo that has only the key set and
                        // loading the stored job through HentJobb.
                        bool jobExist = false;
                        JobbCargo jobcargo = null;
                        // Each of these is filled either by the up-front lookup of pfield numbers
                        // or while its PfieldNNo element is read. Every non-null one is saved
                        // before the job.
                        PfeltCargo pfield1 = null;
                        PfeltCargo pfield2 = null;
                        PfeltCargo pfield3 = null;
                        PfeltCargo pfield4 = null;
                        PfeltCargo pfield5 = null;

                        // to avoid duplicate try to find via number
                        string pfield1No = string.Empty;
                        string pfield2No = string.Empty;
                        string pfield3No = string.Empty;
                        string pfield4No = string.Empty;
                        string pfield5No = string.Empty;

                        // Resetting keyStarter here means a key chosen for the previous record
                        // never carries over to this one.
                        totalTransaction++;
                        keyStarter = 0;
                        try
                        {
                            //Check XML record for job id..
                            XmlNode jobId = node.SelectSingleNode("JobId");
                            // A missing JobId element and an empty one are treated the same way.
                            if (jobId == null)
                            {
                                isJobNameExistOrBlank = false;
                            }
                            else if (string.IsNullOrEmpty(jobId.InnerText))
                            {
                                isJobNameExistOrBlank = false;
                            }

                            // check whether job already exist using pfields
                            if (!isJobNameExistOrBlank)
                            {
                                // Only records without a usable JobId read the pfield numbers up
                                // front. The numbers serve two purposes: finding existing pfield
                                // cargos by Nr in the matching _pfieldListN, and searching for a
                                // stored job that carries these numbers. FirstOrDefault uses an
                                // exact, case-sensitive string match and returns null when nothing
                                // matches.
                                var result = node.SelectSingleNode("Pfield1No");
                                if (result != null)
                                {
                                    pfield1No = result.InnerText;
                                    pfield1 = _pfieldList1.Values.FirstOrDefault(delegate (PfeltCargo pfield)
                                    {
                                        return pfield.Nr == pfield1No;
                                    });
                                }

                                result = node.SelectSingleNode("Pfield2No");
                                if (result != null)
                                {
                                    pfield2No = result.InnerText;
                                    pfield2 = _pfieldList2.Values.FirstOrDefault(delegate (PfeltCargo pfield)
                                    {
                                        return pfield.Nr == pfield2No;
                                    });
                                }

                                result = node.SelectSingleNode("Pfield3No");
                                if (result != null)
                                {
                                    pfield3No = result.InnerText;
                                    pfield3 = _pfieldList3.Values.FirstOrDefault(delegate (PfeltCargo pfield)
                                    {
                                        return pfield.Nr == pfield3No;
                                    });
                                }

                                result = node.SelectSingleNode("Pfield4No");
                                if (result != null)
                                {
                                    pfield4No = result.InnerText;
                                    pfield4 = _pfieldList4.Values.FirstOrDefault(delegate (PfeltCargo pfield)
                                    {
                                        return pfield.Nr == pfield4No;
                                    });
                                }

                                result = node.SelectSingleNode("Pfield5No");
                                if (result != null)
                                {
                                    pfield5No = result.InnerText;
                                    pfield5 = _pfieldList5.Values.FirstOrDefault(delegate (PfeltCargo pfield)
                                    {
                                        return pfield.Nr == pfield5No;
                                    });
                                }
                                // A pfield missing from the record is passed as an empty string.
                                // So the search always receives an entry for all five pfield
                                // types.
                                PfeltNrOgVerdiListe pfeltNrOgVerdiListe = new PfeltNrOgVerdiListe
                                {
                                    { PfeltTypeEnum.pfelt1, pfield1No },
                                    { PfeltTypeEnum.pfelt2, pfield2No },
                                    { PfeltTypeEnum.pfelt3, pfield3No },
                                    { PfeltTypeEnum.pfelt4, pfield4No },
                                    { PfeltTypeEnum.pfelt5, pfield5No }
                                };

                                // The result is handled by match count. With no match, a new key
                                // is built from the time. With exactly one match, that job's key
                                // is reused and the job is marked as existing. With more than one
                                // match, keyStarter stays zero and the JobId path below runs; a
                                // missing JobId then throws there, an empty one fails to convert,
                                // and the inner catch rejects the record.
                                LongIdOgStrengListe matchingJobs = jobService.ListJobberMedPfeltListe(pfeltNrOgVerdiListe, true);
                                if (matchingJobs.Count == 0)
                                {
                                    DateTime time = DateTime.Now;
                                    // Worked example: 31 Jan 2021 13:24:09 gives
                                    // "202101311324090000". In a DateTime format, '0' is not a
                                    // specifier, so it is copied as is. That leaves four low
                                    // decimal digits free for the counter, and the value fits
                                    // easily in a long.
                                    keyStarter = Convert.ToInt64(time.ToString("yyyyMMddHHmmss0000"));
                                    int localTime = time.Second;
                                    // The counter restarts at zero whenever the seconds value
                                    // differs from the previous time-based key. For example, three
                                    // keyless records in second 09 get keys ending 090000, 090001
                                    // and 090002, and the next one in second 10 ends in 100000.
                                    if (localTime != tempSecond)
                                    {
                                        tempMiSecond = 0;
                                    }

                                    keyStarter = keyStarter + tempMiSecond;
                                    tempSecond = localTime;
                                    tempMiSecond++;
                                }
                                else if (matchingJobs.Count == 1)
                                {
                                    // With one match, LastOrDefault returns that single entry, and
                                    // its Key is the stored job's number.
                                    keyStarter = matchingJobs.LastOrDefault().Key;
                                    jobExist = true;
                                }
                            }

                            // keyStarter is still zero here when the record has a JobId, or when
                            // several jobs matched. Convert.ToInt64 then parses JobId; non-numeric
                            // text throws and the inner catch rejects the record. The existence
                            // check against _jobliste also sees jobs added earlier from this same
                            // file.
                            if (keyStarter == 0)
                            {
                                keyStarter = Convert.ToInt64(jobId.InnerText);

                                if (_jobliste.ContainsKey(keyStarter))
                                {
                                    jobExist = true;
                                }
                            }

                            // A new cargo starts with only Nr set, and any field not given in the
                            // XML keeps the cargo's default. An existing job is loaded instead, so
                            // only elements that are present and have text overwrite its values.
                            if (!jobExist)
                            {
                                // if not an existing job then make a new job with key
                                // make a new cargo for Job					
                                jobcargo = new JobbCargo
                                {
                                    Nr = keyStarter
                                };
                            }
                            else
                            {
                                jobcargo = jobService.HentJobb(keyStarter);
                            }

                            // Cleared for each record, so a record without a div1 element does not
                            // inherit the work center of the record before it.
                            workCenter = null;
                            // Children are handled in document order, and names not listed, such
                            // as JobId, are ignored. Elements with empty text are skipped
                            // throughout, so they never clear a value already on the cargo.
                            foreach (XmlNode childNode in node.ChildNodes)
                            {
                                switch (childNode.Name)
                                {
                                    case "JobStatus":
                                        if (string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            break;
                                        }
                                        // Non-numeric status text makes Convert.ToInt32 throw, and
                                        // the inner catch then rejects the record.
                                        int newStatus = Convert.ToInt32(childNode.InnerText);

                                        // The status is written to the cargo only when it is
                                        // accepted. A rejected status clears isValidXMLRecord, and
                                        // the check after this switch ends the child loop.
                                        isValidXMLRecord = SetJobStatusAndJobValid(newStatus, jobcargo, totalTransaction);														
                                        break;

                                    case "JobName":
                                        if (string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            jobcargo.Navn = childNode.InnerText;
                                        }
                                        break;

                                    case "Pfield1No":
                                        if (!string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            // Resolves pfield1 in three steps. It first reuses a
                                            // cargo found by the up-front lookup. If there is
                                            // none, it looks up this element's text in
                                            // _pfieldList1. If that also finds nothing, it builds
                                            // a new pfelt1 cargo and replaces it with whatever
                                            // CheckPFieldList returns.
                                            if (pfield1 == null)
                                            {
                                                pfield1 = _pfieldList1.Values.FirstOrDefault(delegate (PfeltCargo pfield)
                                                {
                                                    return pfield.Nr == childNode.InnerText;
                                                });
                                            }

                                            if (pfield1 == null)
                                            {
                                                pfield1 = new PfeltCargo
                                                {
                                                    Type = PfeltTypeEnum.pfelt1,
                                                    Nr = childNode.InnerText
                                                };
                                                pfield1 = CheckPFieldList(pfield1);
                                            }

                                            // The job refers to the pfield only through its
                                            // number. Counting it here is what lets the record
                                            // pass the no-pfield check after the loop.
                                            jobcargo.Pfelt1Nr = pfield1.Nr;
                                            validPfield = true;
                                            columnValuesStoredInDB++;
                                            break;
                                        }
                                        // An empty number clears the shared flag, so the Name
                                        // element that follows it is skipped.
                                        validPfield = false;
                                        break;

                                    case "Pfield1Name":
                                        // The name is applied only when the No element just before
                                        // it set the flag. A name with no valid number is dropped
                                        // quietly rather than rejecting the record.
                                        if (string.IsNullOrEmpty(childNode.InnerText) || !validPfield)
                                        {
                                            break;
                                        }
                                        // The new name goes onto the pfield cargo itself, which
                                        // SavePfield stores later if the record passes every
                                        // check.
                                        pfield1.Navn = childNode.InnerText;
                                        break;

                                    // Pfield2 works the same way as Pfield1, using _pfieldList2
                                    // and type pfelt2.
                                    case "Pfield2No":
                                        if (!string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            if (pfield2 == null)
                                            {
                                                pfield2 = _pfieldList2.Values.FirstOrDefault(delegate (PfeltCargo pfield)
                                                {
                                                    return pfield.Nr == childNode.InnerText;
                                                });
                                            }

                                            if (pfield2 == null)
                                            {
                                                pfield2 = new PfeltCargo
                                                {
                                                    Type = PfeltTypeEnum.pfelt2,
                                                    Nr = childNode.InnerText
                                                };
                                                pfield2 = CheckPFieldList(pfield2);
                                            }

                                            // Only the number goes onto the job; the name stays on
                                            // the pfield cargo.
                                            jobcargo.Pfelt2Nr = pfield2.Nr;
                                            validPfield = true;
                                            columnValuesStoredInDB++;
                                            break;
                                        }
                                        validPfield = false;
                                        break;

                                    case "Pfield2Name":
                                        if (string.IsNullOrEmpty(childNode.InnerText) || !validPfield)
                                        {
                                            break;
                                        }
                                        pfield2.Navn = childNode.InnerText;
                                        break;

                                    // Pfield3 follows the same three-step resolution, using
                                    // _pfieldList3 and type pfelt3.
                                    case "Pfield3No":
                                        if (!string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            if (pfield3 == null)
                                            {
                                                pfield3 = _pfieldList3.Values.FirstOrDefault(delegate (PfeltCargo pfield)
                                                {
                                                    return pfield.Nr == childNode.InnerText;
                                                });
                                            }

                                            if (pfield3 == null)
                                            {
                                                pfield3 = new PfeltCargo
                                                {
                                                    Type = PfeltTypeEnum.pfelt3,
                                                    Nr = childNode.InnerText
                                                };
                                                pfield3 = CheckPFieldList(pfield3);
                                            }

                                            jobcargo.Pfelt3Nr = pfield3.Nr;
                                            validPfield = true;
                                            columnValuesStoredInDB++;
                                            break;
                                        }
                                        validPfield = false;
                                        break;

                                    case "Pfield3Name":
                                        if (string.IsNullOrEmpty(childNode.InnerText) || !validPfield)
                                        {
                                            break;
                                        }
                                        pfield3.Navn = childNode.InnerText;
                                        break;

                                    // Pfield4 follows the same three-step resolution, using
                                    // _pfieldList4 and type pfelt4.
                                    case "Pfield4No":
                                        if (!string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            if (pfield4 == null)
                                            {
                                                pfield4 = _pfieldList4.Values.FirstOrDefault(delegate (PfeltCargo pfield)
                                                {
                                                    return pfield.Nr == childNode.InnerText;
                                                });
                                            }

                                            if (pfield4 == null)
                                            {
                                                pfield4 = new PfeltCargo
                                                {
                                                    Type = PfeltTypeEnum.pfelt4,
                                                    Nr = childNode.InnerText
                                                };
                                                pfield4 = CheckPFieldList(pfield4);
                                            }

                                            jobcargo.Pfelt4Nr = pfield4.Nr;
                                            validPfield = true;
                                            columnValuesStoredInDB++;
                                            break;
                                        }
                                        validPfield = false;
                                        break;

                                    case "Pfield4Name":
                                        if (string.IsNullOrEmpty(childNode.InnerText) || !validPfield)
                                        {
                                            break;
                                        }
                                        pfield4.Navn = childNode.InnerText;
                                        break;

                                    // Pfield5 follows the same three-step resolution, using
                                    // _pfieldList5 and type pfelt5.
                                    case "Pfield5No":
                                        if (!string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            if (pfield5 == null)
                                            {
                                                pfield5 = _pfieldList5.Values.FirstOrDefault(delegate (PfeltCargo pfield)
                                                {
                                                    return pfield.Nr == childNode.InnerText;
                                                });
                                            }

                                            if (pfield5 == null)
                                            {
                                                pfield5 = new PfeltCargo
                                                {
                                                    Type = PfeltTypeEnum.pfelt5,
                                                    Nr = childNode.InnerText
                                                };
                                                pfield5 = CheckPFieldList(pfield5);
                                            }

                                            jobcargo.Pfelt5Nr = pfield5.Nr;
                                            validPfield = true;
                                            columnValuesStoredInDB++;
                                            break;
                                        }
                                        validPfield = false;
                                        break;

                                    case "Pfield5Name":
                                        if (string.IsNullOrEmpty(childNode.InnerText) || !validPfield)
                                        {
                                            break;
                                        }
                                        pfield5.Navn = childNode.InnerText;
                                        break;

                                    case "JobBudget":
                                        if (string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            // The budget text is converted only after
                                            // IsValidDouble accepts it. Text that fails the check
                                            // rejects the whole record, and the log names the
                                            // record number and the bad value.
                                            if (IsValidDouble(childNode.InnerText))
                                            {
                                                jobcargo.Budsjett = StringParser.KonverterTilTall(childNode.InnerText);
                                            }
                                            else
                                            {
                                                isValidXMLRecord = false;
                                                Logingformat("", string.Format(CultureInfo.InvariantCulture, "The record number - {0} contains invalid Job budget value-{1} specification.", totalTransaction, childNode.InnerText));
                                            }
                                        }
                                        break;

                                    case "JobPlannedStartDate":
                                        if (string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            break;
                                        }
                                        // The helper returns the converted date in First and a
                                        // success flag in Second. The date is assigned before the
                                        // flag is checked, and a false flag rejects the record.
                                        Pair<DateTime, bool> ps = ConvertStringToCultureInfoDateFormat(childNode.InnerText);
                                        jobcargo.PlanStart = ps.First;
                                        if (!ps.Second)
                                        {
                                            isValidXMLRecord = false;
                                            Logingformat("", string.Format(CultureInfo.InvariantCulture, "The record number - {0} contains invalid  JobPlannedStartDate field -{1} specification.", totalTransaction, childNode.InnerText));
                                        }
                                        break;
                                    case "JobPlannedEndDate":
                                        if (string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            break;
                                        }
                                        // The end date is handled exactly like the start date. No
                                        // check compares the two, so an end date before the start,
                                        // as in the sample above, is accepted.
                                        Pair<DateTime, bool> pe = ConvertStringToCultureInfoDateFormat(childNode.InnerText);
                                        jobcargo.PlanSlutt = pe.First;
                                        if (!pe.Second)
                                        {
                                            isValidXMLRecord = false;
                                            Logingformat("", string.Format(CultureInfo.InvariantCulture, "The record number - {0} contains invalid  JobPlannedEndDate field -{1} specification.", totalTransaction, childNode.InnerText));
                                        }
                                        break;
                                    case "JobCardPrintedOut":
                                        if (string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            break;
                                        }
                                        // The text must be an integer, which is then mapped to a
                                        // bool: "0" gives false, while "1" and any other non-zero
                                        // number give true. Text such as "true" makes
                                        // Convert.ToInt32 throw, and the record is rejected.
                                        jobcargo.KortUtskrevet = Convert.ToBoolean(Convert.ToInt32(childNode.InnerText));
                                        break;

                                    case "JobCompleted":
                                        if (string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            break;
                                        }
                                        if (IsValidDouble(childNode.InnerText))
                                        {
                                            jobcargo.Ferdig = Convert.ToDouble(childNode.InnerText);
                                        }
                                        else
                                        {
                                            isValidXMLRecord = false;
                                            Logingformat("", string.Format(CultureInfo.InvariantCulture, "The record number - {0} contains invalid Job Completed field -{1} specification.", totalTransaction, childNode.InnerText));
                                        }
                                        break;

                                    case "Finished":
                                        if (string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            break;
                                        }
                                        // Uses the same integer-to-bool mapping as
                                        // JobCardPrintedOut. The same mapping applies to Approved
                                        // and Transferred below.
                                        jobcargo.Avsluttet = Convert.ToBoolean(Convert.ToInt32(childNode.InnerText));
                                        break;

                                    case "Approved":
                                        if (string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            break;
                                        }
                                        jobcargo.Godkjent = Convert.ToBoolean(Convert.ToInt32(childNode.InnerText));
                                        break;

                                    case "Transferred":
                                        if (string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            break;
                                        }
                                        jobcargo.Overfort = Convert.ToBoolean(Convert.ToInt32(childNode.InnerText));
                                        break;

                                    case "JobProducedNumber":
                                        if (string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            break;
                                        }
                                        // Non-integer text, such as "1.5", throws and the inner
                                        // catch rejects the record.
                                        jobcargo.ProdAntall = Convert.ToInt32(childNode.InnerText);
                                        break;
                                    case "JobNumber":
                                        if (string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            break;
                                        }
                                        // The JobNumber element is stored in Antall.
                                        jobcargo.Antall = Convert.ToInt32(childNode.InnerText);
                                        break;
                                    case "ResponsibleEmployeeId":
                                        if (string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            break;
                                        }
                                        // The id is stored as given; this code does not check that
                                        // the employee exists.
                                        jobcargo.ResponsibleEmployeeId = Convert.ToInt32(childNode.InnerText);
                                        break;
                                    case "div1":
                                        if (!string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            // div1 is the only source of the work center used for
                                            // the Nortavel grouping after a save.
                                            workCenter = childNode.InnerText;
                                        }
                                        break; 
                                }

                                // The check runs after every child element, so the first invalid
                                // field stops reading the rest of the record. The same rejection
                                // is logged once more after the try block.
                                if (!isValidXMLRecord)
                                {
                                    Logingformat("", string.Format(CultureInfo.InvariantCulture, "XML Record with Job ID - {0} is not imported due to some invalid data.", keyStarter));
                                    break;
                                }

                            }

                            // A record with no non-empty PfieldNNo element is rejected even when
                            // every other field parsed.
                            if (columnValuesStoredInDB == 0)
                            {
                                isValidXMLRecord = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception while reading a record rejects only that record. The
                            // loop then moves on to the next Job element.
                            Logingformat("", " Error occured while Job Import while parsing against values.");
                            Log.TraceCatch(ex);
                            isValidXMLRecord = false;
                            Log.Error(ex.Message);
                        }

                        // Only records that passed every check get here. The pfield cargos are
                        // saved before the job that refers to their numbers.
                        if (isValidXMLRecord)
                        {
                            // store new list...

                            // pfield1
                            if (pfield1 != null)
                            {
                                SavePfield(pfield1);
                            }
                            // pfield2
                            if (pfield2 != null)
                            {
                                SavePfield(pfield2);
                            }
                            // pfield3
                            if (pfield3 != null)
                            {
                                SavePfield(pfield3);
                            }
                            // pfield4
                            if (pfield4 != null)
                            {
                                SavePfield(pfield4);
                            }
                            // pfield5
                            if (pfield5 != null)
                            {
                                SavePfield(pfield5);
                            }

                            // This save, and the saves above it, lie outside the per-record try.
                            // An exception here goes to the outer catch, which ends the loop and
                            // skips the summary log and the Nortavel update.
                            jobService.SaveJob(jobcargo);
                            // Adding a new job to _jobliste means a later record in the same file
                            // with the same JobId takes the existing-job path and updates it.
                            if (jobcargo.IsNew)
                            {
                                // add new stuff...
                                _jobliste.Add(jobcargo.Nr, jobcargo.Navn);
                                Logingformat("", string.Format(CultureInfo.InvariantCulture, "Record with Job ID - {0} inserted successfully", jobcargo.Nr), TraceLogManager.LoggingLevelsEnum.DEBUG);
                            }
                            else
                            {
                                Logingformat("", string.Format(CultureInfo.InvariantCulture, "Record with Job ID - {0} updated successfully", jobcargo.Nr), TraceLogManager.LoggingLevelsEnum.DEBUG);
                            }

                            // Counted only after the job was saved, so the summary's failed figure
                            // covers both rejected records and records that threw.
                            successTransaction++;

                            // collecting data for nortavel area
                            if(!string.IsNullOrEmpty(workCenter))
                            {
                                if (!nortavelData.ContainsKey(workCenter))
                                {
                                    nortavelData.Add(workCenter, new Dictionary<string, string>());
                                }

                                // Looks up the job's final Pfelt1Nr in _pfieldList1. For an
                                // existing job this number may come from the stored job when the
                                // XML had no Pfield1No. If no cargo with that number is in the
                                // list, nothing is added for this record.
                                PfeltCargo myPFieldCargo = _pfieldList1.Values.FirstOrDefault(delegate (PfeltCargo pfield)
                                {
                                    return pfield.Nr == jobcargo.Pfelt1Nr;
                                });

                                // Only the first name seen for a given pfield1 number is kept
                                // within each work center; later duplicates are ignored.
                                if (myPFieldCargo != null && !nortavelData[workCenter].ContainsKey(myPFieldCargo.Nr))
                                {
                                    nortavelData[workCenter].Add(myPFieldCargo.Nr, myPFieldCargo.Navn);
                                }
                            }

                        }
                        else
                        {
                            // A rejected record does not stop the loop, but it makes the whole
                            // method return false.
                            Logingformat("", string.Format(CultureInfo.InvariantCulture, "XML Record with Job ID - {0} is not imported due to some invalid data.", keyStarter));
                            // Indirectly set failure transaction cause one of the valid transaction failure
                            isTransactionSuccessfull = false;
                        }
                    }
                    // Writes the summary counts. For example, five Job elements with two rejected
                    // are logged as 5 total, 3 successful and 2 failed.
                    Logingformat(totalTransaction, successTransaction, totalTransaction - successTransaction);

                    // Doing Calmeria.Nortavel - Integration
                    if (nortavelData?.Count > 0)
                    {
                        Logingformat("", " Doing Nortavel Workcenter import ", TraceLogManager.LoggingLevelsEnum.DEBUG);
                        // IntegrationServiceNortavel
                        IntegrationServiceNortavel intService = new IntegrationServiceNortavel();
                        intService.DoNortavelWorkCenterUpdate(nortavelData, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when the file cannot be loaded or parsed as XML, and also when a save
                // throws. The result is false, and the summary and Nortavel update for that run
                // are skipped.
                Logingformat("", " Error occured while Job Import ");
                Log.TraceCatch(ex);
                isTransactionSuccessfull = false;
            }
            Log.TraceExit(isTransactionSuccessfull);
            return isTransactionSuccessfull;
        }

        /// <summary>
        /// Used by the parse loop to check a JobStatus value. It returns false only for an
        /// out-of-range status, and writes Status only for an accepted one. int.MinValue counts as
        /// no status: it passes without changing the cargo.
        /// </summary>
        private bool SetJobStatusAndJobValid(int status, JobbCargo jCargo, int totalTransaction)
        {
            bool isValidXMLRecord = true;
            if (status != int.MinValue)
            {
                // The accepted values are -1 through 4 inclusive. For example, 3 is stored, while
                // 5 is logged with the record number and rejects the record, leaving Status
                // unchanged.
                if (status == -1 || status == 0 || status == 1 || status == 2 || status == 3 || status == 4)
                {
                    jCargo.Status = status;
                }
                else
                {
                    Logingformat("", "The record number - " + totalTransaction.ToString(CultureInfo.InvariantCulture) + " contains invalid Job status - " + status.ToString(CultureInfo.InvariantCulture) + " specification.");
                    isValidXMLRecord = false;
                }
            }

            return isValidXMLRecord;
        }
        #endregion Methods
    }
}
