namespace Calmeria.Cargo.WintidScheduler
{
    /// <summary>
    /// ProgramParameterFieldEnum for Program Parameter Field.
    /// 0=Disabled, 1=Optional, 2=Required
    /// </summary>
    public enum ProgramParameterFieldEnum
    {
        /// <summary>
        /// The field is Disabled.
        /// </summary>
        Disabled = 0,
        /// <summary>
        /// The field is Optional.
        /// </summary>
        Optional = 1,
        /// <summary>
        /// The field is Required.
        /// </summary>
        Required = 2
    }
}
