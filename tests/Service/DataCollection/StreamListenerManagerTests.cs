/*
 * Runs a StreamListenerManager on a loopback port and talks to it as a terminal would. Lines are
 * UTF-16 big-endian text ending in CRLF. A terminal first logs on with a "<-c wintid -s NAME>"
 * line and gets "<ACK>". Its later lines are parsed into registrations that raise
 * RegistrationReceived, and the handler's OnlineResponse is written back after the terminal's
 * address. WriteToTerminal finds a connected stream by that name. The tests cover replies, a write
 * that waits for its ACK, a log-on line split mid-character, and writes racing against connections
 * opening and closing.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Calmeria.Cargo.DataCollection;
using Calmeria.Service.DataCollection;
using Xunit;

namespace Backend.Tests.Service.DataCollection
{
    public class StreamListenerManagerTests
    {
        private static void WriteLine(NetworkStream stream, string line)
        {
            // Big-endian UTF-16 uses two bytes per character, so "<ACK>\r\n" is 14 bytes on the
            // wire.
            var bytes = Encoding.BigEndianUnicode.GetBytes(line + "\r\n");
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string ReadLines(NetworkStream stream, int count)
        {
            var text = new StringBuilder();
            var buffer = new byte[1024];
            // Reading continues until splitting on CRLF yields more than count pieces, that is,
            // until count complete lines have arrived. For example, "<ACK>\r\n" splits into
            // "<ACK>" and an empty piece, which is 2 pieces and ends the loop when count is 1.
            while (text.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None).Length <= count)
            {
                int read = stream.Read(buffer, 0, buffer.Length);
                // A read of zero bytes means the server closed the connection. The text received
                // so far is put in the failure message.
                Assert.True(read > 0, "the connection closed early: " + text);
                text.Append(Encoding.BigEndianUnicode.GetString(buffer, 0, read));
            }
            // All text read is returned, so each test's exact comparison also proves nothing extra
            // arrived in the same reads.
            return text.ToString();
        }

        private static int FreePort()
        {
            // Port 0 lets the operating system pick a free port. The listener is stopped right
            // away so the manager can bind that number.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        [Fact]
        public void RegistrationFromATerminalIsRaisedWithItsBlocksAndAnsweredWithAckAndTheOnlineReplyAfterOneAckForAnUnparsableLineAndDroppedWhenStopped()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            var manager = new StreamListenerManager(port);
            BCommRegistrationStringCargo received = null;
            object sender = null;
            var raised = new ManualResetEventSlim();
            // The handler records the sender and registration, marks the registration handled, and
            // gives the reply text. It then signals the test thread, which is waiting on raised.
            manager.RegistrationReceived += (s, e) =>
            {
                sender = s;
                received = e.Registration;
                e.IsHandled = true;
                e.OnlineResponse = "T4 Inn 07:30";
                raised.Set();
            };
            manager.Start();

            using (var client = new TcpClient("127.0.0.1", port))
            {
                // With a 10-second receive timeout, a reply that never comes makes Read throw
                // instead of blocking the test forever.
                client.ReceiveTimeout = 10000;
                var stream = client.GetStream();
                WriteLine(stream, "<-c wintid -s BCLAN01>");
                // The log-on line is answered with a single ACK before any registration is sent.
                Assert.Equal("<ACK>\r\n", ReadLines(stream, 1));

                // A line of no known type is answered with one ACK, so the next answer belongs to
                // the next line: address @A, booking B1 (in) on 2025-03-14 at 07:30 with card 12345.
                WriteLine(stream, "@A ZZ unparsable");
                WriteLine(stream, "@A B10250314073000000000012345");

                // Wait returns false, failing the test, if the event is not raised within 10
                // seconds.
                Assert.True(raised.Wait(10000));
                // The stream that raised the event takes its name from the -s value of the log-on
                // line.
                Assert.Equal("BCLAN01", ((StreamListener)sender).StreamName);
                Assert.Equal(BCommRegistrationStringCargoType.Booking, received.Type);
                Assert.Equal(BCommRegistrationTypeEnum.B1, received.RegistrationType);
                // Each named block holds its own slice of the booking line, and the card keeps its
                // leading zeros.
                Assert.Equal("@A", received.Blokker["adresse"]);
                Assert.Equal("250314", received.Blokker["dato"]);
                Assert.Equal("0730", received.Blokker["tid"]);
                Assert.Equal("0000000012345", received.Blokker["kort"]);
                // Three lines come back in order: an ACK for the unparsable line, an ACK for the
                // booking, and the handler's reply prefixed with the address "@A".
                Assert.Equal("<ACK>\r\n<ACK>\r\n@A T4 Inn 07:30\r\n", ReadLines(stream, 3));

                // Stop ends the connected stream, which reports Stopped and is dropped.
                manager.Stop();
                // Once stopped, no stream named BCLAN01 is found any more, so the write returns
                // null.
                Assert.Null(manager.WriteToTerminal("BCLAN01", "@A T4 Ut", false));
            }
        }

        [Fact]
        public void AWriteThatWaitsForItsAckReturnsAndTheBookingTheTerminalSendsFirstIsAcknowledged()
        {
            int port = FreePort();
            var manager = new StreamListenerManager(port);
            // No OnlineResponse is set, so the booking should get only an ACK.
            manager.RegistrationReceived += (s, e) => e.IsHandled = true;
            manager.Start();

            using (var client = new TcpClient("127.0.0.1", port))
            {
                client.ReceiveTimeout = 10000;
                var stream = client.GetStream();
                WriteLine(stream, "<-c wintid -s BCLAN01>");
                Assert.Equal("<ACK>\r\n", ReadLines(stream, 1));

                // With the last argument true, the write waits for the terminal's ACK. It runs on
                // another task so the test can play the terminal meanwhile.
                var write = Task.Run(() => manager.WriteToTerminal("BCLAN01", "@A T4 Hei", true));
                Assert.Equal("@A T4 Hei\r\n", ReadLines(stream, 1));
                // The terminal sends a booking before it answers the write.
                WriteLine(stream, "@A B10250314073000000000012345");
                // The booking is still acknowledged even though a write is waiting for its own ACK
                // on the same stream.
                Assert.Equal("<ACK>\r\n", ReadLines(stream, 1));
                // This ACK answers the pending write, so the task must then complete.
                WriteLine(stream, "<ACK>");
                Assert.True(write.Wait(10000));
                manager.Stop();
            }
        }

        [Fact]
        public void ALogOnLineThatArrivesSplitInsideACharacterIsReadWhole()
        {
            int port = FreePort();
            var manager = new StreamListenerManager(port);
            manager.Start();

            // NoDelay sends small writes at once, so the first 3 bytes can arrive as their own
            // chunk.
            using (var client = new TcpClient("127.0.0.1", port) { NoDelay = true })
            {
                client.ReceiveTimeout = 10000;
                var stream = client.GetStream();
                var bytes = Encoding.BigEndianUnicode.GetBytes("<-c wintid -s BCLAN01>\r\n");
                // Three bytes end halfway through the second two-byte character, so the first
                // chunk cannot be decoded whole.
                stream.Write(bytes, 0, 3);
                // The pause gives the server time to read the partial chunk before the rest
                // arrives.
                Thread.Sleep(200);
                stream.Write(bytes, 3, bytes.Length - 3);
                Assert.Equal("<ACK>\r\n", ReadLines(stream, 1));
                manager.Stop();
            }
        }

        [Fact]
        public void AWriteToAStreamThatIsNotConnectedFindsNoneWhileTerminalsConnectAndDisconnect()
        {
            int port = FreePort();
            var manager = new StreamListenerManager(port);
            manager.Start();

            var connecting = Task.Run(() =>
            {
                // Each of the 200 clients connects and closes without logging on.
                for (int i = 0; i < 200; i++)
                {
                    new TcpClient("127.0.0.1", port).Close();
                }
            });
            // Each write walks the list of streams while connections are added to it and removed.
            while (!connecting.IsCompleted)
            {
                // None of these connections logs on as BCLAN01, so every write must find no stream
                // and return null, however the list changes meanwhile.
                Assert.Null(manager.WriteToTerminal("BCLAN01", "@A T4 Hei", false));
            }
            // Waiting on the finished task rethrows any exception from the connecting loop,
            // wrapped in an AggregateException.
            connecting.Wait();
            manager.Stop();
        }
    }
}
