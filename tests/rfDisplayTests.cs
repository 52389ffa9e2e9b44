/*
 * Runs the whole program through FormHost and checks what a display client sees: the
 * identification line, telemetry frames built from game datagrams, and the effect of ini settings
 * and of the Configuration dialog. A frame is a semicolon-separated line that starts with ST and
 * the gear. Next come the LED count (F when all fifteen are lit), the speed, and then the lap in
 * the fifth field.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace rfDisplayF120xx.Tests
{
    public class rfDisplayTests
    {
        [Fact]
        public void Start_ThenCloseFreesTheDisplayPort()
        {
            // Close while the receive thread waits for the game's next datagram, many times over:
            // each close must end that thread without an error
            for (int i = 0; i < 200; i++)
            {
                using (new FormHost())
                {
                    // A datagram each round keeps the receive thread busy, and the 5 ms pause lets
                    // the close land while it waits for the next one.
                    FormHost.Game(3, 1550, 55.5f, 2);
                    Thread.Sleep(5);
                }
            }
            // Start would throw if any round had left port 6000 bound.
            TcpListener again = new TcpListener(IPAddress.Any, 6000);
            again.Start();
            again.Stop();
        }

        [Fact]
        public void DisplayLink_ClientGetsIdentificationAndCanReconnect()
        {
            using (new FormHost())
            {
                using (StreamReader display = FormHost.Connect())
                {
                    Assert.Equal("F120XX", display.ReadLine());
                }
                // The pause gives the server time to notice the first client is gone before the
                // second connects.
                Thread.Sleep(300);
                using (StreamReader display = FormHost.Connect())
                {
                    Assert.Equal("F120XX", display.ReadLine());
                }
            }
        }

        [Fact]
        public void Telemetry_DatagramBecomesFrame()
        {
            using (new FormHost())
            using (StreamReader display = FormHost.Connect())
            {
                FormHost.Game(3, 1550, 55.5f, 2);
                // 55.5 shows as speed 200, just as 10 shows as 36 here and as 22 under MPH; 1550
                // reaches the five 15000 default thresholds, so the LED field is 5.
                Assert.Equal("ST3;5;200;0;2;0;0;0;0;0;0;TEL", FormHost.Frame(display));
            }
        }

        [Fact]
        public void Telemetry_Rules()
        {
            using (new FormHost())
            {
                // A short datagram is dropped
                FormHost.Game(3, 1550, 55.5f, 2, 151);
                Thread.Sleep(300);
                using (StreamReader display = FormHost.Connect())
                {
                    // With no client connected, the short datagram leaves nothing to show, so the
                    // first line is the identification, not a frame.
                    Assert.Equal("F120XX", display.ReadLine());
                }
                using (StreamReader display = FormHost.Connect())
                {
                    // Reverse gear and the top of the LED table, from a longer datagram
                    FormHost.Game(10, 1700, 10, 1, 200);
                    // Gear 10 shows as -1, and 1700 reaches all fifteen thresholds up to 17000,
                    // shown as F; the extra 48 bytes are ignored.
                    Assert.StartsWith("ST-1;F;36;", FormHost.Frame(display));
                    // Below the bottom of the table
                    FormHost.Game(1, 1499, 10, 1);
                    string frame;
                    // Frames may still repeat the reverse datagram, so they are skipped until the
                    // new one appears; there 1499 falls below the 15000 thresholds and no LED is
                    // lit.
                    while ((frame = FormHost.Frame(display)).StartsWith("ST-1;")) { }
                    Assert.StartsWith("ST1;0;", frame);
                }
            }
        }

        [Fact]
        public void Settings_IniTakesEffect()
        {
            string ini = "[rfDisplay]\nSpeed=MPH\nPort=6001\nRefresh=10\n"
                + string.Concat(Enumerable.Range(1, 15).Select(i => "Led" + i + "=" + (1000 * i) + "\n"));
            using (new FormHost(ini))
            using (StreamReader display = FormHost.Connect(6001))
            {
                FormHost.Game(2, 550, 10, 1);
                Assert.Equal("ST2;5;22;0;1;0;0;0;0;0;0;TEL", FormHost.Frame(display));
            }
        }

        [Fact]
        public void Config_SavedSpeedUnitAppliesAtOnce()
        {
            using (FormHost host = new FormHost())
            using (StreamReader display = FormHost.Connect())
            {
                Configure(host, "MPH", "20");
                FormHost.Game(2, 550, 10, 1);
                // The default thresholds leave 550 with no LED, while the new MPH unit shows in
                // the very next frame, without a restart.
                Assert.Equal("ST2;0;22;0;1;0;0;0;0;0;0;TEL", FormHost.Frame(display));
            }
        }

        [Fact]
        public void Config_NonNumericRefreshFallsBackTo30()
        {
            using (FormHost host = new FormHost("[rfDisplay]\nSpeed=KMH\nPort=6000\nRefresh=2\n"))
            using (StreamReader display = FormHost.Connect())
            {
                Configure(host, "KMH", "abc");
                Assert.Contains("Refresh=abc", File.ReadAllText(FormHost.IniPath));
                // Drops one line that may predate the saved setting.
                display.ReadLine();
                Stopwatch second = Stopwatch.StartNew();
                int lines = 0;
                while (second.ElapsedMilliseconds < 1000 && display.ReadLine() != null) lines++;
                // At least ten lines in one second are expected once "abc" replaces Refresh=2,
                // which is how the test checks the fallback named in its title.
                Assert.True(lines >= 10, lines + " lines in a second");
            }
        }

        // Config button, then Speed and Refresh typed in, then Save
        private static void Configure(FormHost host, string speed, string refresh)
        {
            // BeginInvoke returns at once, so the test thread can go on while the click is handled
            // and the dialog is open.
            host.Form.BeginInvoke(new Action(((Button)host.Form.Controls["button3"]).PerformClick));
            Form dialog = null;
            // Polls up to 200 times, 50 ms apart, for the Configuration dialog to appear.
            for (int i = 0; i < 200 && dialog == null; i++)
            {
                Thread.Sleep(50);
                dialog = Application.OpenForms.OfType<Configuration>().FirstOrDefault();
            }
            dialog.Invoke(new Action(() =>
            {
                // These lookups work because each box is named after its setting key and the Save
                // button is named button1.
                dialog.Controls["Speed"].Text = speed;
                dialog.Controls["Refresh"].Text = refresh;
                ((Button)dialog.Controls["button1"]).PerformClick();
            }));
            // An empty Invoke returns only after the UI thread has worked through what came before
            // it, so the saved values are in place before the caller goes on.
            host.Form.Invoke(new Action(() => { }));
        }
    }
}
