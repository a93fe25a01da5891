/*
 * Sort orders with explicit values 0 to 4; None sits at 2, not 0.
 */
namespace Calmeria.Cargo
{
		public enum SorteringTypeEnum 
		{
			Ansatt = 0,
			Avdeling = 1,
			None = 2,
            ExternalEmployeeId = 3,
            ProjectName = 4
        }
}
