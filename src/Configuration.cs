/*
 * Shows a fixed dialog with a label and a text box for each key in the rfDisplay section. The
 * boxes are filled from the ini file or, when it has no Speed value, from the built-in defaults.
 * Save writes every box back under the same key and closes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace rfDisplayF120xx
{
    // Settings dialog: a field for each setting that ReadConfig reads from rfDisplay.ini
    public class Configuration : Form
    {
        /// <summary>
        /// Settings and Defaults pair up by index, so both must keep the same order and the same
        /// length (18 entries).
        /// </summary>
        private static string[] Settings = { "Speed", "Led1", "Led2", "Led3", "Led4", "Led5",
            "Led6", "Led7", "Led8", "Led9", "Led10", "Led11", "Led12", "Led13", "Led14", "Led15",
            "Port", "Refresh" };
        // ReadConfig's defaults, in force when the file has no Speed value
        private static string[] Defaults = { "KMH", "15000", "15000", "15000", "15000", "15000",
            "16000", "16000", "16000", "16000", "16000", "17000", "17000", "17000", "17000", "17000",
            "6000", "30" };

        private IniFile ini = new IniFile("rfDisplay");
        /// <summary>
        /// Each box's Name is its setting key, so callers can find it through Controls by that key.
        /// </summary>
        private TextBox[] fields = new TextBox[Settings.Length];
        private Button button1;

        public Configuration()
        {
            // Must come first, because it creates the boxes the loop below fills.
            InitializeComponent();

            // Show the settings in force
            bool noConfig = ini.Read("Speed", "rfDisplay") == "";
            for (int i = 0; i < Settings.Length; i++)
            {
                // A missing Speed switches every box to defaults, even for keys the file does
                // have; otherwise a missing key shows as the empty string Read returns.
                fields[i].Text = noConfig ? Defaults[i] : ini.Read(Settings[i], "rfDisplay");
            }
        } // END : Configuration()

        // Save
        private void button1_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < Settings.Length; i++)
            {
                // Text is written as typed, unchecked, so a value such as "abc" reaches the file.
                ini.Write(Settings[i], fields[i].Text, "rfDisplay");
            }
            Close();
        } // END : button1_Click()

        /// <summary>
        /// Rows sit 26 pixels apart from y 12; with 18 settings the button lands at y 480 and the
        /// client area is 515 high.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new Button();
            this.SuspendLayout();
            // 
            // a label and a field for each setting
            // 
            for (int i = 0; i < Settings.Length; i++)
            {
                Label label = new Label();
                label.Location = new Point(12, 15 + 26 * i);
                label.Size = new Size(60, 13);
                label.Text = Settings[i];
                this.fields[i] = new TextBox();
                this.fields[i].Location = new Point(80, 12 + 26 * i);
                this.fields[i].Name = Settings[i];
                this.fields[i].Size = new Size(100, 20);
                this.fields[i].TabIndex = i;
                this.Controls.Add(label);
                this.Controls.Add(this.fields[i]);
            }
            // 
            // button1
            // 
            this.button1.Location = new Point(80, 12 + 26 * Settings.Length);
            this.button1.Name = "button1";
            this.button1.Size = new Size(100, 23);
            this.button1.TabIndex = Settings.Length;
            this.button1.Text = "Save";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // Configuration
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(200, 47 + 26 * Settings.Length);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Configuration";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Configuration";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    } // END : class Configuration
} // END : namespace
