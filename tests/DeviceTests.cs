using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    // Run beside the stand-ins of stubs/standins: the serial device at /dev/ttyUSB0 and the speaker.
    public class DeviceTests
    {
        private const string Port = "/dev/ttyUSB0";
        private static readonly string DeviceFile = Environment.GetEnvironmentVariable("SERIAL_STANDIN_OUT");

        // What the device has received after the first start bytes, once count bytes are there
        // and a little longer, so that anything sent beyond them shows too.
        private static byte[] Received(int start, int count)
        {
            for (int i = 0; i < 50 && new FileInfo(DeviceFile).Length < start + count; i++) Thread.Sleep(100);
            Thread.Sleep(300);
            return File.ReadAllBytes(DeviceFile).Skip(start).ToArray();
        }

        [Fact]
        public void SerialSendsTextAndHexAndRefusesMalformedHex()
        {
            using (var window = new Window())
            {
                window.Get<ComboBox>("portComboBox").SelectedItem = Port;
                window.Get<RadioButton>("textModeRadio").Checked = true;
                window.Get<Button>("connectButton").PerformClick();
                Assert.Equal("Close Port", window.Get<Button>("connectButton").Text);
                Assert.False(window.Get<GroupBox>("portGroup").Enabled);
                Assert.True(window.Get<CheckBox>("checkBoxDsr").Checked && window.Get<CheckBox>("checkBoxCts").Checked);

                var sendBox = window.Get<TextBox>("sendBox");
                var log = window.Get<RichTextBox>("logTextBox");
                int start = (int)new FileInfo(DeviceFile).Length;
                sendBox.Text = "Hello rig";
                window.Get<Button>("sendButton").PerformClick();
                sendBox.Text = "H";
                window.Call("OnEnterKeyDown", sendBox, new KeyEventArgs(Keys.Return));
                Assert.Equal("Hello rigH", Encoding.ASCII.GetString(Received(start, 10)));

                window.Get<RadioButton>("hexModeRadio").Checked = true;
                start += 10;
                foreach (string hex in new[] { "7E 02 12 A3", "7E0212A3", "7E 2" })
                {
                    sendBox.Text = hex;
                    window.Get<Button>("sendButton").PerformClick();
                }
                Assert.Equal(new byte[] { 0x7E, 0x02, 0x12, 0xA3, 0x7E, 0x02, 0x12, 0xA3 }, Received(start, 8));
                Assert.EndsWith("7E 02 12 A3 \n7E 02 12 A3 \nERROR: 7E 2\n", log.Text);

                // DTR follows its box and, with clear-on-DTR set, clears the log.
                window.Get<CheckBox>("clearOnConnectCheckBox").Checked = true;
                window.Get<CheckBox>("dtrCheckBox").Checked = true;
                Assert.True(window.Get<SerialPort>("serialPort").DtrEnable);
                Assert.Equal("", log.Text);
                window.Get<CheckBox>("clearOnConnectCheckBox").Checked = false;

                window.Get<Button>("connectButton").PerformClick();
                Assert.Equal("Open Port", window.Get<Button>("connectButton").Text);
                Assert.True(window.Get<GroupBox>("portGroup").Enabled);
            }
        }

        [Fact]
        public void PortSelectionRules()
        {
            using (var window = new Window())
            {
                string[] listed = SerialPort.GetPortNames();
                Func<IEnumerable<string>, string, bool, string> select = (previous, current, open) =>
                    (string)window.Call("SelectPort", previous, current, open);
                string[] withoutPort = listed.Where(name => name != Port).Concat(new[] { "/dev/ttyGONE" }).ToArray();
                string[] withGone = listed.Concat(new[] { "/dev/ttyGONE" }).ToArray();

                Assert.Null(select(listed, Port, false));
                // A newly listed port wins while closed, and while open when the selection is gone.
                Assert.Equal(Port, select(withoutPort, "/dev/ttyGONE", false));
                Assert.Equal(Port, select(withoutPort, "/dev/ttyGONE", true));
                // Nothing new: the selection stays while listed, else the last listed port is taken.
                Assert.Equal(Port, select(withGone, Port, true));
                Assert.Equal(Port, select(withGone, Port, false));
                Assert.Equal(listed.Last(), select(withGone, "/dev/ttyGONE", true));
                Assert.Equal(listed.Last(), select(withGone, "/dev/ttyGONE", false));
            }
        }

        [Fact]
        public void PlaySendsTheOpenedWaveToTheSpeaker()
        {
            string wave = Window.MakeWave(Tuple.Create(4410, (short)20000), Tuple.Create(8820, (short)-15000));
            string speaker = Environment.GetEnvironmentVariable("SPEAKER_STANDIN_OUT");
            File.Delete(speaker);
            using (var window = new Window())
            {
                window.Get<TabControl>("tabs").SelectedTab = window.Get<TabPage>("soundTab");
                window.Set("outputPath", wave);
                var play = window.Get<Button>("playButton");
                play.Enabled = true;
                play.PerformClick();
            }
            // Mono's player keeps the device open and never drains it: the file holds what was played
            // but about its last half second, and its header gets the length only when the device closes.
            Func<string, byte[]> samples = path =>
            {
                byte[] file = File.ReadAllBytes(path);
                return file.Skip(Encoding.ASCII.GetString(file).IndexOf("data") + 8).ToArray();
            };
            byte[] original = samples(wave), played = samples(speaker);
            Assert.InRange(played.Length, 2 * 8821, original.Length);
            Assert.Equal(original.Take(played.Length), played);
        }
    }
}
