namespace Calmeria.Cargo
{
    public static class PfeltTypeEnumExtensions
    {
        /// <summary>
        /// The level's name as its table is called, e.g. "pfelt1" (whose columns are pfelt1_nr and pfelt1_navn).
        /// </summary>
        public static string ConvertToString(this PfeltTypeEnum type)
        {
            return type.ToString();
        }
    }
}
