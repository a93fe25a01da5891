/*
 * Plugin hooks for creating, editing and deleting a deviation; edit receives the new and old
 * cargo, and delete returns nothing.
 */
namespace Calmeria.Cargo.Plugins
{
    public interface IAvvikServicePlugin : IWintidPlugin
    {
        #region "Avvik"
        string PostCreateAvvik(AnsattAvvikCargo absence);
        string PostEditAvvik(AnsattAvvikCargo newAbsence, AnsattAvvikCargo oldAbsence);
        void PostDeleteAvvik(AnsattAvvikCargo absence);
        #endregion

    }
}
