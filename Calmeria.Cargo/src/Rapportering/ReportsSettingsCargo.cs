/*
 * Serializable set of report GUI settings kept between uses. A flat group of flags and choices
 * serves several reports, followed by groups for work duration approval, result, job, project and
 * absence reports. Helper types hold sort entries, key/value selections that survive paging,
 * per-level cost center selections, and job and project search parameters that share a count and
 * name through ShowMoreSearchParams. Nothing here is validated.
 */
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Calmeria.Cargo.Felles;
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Rapportering
{
    /// <summary>
    /// Contains Reports settings, stores values here for GUI.
    /// </summary>
    [Serializable]
    public class ReportsSettingsCargo
    {
        //Mixed settings for several reports.
        public bool NotApproved { get; set; }
        public bool EmployeeApprove { get; set; }
        public bool ManagerApprove { get; set; }
        public bool Transferred { get; set; }
        public bool Mustering { get; set; }
        public bool Job { get; set; }
        public bool CostCenter { get; set; }
        public bool ShowRegistrationPair { get; set; }
        public bool IncludingNumberAndWreck { get; set; }
        public bool In { get; set; }
        public bool Out { get; set; }
        public bool Absent { get; set; }
        public SorteringTypeEnum SortingType  { get; set; }
        public RapportVisningEnum ReportFormat { get; set; }
        public bool ShowDetails { get; set; }
        //WorkDurationApprovalStatus Settings.
        public bool WeaShowOnlyExceeded { get; set; }
        public bool WeaShowDepartmentAndEmployeeOnAllLines { get; set; }
        public bool WeaShowUserHandledComments { get; set; }
        //Result Report Settings. (ResultGroupView)
        public int? SelectedSetup { get; set; }
        public int? DisplayMode { get; set; }
        public bool ShowPfields { get; set; }
        public int? GroupBy { get; set; }
        public int? GroupByAs { get; set; }
        public bool IncludeFutureAuthorizations { get; set; }
        /// <summary>
        /// Null until assigned, since no list is created here, so readers must handle a missing
        /// list.
        /// </summary>
        public List<ReportsSortingItem> SortingList { get; set; }
        //JobReport Settings
        public List<ReportsKeyValueItem> SelectedJobs { get; set; }
        /// <summary>
        /// Carries a job status and five project field filters on top of the Count and Name
        /// inherited from ShowMoreSearchParams.
        /// </summary>
        public JobReportSearchParams SearchParamsJobReport { get; set; }
        //Project Report Settings
        public int? SelectedActivityLevel { get; set; }
        public List<ReportsKeyValueItem> SelectedActivities { get; set; }
        public ProjectStatusSearchParams SearchParamsProjectStatus { get; set; }
        //Absence Report Settings.
        public EgenmeldingsTypeEnum SelfCertSickLeave { get; set; }
        /// <summary>
        /// Plain int, so an unset year reads as 0 and cannot be told apart from an explicit 0. The
        /// same holds for SelectedQuarter.
        /// </summary>
        public int SelectedYear { get; set; }
        public int SelectedQuarter { get; set; }
        public List<ReportsCostCenterLevel> SelectedLevels { get; set; }
    }


    [Serializable]
    public class ReportsSortingItem
    {
        public string Name { get; set; }
        public int Number { get; set; }
    }

    //Used to save Selections on cross paged ObservableCollections.
    [Serializable]
    public class ReportsKeyValueItem
    {
        public string Value { get; set; }
        public string Key { get; set; }
    }

    [Serializable]
    public class ReportsCostCenterLevel
    {
        /// <summary>
        /// One key/value selection list per cost center level, tied to that level by LevelNumber.
        /// </summary>
        public List<ReportsKeyValueItem> Selection { get; set; }
        public int LevelNumber { get; set; }
    }

    [Serializable]
    public class JobReportSearchParams :  ShowMoreSearchParams
    {
        public Int64 JobStatus { get; set; }
        public string PField1 { get; set; }
        public string PField2 { get; set; }
        public string PField3 { get; set; }
        public string PField4 { get; set; }
        public string PField5 { get; set; }
    }

    [Serializable]
    public class ShowMoreSearchParams
    {
        /// <summary>
        /// Count and Name are inherited by both JobReportSearchParams and
        /// ProjectStatusSearchParams, so a change here affects both.
        /// </summary>
        public int Count { get; set; }
        public string Name { get; set; }
    }

    [Serializable]
    public class ProjectStatusSearchParams : ShowMoreSearchParams
    {
        public int PFieldSelector { get; set; }
    }
}
