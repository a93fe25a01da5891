namespace Calmeria.Cargo
{
    /// <summary>
    /// Implicit values 0 to 2 in declaration order. Default is 0, so inserting a member before Dark
    /// shifts its stored value.
    /// </summary>
    public enum UserColorScheme
    {
        /// <summary>
        /// Default colorscheme.
        /// </summary>
        Default,

        /// <summary>
        /// Colorscheme for visually impaired users.
        /// </summary>
        VisuallyImpaired,

        /// <summary>
        /// Dark color scheme.
        /// </summary>
        Dark
    }
}
