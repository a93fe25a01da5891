/*
 * Supplies the column list for planned-absence selects as one fixed SQL fragment with several
 * aliased columns. Its first column is qualified with planlagt_fravaer, so the enclosing query
 * must name a table or alias planlagt_fravaer.
 */
using SupportLibrary.Data; namespace Calmeria.DataAccess.Fravaer
{
	
        public class AbsenceSqlHelper
	{

		public AbsenceSqlHelper()
		{
			
		}

		public string AbsencePlanSelectColumns()
		{
			return
				@"planlagt_fravaer.fravaerskode_nr as FravaerskodeId,ansatt_nr,planlagt_fravaer_fra_dato as FraDato,
                planlagt_fravaer_fra_tid as FraKl,planlagt_fravaer_til_dato as TilDato,planlagt_fravaer_til_tid as TilKl,
                planlagt_frav_r_godkjent as ApprovalStatus,godkjent_av as ApprovedBy,godkjent_dato as ApprovedDate,approval_change_reason,fravaeraarsak,
                unikid, is_all_day_absence, external_id, request_time,grouping_id as GroupingGuid,date_type";	
                
		}


	}
}
