/*
 * Holds one soundboard page: a title, ten file paths, and the main form's ten buttons and ten
 * media player controls. Slot i pairs filenames[i] with buttons[i] and wmpbuttons[i].
 */
using System;
using System.Windows.Forms;
using AxWMPLib;

namespace soundboard
{
    /// <summary>
    /// design to base on a plurality of pages
    /// </summary>
    class SoundPage
    {
        /// <summary>
        /// Sets the length of all three arrays. The constructor fills exactly ten controls by hand,
        /// so changing this value needs matching edits there.
        /// </summary>
        public const Int16 num_sounds = 10;
        public String title;
        public String[] filenames;
        public Button[] buttons;
        public AxWMPLib.AxWindowsMediaPlayer[] wmpbuttons;

        public SoundPage(MainForm mf)
        {
            this.title = "";
            this.filenames = new String[num_sounds];
            // Every slot starts as an empty string rather than null.
            for (Int16 ii = 0; ii < num_sounds; ii++)
            {
                this.filenames[ii] = "";
            }
            this.buttons = new Button[num_sounds];
            // Stores references to the form's existing controls, so pages built from the same form
            // share these buttons and players.
            this.buttons[0] = mf.file1;
            this.buttons[1] = mf.file2;
            this.buttons[2] = mf.file3;
            this.buttons[3] = mf.file4;
            this.buttons[4] = mf.file5;
            this.buttons[5] = mf.file6;
            this.buttons[6] = mf.file7;
            this.buttons[7] = mf.file8;
            this.buttons[8] = mf.file9;
            this.buttons[9] = mf.file10;
            this.wmpbuttons = new AxWindowsMediaPlayer[num_sounds];
            this.wmpbuttons[0] = mf.axWMP1;
            this.wmpbuttons[1] = mf.axWMP2;
            this.wmpbuttons[2] = mf.axWMP3;
            this.wmpbuttons[3] = mf.axWMP4;
            this.wmpbuttons[4] = mf.axWMP5;
            this.wmpbuttons[5] = mf.axWMP6;
            this.wmpbuttons[6] = mf.axWMP7;
            this.wmpbuttons[7] = mf.axWMP8;
            this.wmpbuttons[8] = mf.axWMP9;
            this.wmpbuttons[9] = mf.axWMP10;
        }
    }
}
