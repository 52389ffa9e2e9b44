using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.IO.Ports;


namespace rfDisplayF120xx
{
    public class rfDisplay : Form
    {
        private const int listenPort = 20777;
        private const string IP = "127.0.0.1";
        private IPEndPoint remoteIP = new IPEndPoint(IPAddress.Parse(IP), listenPort);
        private IPEndPoint senderIP = new IPEndPoint(IPAddress.Any, 0);

        private UdpClient udpSocket;
        /// <summary>
        /// Written by FetchData on the receive thread and read by SendDisplay on the UI thread,
        /// always while holding syncMutex.
        /// </summary>
        private telemetryPacket latestData;
        private telemetryPacket latestDataForDisplay;

        private Thread telemCaptureThread;

        private ServerTCP server;

        private bool ContinueReceive = true;

        private string SpeedUnit;
        /// <summary>
        /// Rev-light thresholds in the same units as engineRate * 10. SendDisplay compares against
        /// indexes 15 down to 1.
        /// </summary>
        private int[] Led = new int[16];

        private static Mutex syncMutex = new Mutex();

        private IniFile ini;

        string telemetry;
        /// <summary>
        /// Set by the receive thread after the first full-size packet and never cleared. Until
        /// then, ticks send only the identification string.
        /// </summary>
        bool bReceive = false;
        int rfDisplayPort = 6000;
        int iRefresh = 10;

        private IContainer components;
        private System.Windows.Forms.Timer timer1;
        private Button button3;
        private PictureBox pictureBox1;
        private Label label1;

        public rfDisplay()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Create socket and bind
            udpSocket = new UdpClient();
            // Both options are set before Bind so that other sockets can bind the same telemetry
            // port alongside this one.
            udpSocket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udpSocket.ExclusiveAddressUse = false;
            udpSocket.Client.Bind(remoteIP);


            // Create process on network in background
            if (telemCaptureThread == null)
            {
                // The receive loop runs outside the UI thread because udpSocket.Receive blocks
                // until a datagram arrives.
                telemCaptureThread = new Thread(new ThreadStart(FetchData));
                // Start thread
                telemCaptureThread.Start();

                // Start timer to update UI
                timer1.Start();
            }

            // Read Config
            ReadConfig();

            // Refresh Speed
            timer1.Interval = 1000/iRefresh;

            // Start TCP server for rfDisplay
            server = new ServerTCP(rfDisplayPort);
        } // END : Load()

