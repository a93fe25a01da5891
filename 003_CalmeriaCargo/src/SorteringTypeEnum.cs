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
            ANSATTNR = 5,
            AnsattNavn = 8,
            AnsattNr = 9,
            Ansattnr = 10,
            AvdelingAnsattnr = 11,
            AvdelingEtternavnFornavn = 12,
            Avdeling_Ansatt = 13,
            DepartmentAndLastNameFirstName = 16,
            ETTERNAVN = 17,
            Enhet = 18,
            EtterBedriftsLonnsnummerAnsattnummer = 19,
            EtterNavn = 20,
            EtternavnFornavn = 21,
            ExternalEmployeeDepartment = 22,
            JobbNr = 23,
            LastNameFirstName = 24,
            Navn = 26,
            Personalnummer = 28,
        }
}
