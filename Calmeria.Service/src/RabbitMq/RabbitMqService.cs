using System;
using System.Collections.Generic;
using System.Text;
using Calmeria.Service.DataCollection.Message;
using Newtonsoft.Json;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using SupportLibrary.ApplikasjonsInnstillinger;
using SupportLibrary.Logging;

namespace Calmeria.Service.RabbitMq
{
    /// <summary>
    /// One connection to the RabbitMQ server at the url (the virtual host from the rabbitmqvirtualhost
    /// setting when it is given, else from the url) carrying the BComm messages as JSON.
    /// Messages to a BComm server go to the queue "bcomm.{serverUuid}.{queue type}"; the server
    /// answers this client on "bcomm.{serverUuid}.{queue type}.{client}". Every consumer and
    /// the publishing of each queue type has its own channel, closed per queue type.
    /// </summary>
    public class RabbitMqService : IDisposable
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(RabbitMqService));

        private readonly ConnectionFactory _factory;
        private readonly string _bCommClient;
        private readonly object _lock = new object();
        private IConnection _connection;
        private readonly Dictionary<BcommQueueType, List<IModel>> _consumerChannels = new Dictionary<BcommQueueType, List<IModel>>();
        private readonly Dictionary<BcommQueueType, IModel> _publishChannels = new Dictionary<BcommQueueType, IModel>();
        private DateTime? _bcommLastResponseDateTime;

        public RabbitMqService(string url, string bCommClient)
        {
            _bCommClient = bCommClient;
            _factory = new ConnectionFactory { Uri = new Uri(url) };
            var virtualHost = InnlesApplikasjonsInnstillinger.GetInstance().RabbitMqVirtualHost;
            if (!string.IsNullOrEmpty(virtualHost))
            {
                _factory.VirtualHost = virtualHost;
            }
        }

        /// <summary>
        /// When the last message from a BComm server arrived; null until one has.
        /// </summary>
        public DateTime? BcommLastResponseDateTime
        {
            get { lock (_lock) { return _bcommLastResponseDateTime; } }
        }

        public static string OutgoingQueueName(BcommQueueType queueType, Guid serverUuid)
        {
            return "bcomm." + serverUuid + "." + queueType.ToString().ToLowerInvariant();
        }

        public static string IncomingQueueName(BcommQueueType queueType, Guid serverUuid, string bCommClient)
        {
            return OutgoingQueueName(queueType, serverUuid) + "." + bCommClient;
        }

        /// <summary>
        /// Consumes what the server sends this client on the queue type and hands each message to
        /// the handler. With autoAck the message counts as delivered when received; else it is
        /// acknowledged only when the handler sets Ack.
        /// </summary>
        public void SetupSimpleBCommConsumer(BcommQueueType queueType, Guid serverUuid, SimpleBcommMessageEventHandler handler, bool autoAck)
        {
            Log.TraceEntry(queueType, serverUuid, autoAck);
            var queue = IncomingQueueName(queueType, serverUuid, _bCommClient);
            IModel channel;
            lock (_lock)
            {
                channel = GetConnection().CreateModel();
                if (!_consumerChannels.ContainsKey(queueType))
                {
                    _consumerChannels[queueType] = new List<IModel>();
                }
                _consumerChannels[queueType].Add(channel);
            }
            channel.QueueDeclare(queue, true, false, false, null);

            var consumer = new EventingBasicConsumer(channel);
            consumer.Received += (sender, delivery) =>
            {
                lock (_lock)
                {
                    _bcommLastResponseDateTime = DateTime.Now;
                }
                var body = Encoding.UTF8.GetString(delivery.Body.ToArray());
                try
                {
                    var args = new SimpleBcommMessageEventArgs(JsonConvert.DeserializeObject<Message>(body));
                    handler(this, args);
                    if (!autoAck && args.Ack)
                    {
                        channel.BasicAck(delivery.DeliveryTag, false);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Error handling message from queue " + queue + ": " + body, ex);
                }
            };
            channel.BasicConsume(queue, autoAck, consumer);
            Log.TraceExit();
        }

        /// <summary>
        /// Sends the message to the server. A channel closed by a network fault is not reopened:
        /// the publish throws AlreadyClosedException.
        /// </summary>
        public void BasicPublish(BcommQueueType queueType, Message message, Guid serverUuid)
        {
            Log.TraceEntry(queueType, message, serverUuid);
            var queue = OutgoingQueueName(queueType, serverUuid);
            var body = Encoding.UTF8.GetBytes(message.AsJson());
            lock (_lock)
            {
                IModel channel;
                if (!_publishChannels.TryGetValue(queueType, out channel))
                {
                    channel = GetConnection().CreateModel();
                    _publishChannels[queueType] = channel;
                }
                channel.QueueDeclare(queue, true, false, false, null);
                var properties = channel.CreateBasicProperties();
                properties.ContentType = "application/json";
                properties.Persistent = true;
                channel.BasicPublish(string.Empty, queue, properties, body);
            }
            Log.TraceExit();
        }

        public void CloseBCommServerChannels()
        {
            CloseChannels(BcommQueueType.BComm);
        }

        public void CloseTerminalChannels()
        {
            CloseChannels(BcommQueueType.Terminal);
        }

        private void CloseChannels(BcommQueueType queueType)
        {
            var channels = new List<IModel>();
            lock (_lock)
            {
                if (_consumerChannels.ContainsKey(queueType))
                {
                    channels.AddRange(_consumerChannels[queueType]);
                    _consumerChannels.Remove(queueType);
                }
                if (_publishChannels.ContainsKey(queueType))
                {
                    channels.Add(_publishChannels[queueType]);
                    _publishChannels.Remove(queueType);
                }
            }
            // Closed outside the lock: a consumer handler still running may be waiting for it to
            // publish its reply.
            foreach (var channel in channels)
            {
                if (channel.IsOpen)
                {
                    channel.Close();
                }
                channel.Dispose();
            }
        }

        private IConnection GetConnection()
        {
            if (_connection == null)
            {
                _connection = _factory.CreateConnection("Datacollection " + _bCommClient);
            }
            return _connection;
        }

        public void Dispose()
        {
            CloseBCommServerChannels();
            CloseTerminalChannels();
            IConnection connection;
            lock (_lock)
            {
                connection = _connection;
                _connection = null;
            }
            if (connection != null)
            {
                if (connection.IsOpen)
                {
                    connection.Close();
                }
                connection.Dispose();
            }
        }
    }
}
