/*
 * Runs ShiftSmsNotifier and SmsSender against a local SmsGateway on a free loopback port, with a
 * temporary file as the gateway's message file. The constructor starts the gateway and points
 * SmsSender's "SMS:" configuration at it, and Dispose disposes the gateway and deletes the file.
 * One test checks that a shift notification reaches the file with number, originator, date, times
 * and composed text. The other checks that a rejected request throws and leaves the file empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Calmeria.Cargo;
using Calmeria.Cargo.ShiftPlan;
using Microsoft.Extensions.Configuration;
using SmsNotifier;
using SupportLibrary.ApplikasjonsInnstillinger;
using Xunit;

namespace Backend.Tests.SmsNotifier
{
    public class ShiftSmsNotifierTests : IDisposable
    {
        private readonly string _messages = Path.GetTempFileName();
        private readonly SmsGateway.SmsGateway _gateway;

        public ShiftSmsNotifierTests()
        {
            // Binding to port 0 lets the operating system pick a free port. The listener is
            // stopped as soon as the port is read, so the gateway can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            _gateway = new SmsGateway.SmsGateway(port, _messages);
            _gateway.Start();
            SmsSender.Configure(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["SMS:" + SmsNotifierConfiguration.GatewayUrlConfigKey] = $"http://localhost:{port}/SendSM",
                ["SMS:" + SmsNotifierConfiguration.OriginatorConfigKey] = "Vaktplan",
                ["SMS:" + SmsNotifierConfiguration.UsernameConfigKey] = "bruker",
                ["SMS:" + SmsNotifierConfiguration.PasswordConfigKey] = "passord",
            }).Build());
        }

        public void Dispose()
        {
            _gateway.Dispose();
            File.Delete(_messages);
        }

        [Fact]
        public void NotifyShiftSendsTheNumberAndTheMessageToTheGateway()
        {
            var notification = new ShiftNotificationCargo
            {
                Phone = "4791234567",
                CustomMessage = " Husk nøkkelkortet ",
                ShiftStartTime = new DateTime(2025, 3, 14, 7, 0, 0),
                ShiftEndTime = new DateTime(2025, 3, 14, 15, 30, 0),
                Type = ShiftSmsNotification.Assigned
            };
            var notifier = new ShiftSmsNotifier();

            notifier.NotifyShift(notification);

            string received = File.ReadAllText(_messages);
            // The number and the originator appear as adjacent tab-separated fields in the
            // recorded message.
            Assert.Contains("\t4791234567\tVaktplan\t", received);
            var settings = WebApplikasjonsInnstillinger.GetInstance();
            Assert.Contains(notification.ShiftStartTime.ToString(settings.DatoFormat), received);
            Assert.Contains(notification.ShiftStartTime.ToString(settings.TidFormat), received);
            Assert.Contains(notification.ShiftEndTime.ToShortTimeString(), received);
            string text = notifier.ComposeMessageAndCustomMessage(notification);
            // The custom message is trimmed of its surrounding spaces and followed by a blank line
            // before the shift text.
            Assert.StartsWith("Husk nøkkelkortet\n\n", text);
            // Newlines in the composed text appear in the file as a backslash followed by n, so
            // the expected text is escaped the same way before comparing.
            Assert.Contains(text.Replace("\n", "\\n"), received);
        }

        [Fact]
        public void AnErrorAnswerFromTheGatewayMakesSendThrow()
        {
            var error = Assert.Throws<Exception>(() => SmsSender.Send("4791234567", ""));

            Assert.Contains("BadRequest", error.Message);
            // A zero-length file shows that nothing was recorded for the refused empty message.
            Assert.Equal(0, new FileInfo(_messages).Length);
        }
    }
}
