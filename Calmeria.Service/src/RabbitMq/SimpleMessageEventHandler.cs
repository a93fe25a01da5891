/*
 * Event handler signature carrying SimpleMessageEventArgs.
 */
namespace Calmeria.Service.RabbitMq {
    public delegate void SimpleMessageEventHandler(object sender, SimpleMessageEventArgs e);
}
