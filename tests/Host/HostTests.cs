/*
 * Runs the built host as a separate Mono process and checks one terminal exchange end to end. The
 * host's files go to a new temporary folder, with Kunde.config set to a free loopback port. The
 * test then sends a handshake and one registration, expects ACK and then NAK, and closes the
 * host's standard input. The host must then exit with code 0 and log that the registration was not
 * saved.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Backend.Tests.Host
{
    public class HostTests
    {
        private static void WriteLine(NetworkStream stream, string line)
        {
            // Lines go out as UTF-16 big-endian text ending in CRLF, and ReadLine decodes replies
            // the same way.
            var bytes = Encoding.BigEndianUnicode.GetBytes(line + "\r\n");
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string ReadLine(NetworkStream stream)
        {
            var text = new StringBuilder();
            var buffer = new byte[1024];
            // Reads until the text collected ends in CRLF; a read of 0 bytes means the host closed
            // the socket first, and the test then fails, showing what had arrived.
            while (!text.ToString().EndsWith("\r\n"))
            {
                int read = stream.Read(buffer, 0, buffer.Length);
                Assert.True(read > 0, "the connection closed early: " + text);
                text.Append(Encoding.BigEndianUnicode.GetString(buffer, 0, read));
            }
            return text.ToString();
        }

        [Fact]
        public void HostTakesARegistrationFromATerminalHandsItOnAndStopsAtTheEndOfInput()
        {
            // The host as built, copied with a Kunde.config whose terminal port is free.
            var testDir = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            var configuration = Path.GetFileName(Path.GetDirectoryName(testDir));
            // Example: with tests built to <project>/bin/Debug/net472, configuration is Debug, and
            // the four .. steps lead to <parent of project>/Host/bin/Debug/net472.
            var hostDir = Path.Combine(testDir, "..", "..", "..", "..", "Host", "bin", configuration, Path.GetFileName(testDir));
            var runDir = Path.Combine(Path.GetTempPath(), "Calmeria.Host." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(runDir);
            // Only files directly in that folder are copied, not subfolders.
            foreach (var file in Directory.GetFiles(hostDir))
            {
                File.Copy(file, Path.Combine(runDir, Path.GetFileName(file)));
            }

            // Port 0 lets the system choose a free port; the listener stops at once so that the
            // host can bind it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // Only the exact text applicationinterfacelistenerport="3005" is replaced; written in
            // any other form, the config keeps its own port.
            File.WriteAllText(Path.Combine(runDir, "Kunde.config"), File.ReadAllText(Path.Combine(hostDir, "Kunde.config"))
                .Replace("applicationinterfacelistenerport=\"3005\"", "applicationinterfacelistenerport=\"" + port + "\""));

            var start = new ProcessStartInfo("mono", "Calmeria.Host.exe")
            {
                WorkingDirectory = runDir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // MONO_IOMAP=all makes Mono match file paths regardless of case and separator style.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            var output = new StringBuilder();
            using (var host = Process.Start(start))
            {
                // These handlers run on other threads, so appends to the shared builder take a
                // lock.
                host.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                host.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                host.BeginOutputReadLine();
                host.BeginErrorReadLine();
                try
                {
                    TcpClient client = null;
                    // While the host starts, connection is retried every 500 ms for up to 121
                    // tries, about a minute; after the last try, or once the host has exited, the
                    // SocketException is no longer caught and fails the test.
                    for (var tries = 0; client == null; tries++)
                    {
                        try
                        {
                            client = new TcpClient("127.0.0.1", port);
                        }
                        catch (SocketException) when (tries < 120 && !host.HasExited)
                        {
                            Thread.Sleep(500);
                        }
                    }

                    using (client)
                    {
                        client.ReceiveTimeout = 30000;
                        var stream = client.GetStream();
                        WriteLine(stream, "<-c wintid -s BCLAN01>");
                        Assert.Equal("<ACK>\r\n", ReadLine(stream));

                        // Booking B1 (in) from terminal @A with card 12345: without SQL Server it
                        // cannot be saved, so the terminal gets NAK and keeps it.
                        WriteLine(stream, "@A B10250314073000000000012345");
                        Assert.Equal("<NAK>\r\n", ReadLine(stream));
                    }

                    // Gives the host time to stop if the disconnect alone would end it, which the
                    // next assertion rules out.
                    Thread.Sleep(500);
                    Assert.False(host.HasExited);
                    host.StandardInput.Close();
                    Assert.True(host.WaitForExit(60000));
                    // Only the untimed wait also waits for the redirected output events to finish,
                    // so output holds the host's last lines before the check below.
                    host.WaitForExit();
                    Assert.Equal(0, host.ExitCode);
                    Assert.Contains("Registration '@A B10250314073000000000012345' not saved", output.ToString());
                }
                finally
                {
                    if (!host.HasExited)
                    {
                        host.Kill();
                    }
                    Directory.Delete(runDir, true);
                }
            }
        }
    }
}
