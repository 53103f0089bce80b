/*
 * Lets a user read and set a device's number (1 to 15) and group (0 to 7) over a serial port that
 * was opened elsewhere and passed in, using fixed 10-byte frames. The read and write buttons build
 * a frame in buf_tx and send it. The first click of either button attaches comm_DataReceived,
 * which forwards each receive event to process_comm_receive on the UI thread. That method gathers
 * bytes into buf_rx until ten have arrived, checks the frame and checks the matching number and
 * group radio buttons. The Checked handlers colour and star the picked button and enable writing,
 * and the write click reads the radio buttons back into byte 2 of a frame. Unloading the window
 * sends a last frame and ends the process, while the restart button sends the same frame, waits,
 * detaches the handler and hands the port to a ChoiceWindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO.Ports;
using System.Threading;
using System.Runtime.InteropServices;


namespace SyvoRio
{
    /// <summary>
    /// NumberWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NumberWindow : Window
    {
        /// <summary>
        /// The port handed in by the constructor. This window never opens or closes it, and
        /// Button_Restart_Click passes the same object on to ChoiceWindow, so settings made here
        /// stay on the port after that handover.
        /// </summary>
        SerialPort com1;
        /// <summary>
        /// Set to 1 by the first click of either the read or the write button, so comm_DataReceived
        /// is attached to the port once. Each extra attachment would make every receive event queue
        /// one more process_comm_receive call.
        /// </summary>
        private int first_read_click = 0;
        /// <summary>
        /// Every outgoing frame is built in this one array. Each sender overwrites all ten bytes
        /// before its Write, so no byte from an earlier frame carries over into the next one.
        /// </summary>
        private byte[] buf_tx = new byte[10];
        /// <summary>
        /// Receive buffer for one reply. Only indices 0 to 9 are ever written, because
        /// process_comm_receive never asks for more than 10 - rx_cnt bytes at offset rx_cnt.
        /// </summary>
        private byte[] buf_rx = new byte[100];
        /// <summary>
        /// Number of bytes of the current reply gathered so far, from 0 to 10. It is reset to 0 as
        /// soon as a full frame is in, valid or not, so the next byte read lands at index 0 of a
        /// new frame.
        /// </summary>
        private int rx_cnt = 0;
        /// <summary>
        /// Flag for delay_ms. It is set to 1 before the wait and cleared by Timer_Tick2 on a timer
        /// thread; volatile makes the waiting loop read the field afresh on each pass instead of
        /// reusing a cached value.
        /// </summary>
        private volatile int delay_flag = 0;
        /// <summary>
        /// Version text from the constructor, kept only to pass on to the ChoiceWindow created on
        /// restart.
        /// </summary>
        private string my_version;

        /// <summary>
        /// Win32 message number for WM_CLOSE, which KillMessageBox posts to a window to ask it to
        /// close.
        /// </summary>
        public const int WM_CLOSE = 16;
        /// <summary>
        /// FindWindow from user32 returns the handle of a top-level window that matches the given
        /// class and title, where a null class matches any class, or IntPtr.Zero when none matches.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        /// <summary>
        /// PostMessage puts the message in the target window's queue and returns at once, without
        /// waiting for the window to handle it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Takes over a port that must already be open, because DiscardInBuffer and ReadExisting
        /// work only on an open port. Receive handling is not wired here; that happens on the first
        /// read or write click.
        /// </summary>
        public NumberWindow(System.IO.Ports.SerialPort comx,string driver_version)
        {
            InitializeComponent();
            my_version = driver_version;
            com1 = comx; 
            try
            {
                // Drops bytes already waiting in the driver's receive buffer so stale data is not
                // counted into the first reply.
                com1.DiscardInBuffer();
            }
            catch (Exception ex)
            {
                // A failure here is only reported; construction goes on and the next lines still
                // use the port.
                MessageBox.Show(ex.Message);
            }
            // Reads and ignores whatever is still readable, including text buffered inside the
            // port object. Unlike the call above it is not inside the try, so an exception here
            // propagates out of the constructor.
            com1.ReadExisting();
            // Raises the RTS line; the setting stays on the shared port after this window hands it
            // on.
            com1.RtsEnable = true;
            // NewLine only affects line-based calls such as ReadLine and WriteLine. The frames in
            // this window go through byte-array Read and Write, so their handling does not depend
            // on this value.
            com1.NewLine = "/r/n";
        }

        /// <summary>
        /// SerialPort raises DataReceived on a thread of its own. This handler does no reading
        /// itself and only queues process_comm_receive on the window's dispatcher. BeginInvoke
        /// returns without waiting, so several receive events in a row can queue several calls.
        /// </summary>
        public void comm_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            //一定要加，不然提示无法访问该对象，因为这个对象是窗体主线程创建的
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new delegate1(process_comm_receive));
        }
        /// <summary>
        /// Parameterless delegate type used to wrap process_comm_receive for
        /// Dispatcher.BeginInvoke.
        /// </summary>
        public delegate void delegate1();

        /// <summary>
        /// Runs on the UI thread once per receive event and may read only part of a frame; rx_cnt
        /// carries the count between calls, and the frame is checked and shown only by the call
        /// that brings it to ten bytes. Example: if 4 bytes come first and 8 later, the first call
        /// reads 4 (rx_cnt 4), and the second reads min(8, 6) = 6 and leaves 2 bytes in the port.
        /// </summary>
        public void process_comm_receive()
        {
            // BytesToRead is taken when the dispatched call runs on the UI thread. It can include
            // bytes that arrived after the event that queued this call. Only the bytes that
            // complete this 10-byte reply are read; the rest stay in the port for the next call.
            int rx_len = Math.Min(com1.BytesToRead, 10 - rx_cnt);
            // Read copies at most rx_len bytes into buf_rx starting at rx_cnt and returns how many
            // it copied, which can be fewer than asked, so its return value replaces the requested
            // count.
            try
            {
                rx_len = com1.Read(buf_rx, rx_cnt, rx_len);
            }
            catch
            {
                // On a read error nothing is counted, so rx_cnt keeps its value and the partial
                // frame goes on with the next read. The exception itself ends here, after the
                // message box.
                rx_len = 0;
                MessageBox.Show("致命错误，软件崩溃T.T", "提示");
            }
            // The count advances by the bytes actually read, and by none when Read threw.
            rx_cnt += rx_len;
            // Each read is capped at 10 - rx_cnt, so the count reaches exactly 10 when a frame is
            // complete; the >= test covers that bound.
            if (rx_cnt >= 10)
            {
                // Reset before the frame is checked, so both the valid and the invalid branch
                // leave the counter ready for a new frame. buf_rx keeps the old bytes until the
                // next reads overwrite them.
                rx_cnt = 0;
                // A valid reply starts with 0x55, 0x5B, carries its data in byte 2 and has bytes 3
                // to 9 all zero, which is the same layout the read and write clicks send. The
                // header is checked only after ten bytes are in and is not used to find where a
                // frame starts, so frame alignment rests on rx_cnt alone.
                if (buf_rx[0] == 0x55 && buf_rx[1] == 0x5B && buf_rx[3] == 0 && buf_rx[4] == 0 && buf_rx[5] == 0 && buf_rx[6] == 0 
                    && buf_rx[7] == 0 && buf_rx[8] == 0 && buf_rx[9] == 0)
                {
                    // The low nibble of byte 2 holds the number. Values 1 to 15 check
                    // RadioButton_Number01 to Number15, which raises that button's Checked handler
                    // if it was not already checked. A value of 0 has no button and goes to the
                    // default case. Example: byte 2 = 0x3A gives 0x3A & 0x0F = 0x0A, so Number10
                    // is checked.
                    switch (buf_rx[2] & 0x0F)
                    {
                        case 1:
                            this.RadioButton_Number01.IsChecked = true;
                            break;
                        case 2:
                            this.RadioButton_Number02.IsChecked = true;
                            break;
                        case 3:
                            this.RadioButton_Number03.IsChecked = true;
                            break;
                        case 4:
                            this.RadioButton_Number04.IsChecked = true;
                            break;
                        case 5:
                            this.RadioButton_Number05.IsChecked = true;
                            break;
                        case 6:
                            this.RadioButton_Number06.IsChecked = true;
                            break;
                        case 7:
                            this.RadioButton_Number07.IsChecked = true;
                            break;
                        case 8:
                            this.RadioButton_Number08.IsChecked = true;
                            break;
                        case 9:
                            this.RadioButton_Number09.IsChecked = true;
                            break;
                        case 10:
                            this.RadioButton_Number10.IsChecked = true;
                            break;
                        case 11:
                            this.RadioButton_Number11.IsChecked = true;
                            break;
                        case 12:
                            this.RadioButton_Number12.IsChecked = true;
                            break;
                        case 13:
                            this.RadioButton_Number13.IsChecked = true;
                            break;
                        case 14:
                            this.RadioButton_Number14.IsChecked = true;
                            break;
                        case 15:
                            this.RadioButton_Number15.IsChecked = true;
                            break;
                        default:
                            // Reached only for a low nibble of 0. The frame is otherwise still
                            // used, and the group switch below runs as usual.
                            MessageBox.Show("发现错误。请将固件升级到最新版本,升级固件后需要恢复出厂设置后再使用。", "提示");
                            break;
                    }
                    // The high nibble holds the group: 0x00 to 0x70 check Group0 to Group7, and
                    // 0x80 to 0xF0 fall to the default case. Example: 0x3A & 0xF0 = 0x30 checks
                    // Group3. The two switches run independently, so a bad number still lets the
                    // group be set and the reverse.
                    switch (buf_rx[2] & 0xF0)
                    {
                        case 0x00:
                            this.RadioButton_Group0.IsChecked = true;
                            break;
                        case 0x10:
                            this.RadioButton_Group1.IsChecked = true;
                            break;
                        case 0x20:
                            this.RadioButton_Group2.IsChecked = true;
                            break;
                        case 0x30:
                            this.RadioButton_Group3.IsChecked = true;
                            break;
                        case 0x40:
                            this.RadioButton_Group4.IsChecked = true;
                            break;
                        case 0x50:
                            this.RadioButton_Group5.IsChecked = true;
                            break;
                        case 0x60:
                            this.RadioButton_Group6.IsChecked = true;
                            break;
                        case 0x70:
                            this.RadioButton_Group7.IsChecked = true;
                            break;
                        default:
                            // Reached for a group nibble of 0x80 or higher; whatever number the
                            // first switch checked stays checked.
                            MessageBox.Show("发现错误。请将固件升级到最新版本,升级固件后需要恢复出厂设置后再使用。", "提示");
                            break;
                    }
                }
                else
                {
                    // An invalid frame shows a prompt and returns before the label reset below, so
                    // the colours and stars left by earlier Checked handlers stay as they were.
                    MessageBox.Show("错误的数据接收", "提示");
                    return;
                }
                // Runs after both switches, so it also undoes the yellow colour and star that the
                // Checked handlers just applied for the values read. A value loaded from the
                // device therefore ends up checked with plain black labels, and only a later pick
                // by the user is highlighted.
                RadioButton_Number01.Foreground = Brushes.Black;
                RadioButton_Number02.Foreground = Brushes.Black;
                RadioButton_Number03.Foreground = Brushes.Black;
                RadioButton_Number04.Foreground = Brushes.Black;
                RadioButton_Number05.Foreground = Brushes.Black;
                RadioButton_Number06.Foreground = Brushes.Black;
                RadioButton_Number07.Foreground = Brushes.Black;
                RadioButton_Number08.Foreground = Brushes.Black;
                RadioButton_Number09.Foreground = Brushes.Black;
                RadioButton_Number10.Foreground = Brushes.Black;
                RadioButton_Number11.Foreground = Brushes.Black;
                RadioButton_Number12.Foreground = Brushes.Black;
                RadioButton_Number13.Foreground = Brushes.Black;
                RadioButton_Number14.Foreground = Brushes.Black;
                RadioButton_Number15.Foreground = Brushes.Black;
                // Labels go back to their plain text, dropping the trailing star that marks the
                // current pick.
                RadioButton_Number01.Content = "01号";
                RadioButton_Number02.Content = "02号";
                RadioButton_Number03.Content = "03号";
                RadioButton_Number04.Content = "04号";
                RadioButton_Number05.Content = "05号";
                RadioButton_Number06.Content = "06号";
                RadioButton_Number07.Content = "07号";
                RadioButton_Number08.Content = "08号";
                RadioButton_Number09.Content = "09号";
                RadioButton_Number10.Content = "10号";
                RadioButton_Number11.Content = "11号";
                RadioButton_Number12.Content = "12号";
                RadioButton_Number13.Content = "13号";
                RadioButton_Number14.Content = "14号";
                RadioButton_Number15.Content = "15号";
                // Same colour and label reset for the eight group buttons.
                RadioButton_Group0.Foreground = Brushes.Black;
                RadioButton_Group1.Foreground = Brushes.Black;
                RadioButton_Group2.Foreground = Brushes.Black;
                RadioButton_Group3.Foreground = Brushes.Black;
                RadioButton_Group4.Foreground = Brushes.Black;
                RadioButton_Group5.Foreground = Brushes.Black;
                RadioButton_Group6.Foreground = Brushes.Black;
                RadioButton_Group7.Foreground = Brushes.Black;
                RadioButton_Group0.Content = "0组";
                RadioButton_Group1.Content = "1组";
                RadioButton_Group2.Content = "2组";
                RadioButton_Group3.Content = "3组";
                RadioButton_Group4.Content = "4组";
                RadioButton_Group5.Content = "5组";
                RadioButton_Group6.Content = "6组";
                RadioButton_Group7.Content = "7组";
            }
        }

        /// <summary>
        /// Colours the picked number yellow and adds a star to its label, resets the other 14
        /// number buttons to black plain text, and enables the write button. It runs both when the
        /// user clicks the button and when process_comm_receive sets IsChecked from a reply; in the
        /// second case the reset that follows there clears the highlight again. A write with this
        /// pick puts 0x01 into the low nibble of byte 2.
        /// </summary>
        private void RadioButton_Number01_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Number01.Foreground = Brushes.Yellow;
            RadioButton_Number02.Foreground = Brushes.Black;
            RadioButton_Number03.Foreground = Brushes.Black;
            RadioButton_Number04.Foreground = Brushes.Black;
            RadioButton_Number05.Foreground = Brushes.Black;
            RadioButton_Number06.Foreground = Brushes.Black;
            RadioButton_Number07.Foreground = Brushes.Black;
            RadioButton_Number08.Foreground = Brushes.Black;
            RadioButton_Number09.Foreground = Brushes.Black;
            RadioButton_Number10.Foreground = Brushes.Black;
            RadioButton_Number11.Foreground = Brushes.Black;
            RadioButton_Number12.Foreground = Brushes.Black;
            RadioButton_Number13.Foreground = Brushes.Black;
            RadioButton_Number14.Foreground = Brushes.Black;
            RadioButton_Number15.Foreground = Brushes.Black;
            RadioButton_Number01.Content = "01号*";
            RadioButton_Number02.Content = "02号";
            RadioButton_Number03.Content = "03号";
            RadioButton_Number04.Content = "04号";
            RadioButton_Number05.Content = "05号";
            RadioButton_Number06.Content = "06号";
            RadioButton_Number07.Content = "07号";
            RadioButton_Number08.Content = "08号";
            RadioButton_Number09.Content = "09号";
            RadioButton_Number10.Content = "10号";
            RadioButton_Number11.Content = "11号";
            RadioButton_Number12.Content = "12号";
            RadioButton_Number13.Content = "13号";
            RadioButton_Number14.Content = "14号";
            RadioButton_Number15.Content = "15号";
            // Any number or group pick enables writing, but Button_WriteCANID_Click still refuses
            // to send unless both a number and a group are checked.
            Button_WriteCANID.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern for number 02, which the write click encodes as low nibble 0x02 and a reply
        /// checks through case 2.
        /// </summary>
        private void RadioButton_Number02_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Number01.Foreground = Brushes.Black;
            RadioButton_Number02.Foreground = Brushes.Yellow;
            RadioButton_Number03.Foreground = Brushes.Black;
            RadioButton_Number04.Foreground = Brushes.Black;
            RadioButton_Number05.Foreground = Brushes.Black;
            RadioButton_Number06.Foreground = Brushes.Black;
            RadioButton_Number07.Foreground = Brushes.Black;
            RadioButton_Number08.Foreground = Brushes.Black;
            RadioButton_Number09.Foreground = Brushes.Black;
            RadioButton_Number10.Foreground = Brushes.Black;
            RadioButton_Number11.Foreground = Brushes.Black;
            RadioButton_Number12.Foreground = Brushes.Black;
            RadioButton_Number13.Foreground = Brushes.Black;
            RadioButton_Number14.Foreground = Brushes.Black;
            RadioButton_Number15.Foreground = Brushes.Black;
            RadioButton_Number01.Content = "01号";
            RadioButton_Number02.Content = "02号*";
            RadioButton_Number03.Content = "03号";
            RadioButton_Number04.Content = "04号";
            RadioButton_Number05.Content = "05号";
            RadioButton_Number06.Content = "06号";
            RadioButton_Number07.Content = "07号";
            RadioButton_Number08.Content = "08号";
            RadioButton_Number09.Content = "09号";
            RadioButton_Number10.Content = "10号";
            RadioButton_Number11.Content = "11号";
            RadioButton_Number12.Content = "12号";
            RadioButton_Number13.Content = "13号";
            RadioButton_Number14.Content = "14号";
            RadioButton_Number15.Content = "15号";
            Button_WriteCANID.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern for number 03; the write click encodes it as low nibble 0x03.
        /// </summary>
        private void RadioButton_Number03_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Number01.Foreground = Brushes.Black;
            RadioButton_Number02.Foreground = Brushes.Black;
            RadioButton_Number03.Foreground = Brushes.Yellow;
            RadioButton_Number04.Foreground = Brushes.Black;
            RadioButton_Number05.Foreground = Brushes.Black;
            RadioButton_Number06.Foreground = Brushes.Black;
            RadioButton_Number07.Foreground = Brushes.Black;
            RadioButton_Number08.Foreground = Brushes.Black;
            RadioButton_Number09.Foreground = Brushes.Black;
            RadioButton_Number10.Foreground = Brushes.Black;
            RadioButton_Number11.Foreground = Brushes.Black;
            RadioButton_Number12.Foreground = Brushes.Black;
            RadioButton_Number13.Foreground = Brushes.Black;
            RadioButton_Number14.Foreground = Brushes.Black;
            RadioButton_Number15.Foreground = Brushes.Black;
            RadioButton_Number01.Content = "01号";
            RadioButton_Number02.Content = "02号";
            RadioButton_Number03.Content = "03号*";
            RadioButton_Number04.Content = "04号";
            RadioButton_Number05.Content = "05号";
            RadioButton_Number06.Content = "06号";
            RadioButton_Number07.Content = "07号";
            RadioButton_Number08.Content = "08号";
            RadioButton_Number09.Content = "09号";
            RadioButton_Number10.Content = "10号";
            RadioButton_Number11.Content = "11号";
            RadioButton_Number12.Content = "12号";
            RadioButton_Number13.Content = "13号";
            RadioButton_Number14.Content = "14号";
            RadioButton_Number15.Content = "15号";
            Button_WriteCANID.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern for number 04; the write click encodes it as low nibble 0x04.
        /// </summary>
        private void RadioButton_Number04_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Number01.Foreground = Brushes.Black;
            RadioButton_Number02.Foreground = Brushes.Black;
            RadioButton_Number03.Foreground = Brushes.Black;
            RadioButton_Number04.Foreground = Brushes.Yellow;
            RadioButton_Number05.Foreground = Brushes.Black;
            RadioButton_Number06.Foreground = Brushes.Black;
            RadioButton_Number07.Foreground = Brushes.Black;
            RadioButton_Number08.Foreground = Brushes.Black;
            RadioButton_Number09.Foreground = Brushes.Black;
            RadioButton_Number10.Foreground = Brushes.Black;
            RadioButton_Number11.Foreground = Brushes.Black;
            RadioButton_Number12.Foreground = Brushes.Black;
            RadioButton_Number13.Foreground = Brushes.Black;
            RadioButton_Number14.Foreground = Brushes.Black;
            RadioButton_Number15.Foreground = Brushes.Black;
            RadioButton_Number01.Content = "01号";
            RadioButton_Number02.Content = "02号";
            RadioButton_Number03.Content = "03号";
            RadioButton_Number04.Content = "04号*";
            RadioButton_Number05.Content = "05号";
            RadioButton_Number06.Content = "06号";
            RadioButton_Number07.Content = "07号";
            RadioButton_Number08.Content = "08号";
            RadioButton_Number09.Content = "09号";
            RadioButton_Number10.Content = "10号";
            RadioButton_Number11.Content = "11号";
            RadioButton_Number12.Content = "12号";
            RadioButton_Number13.Content = "13号";
            RadioButton_Number14.Content = "14号";
            RadioButton_Number15.Content = "15号";
            Button_WriteCANID.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern for number 05; the write click encodes it as low nibble 0x05.
        /// </summary>
        private void RadioButton_Number05_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Number01.Foreground = Brushes.Black;
            RadioButton_Number02.Foreground = Brushes.Black;
            RadioButton_Number03.Foreground = Brushes.Black;
            RadioButton_Number04.Foreground = Brushes.Black;
            RadioButton_Number05.Foreground = Brushes.Yellow;
            RadioButton_Number06.Foreground = Brushes.Black;
            RadioButton_Number07.Foreground = Brushes.Black;
            RadioButton_Number08.Foreground = Brushes.Black;
            RadioButton_Number09.Foreground = Brushes.Black;
            RadioButton_Number10.Foreground = Brushes.Black;
            RadioButton_Number11.Foreground = Brushes.Black;
            RadioButton_Number12.Foreground = Brushes.Black;
            RadioButton_Number13.Foreground = Brushes.Black;
            RadioButton_Number14.Foreground = Brushes.Black;
            RadioButton_Number15.Foreground = Brushes.Black;
            RadioButton_Number01.Content = "01号";
            RadioButton_Number02.Content = "02号";
            RadioButton_Number03.Content = "03号";
            RadioButton_Number04.Content = "04号";
            RadioButton_Number05.Content = "05号*";
            RadioButton_Number06.Content = "06号";
            RadioButton_Number07.Content = "07号";
            RadioButton_Number08.Content = "08号";
            RadioButton_Number09.Content = "09号";
            RadioButton_Number10.Content = "10号";
            RadioButton_Number11.Content = "11号";
            RadioButton_Number12.Content = "12号";
            RadioButton_Number13.Content = "13号";
            RadioButton_Number14.Content = "14号";
            RadioButton_Number15.Content = "15号";
            Button_WriteCANID.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern for number 06; the write click encodes it as low nibble 0x06.
        /// </summary>
        private void RadioButton_Number06_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Number01.Foreground = Brushes.Black;
            RadioButton_Number02.Foreground = Brushes.Black;
            RadioButton_Number03.Foreground = Brushes.Black;
            RadioButton_Number04.Foreground = Brushes.Black;
            RadioButton_Number05.Foreground = Brushes.Black;
            RadioButton_Number06.Foreground = Brushes.Yellow;
            RadioButton_Number07.Foreground = Brushes.Black;
            RadioButton_Number08.Foreground = Brushes.Black;
            RadioButton_Number09.Foreground = Brushes.Black;
            RadioButton_Number10.Foreground = Brushes.Black;
            RadioButton_Number11.Foreground = Brushes.Black;
            RadioButton_Number12.Foreground = Brushes.Black;
            RadioButton_Number13.Foreground = Brushes.Black;
            RadioButton_Number14.Foreground = Brushes.Black;
            RadioButton_Number15.Foreground = Brushes.Black;
            RadioButton_Number01.Content = "01号";
            RadioButton_Number02.Content = "02号";
            RadioButton_Number03.Content = "03号";
            RadioButton_Number04.Content = "04号";
            RadioButton_Number05.Content = "05号";
            RadioButton_Number06.Content = "06号*";
            RadioButton_Number07.Content = "07号";
            RadioButton_Number08.Content = "08号";
            RadioButton_Number09.Content = "09号";
            RadioButton_Number10.Content = "10号";
            RadioButton_Number11.Content = "11号";
            RadioButton_Number12.Content = "12号";
            RadioButton_Number13.Content = "13号";
            RadioButton_Number14.Content = "14号";
            RadioButton_Number15.Content = "15号";
            Button_WriteCANID.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern for number 07; the write click encodes it as low nibble 0x07.
        /// </summary>
        private void RadioButton_Number07_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Number01.Foreground = Brushes.Black;
            RadioButton_Number02.Foreground = Brushes.Black;
            RadioButton_Number03.Foreground = Brushes.Black;
            RadioButton_Number04.Foreground = Brushes.Black;
            RadioButton_Number05.Foreground = Brushes.Black;
            RadioButton_Number06.Foreground = Brushes.Black;
            RadioButton_Number07.Foreground = Brushes.Yellow;
            RadioButton_Number08.Foreground = Brushes.Black;
            RadioButton_Number09.Foreground = Brushes.Black;
            RadioButton_Number10.Foreground = Brushes.Black;
            RadioButton_Number11.Foreground = Brushes.Black;
            RadioButton_Number12.Foreground = Brushes.Black;
            RadioButton_Number13.Foreground = Brushes.Black;
            RadioButton_Number14.Foreground = Brushes.Black;
            RadioButton_Number15.Foreground = Brushes.Black;
            RadioButton_Number01.Content = "01号";
            RadioButton_Number02.Content = "02号";
            RadioButton_Number03.Content = "03号";
            RadioButton_Number04.Content = "04号";
            RadioButton_Number05.Content = "05号";
            RadioButton_Number06.Content = "06号";
            RadioButton_Number07.Content = "07号*";
            RadioButton_Number08.Content = "08号";
            RadioButton_Number09.Content = "09号";
            RadioButton_Number10.Content = "10号";
            RadioButton_Number11.Content = "11号";
            RadioButton_Number12.Content = "12号";
            RadioButton_Number13.Content = "13号";
            RadioButton_Number14.Content = "14号";
            RadioButton_Number15.Content = "15号";
            Button_WriteCANID.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern for number 08; the write click encodes it as low nibble 0x08.
        /// </summary>
        private void RadioButton_Number08_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Number01.Foreground = Brushes.Black;
            RadioButton_Number02.Foreground = Brushes.Black;
            RadioButton_Number03.Foreground = Brushes.Black;
            RadioButton_Number04.Foreground = Brushes.Black;
            RadioButton_Number05.Foreground = Brushes.Black;
            RadioButton_Number06.Foreground = Brushes.Black;
            RadioButton_Number07.Foreground = Brushes.Black;
            RadioButton_Number08.Foreground = Brushes.Yellow;
            RadioButton_Number09.Foreground = Brushes.Black;
            RadioButton_Number10.Foreground = Brushes.Black;
            RadioButton_Number11.Foreground = Brushes.Black;
            RadioButton_Number12.Foreground = Brushes.Black;
            RadioButton_Number13.Foreground = Brushes.Black;
            RadioButton_Number14.Foreground = Brushes.Black;
            RadioButton_Number15.Foreground = Brushes.Black;
            RadioButton_Number01.Content = "01号";
            RadioButton_Number02.Content = "02号";
            RadioButton_Number03.Content = "03号";
            RadioButton_Number04.Content = "04号";
            RadioButton_Number05.Content = "05号";
            RadioButton_Number06.Content = "06号";
            RadioButton_Number07.Content = "07号";
            RadioButton_Number08.Content = "08号*";
            RadioButton_Number09.Content = "09号";
            RadioButton_Number10.Content = "10号";
            RadioButton_Number11.Content = "11号";
            RadioButton_Number12.Content = "12号";
            RadioButton_Number13.Content = "13号";
            RadioButton_Number14.Content = "14号";
            RadioButton_Number15.Content = "15号";
            Button_WriteCANID.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern for number 09; the write click encodes it as low nibble 0x09.
        /// </summary>
        private void RadioButton_Number09_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Number01.Foreground = Brushes.Black;
            RadioButton_Number02.Foreground = Brushes.Black;
            RadioButton_Number03.Foreground = Brushes.Black;
            RadioButton_Number04.Foreground = Brushes.Black;
            RadioButton_Number05.Foreground = Brushes.Black;
            RadioButton_Number06.Foreground = Brushes.Black;
            RadioButton_Number07.Foreground = Brushes.Black;
            RadioButton_Number08.Foreground = Brushes.Black;
            RadioButton_Number09.Foreground = Brushes.Yellow;
            RadioButton_Number10.Foreground = Brushes.Black;
            RadioButton_Number11.Foreground = Brushes.Black;
            RadioButton_Number12.Foreground = Brushes.Black;
            RadioButton_Number13.Foreground = Brushes.Black;
            RadioButton_Number14.Foreground = Brushes.Black;
            RadioButton_Number15.Foreground = Brushes.Black;
            RadioButton_Number01.Content = "01号";
            RadioButton_Number02.Content = "02号";
            RadioButton_Number03.Content = "03号";
            RadioButton_Number04.Content = "04号";
            RadioButton_Number05.Content = "05号";
            RadioButton_Number06.Content = "06号";
            RadioButton_Number07.Content = "07号";
            RadioButton_Number08.Content = "08号";
            RadioButton_Number09.Content = "09号*";
            RadioButton_Number10.Content = "10号";
            RadioButton_Number11.Content = "11号";
            RadioButton_Number12.Content = "12号";
            RadioButton_Number13.Content = "13号";
            RadioButton_Number14.Content = "14号";
            RadioButton_Number15.Content = "15号";
            Button_WriteCANID.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern for number 10; the label is decimal while the write click encodes it as low
        /// nibble 0x0A, and a reply nibble of 0x0A checks this button.
        /// </summary>
        private void RadioButton_Number10_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Number01.Foreground = Brushes.Black;
            RadioButton_Number02.Foreground = Brushes.Black;
            RadioButton_Number03.Foreground = Brushes.Black;
            RadioButton_Number04.Foreground = Brushes.Black;
            RadioButton_Number05.Foreground = Brushes.Black;
            RadioButton_Number06.Foreground = Brushes.Black;
            RadioButton_Number07.Foreground = Brushes.Black;
            RadioButton_Number08.Foreground = Brushes.Black;
            RadioButton_Number09.Foreground = Brushes.Black;
            RadioButton_Number10.Foreground = Brushes.Yellow;
            RadioButton_Number11.Foreground = Brushes.Black;
            RadioButton_Number12.Foreground = Brushes.Black;
            RadioButton_Number13.Foreground = Brushes.Black;
            RadioButton_Number14.Foreground = Brushes.Black;
            RadioButton_Number15.Foreground = Brushes.Black;
            RadioButton_Number01.Content = "01号";
            RadioButton_Number02.Content = "02号";
            RadioButton_Number03.Content = "03号";
            RadioButton_Number04.Content = "04号";
            RadioButton_Number05.Content = "05号";
            RadioButton_Number06.Content = "06号";
            RadioButton_Number07.Content = "07号";
            RadioButton_Number08.Content = "08号";
            RadioButton_Number09.Content = "09号";
            RadioButton_Number10.Content = "10号*";
            RadioButton_Number11.Content = "11号";
            RadioButton_Number12.Content = "12号";
            RadioButton_Number13.Content = "13号";
            RadioButton_Number14.Content = "14号";
            RadioButton_Number15.Content = "15号";
            Button_WriteCANID.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern for number 11, encoded as low nibble 0x0B.
        /// </summary>
        private void RadioButton_Number11_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Number01.Foreground = Brushes.Black;
            RadioButton_Number02.Foreground = Brushes.Black;
            RadioButton_Number03.Foreground = Brushes.Black;
            RadioButton_Number04.Foreground = Brushes.Black;
            RadioButton_Number05.Foreground = Brushes.Black;
            RadioButton_Number06.Foreground = Brushes.Black;
            RadioButton_Number07.Foreground = Brushes.Black;
            RadioButton_Number08.Foreground = Brushes.Black;
            RadioButton_Number09.Foreground = Brushes.Black;
            RadioButton_Number10.Foreground = Brushes.Black;
            RadioButton_Number11.Foreground = Brushes.Yellow;
            RadioButton_Number12.Foreground = Brushes.Black;
            RadioButton_Number13.Foreground = Brushes.Black;
            RadioButton_Number14.Foreground = Brushes.Black;
            RadioButton_Number15.Foreground = Brushes.Black;
            RadioButton_Number01.Content = "01号";
            RadioButton_Number02.Content = "02号";
            RadioButton_Number03.Content = "03号";
            RadioButton_Number04.Content = "04号";
            RadioButton_Number05.Content = "05号";
            RadioButton_Number06.Content = "06号";
            RadioButton_Number07.Content = "07号";
            RadioButton_Number08.Content = "08号";
            RadioButton_Number09.Content = "09号";
            RadioButton_Number10.Content = "10号";
            RadioButton_Number11.Content = "11号*";
            RadioButton_Number12.Content = "12号";
            RadioButton_Number13.Content = "13号";
            RadioButton_Number14.Content = "14号";
            RadioButton_Number15.Content = "15号";
            Button_WriteCANID.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern for number 12, encoded as low nibble 0x0C.
        /// </summary>
        private void RadioButton_Number12_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Number01.Foreground = Brushes.Black;
            RadioButton_Number02.Foreground = Brushes.Black;
            RadioButton_Number03.Foreground = Brushes.Black;
            RadioButton_Number04.Foreground = Brushes.Black;
            RadioButton_Number05.Foreground = Brushes.Black;
            RadioButton_Number06.Foreground = Brushes.Black;
            RadioButton_Number07.Foreground = Brushes.Black;
            RadioButton_Number08.Foreground = Brushes.Black;
            RadioButton_Number09.Foreground = Brushes.Black;
            RadioButton_Number10.Foreground = Brushes.Black;
            RadioButton_Number11.Foreground = Brushes.Black;
            RadioButton_Number12.Foreground = Brushes.Yellow;
            RadioButton_Number13.Foreground = Brushes.Black;
            RadioButton_Number14.Foreground = Brushes.Black;
            RadioButton_Number15.Foreground = Brushes.Black;
            RadioButton_Number01.Content = "01号";
            RadioButton_Number02.Content = "02号";
            RadioButton_Number03.Content = "03号";
            RadioButton_Number04.Content = "04号";
            RadioButton_Number05.Content = "05号";
            RadioButton_Number06.Content = "06号";
            RadioButton_Number07.Content = "07号";
            RadioButton_Number08.Content = "08号";
            RadioButton_Number09.Content = "09号";
            RadioButton_Number10.Content = "10号";
            RadioButton_Number11.Content = "11号";
            RadioButton_Number12.Content = "12号*";
            RadioButton_Number13.Content = "13号";
            RadioButton_Number14.Content = "14号";
            RadioButton_Number15.Content = "15号";
            Button_WriteCANID.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern for number 13, encoded as low nibble 0x0D.
        /// </summary>
        private void RadioButton_Number13_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Number01.Foreground = Brushes.Black;
            RadioButton_Number02.Foreground = Brushes.Black;
            RadioButton_Number03.Foreground = Brushes.Black;
            RadioButton_Number04.Foreground = Brushes.Black;
            RadioButton_Number05.Foreground = Brushes.Black;
            RadioButton_Number06.Foreground = Brushes.Black;
            RadioButton_Number07.Foreground = Brushes.Black;
            RadioButton_Number08.Foreground = Brushes.Black;
            RadioButton_Number09.Foreground = Brushes.Black;
            RadioButton_Number10.Foreground = Brushes.Black;
            RadioButton_Number11.Foreground = Brushes.Black;
            RadioButton_Number12.Foreground = Brushes.Black;
            RadioButton_Number13.Foreground = Brushes.Yellow;
            RadioButton_Number14.Foreground = Brushes.Black;
            RadioButton_Number15.Foreground = Brushes.Black;
            RadioButton_Number01.Content = "01号";
            RadioButton_Number02.Content = "02号";
            RadioButton_Number03.Content = "03号";
            RadioButton_Number04.Content = "04号";
            RadioButton_Number05.Content = "05号";
            RadioButton_Number06.Content = "06号";
            RadioButton_Number07.Content = "07号";
            RadioButton_Number08.Content = "08号";
            RadioButton_Number09.Content = "09号";
            RadioButton_Number10.Content = "10号";
            RadioButton_Number11.Content = "11号";
            RadioButton_Number12.Content = "12号";
            RadioButton_Number13.Content = "13号*";
            RadioButton_Number14.Content = "14号";
            RadioButton_Number15.Content = "15号";
            Button_WriteCANID.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern for number 14, encoded as low nibble 0x0E.
        /// </summary>
        private void RadioButton_Number14_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Number01.Foreground = Brushes.Black;
            RadioButton_Number02.Foreground = Brushes.Black;
            RadioButton_Number03.Foreground = Brushes.Black;
            RadioButton_Number04.Foreground = Brushes.Black;
            RadioButton_Number05.Foreground = Brushes.Black;
            RadioButton_Number06.Foreground = Brushes.Black;
            RadioButton_Number07.Foreground = Brushes.Black;
            RadioButton_Number08.Foreground = Brushes.Black;
            RadioButton_Number09.Foreground = Brushes.Black;
            RadioButton_Number10.Foreground = Brushes.Black;
            RadioButton_Number11.Foreground = Brushes.Black;
            RadioButton_Number12.Foreground = Brushes.Black;
            RadioButton_Number13.Foreground = Brushes.Black;
            RadioButton_Number14.Foreground = Brushes.Yellow;
            RadioButton_Number15.Foreground = Brushes.Black;
            RadioButton_Number01.Content = "01号";
            RadioButton_Number02.Content = "02号";
            RadioButton_Number03.Content = "03号";
            RadioButton_Number04.Content = "04号";
            RadioButton_Number05.Content = "05号";
            RadioButton_Number06.Content = "06号";
            RadioButton_Number07.Content = "07号";
            RadioButton_Number08.Content = "08号";
            RadioButton_Number09.Content = "09号";
            RadioButton_Number10.Content = "10号";
            RadioButton_Number11.Content = "11号";
            RadioButton_Number12.Content = "12号";
            RadioButton_Number13.Content = "13号";
            RadioButton_Number14.Content = "14号*";
            RadioButton_Number15.Content = "15号";
            Button_WriteCANID.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern for number 15, encoded as low nibble 0x0F, the largest value a nibble can
        /// hold.
        /// </summary>
        private void RadioButton_Number15_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Number01.Foreground = Brushes.Black;
            RadioButton_Number02.Foreground = Brushes.Black;
            RadioButton_Number03.Foreground = Brushes.Black;
            RadioButton_Number04.Foreground = Brushes.Black;
            RadioButton_Number05.Foreground = Brushes.Black;
            RadioButton_Number06.Foreground = Brushes.Black;
            RadioButton_Number07.Foreground = Brushes.Black;
            RadioButton_Number08.Foreground = Brushes.Black;
            RadioButton_Number09.Foreground = Brushes.Black;
            RadioButton_Number10.Foreground = Brushes.Black;
            RadioButton_Number11.Foreground = Brushes.Black;
            RadioButton_Number12.Foreground = Brushes.Black;
            RadioButton_Number13.Foreground = Brushes.Black;
            RadioButton_Number14.Foreground = Brushes.Black;
            RadioButton_Number15.Foreground = Brushes.Yellow;
            RadioButton_Number01.Content = "01号";
            RadioButton_Number02.Content = "02号";
            RadioButton_Number03.Content = "03号";
            RadioButton_Number04.Content = "04号";
            RadioButton_Number05.Content = "05号";
            RadioButton_Number06.Content = "06号";
            RadioButton_Number07.Content = "07号";
            RadioButton_Number08.Content = "08号";
            RadioButton_Number09.Content = "09号";
            RadioButton_Number10.Content = "10号";
            RadioButton_Number11.Content = "11号";
            RadioButton_Number12.Content = "12号";
            RadioButton_Number13.Content = "13号";
            RadioButton_Number14.Content = "14号";
            RadioButton_Number15.Content = "15号*";
            Button_WriteCANID.IsEnabled = true;
        }

        /// <summary>
        /// Sends a read request: 0x55, 0x5B followed by eight zero bytes. The reply is not awaited
        /// here; it arrives through comm_DataReceived and is decoded by process_comm_receive, which
        /// is why the handler is attached before the first Write.
        /// </summary>
        private void Button_ReadCANID_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {
                // Attached once, guarded by first_read_click, which the write click shares, so
                // whichever button is pressed first does the attaching.
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x5B;
            buf_tx[2] = 0;
            buf_tx[3] = 0;
            buf_tx[4] = 0;
            buf_tx[5] = 0;
            buf_tx[6] = 0;
            buf_tx[7] = 0;
            buf_tx[8] = 0;
            buf_tx[9] = 0;
            // SerialPort.Write blocks until the ten bytes are passed to the driver or the port's
            // write timeout runs out.
            com1.Write(buf_tx, 0, 10);
        }

        /// <summary>
        /// Sends the chosen number and group packed into byte 2, with the number in the low nibble
        /// and the group in the high nibble; the other bytes match the read request. Example:
        /// number 12 and group 5 give 0x0C | 0x50 = 0x5C. Any reply comes through the same receive
        /// path as a read reply and so updates the radio buttons.
        /// </summary>
        private void Button_WriteCANID_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x5B;
            buf_tx[2] = 0;
            buf_tx[3] = 0;
            buf_tx[4] = 0;
            buf_tx[5] = 0;
            buf_tx[6] = 0;
            buf_tx[7] = 0;
            buf_tx[8] = 0;
            buf_tx[9] = 0;
            // The chain tests 01 to 15 in order and stops at the first checked button. Byte 2
            // starts at 0 on each click, so the OR simply sets the low nibble.
            if (RadioButton_Number01.IsChecked == true)
                buf_tx[2] |= 0x01;
            else if(RadioButton_Number02.IsChecked == true)
                buf_tx[2] |= 0x02;
            else if (RadioButton_Number03.IsChecked == true)
                buf_tx[2] |= 0x03;
            else if (RadioButton_Number04.IsChecked == true)
                buf_tx[2] |= 0x04;
            else if (RadioButton_Number05.IsChecked == true)
                buf_tx[2] |= 0x05;
            else if (RadioButton_Number06.IsChecked == true)
                buf_tx[2] |= 0x06;
            else if (RadioButton_Number07.IsChecked == true)
                buf_tx[2] |= 0x07;
            else if (RadioButton_Number08.IsChecked == true)
                buf_tx[2] |= 0x08;
            else if (RadioButton_Number09.IsChecked == true)
                buf_tx[2] |= 0x09;
            else if (RadioButton_Number10.IsChecked == true)
                buf_tx[2] |= 0x0A;
            else if (RadioButton_Number11.IsChecked == true)
                buf_tx[2] |= 0x0B;
            else if (RadioButton_Number12.IsChecked == true)
                buf_tx[2] |= 0x0C;
            else if (RadioButton_Number13.IsChecked == true)
                buf_tx[2] |= 0x0D;
            else if (RadioButton_Number14.IsChecked == true)
                buf_tx[2] |= 0x0E;
            else if (RadioButton_Number15.IsChecked == true)
                buf_tx[2] |= 0x0F;
            else
            {
                // Returns before the group test, so a missing number is reported first even when
                // no group is picked either, and nothing is sent.
                MessageBox.Show("请选择编号再写入！", "警告");
                return;
            }
            // Group0 ORs in 0x00 and so leaves byte 2 unchanged, but it still counts as a
            // selection; only when no group is checked does the click stop without sending.
            if (RadioButton_Group0.IsChecked == true)
                buf_tx[2] |= 0x00;
            else if(RadioButton_Group1.IsChecked == true)
                buf_tx[2] |= 0x10;
            else if (RadioButton_Group2.IsChecked == true)
                buf_tx[2] |= 0x20;
            else if (RadioButton_Group3.IsChecked == true)
                buf_tx[2] |= 0x30;
            else if (RadioButton_Group4.IsChecked == true)
                buf_tx[2] |= 0x40;
            else if (RadioButton_Group5.IsChecked == true)
                buf_tx[2] |= 0x50;
            else if (RadioButton_Group6.IsChecked == true)
                buf_tx[2] |= 0x60;
            else if (RadioButton_Group7.IsChecked == true)
                buf_tx[2] |= 0x70;
            else
            {
                MessageBox.Show("请选择编组后再写入！", "警告");
                return;
            }
            // Reached only when both chains found a checked button, so byte 2 always carries a
            // number from 1 to 15.
            com1.Write(buf_tx, 0, 10);
        }

        /// <summary>
        /// Handles the window's Unloaded event: sends a frame of 0x55, 0x55 and eight 0xFF bytes,
        /// the same frame Button_Restart_Click sends, then ends the whole process.
        /// </summary>
        private void NumberWindow_Unloaded(object sender, RoutedEventArgs e)//窗口关闭事件
        {
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x55;
            buf_tx[2] = 0xFF;
            buf_tx[3] = 0xFF;
            buf_tx[4] = 0xFF;
            buf_tx[5] = 0xFF;
            buf_tx[6] = 0xFF;
            buf_tx[7] = 0xFF;
            buf_tx[8] = 0xFF;
            buf_tx[9] = 0xFF;
            com1.Write(buf_tx, 0, 10);
            // Environment.Exit ends the process with the current exit code and does not return, so
            // no other window of the app keeps running after this one unloads.
            Environment.Exit(Environment.ExitCode);//关闭整个APP
        }

        /// <summary>
        /// Starts a System.Timers.Timer that calls Timer_Tick after tim milliseconds. The timer
        /// fires on a thread-pool thread, and Timer_Tick stops it after the first tick, so each
        /// call closes at most one window.
        /// </summary>
        private void StartKiller(int tim)
        {
            System.Timers.Timer tmrKiller = new System.Timers.Timer();
            tmrKiller.Interval = tim;
            tmrKiller.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Tick);
            tmrKiller.Start();
        }
        /// <summary>
        /// Closes a window with the prompt title and then stops the timer that raised the tick; the
        /// cast of sender holds because StartKiller is the only place in this class that wires
        /// timers to this handler.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            KillMessageBox();
            ((System.Timers.Timer)sender).Stop();
        }

        private void KillMessageBox()
        {
            // FindWindow matches the exact title given to the prompts in process_comm_receive and
            // returns a single window.
            IntPtr hWnd = FindWindow(null, "提示");  // 按消息框的标题查找
            if (hWnd != IntPtr.Zero)
            {
                // Posting rather than sending means the thread-pool thread does not wait for the
                // message box's own thread to process the close.
                PostMessage(hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Sends the same final frame as the unload handler, waits 200 ms, detaches
        /// comm_DataReceived and hands the port and version to a new ChoiceWindow. This window is
        /// hidden rather than closed.
        /// </summary>
        private void Button_Restart_Click(object sender, RoutedEventArgs e)
        {
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x55;
            buf_tx[2] = 0xFF;
            buf_tx[3] = 0xFF;
            buf_tx[4] = 0xFF;
            buf_tx[5] = 0xFF;
            buf_tx[6] = 0xFF;
            buf_tx[7] = 0xFF;
            buf_tx[8] = 0xFF;
            buf_tx[9] = 0xFF;
            com1.Write(buf_tx, 0, 10);
            // The wait runs on the UI thread, so this window does not handle input or queued
            // receive calls during these 200 ms.
            delay_ms(200);
            // Detached before the port is handed on, so later bytes no longer queue
            // process_comm_receive here; removing a handler that was never attached, when neither
            // button was clicked, does nothing.
            com1.DataReceived -= comm_DataReceived;
            // The new window gets the same open port object and version string, so it continues on
            // the same connection.
            ChoiceWindow choiceWindow = new ChoiceWindow(com1, my_version);
            this.Hide();
            choiceWindow.Show();
        }


        /// <summary>
        /// Waits about tim milliseconds by starting a timer whose tick clears delay_flag and then
        /// looping until the flag reads 0; the calling thread stays busy for the whole wait.
        /// </summary>
        private void delay_ms(int tim)
        {
            System.Timers.Timer aTimer = new System.Timers.Timer();
            aTimer.Interval = tim;
            aTimer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Tick2);
            aTimer.Start();
            // The loop below ends only once Timer_Tick2 has run on the timer's thread and set the
            // flag back to 0.
            delay_flag = 1;
            while (delay_flag == 1) ;
        }

        /// <summary>
        /// Ends the wait in delay_ms and stops its timer so it fires once. It runs on a thread-pool
        /// thread, which is why delay_flag is declared volatile.
        /// </summary>
        private void Timer_Tick2(object sender, EventArgs e)
        {
            delay_flag = 0;
            ((System.Timers.Timer)sender).Stop();
        }

        /// <summary>
        /// Group counterpart of the number handlers: colours group 0 yellow and stars it, resets
        /// the other seven, and enables writing. This group adds 0x00 to byte 2, the high nibble a
        /// reply must have to check it.
        /// </summary>
        private void RadioButton_Group0_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Group0.Foreground = Brushes.Yellow;
            RadioButton_Group1.Foreground = Brushes.Black;
            RadioButton_Group2.Foreground = Brushes.Black;
            RadioButton_Group3.Foreground = Brushes.Black;
            RadioButton_Group4.Foreground = Brushes.Black;
            RadioButton_Group5.Foreground = Brushes.Black;
            RadioButton_Group6.Foreground = Brushes.Black;
            RadioButton_Group7.Foreground = Brushes.Black;
            RadioButton_Group0.Content = "0组*";
            RadioButton_Group1.Content = "1组";
            RadioButton_Group2.Content = "2组";
            RadioButton_Group3.Content = "3组";
            RadioButton_Group4.Content = "4组";
            RadioButton_Group5.Content = "5组";
            RadioButton_Group6.Content = "6组";
            RadioButton_Group7.Content = "7组";
            Button_WriteCANID.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern for group 1, encoded as high nibble 0x10.
        /// </summary>
        private void RadioButton_Group1_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Group0.Foreground = Brushes.Black;
            RadioButton_Group1.Foreground = Brushes.Yellow;
            RadioButton_Group2.Foreground = Brushes.Black;
            RadioButton_Group3.Foreground = Brushes.Black;
            RadioButton_Group4.Foreground = Brushes.Black;
            RadioButton_Group5.Foreground = Brushes.Black;
            RadioButton_Group6.Foreground = Brushes.Black;
            RadioButton_Group7.Foreground = Brushes.Black;
            RadioButton_Group0.Content = "0组";
            RadioButton_Group1.Content = "1组*";
            RadioButton_Group2.Content = "2组";
            RadioButton_Group3.Content = "3组";
            RadioButton_Group4.Content = "4组";
            RadioButton_Group5.Content = "5组";
            RadioButton_Group6.Content = "6组";
            RadioButton_Group7.Content = "7组";
            Button_WriteCANID.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern for group 2, encoded as high nibble 0x20.
        /// </summary>
        private void RadioButton_Group2_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Group0.Foreground = Brushes.Black;
            RadioButton_Group1.Foreground = Brushes.Black;
            RadioButton_Group2.Foreground = Brushes.Yellow;
            RadioButton_Group3.Foreground = Brushes.Black;
            RadioButton_Group4.Foreground = Brushes.Black;
            RadioButton_Group5.Foreground = Brushes.Black;
            RadioButton_Group6.Foreground = Brushes.Black;
            RadioButton_Group7.Foreground = Brushes.Black;
            RadioButton_Group0.Content = "0组";
            RadioButton_Group1.Content = "1组";
            RadioButton_Group2.Content = "2组*";
            RadioButton_Group3.Content = "3组";
            RadioButton_Group4.Content = "4组";
            RadioButton_Group5.Content = "5组";
            RadioButton_Group6.Content = "6组";
            RadioButton_Group7.Content = "7组";
            Button_WriteCANID.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern for group 3, encoded as high nibble 0x30.
        /// </summary>
        private void RadioButton_Group3_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Group0.Foreground = Brushes.Black;
            RadioButton_Group1.Foreground = Brushes.Black;
            RadioButton_Group2.Foreground = Brushes.Black;
            RadioButton_Group3.Foreground = Brushes.Yellow;
            RadioButton_Group4.Foreground = Brushes.Black;
            RadioButton_Group5.Foreground = Brushes.Black;
            RadioButton_Group6.Foreground = Brushes.Black;
            RadioButton_Group7.Foreground = Brushes.Black;
            RadioButton_Group0.Content = "0组";
            RadioButton_Group1.Content = "1组";
            RadioButton_Group2.Content = "2组";
            RadioButton_Group3.Content = "3组*";
            RadioButton_Group4.Content = "4组";
            RadioButton_Group5.Content = "5组";
            RadioButton_Group6.Content = "6组";
            RadioButton_Group7.Content = "7组";
            Button_WriteCANID.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern for group 4, encoded as high nibble 0x40.
        /// </summary>
        private void RadioButton_Group4_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Group0.Foreground = Brushes.Black;
            RadioButton_Group1.Foreground = Brushes.Black;
            RadioButton_Group2.Foreground = Brushes.Black;
            RadioButton_Group3.Foreground = Brushes.Black;
            RadioButton_Group4.Foreground = Brushes.Yellow;
            RadioButton_Group5.Foreground = Brushes.Black;
            RadioButton_Group6.Foreground = Brushes.Black;
            RadioButton_Group7.Foreground = Brushes.Black;
            RadioButton_Group0.Content = "0组";
            RadioButton_Group1.Content = "1组";
            RadioButton_Group2.Content = "2组";
            RadioButton_Group3.Content = "3组";
            RadioButton_Group4.Content = "4组*";
            RadioButton_Group5.Content = "5组";
            RadioButton_Group6.Content = "6组";
            RadioButton_Group7.Content = "7组";
            Button_WriteCANID.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern for group 5, encoded as high nibble 0x50.
        /// </summary>
        private void RadioButton_Group5_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Group0.Foreground = Brushes.Black;
            RadioButton_Group1.Foreground = Brushes.Black;
            RadioButton_Group2.Foreground = Brushes.Black;
            RadioButton_Group3.Foreground = Brushes.Black;
            RadioButton_Group4.Foreground = Brushes.Black;
            RadioButton_Group5.Foreground = Brushes.Yellow;
            RadioButton_Group6.Foreground = Brushes.Black;
            RadioButton_Group7.Foreground = Brushes.Black;
            RadioButton_Group0.Content = "0组";
            RadioButton_Group1.Content = "1组";
            RadioButton_Group2.Content = "2组";
            RadioButton_Group3.Content = "3组";
            RadioButton_Group4.Content = "4组";
            RadioButton_Group5.Content = "5组*";
            RadioButton_Group6.Content = "6组";
            RadioButton_Group7.Content = "7组";
            Button_WriteCANID.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern for group 6, encoded as high nibble 0x60.
        /// </summary>
        private void RadioButton_Group6_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Group0.Foreground = Brushes.Black;
            RadioButton_Group1.Foreground = Brushes.Black;
            RadioButton_Group2.Foreground = Brushes.Black;
            RadioButton_Group3.Foreground = Brushes.Black;
            RadioButton_Group4.Foreground = Brushes.Black;
            RadioButton_Group5.Foreground = Brushes.Black;
            RadioButton_Group6.Foreground = Brushes.Yellow;
            RadioButton_Group7.Foreground = Brushes.Black;
            RadioButton_Group0.Content = "0组";
            RadioButton_Group1.Content = "1组";
            RadioButton_Group2.Content = "2组";
            RadioButton_Group3.Content = "3组";
            RadioButton_Group4.Content = "4组";
            RadioButton_Group5.Content = "5组";
            RadioButton_Group6.Content = "6组*";
            RadioButton_Group7.Content = "7组";
            Button_WriteCANID.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern for group 7, encoded as high nibble 0x70, the largest group that the
        /// receive switch accepts without a prompt.
        /// </summary>
        private void RadioButton_Group7_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Group0.Foreground = Brushes.Black;
            RadioButton_Group1.Foreground = Brushes.Black;
            RadioButton_Group2.Foreground = Brushes.Black;
            RadioButton_Group3.Foreground = Brushes.Black;
            RadioButton_Group4.Foreground = Brushes.Black;
            RadioButton_Group5.Foreground = Brushes.Black;
            RadioButton_Group6.Foreground = Brushes.Black;
            RadioButton_Group7.Foreground = Brushes.Yellow;
            RadioButton_Group0.Content = "0组";
            RadioButton_Group1.Content = "1组";
            RadioButton_Group2.Content = "2组";
            RadioButton_Group3.Content = "3组";
            RadioButton_Group4.Content = "4组";
            RadioButton_Group5.Content = "5组";
            RadioButton_Group6.Content = "6组";
            RadioButton_Group7.Content = "7组*";
            Button_WriteCANID.IsEnabled = true;
        }
    }
}
