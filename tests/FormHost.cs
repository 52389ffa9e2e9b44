/*
 * Starts the real main window on an STA thread with a chosen rfDisplay.ini, waits for it to be
 * shown, and closes it on its own thread on dispose. The ini is always deleted first, and none is
 * written when null is passed. The static helpers act as the outside parties: Connect opens the
 * display link, Frame reads the next telemetry line, and Game sends a game datagram over UDP to
 * local port 20777. Test parallelization is off because every test shares these ports and the one
 * ini file.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace rfDisplayF120xx.Tests
{
    // Runs the main window as Program does, on its own STA thread, with the given
    // rfDisplay.ini (none when null), and talks to it over the real sockets.
    public class FormHost : IDisposable
    {
        public static readonly string IniPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rfDisplay.ini");
        public rfDisplay Form;
        private Thread thread;

        public FormHost(string ini = null)
        {
            // Deleting first keeps one test's settings from leaking into the next.
            File.Delete(IniPath);
            if (ini != null) File.WriteAllText(IniPath, ini);
            ManualResetEvent shown = new ManualResetEvent(false);
            thread = new Thread(() =>
            {
                Form = new rfDisplay();
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Fails after 20 s if the form never reaches Shown.
            Assert.True(shown.WaitOne(20000));
        }

        public void Dispose()
        {
            // The form belongs to the STA thread, so Close must run there through Invoke;
            // Application.Run then returns and the thread can be joined.
            Form.Invoke(new Action(Form.Close));
            Assert.True(thread.Join(20000));
            File.Delete(IniPath);
        }

        public static StreamReader Connect(int port = 6000)
        {
            TcpClient client = new TcpClient("127.0.0.1", port);
            // A 5 s receive timeout makes a missing line fail the read instead of hanging the
            // test.
            client.ReceiveTimeout = 5000;
            return new StreamReader(client.GetStream());
        }

        // The next telemetry frame, past the identification lines
        public static string Frame(StreamReader display)
        {
            string line;
            // Skips every "F120XX" line, so identification lines sent between frames never count
            // as a frame.
            while ((line = display.ReadLine()) == "F120XX") { }
            return line;
        }

        // A game datagram of the given length
        public static void Game(float gear, float engineRate, float speed, float lap, int length = 152)
        {
            // The buffer is at least 152 bytes so all four fields fit, but only the first length
            // bytes are sent: 151 cuts off the last byte of engineRate, while 200 adds zero
            // padding.
            byte[] packet = new byte[Math.Max(length, 152)];
            BitConverter.GetBytes(speed).CopyTo(packet, 28);
            BitConverter.GetBytes(gear).CopyTo(packet, 132);
            BitConverter.GetBytes(lap).CopyTo(packet, 144);
            BitConverter.GetBytes(engineRate).CopyTo(packet, 148);
            using (UdpClient game = new UdpClient())
            {
                game.Send(packet, length, "127.0.0.1", 20777);
            }
        }
    }
}
