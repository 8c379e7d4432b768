/*
 * Drives the real Form1 through SoundboardApp: its start-up controls, how the port box sets the
 * serial port name, the failure box when Connect cannot open the port, Disconnect, and the file
 * dialog each slot button opens. Clicks that open a modal box go through Click and Finish, so the
 * test thread can find and answer the box while the UI thread waits in it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class Form1Tests
{
    [Fact]
    public void StartOpensTheWindowWithPortBoxConnectAndTenSlots()
    {
        using (var app = new SoundboardApp())
        {
            Assert.Equal("Soundboard", app.Do(() => app.Form.Text));
            Assert.NotNull(app.Do(() => app.Form.Icon));
            Assert.Equal("COM9", app.Do(() => app.Form.TextBox1.Text));
            Assert.True(app.Do(() => app.Form.Button1.Visible && app.Form.Button1.Text == "Connect" && !app.Form.Button12.Visible));
            var slots = app.Do(() => app.Form.Controls.OfType<Button>().Select(b => b.Text).ToArray());
            // The direct Button children must be exactly the ten texts 1 to 10; sorting by number
            // makes the check independent of control order.
            Assert.Equal(Enumerable.Range(1, 10).Select(n => n.ToString()), slots.OrderBy(int.Parse));
        }
    }

    [Fact]
    public void ConnectOpensTheTypedPortAndNamesItWhenItCannot()
    {
        using (var app = new SoundboardApp())
        {
            app.Do(() => app.Form.TextBox1.Text = "/dev/no-arduino");
            Assert.Equal("/dev/no-arduino", app.Do(() => app.Form.SerialPort1.PortName));
            // Emptying the port box leaves the port, and the name in the message below, as they were.
            app.Do(() => app.Form.TextBox1.Text = "");
            Assert.Equal("/dev/no-arduino", app.Do(() => app.Form.SerialPort1.PortName));

            // The click waits inside the modal box, so it is only started here and is finished
            // after the box is closed.
            var click = app.Click(app.Form.Button1);
            var box = app.WaitForDialog();
            Assert.Equal("No Arduino found!", box.Text);
            // The body text is read through reflection from the box form's private msgbox_text
            // field.
            Assert.Equal("Could not connect to Arduino on Port /dev/no-arduino!", SoundboardApp.MessageText(box));
            app.Do(box.Close);
            app.Finish(click);
            Assert.False(app.Do(() => app.Form.SerialPort1.IsOpen));
        }
    }

    [Fact]
    public void DisconnectClosesThePortAndShowsConnectAgain()
    {
        using (var app = new SoundboardApp())
        {
            // Mono opens no port here (it sets modem lines that a pseudo-terminal lacks), so the
            // form is shown connected as Connect leaves it after an open.
            app.Do(() => { app.Form.Button1.Visible = false; app.Form.Button12.Visible = true; });

            app.Finish(app.Click(app.Form.Button12));
            Assert.True(app.Do(() => app.Form.Button1.Visible && !app.Form.Button12.Visible && !app.Form.SerialPort1.IsOpen));
            // A single open form shows that no box or dialog was left behind.
            Assert.Single(Application.OpenForms.Cast<Form>());
        }
    }

    [Fact]
    public void EachSlotButtonChoosesTheFileOfItsOwnSlot()
    {
        var ordinals = new[] { "erste", "zweite", "dritte", "vierte", "fünfte", "sechste", "siebte", "achte", "neunte", "zehnte" };
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "soundboard-slots-" + Guid.NewGuid().ToString("N"))).FullName;
        using (var app = new SoundboardApp())
        {
            for (var slot = 1; slot <= 10; slot++)
            {
                var file = Path.Combine(folder, "slot" + slot + ".wav");
                // An empty file is enough, because the test checks only the stored path.
                File.WriteAllBytes(file, new byte[0]);
                var button = app.Do(() => app.Form.Controls.OfType<Button>().Single(b => b.Text == slot.ToString()));
                var click = app.Click(button);
                var dialog = app.WaitForDialog();
                Assert.Equal("Bitte Sound für die " + ordinals[slot - 1] + " Taste auswählen!", dialog.Text);
                // The path is typed into the dialog with a 5 ms delay between keys, and Return
                // then accepts it.
                SoundboardApp.Keys("type", "--delay", "5", file);
                SoundboardApp.Keys("key", "Return");
                app.Finish(click);
                // The private fields sound1 to sound10 hold each slot's chosen path.
                Assert.Equal(file, app.Field("sound" + slot));
            }
        }
    }

    [Fact]
    public void CancellingTheDialogKeepsTheSlotsFile()
    {
        using (var app = new SoundboardApp())
        {
            var click = app.Click(app.Form.Button2);
            app.WaitForDialog();
            SoundboardApp.Keys("key", "Escape");
            app.Finish(click);
            // Escape cancels the dialog, and the slot keeps its starting value, sound1.wav.
            Assert.Equal("sound1.wav", app.Field("sound1"));
        }
    }
}
