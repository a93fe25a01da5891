/*
 * Handler signature for user-message events that carries an extra string parameter.
 */
namespace Calmeria.Felles
{
    public delegate void Message2UserEventHandler(object sender, Message2UserEventArgs e, string param);
}
