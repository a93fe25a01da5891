/*
 * Event handler signature carrying SimpleBcommMessageEventArgs.
 */
namespace Calmeria.Service.RabbitMq {
    public delegate void SimpleBcommMessageEventHandler(object sender, SimpleBcommMessageEventArgs e);
}
