namespace Calmeria.Cargo
{
		/// <summary>
		/// Explicit values. None is 2, so the default (0) sorts by Ansatt.
		/// </summary>
		public enum SorteringTypeEnum 
		{
			Ansatt = 0,
			Avdeling = 1,
			None = 2,
            ExternalEmployeeId = 3,
            ProjectName = 4,
            AVDELING = Avdeling,
            Avd = Avdeling,
            Avdelingsvis = Avdeling,
            Departement = Avdeling,
            EXTERNAL_EMPLOYEE_ID = ExternalEmployeeId,
            EksternAnsattNr = ExternalEmployeeId,
            EksternAnsattnr = ExternalEmployeeId,
            Employee = Ansatt,
            EtterAvdeling = Avdeling,
            ANSATTNR = 5,
            AVDELING_NAVN = 6,
            Aktnavn = 7,
            AnsattNavn = 8,
            AnsattNr = 9,
            Ansattnr = 10,
            AvdelingAnsattnr = 11,
            AvdelingEtternavnFornavn = 12,
            Avdeling_Ansatt = 13,
            Avdeling_Person = 14,
            Avdeling_PersonnNr = 15,
            DepartmentAndLastNameFirstName = 16,
            ETTERNAVN = 17,
            Enhet = 18,
            EtterBedriftsLonnsnummerAnsattnummer = 19,
            EtterNavn = 20,
            EtternavnFornavn = 21,
            ExternalEmployeeDepartment = 22,
            JobbNr = 23,
            LastNameFirstName = 24,
            NAVN = 25,
            Navn = 26,
            Person = 27,
            Personalnummer = 28,
        }
}