        /// <summary>
        /// Runs on the UI thread, so it cannot fire before Form1_Load returns, and server is
        /// already assigned by then.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (server.isClientConnected())
            {
                pictureBox1.Image = Properties.Resources.sgreen;
                if (bReceive == true)
                {
                    // Display on rfDisplay F120xx
                    SendDisplay();
                }
                else
                {
                    server.Send("F120XX\n");
                }
            }
            else
            {
                pictureBox1.Image = Properties.Resources.off;
            }
        } // END : tick() 

        private void SendDisplay()
        {

            // Takes a snapshot under the mutex so that the frame is built from one packet even if
            // FetchData stores a newer one meanwhile.
            syncMutex.WaitOne();
            latestDataForDisplay = latestData;
            syncMutex.ReleaseMutex();

            // Gear
            string telem = "";
            // A gear value of 10 is sent as -1. Any other value is sent as it is, so gear 3 gives
            // "ST3;".
            if (latestDataForDisplay.gear == 10)
            {
                telem = "ST-1;";
            }
            else
            {
                telem = "ST" + latestDataForDisplay.gear.ToString() + ";";
            }

            // Led
            int eRate = Convert.ToInt32(latestDataForDisplay.engineRate * 10);
            // The highest threshold that eRate reaches picks a hex digit. With the default
            // thresholds, an engineRate of 1650.0 gives eRate 16500, which misses Led[15] to
            // Led[11] (17000) and meets Led[10] (16000), so it gives "A;". Below Led[1] the digit
            // is "0".
            if (eRate >= Led[15])
            {
                telem += "F;";
            }
            else if (eRate >= Led[14])
            {
                telem += "E;";
            }
            else if (eRate >= Led[13])
            {
                telem += "D;";
            }
            else if (eRate >= Led[12])
            {
                telem += "C;";
            }
            else if (eRate >= Led[11])
            {
                telem += "B;";
            }
            else if (eRate >= Led[10])
            {
                telem += "A;";
            }
            else if (eRate >= Led[9])
            {
                telem += "9;";
            }
            else if (eRate >= Led[8])
            {
                telem += "8;";
            }
            else if (eRate >= Led[7])
            {
                telem += "7;";
            }
            else if (eRate >= Led[6])
            {
                telem += "6;";
            }
            else if (eRate >= Led[5])
            {
                telem += "5;";
            }
            else if (eRate >= Led[4])
            {
                telem += "4;";
            }
            else if (eRate >= Led[3])
            {
                telem += "3;";
            }
            else if (eRate >= Led[2])
            {
                telem += "2;";
            }
            else if (eRate >= Led[1])
            {
                telem += "1;";
            }
            else
            {
                telem += "0;";
            }

            // Speed
            if (SpeedUnit == "KMH")
                telem += Convert.ToInt32(latestDataForDisplay.speed * 3.6).ToString() + ";";
            else
                telem += Convert.ToInt32(latestDataForDisplay.speed * 2.237).ToString() + ";";

            // Best Lap Time
            telem += "0;";

            // Current Lap
            telem += latestDataForDisplay.lap.ToString() + ";";

            // Delta Lap Time
            telem += "0;0;0;0;0;0;TEL\n";

            // Set Telemetry
            telemetry = telem;

            // Send to byte unsigned char array to rfDisplay
            if (this.server != null)
            {
                this.server.Send(telemetry);
            }

        } // END : SendDisplay()

        private void FetchData()
        {
            while (ContinueReceive)
            {
                try
                {
                    Byte[] receiveBytes = udpSocket.Receive(ref senderIP);
                    // Shorter datagrams are skipped because PtrToStructure would read past the end
                    // of the array. Longer ones are accepted, and their extra bytes are ignored.
                    if (receiveBytes.Length < Marshal.SizeOf(typeof(telemetryPacket)))
                    {
                        continue;
                    }
                    bReceive = true;
                    // Start timer
                    if (timer1.Enabled == false)
                    {
                        timer1.Start();
                    }

                    syncMutex.WaitOne();
                    latestData = ConvertToPacket(receiveBytes);
                    syncMutex.ReleaseMutex();
                }
                catch (SocketException)
                {
                }
            }
        } // END: FetchData()

        // Raw Bytes to Packet
        private telemetryPacket ConvertToPacket(Byte[] bytes)
        {
            // Pinning stops the garbage collector from moving the array while PtrToStructure reads
            // through its address. Free releases the pin once the struct has been built.
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            telemetryPacket Data = (telemetryPacket)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(telemetryPacket));
            handle.Free();

            return Data;
        } // END : ConvertToPacket()

        // Close Form
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (telemCaptureThread != null)
            {
                // Stop Timer
                timer1.Stop();

                // Stop the thread: end its loop before the socket closes under it
                ContinueReceive = false;

                // Close Socket
                udpSocket.Close();

                // Interrupt only wakes a thread that is waiting or sleeping. If the thread is
                // still alive after that, Abort ends it.
                telemCaptureThread.Interrupt();
                if (telemCaptureThread.IsAlive)
                    telemCaptureThread.Abort();
            }

            // Stopped even when the capture thread was never created, because the server is
            // created separately at the end of Form1_Load.
            if (server != null) server.Stop();
        } // END : FormClosing

        // Open Config
        private void button3_Click(object sender, EventArgs e)
        {
            Configuration CFG = new Configuration();
            // Modal, so ReadConfig runs only after the dialog closes. Only the timer interval is
            // reapplied here; the TCP server keeps the port it was created with.
            CFG.ShowDialog();

            // Reload Config
            ReadConfig();

            // Refresh Speed
            timer1.Interval = 1000 / iRefresh;
        }

        private void ReadConfig()
        {
            // Read Config
            ini = new IniFile("rfDisplay");
            // Check empty file
            SpeedUnit = ini.Read("Speed", "rfDisplay");
            // An empty Speed value is taken to mean there is no saved configuration, so built-in
            // defaults are used: three light bands at 15000, 16000 and 17000, port 6000 and 30
            // refreshes a second.
            if (SpeedUnit == "")
            {
                SpeedUnit = "KMH";
                Led[0] = 15000; Led[1] = 15000; Led[2] = 15000;
                Led[3] = 15000; Led[4] = 15000; Led[5] = 15000;
                Led[6] = 16000; Led[7] = 16000; Led[8] = 16000;
                Led[9] = 16000; Led[10] = 16000; Led[11] = 17000;
                Led[12] = 17000; Led[13] = 17000; Led[14] = 17000;
                Led[15] = 17000;
                rfDisplayPort = 6000;

                // Refresh Speed
                iRefresh = 30;
            }
            else
            {
                // Led[0] is not read from the file, and SendDisplay never uses it.
                Led[1] = ini.ReadInt("Led1", "rfDisplay");
                Led[2] = ini.ReadInt("Led2", "rfDisplay");
                Led[3] = ini.ReadInt("Led3", "rfDisplay");
                Led[4] = ini.ReadInt("Led4", "rfDisplay");
                Led[5] = ini.ReadInt("Led5", "rfDisplay");
                Led[6] = ini.ReadInt("Led6", "rfDisplay");
                Led[7] = ini.ReadInt("Led7", "rfDisplay");
                Led[8] = ini.ReadInt("Led8", "rfDisplay");
                Led[9] = ini.ReadInt("Led9", "rfDisplay");
                Led[10] = ini.ReadInt("Led10", "rfDisplay");
                Led[11] = ini.ReadInt("Led11", "rfDisplay");
                Led[12] = ini.ReadInt("Led12", "rfDisplay");
                Led[13] = ini.ReadInt("Led13", "rfDisplay");
                Led[14] = ini.ReadInt("Led14", "rfDisplay");
                Led[15] = ini.ReadInt("Led15", "rfDisplay");
                rfDisplayPort = ini.ReadInt("Port", "rfDisplay");

                // Refresh Speed
                iRefresh = ini.ReadInt("Refresh", "rfDisplay");
                // A Refresh value of -1 falls back to 30. The interval is 1000 / iRefresh
                // milliseconds, so 30 gives 33 ms.
                if (iRefresh == -1)
                    iRefresh = 30;
            }
        } // END : ReadConfig()

        protected override void Dispose(bool disposing)
        {
            // The timer is owned by components, so disposing the container also disposes the
            // timer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires the Tick, Click, Load and FormClosing handlers that drive
        /// the rest of the class.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(rfDisplay));
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.label1 = new Label();
            this.pictureBox1 = new PictureBox();
            this.button3 = new Button();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = Color.White;
            this.label1.Location = new Point(95, 13);
            this.label1.Name = "label1";
            this.label1.Size = new Size(87, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Client connected";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
            this.pictureBox1.Location = new Point(61, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(32, 32);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 4;
            this.pictureBox1.TabStop = false;
            // 
            // button3
            // 
            this.button3.BackgroundImage = (Image)resources.GetObject("button3.BackgroundImage");
            this.button3.BackgroundImageLayout = ImageLayout.Stretch;
            this.button3.Location = new Point(65, 41);
            this.button3.Name = "button3";
            this.button3.Size = new Size(115, 115);
            this.button3.TabIndex = 3;
            this.button3.Text = "Config";
            this.button3.TextAlign = ContentAlignment.BottomCenter;
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new EventHandler(this.button3_Click);
            // 
            // rfDisplay
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Black;
            this.ClientSize = new Size(245, 159);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.button3);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.Name = "rfDisplay";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "rfDisplay F120xx Series";
            this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new EventHandler(this.Form1_Load);
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    } // END : class rfDisplay

    /// <summary>
    /// Entry point. STAThread is required for Windows Forms. Visual styles and text rendering are
    /// set before the first window is created, because they must come first. Application.Run
    /// returns when the form closes.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Point d'entrée principal de l'application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new rfDisplay());
        }
    }
} // END : namespace
