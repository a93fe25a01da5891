/*
 * Event handler signature carrying SimpleJsonMessageEventArgs.
 */
namespace Calmeria.Service.RabbitMq {
    public delegate void SimpleJsonMessageEventHandler(object sender, SimpleJsonMessageEventArgs e);
}
