/*
 * Two queue kinds: BComm and Terminal.
 */
namespace Calmeria.Service.RabbitMq {
    public enum BcommQueueType {
        BComm,
        Terminal
    }
}
