/*
 * Plays one of ten wave files when a serial device sends a line holding that slot's number.
 * TextBox1 keeps the port field and SerialPort1.PortName equal, Connect opens the port, and
 * Disconnect closes it, each swapping which of the two buttons is shown. Each numbered button
 * opens the one shared file dialog and stores the chosen path in its slot field; the button names
 * do not follow the slot order, so the caption and the field set in each handler are what tie a
 * button to a slot. DataReceived reads a line, turns it into a slot number and plays that slot's
 * file in the background.
 */
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace soundboard
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// The last name SerialPort1.PortName accepted, kept for the error messages; it starts
        /// equal to the designer's default name.
        /// </summary>
        private string port;
        private int baudrate;
        private bool connected;
        /// <summary>
        /// Each slot holds a bare file name until a file is picked with that slot's button, after
        /// which it holds the dialog's full path.
        /// </summary>
        private string sound1;
        private string sound2;
        private string sound3;
        private string sound4;
        private string sound5;
        private string sound6;
        private string sound7;
        private string sound8;
        private string sound9;
        private string sound10;

        public Form1()
        {
            // Load runs only when the form is first shown, so subscribing here, before
            // InitializeComponent, is early enough.
            Load += Form1_Load;
            {
                port = "COM9";
                baudrate = 9600;
                connected = false;
                sound1 = "sound1.wav";
                sound2 = "sound2.wav";
                sound3 = "sound3.wav";
                sound4 = "sound4.wav";
                sound5 = "sound5.wav";
                sound6 = "sound6.wav";
                sound7 = "sound7.wav";
                sound8 = "sound8.wav";
                sound9 = "sound9.wav";
                sound10 = "sound10.wav";
            }

            // InitializeComponent sets TextBox1.Text, which raises TextChanged and writes port
            // again; SerialPort1 is created earlier in that method, so the handler finds it
            // already assigned.
            InitializeComponent();
        }

        private void Form1_Load(object sender, System.EventArgs e)
        {
            // This takes the last name that TextBox1 gave the port, because TextChanged keeps port
            // in step with it.
            SerialPort1.PortName = port;
            // In milliseconds, so ReadLine in the DataReceived handler waits at most 10 seconds
            // for a newline before throwing.
            SerialPort1.ReadTimeout = 10000;
        }

        private void TextBox1_TextChanged(object sender, System.EventArgs e)
        {
            try
            {
                // PortName is set before port, so if the setter throws, port keeps its old value
                // and the two stay equal.
                SerialPort1.PortName = TextBox1.Text;
                port = TextBox1.Text;
            }
            catch (System.Exception)
            {
                // A name typed while the port is open, or an empty box, leaves the port as it was.
            }
        }

        private void Button1_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Open throws if the named port does not exist or is in use, which lands in the
                // catch below.
                SerialPort1.Open();
            }
            catch (System.Exception)
            {
                MessageBox.Show("Could not connect to Arduino on Port " + port + "!", "No Arduino found!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                connected = false;
            }
            finally
            {
                // Button1 and Button12 sit almost on top of each other in Panel1, so swapping
                // their visibility turns Connect into Disconnect in one spot once the port is open.
                Button1.Visible = !SerialPort1.IsOpen;
                Button12.Visible = SerialPort1.IsOpen;
            }
        }

        /// <summary>
        /// Button2 is captioned "1". The title is set on every click because one dialog serves all
        /// ten buttons, and a cancelled dialog leaves the slot's earlier path in place.
        /// </summary>
        private void Button2_Click(object sender, System.EventArgs e)
        {
            // Sound 1 laden
            load_sound.Title = "Bitte Sound für die erste Taste auswählen!";
            if (load_sound.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                sound1 = load_sound.FileName;
            }
        }

        /// <summary>
        /// Button4 is captioned "2" and fills slot 2, even though its name says 4.
        /// </summary>
        private void Button4_Click(object sender, System.EventArgs e)
        {
            // sound 2 laden
            load_sound.Title = "Bitte Sound für die zweite Taste auswählen!";
            if (load_sound.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                sound2 = load_sound.FileName;
            }
        }

        /// <summary>
        /// Button5 is captioned "3" and fills slot 3.
        /// </summary>
        private void Button5_Click(object sender, System.EventArgs e)
        {
            // sound 3 laden
            load_sound.Title = "Bitte Sound für die dritte Taste auswählen!";
            if (load_sound.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                sound3 = load_sound.FileName;
            }
        }

        /// <summary>
        /// Button6 is captioned "4" and fills slot 4.
        /// </summary>
        private void Button6_Click(object sender, System.EventArgs e)
        {
            // sound 4 laden
            load_sound.Title = "Bitte Sound für die vierte Taste auswählen!";
            if (load_sound.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                sound4 = load_sound.FileName;
            }
        }

        /// <summary>
        /// Button3 is captioned "5" and sits at the right end of the top row, so it fills slot 5
        /// despite its name.
        /// </summary>
        private void Button3_Click(object sender, System.EventArgs e)
        {
            // Sound 5 laden
            load_sound.Title = "Bitte Sound für die fünfte Taste auswählen!";
            if (load_sound.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                sound5 = load_sound.FileName;
            }
        }

        /// <summary>
        /// Button11 is captioned "6" and sits at the left end of the bottom row.
        /// </summary>
        private void Button11_Click(object sender, System.EventArgs e)
        {
            // Sound 6 laden
            load_sound.Title = "Bitte Sound für die sechste Taste auswählen!";
            if (load_sound.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                sound6 = load_sound.FileName;
            }
        }

        /// <summary>
        /// Button9 is captioned "7" and fills slot 7.
        /// </summary>
        private void Button9_Click(object sender, System.EventArgs e)
        {
            // sound 7 laden
            load_sound.Title = "Bitte Sound für die siebte Taste auswählen!";
            if (load_sound.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                sound7 = load_sound.FileName;
            }
        }

        /// <summary>
        /// Button8 is captioned "8" and fills slot 8.
        /// </summary>
        private void Button8_Click(object sender, System.EventArgs e)
        {
            // Sound 8 laden
            load_sound.Title = "Bitte Sound für die achte Taste auswählen!";
            if (load_sound.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                sound8 = load_sound.FileName;
            }
        }

        /// <summary>
        /// Button7 is captioned "9" and fills slot 9, the reverse of what its name suggests.
        /// </summary>
        private void Button7_Click(object sender, System.EventArgs e)
        {
            // Sound 9 laden
            load_sound.Title = "Bitte Sound für die neunte Taste auswählen!";
            if (load_sound.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                sound9 = load_sound.FileName;
            }
        }

        /// <summary>
        /// Button10 is captioned "10" and fills slot 10.
        /// </summary>
        private void Button10_Click(object sender, System.EventArgs e)
        {
            // sound 10 laden 
            load_sound.Title = "Bitte Sound für die zehnte Taste auswählen!";
            if (load_sound.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                sound10 = load_sound.FileName;
            }
        }

        /// <summary>
        /// SerialPort raises DataReceived on a worker thread, not the UI thread, so the message
        /// boxes below open from that thread. A line of "3" sets Ausgang to 3, and only the third
        /// block runs; "0", "11" or a negative number match no block and play nothing.
        /// </summary>
        private void MySP_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            string line;
            int Ausgang = 0;
            try
            {
                // ReadLine blocks until a newline arrives, so a device that sends bytes without a
                // line end makes this wait for the full ReadTimeout.
                line = SerialPort1.ReadLine();
                // Conversion.Int drops the fractional part, so "7.9" becomes 7.
                Ausgang = Microsoft.VisualBasic.CompilerServices.Conversions.ToInteger(Conversion.Int(line));
            }
            catch (System.Exception)
            {
                // A line that does not arrive within ReadTimeout, or that is not a number, plays
                // nothing.
                return;
            }
            if (Ausgang == 1)
            {
                try
                {
                    // Background mode makes Play return at once, so this handler does not wait for
                    // the sound to finish.
                    My.MyProject.Computer.Audio.Play(sound1, AudioPlayMode.Background);
                }
                catch (System.Exception)
                {
                    // Play throws if the path does not exist or is not a playable wave file, and
                    // the user is told which slot failed.
                    Interaction.MsgBox("Soundfile '1' nicht gefunden!", MsgBoxStyle.OkOnly);
                }
            }

            if (Ausgang == 2)
            {
                try
                {
                    My.MyProject.Computer.Audio.Play(sound2, AudioPlayMode.Background);
                }
                catch (System.Exception)
                {
                    Interaction.MsgBox("Soundfile '2' nicht gefunden!", MsgBoxStyle.OkOnly);
                }
            }

            if (Ausgang == 3)
            {
                try
                {
                    My.MyProject.Computer.Audio.Play(sound3, AudioPlayMode.Background);
                }
                catch (System.Exception)
                {
                    Interaction.MsgBox("Soundfile '3' nicht gefunden!", MsgBoxStyle.OkOnly);
                }
            }

            if (Ausgang == 4)
            {
                try
                {
                    My.MyProject.Computer.Audio.Play(sound4, AudioPlayMode.Background);
                }
                catch (System.Exception)
                {
                    Interaction.MsgBox("Soundfile '4' nicht gefunden!", MsgBoxStyle.OkOnly);
                }
            }

            if (Ausgang == 5)
            {
                try
                {
                    My.MyProject.Computer.Audio.Play(sound5, AudioPlayMode.Background);
                }
                catch (System.Exception)
                {
                    Interaction.MsgBox("Soundfile '5' nicht gefunden!", MsgBoxStyle.OkOnly);
                }
            }

            if (Ausgang == 6)
            {
                try
                {
                    My.MyProject.Computer.Audio.Play(sound6, AudioPlayMode.Background);
                }
                catch (System.Exception)
                {
                    Interaction.MsgBox("Soundfile '6' nicht gefunden!", MsgBoxStyle.OkOnly);
                }
            }

            if (Ausgang == 7)
            {
                try
                {
                    My.MyProject.Computer.Audio.Play(sound7, AudioPlayMode.Background);
                }
                catch (System.Exception)
                {
                    Interaction.MsgBox("Soundfile '7' nicht gefunden!", MsgBoxStyle.OkOnly);
                }
            }

            if (Ausgang == 8)
            {
                try
                {
                    My.MyProject.Computer.Audio.Play(sound8, AudioPlayMode.Background);
                }
                catch (System.Exception)
                {
                    Interaction.MsgBox("Soundfile '8' nicht gefunden!", MsgBoxStyle.OkOnly);
                }
            }

            if (Ausgang == 9)
            {
                try
                {
                    My.MyProject.Computer.Audio.Play(sound9, AudioPlayMode.Background);
                }
                catch (System.Exception)
                {
                    Interaction.MsgBox("Soundfile '9' nicht gefunden!", MsgBoxStyle.OkOnly);
                }
            }

            if (Ausgang == 10)
            {
                try
                {
                    My.MyProject.Computer.Audio.Play(sound10, AudioPlayMode.Background);
                }
                catch (System.Exception)
                {
                    Interaction.MsgBox("Soundfile '10' nicht gefunden!", MsgBoxStyle.OkOnly);
                }
            }
        }

        /// <summary>
        /// The buttons are swapped before Close, so the panel shows Connect again even if closing
        /// throws.
        /// </summary>
        private void Button12_Click(object sender, System.EventArgs e)
        {
            Button12.Visible = false;
            Button1.Visible = true;
            try
            {
                SerialPort1.Close();
            }
            catch (System.Exception)
            {
                // The port name in the message comes from the port field, which TextChanged keeps
                // equal to PortName.
                Interaction.MsgBox("Could not close connection on " + port + "!", MsgBoxStyle.OkOnly);
            }
        }
    }
}
