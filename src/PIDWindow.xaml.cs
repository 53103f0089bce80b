/*
 * Provides a WPF window that reads and writes seven PID gains and a window-time setting on a
 * device, over a serial port that it receives already open and later passes on to ChoiceWindow.
 * Every exchange is a 10-byte frame that starts with 0x55 and carries a command code in byte 1. A
 * gain travels as the four big-endian bytes of its float's 32-bit pattern. Outgoing frames are
 * built in the single buffer buf_tx. Replies arrive through the DataReceived event, are queued
 * onto the UI thread and are decoded by process_comm_receive into the text boxes and combo box.
 * Read All and Write All send one frame per tick of one shared static DispatcherTimer, while short
 * System.Timers timers either close the box titled 提示 or end a busy wait.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace SyvoRio
{
    /// <summary>
    /// PIDWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PIDWindow : Window
    {
        /// <summary>
        /// Being static, this timer is shared by every PIDWindow instance. Both the Read All and
        /// the Write All pass attach their Tick handlers to it, so when both run, each tick sends
        /// one frame for each pass, and only the pass that ends last stops the timer.
        /// </summary>
        static DispatcherTimer ReadDataTimer = new DispatcherTimer();
        /// <summary>
        /// The port handed in by the creating window. This window never opens or closes it; it only
        /// writes frames, subscribes to DataReceived and forwards the same object to ChoiceWindow
        /// on restart.
        /// </summary>
        SerialPort com1;
        /// <summary>
        /// Kept only so that it can be passed on to the ChoiceWindow that Button_Restart_Click
        /// creates.
        /// </summary>
        string my_version;
        /// <summary>
        /// Becomes 1 when the first read button attaches comm_DataReceived, and nothing sets it
        /// back to 0. Every read button checks it, so the handler is attached at most once and a
        /// reply does not queue process_comm_receive twice.
        /// </summary>
        int first_read_click = 0;

        #region Communication

        /// <summary>
        /// The one outgoing frame buffer, shared by every sender in this window. Each sender fills
        /// the bytes it needs and then writes all 10, and all senders run on the UI thread, so one
        /// frame is never mixed with another.
        /// </summary>
        byte[] buf_tx = new byte[10] { 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };
        /// <summary>
        /// Receive buffer. Only its first 10 bytes are ever filled by Read and checked by the
        /// parser.
        /// </summary>
        byte[] buf_rx = new byte[100];

        /// <summary>
        /// The gains as numbers. They are parsed from the text boxes before a write, or decoded
        /// from a reply before they are shown.
        /// </summary>
        float Current_P_Gain_Float;
        float Current_I_Gain_Float;
        float Speed_P_Gain_Float;
        float Speed_I_Gain_Float;
        float Location_P_Gain_Float;
        float Location_I_Gain_Float;
        float Location_D_Gain_Float;

        /// <summary>
        /// The same gains held as raw IEEE 754 bit patterns, not as numeric casts. For example,
        /// 1.0f is held as 0x3F800000 and goes out as bytes 3F 80 00 00 in frame bytes 2..5. Write
        /// All fills all seven at click time and its later ticks read them.
        /// </summary>
        int Current_P_Gain_Int;
        int Current_I_Gain_Int;
        int Speed_P_Gain_Int;
        int Speed_I_Gain_Int;
        int Location_P_Gain_Int;
        int Location_I_Gain_Int;
        int Location_D_Gain_Int;

        /// <summary>
        /// Byte 3 of the last window-time reply: the period in milliseconds that the combo box
        /// should show, expected to be between 1 and 100.
        /// </summary>
        int Windows_Time_Int;

        #endregion

        #region Definition

        /// <summary>
        /// Entry N-1 holds the text "Nms" for N from 1 to 100. The reply parser selects entries
        /// with IndexOf on these exact strings, and Button_WriteTime_Click matches ComboBox.Text
        /// against them.
        /// </summary>
        List<string> WindowsTimeItem = new List<string>();

        /// <summary>
        /// delay_ms sets this to 1, and its timer callback clears it on a thread-pool thread.
        /// Because the field is volatile, the spinning loop reads it afresh on every pass and sees
        /// the clear.
        /// </summary>
        volatile int delay_flag = 0;
        /// <summary>
        /// Bytes waiting in the port's input buffer, taken from BytesToRead. It is reset to 0 each
        /// time a 10-byte frame is read.
        /// </summary>
        int rx_cnt = 0;
        /// <summary>
        /// Step counter for Read All. Values 1 to 7 pick the gain code to request. On the eighth
        /// tick it goes back to 1 and the pass ends.
        /// </summary>
        int read_enter_time = 1;
        /// <summary>
        /// Step counter for Write All, with the same 1 to 8 cycle as read_enter_time.
        /// </summary>
        int write_enter_time = 1;

        #endregion

        public PIDWindow(SerialPort comx, string driver_version)
        {
            // InitializeComponent must run first, because it creates ComboBox_WindowsTime and the
            // text boxes that the rest of the constructor and every handler use.
            InitializeComponent();
            my_version = driver_version;
            com1 = comx;
            try  //给串口缓冲区写入数据之前都要先将缓冲区里的数据清空！
            {
                // Drops any bytes that arrived before this window took over the port, so that a
                // stale frame is not parsed as the answer to this window's first request.
                com1.DiscardInBuffer();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // A second drain that returns and throws away any characters still readable. Unlike
            // DiscardInBuffer it is not inside the try, so the port must already be open when the
            // window is built.
            com1.ReadExisting();
            // Raises the RTS line of the port while the port stays open.
            com1.RtsEnable = true;
            com1.NewLine = "/r/n";  // 设置结束符，to Recieve

            // Adds the entries in ascending order from 1 ms to 100 ms. The index rule that both
            // switch statements depend on comes from this order.
            WindowsTimeItem.Add("1ms");
            WindowsTimeItem.Add("2ms");
            WindowsTimeItem.Add("3ms");
            WindowsTimeItem.Add("4ms");
            WindowsTimeItem.Add("5ms");
            WindowsTimeItem.Add("6ms");
            WindowsTimeItem.Add("7ms");
            WindowsTimeItem.Add("8ms");
            WindowsTimeItem.Add("9ms");
            WindowsTimeItem.Add("10ms");
            WindowsTimeItem.Add("11ms");
            WindowsTimeItem.Add("12ms");
            WindowsTimeItem.Add("13ms");
            WindowsTimeItem.Add("14ms");
            WindowsTimeItem.Add("15ms");
            WindowsTimeItem.Add("16ms");
            WindowsTimeItem.Add("17ms");
            WindowsTimeItem.Add("18ms");
            WindowsTimeItem.Add("19ms");
            WindowsTimeItem.Add("20ms");
            WindowsTimeItem.Add("21ms");
            WindowsTimeItem.Add("22ms");
            WindowsTimeItem.Add("23ms");
            WindowsTimeItem.Add("24ms");
            WindowsTimeItem.Add("25ms");
            WindowsTimeItem.Add("26ms");
            WindowsTimeItem.Add("27ms");
            WindowsTimeItem.Add("28ms");
            WindowsTimeItem.Add("29ms");
            WindowsTimeItem.Add("30ms");
            WindowsTimeItem.Add("31ms");
            WindowsTimeItem.Add("32ms");
            WindowsTimeItem.Add("33ms");
            WindowsTimeItem.Add("34ms");
            WindowsTimeItem.Add("35ms");
            WindowsTimeItem.Add("36ms");
            WindowsTimeItem.Add("37ms");
            WindowsTimeItem.Add("38ms");
            WindowsTimeItem.Add("39ms");
            WindowsTimeItem.Add("40ms");
            WindowsTimeItem.Add("41ms");
            WindowsTimeItem.Add("42ms");
            WindowsTimeItem.Add("43ms");
            WindowsTimeItem.Add("44ms");
            WindowsTimeItem.Add("45ms");
            WindowsTimeItem.Add("46ms");
            WindowsTimeItem.Add("47ms");
            WindowsTimeItem.Add("48ms");
            WindowsTimeItem.Add("49ms");
            WindowsTimeItem.Add("50ms");
            WindowsTimeItem.Add("51ms");
            WindowsTimeItem.Add("52ms");
            WindowsTimeItem.Add("53ms");
            WindowsTimeItem.Add("54ms");
            WindowsTimeItem.Add("55ms");
            WindowsTimeItem.Add("56ms");
            WindowsTimeItem.Add("57ms");
            WindowsTimeItem.Add("58ms");
            WindowsTimeItem.Add("59ms");
            WindowsTimeItem.Add("60ms");
            WindowsTimeItem.Add("61ms");
            WindowsTimeItem.Add("62ms");
            WindowsTimeItem.Add("63ms");
            WindowsTimeItem.Add("64ms");
            WindowsTimeItem.Add("65ms");
            WindowsTimeItem.Add("66ms");
            WindowsTimeItem.Add("67ms");
            WindowsTimeItem.Add("68ms");
            WindowsTimeItem.Add("69ms");
            WindowsTimeItem.Add("70ms");
            WindowsTimeItem.Add("71ms");
            WindowsTimeItem.Add("72ms");
            WindowsTimeItem.Add("73ms");
            WindowsTimeItem.Add("74ms");
            WindowsTimeItem.Add("75ms");
            WindowsTimeItem.Add("76ms");
            WindowsTimeItem.Add("77ms");
            WindowsTimeItem.Add("78ms");
            WindowsTimeItem.Add("79ms");
            WindowsTimeItem.Add("80ms");
            WindowsTimeItem.Add("81ms");
            WindowsTimeItem.Add("82ms");
            WindowsTimeItem.Add("83ms");
            WindowsTimeItem.Add("84ms");
            WindowsTimeItem.Add("85ms");
            WindowsTimeItem.Add("86ms");
            WindowsTimeItem.Add("87ms");
            WindowsTimeItem.Add("88ms");
            WindowsTimeItem.Add("89ms");
            WindowsTimeItem.Add("90ms");
            WindowsTimeItem.Add("91ms");
            WindowsTimeItem.Add("92ms");
            WindowsTimeItem.Add("93ms");
            WindowsTimeItem.Add("94ms");
            WindowsTimeItem.Add("95ms");
            WindowsTimeItem.Add("96ms");
            WindowsTimeItem.Add("97ms");
            WindowsTimeItem.Add("98ms");
            WindowsTimeItem.Add("99ms");
            WindowsTimeItem.Add("100ms");

            // Binds the strings themselves as the items, so ComboBox.Text is exactly one of these
            // entries whenever one is selected.
            ComboBox_WindowsTime.ItemsSource = WindowsTimeItem;
            // No entry is a single space, so IndexOf returns -1 and the box opens with nothing
            // selected. Until the user picks a value or a time reply arrives,
            // Button_WriteTime_Click falls into its default case.
            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf(" ");

        }

        // 延时函数
        private void delay_ms(int tim)
        {
            // Holds the calling thread for about tim milliseconds. A System.Timers.Timer raises
            // Elapsed on a thread-pool thread, its handler clears delay_flag, and the loop below
            // spins until it sees that. The only caller is Button_Restart_Click on the UI thread,
            // so the window neither repaints nor takes input during the wait.
            System.Timers.Timer aTimer = new System.Timers.Timer();
            aTimer.Interval = tim;
            // AutoReset is true by default, so the timer would keep firing every tim ms.
            // Timer_Tick_For_delay_ms stops it on its first Elapsed.
            aTimer.Elapsed += Timer_Tick_For_delay_ms;
            aTimer.Start();

            delay_flag = 1;
            // The loop has an empty body. It ends only when the volatile read of delay_flag
            // returns 0.
            while (delay_flag == 1)
            {
            }
        }

        /// <summary>
        /// Elapsed callback for delay_ms. It runs on a thread-pool thread and touches only the
        /// volatile flag and the timer, never a WPF control.
        /// </summary>
        private void Timer_Tick_For_delay_ms(object sender, EventArgs e)
        {
            delay_flag = 0;
            // sender is the timer that raised Elapsed, so each delay stops its own timer even if
            // more than one exists.
            var timer = (System.Timers.Timer)sender;
            timer.Stop();
        }

        /// <summary>
        /// Sends the same 0x55 0x55 frame followed by eight 0xff bytes that Button_Restart_Click
        /// sends, then ends the process.
        /// </summary>
        private void PIDWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x55;
            buf_tx[2] = 0xff;
            buf_tx[3] = 0xff;
            buf_tx[4] = 0xff;
            buf_tx[5] = 0xff;
            buf_tx[6] = 0xff;
            buf_tx[7] = 0xff;
            buf_tx[8] = 0xff;
            buf_tx[9] = 0xff;
            // The frame is written before Exit, because nothing in this process runs after that
            // call.
            com1.Write(buf_tx, 0, 10);
            // Environment.Exit ends the whole process right away with the current exit code. No
            // other open window keeps the application alive after this window unloads.
            Environment.Exit(Environment.ExitCode);
        }

        /// <summary>
        /// Parameterless delegate type that wraps process_comm_receive for Dispatcher.BeginInvoke.
        /// </summary>
        public delegate void delegate1();
        //当串口数据接收后，触发该事件
        public void comm_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // DataReceived is raised on a secondary thread, and WPF controls may only be touched
            // from the thread that owns them, so the parse is queued to the UI thread. BeginInvoke
            // returns at once. Several events can queue several calls, and each call consumes at
            // most one frame.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new delegate1(process_comm_receive));
        }

#region ProcessWindowMessage
         /// <summary>
         /// The Win32 value of WM_CLOSE. KillMessageBox posts it to a message box to close that
         /// box.
         /// </summary>
         public const int WM_CLOSE = 0x10;
#endregion

#region process_comm_receive

        /// <summary>
        /// Runs on the UI thread once per DataReceived event. Unread bytes stay in the port, so
        /// BytesToRead already counts every byte of a reply that came over several events. Only
        /// when at least 10 are waiting is one 10-byte frame read and parsed; any bytes beyond
        /// them stay in the port for the next call.
        /// </summary>
        public void process_comm_receive()
        {
            int rx_len;
            // The count is taken once. Bytes that arrive after this point wait for the next queued
            // call.
            rx_len = com1.BytesToRead;
            rx_cnt = rx_len;
            // With fewer than 10 bytes waiting, nothing is read. For example, a reply that arrives
            // as 6 bytes and then 4 is read on the second call, when the count reaches 10.
            if (rx_cnt >= 10)
            {
                rx_cnt = 0;

                try
                {
                    // If Read throws, for example because the port has been closed, the error box
                    // titled 提示 is shown and this call returns without parsing anything.
                    com1.Read(buf_rx, 0, 10);
                }
                catch
                {
                    MessageBox.Show("致命错误，软件崩溃T.T", "提示");
                    return;
                }

                // Gain replies share one layout: 0x55, a code from 0x60 to 0x66 naming the gain,
                // its bit pattern big-endian in bytes 2..5, and zeros in bytes 6..9. The seven
                // codes are the same ones the read and write requests use.
                if (buf_rx[0] == 0x55 && buf_rx[1] == 0x60 && buf_rx[6] == 0x00 && buf_rx[7] == 0x00 && buf_rx[8] == 0x00 && buf_rx[9] == 0x00)
                {
                    // Rebuilds the bit pattern big-endian, so bytes 3F 80 00 00 give 0x3F800000.
                    // Each byte is widened to int before the shift. A first byte of 0x80 or more
                    // therefore gives a negative int, which is still the correct pattern, for
                    // example 0xBF800000 for -1.0f.
                    Current_P_Gain_Int = buf_rx[2] << 24 | buf_rx[3] << 16 | buf_rx[4] << 8 | (buf_rx[5]);
                    try
                    {
                        // GetBytes and ToSingle use the same machine byte order, so together they
                        // only reinterpret the 32 bits: 0x3F800000 becomes 1.0f on any platform.
                        // If an exception is caught, its message is shown and the float field
                        // keeps its previous value, which is then displayed.
                        Current_P_Gain_Float = BitConverter.ToSingle(BitConverter.GetBytes(Current_P_Gain_Int), 0);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    // Setting Text raises TextChanged, whose handler turns the box red. The next
                    // line runs after that handler returns, so the box ends up black, which marks
                    // a value that came from a reply.
                    TextBox_Current_P.Text = Convert.ToString(Current_P_Gain_Float);

                    // This line must stay after the Text assignment. If it came first, the red set
                    // by TextChanged would win.
                    TextBox_Current_P.Foreground = Brushes.Black;
                }
                else if (buf_rx[0] == 0x55 && buf_rx[1] == 0x61 && buf_rx[6] == 0x00 && buf_rx[7] == 0x00 && buf_rx[8] == 0x00 && buf_rx[9] == 0x00)
                {
                    Current_I_Gain_Int = buf_rx[2] << 24 | buf_rx[3] << 16 | buf_rx[4] << 8 | (buf_rx[5]);
                    try
                    {
                        Current_I_Gain_Float = BitConverter.ToSingle(BitConverter.GetBytes(Current_I_Gain_Int), 0);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    // As in the 0x60 branch, black is set after Text so that it overrides the red
                    // from TextChanged.
                    TextBox_Current_I.Text = Convert.ToString(Current_I_Gain_Float);

                    TextBox_Current_I.Foreground = Brushes.Black;
                }
                else if (buf_rx[0] == 0x55 && buf_rx[1] == 0x62 && buf_rx[6] == 0x00 && buf_rx[7] == 0x00 && buf_rx[8] == 0x00 && buf_rx[9] == 0x00)
                {
                    // Code 0x62 fills the speed-loop P box, decoded the same way.
                    Speed_P_Gain_Int = buf_rx[2] << 24 | buf_rx[3] << 16 | buf_rx[4] << 8 | (buf_rx[5]);
                    try
                    {
                        Speed_P_Gain_Float = BitConverter.ToSingle(BitConverter.GetBytes(Speed_P_Gain_Int), 0);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    TextBox_Speed_P.Text = Convert.ToString(Speed_P_Gain_Float);

                    TextBox_Speed_P.Foreground = Brushes.Black;
                }
                else if (buf_rx[0] == 0x55 && buf_rx[1] == 0x63 && buf_rx[6] == 0x00 && buf_rx[7] == 0x00 && buf_rx[8] == 0x00 && buf_rx[9] == 0x00)
                {
                    Speed_I_Gain_Int = buf_rx[2] << 24 | buf_rx[3] << 16 | buf_rx[4] << 8 | (buf_rx[5]);
                    try
                    {
                        Speed_I_Gain_Float = BitConverter.ToSingle(BitConverter.GetBytes(Speed_I_Gain_Int), 0);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    TextBox_Speed_I.Text = Convert.ToString(Speed_I_Gain_Float);

                    TextBox_Speed_I.Foreground = Brushes.Black;
                }
                else if (buf_rx[0] == 0x55 && buf_rx[1] == 0x64 && buf_rx[6] == 0x00 && buf_rx[7] == 0x00 && buf_rx[8] == 0x00 && buf_rx[9] == 0x00)
                {
                    // Code 0x64 fills the location-loop P box.
                    Location_P_Gain_Int = buf_rx[2] << 24 | buf_rx[3] << 16 | buf_rx[4] << 8 | (buf_rx[5]);
                    try
                    {
                        Location_P_Gain_Float = BitConverter.ToSingle(BitConverter.GetBytes(Location_P_Gain_Int), 0);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    TextBox_Location_P.Text = Convert.ToString(Location_P_Gain_Float);

                    TextBox_Location_P.Foreground = Brushes.Black;
                }
                else if (buf_rx[0] == 0x55 && buf_rx[1] == 0x65 && buf_rx[6] == 0x00 && buf_rx[7] == 0x00 && buf_rx[8] == 0x00 && buf_rx[9] == 0x00)
                {
                    Location_I_Gain_Int = buf_rx[2] << 24 | buf_rx[3] << 16 | buf_rx[4] << 8 | (buf_rx[5]);
                    try
                    {
                        Location_I_Gain_Float = BitConverter.ToSingle(BitConverter.GetBytes(Location_I_Gain_Int), 0);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    TextBox_Location_I.Text = Convert.ToString(Location_I_Gain_Float);

                    TextBox_Location_I.Foreground = Brushes.Black;
                }
                else if (buf_rx[0] == 0x55 && buf_rx[1] == 0x66 && buf_rx[6] == 0x00 && buf_rx[7] == 0x00 && buf_rx[8] == 0x00 && buf_rx[9] == 0x00)
                {
                    // Code 0x66 fills the location-loop D box.
                    Location_D_Gain_Int = buf_rx[2] << 24 | buf_rx[3] << 16 | buf_rx[4] << 8 | (buf_rx[5]);
                    try
                    {
                        Location_D_Gain_Float = BitConverter.ToSingle(BitConverter.GetBytes(Location_D_Gain_Int), 0);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    TextBox_Location_D.Text = Convert.ToString(Location_D_Gain_Float);

                    TextBox_Location_D.Foreground = Brushes.Black;
                }
                else if (buf_rx[0] == 0x55 && buf_rx[1] == 0x72 && buf_rx[4] == 0x00 && buf_rx[5] == 0x00 && buf_rx[6] == 0x00 && buf_rx[7] == 0x00 && buf_rx[8] == 0x00 && buf_rx[9] == 0x00)
                {
                    // Window-time reply with code 0x72. Byte 3 holds the period in ms, bytes 4..9
                    // must be zero, and byte 2 is not checked. Only one byte is read, so the value
                    // can be at most 255.
                    Windows_Time_Int = buf_rx[3];

                    // Each case N from 1 to 100 selects the entry "Nms", which is index N-1. For
                    // example, 37 selects index 36. A byte 3 of 0 or of 101 to 255 reaches the
                    // default case, which shows a warning and leaves the current selection as it
                    // is.
                    switch (Windows_Time_Int)
                    {
                        case 1:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("1ms");
                            break;
                        case 2:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("2ms");
                            break;
                        case 3:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("3ms");
                            break;
                        case 4:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("4ms");
                            break;
                        case 5:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("5ms");
                            break;
                        case 6:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("6ms");
                            break;
                        case 7:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("7ms");
                            break;
                        case 8:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("8ms");
                            break;
                        case 9:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("9ms");
                            break;
                        case 10:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("10ms");
                            break;
                        case 11:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("11ms");
                            break;
                        case 12:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("12ms");
                            break;
                        case 13:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("13ms");
                            break;
                        case 14:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("14ms");
                            break;
                        case 15:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("15ms");
                            break;
                        case 16:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("16ms");
                            break;
                        case 17:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("17ms");
                            break;
                        case 18:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("18ms");
                            break;
                        case 19:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("19ms");
                            break;
                        case 20:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("20ms");
                            break;
                        case 21:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("21ms");
                            break;
                        case 22:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("22ms");
                            break;
                        case 23:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("23ms");
                            break;
                        case 24:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("24ms");
                            break;
                        case 25:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("25ms");
                            break;
                        case 26:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("26ms");
                            break;
                        case 27:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("27ms");
                            break;
                        case 28:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("28ms");
                            break;
                        case 29:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("29ms");
                            break;
                        case 30:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("30ms");
                            break;
                        case 31:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("31ms");
                            break;
                        case 32:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("32ms");
                            break;
                        case 33:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("33ms");
                            break;
                        case 34:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("34ms");
                            break;
                        case 35:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("35ms");
                            break;
                        case 36:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("36ms");
                            break;
                        case 37:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("37ms");
                            break;
                        case 38:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("38ms");
                            break;
                        case 39:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("39ms");
                            break;
                        case 40:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("40ms");
                            break;
                        case 41:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("41ms");
                            break;
                        case 42:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("42ms");
                            break;
                        case 43:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("43ms");
                            break;
                        case 44:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("44ms");
                            break;
                        case 45:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("45ms");
                            break;
                        case 46:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("46ms");
                            break;
                        case 47:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("47ms");
                            break;
                        case 48:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("48ms");
                            break;
                        case 49:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("49ms");
                            break;
                        case 50:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("50ms");
                            break;
                        case 51:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("51ms");
                            break;
                        case 52:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("52ms");
                            break;
                        case 53:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("53ms");
                            break;
                        case 54:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("54ms");
                            break;
                        case 55:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("55ms");
                            break;
                        case 56:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("56ms");
                            break;
                        case 57:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("57ms");
                            break;
                        case 58:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("58ms");
                            break;
                        case 59:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("59ms");
                            break;
                        case 60:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("60ms");
                            break;
                        case 61:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("61ms");
                            break;
                        case 62:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("62ms");
                            break;
                        case 63:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("63ms");
                            break;
                        case 64:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("64ms");
                            break;
                        case 65:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("65ms");
                            break;
                        case 66:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("66ms");
                            break;
                        case 67:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("67ms");
                            break;
                        case 68:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("68ms");
                            break;
                        case 69:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("69ms");
                            break;
                        case 70:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("70ms");
                            break;
                        case 71:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("71ms");
                            break;
                        case 72:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("72ms");
                            break;
                        case 73:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("73ms");
                            break;
                        case 74:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("74ms");
                            break;
                        case 75:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("75ms");
                            break;
                        case 76:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("76ms");
                            break;
                        case 77:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("77ms");
                            break;
                        case 78:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("78ms");
                            break;
                        case 79:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("79ms");
                            break;
                        case 80:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("80ms");
                            break;
                        case 81:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("81ms");
                            break;
                        case 82:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("82ms");
                            break;
                        case 83:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("83ms");
                            break;
                        case 84:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("84ms");
                            break;
                        case 85:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("85ms");
                            break;
                        case 86:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("86ms");
                            break;
                        case 87:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("87ms");
                            break;
                        case 88:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("88ms");
                            break;
                        case 89:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("89ms");
                            break;
                        case 90:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("90ms");
                            break;
                        case 91:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("91ms");
                            break;
                        case 92:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("92ms");
                            break;
                        case 93:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("93ms");
                            break;
                        case 94:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("94ms");
                            break;
                        case 95:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("95ms");
                            break;
                        case 96:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("96ms");
                            break;
                        case 97:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("97ms");
                            break;
                        case 98:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("98ms");
                            break;
                        case 99:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("99ms");
                            break;
                        case 100:
                            ComboBox_WindowsTime.SelectedIndex = WindowsTimeItem.IndexOf("100ms");
                            break;
                        default:
                            MessageBox.Show("列表中没有合适的数据", "警告");
                            break;

                    }
                    // Set after the selection change so that it overrides the red applied by
                    // ComboBox_WindowsTime_SelectionChanged. It also runs after the default
                    // warning.
                    ComboBox_WindowsTime.Foreground = Brushes.Black;
                }
                else
                {
                    // Any other 10 bytes land here, including a gain frame whose bytes 6..9 are
                    // not zero. MessageBox.Show blocks until its box closes, so the killer timer
                    // starts first. About 500 ms later it posts WM_CLOSE to the window titled 提示
                    // and this call returns.
                    StartKiller(500);
                    MessageBox.Show("错误的数据接收", "提示");
                }
            }
        }

#endregion

        private void Button_Opposite_Encoder_Click(object sender, RoutedEventArgs e)
        {
            // Direction command with code 0x5D and zeros in the eight bytes after it.
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x5D;
            buf_tx[2] = 0x00;
            buf_tx[3] = 0x00;
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0x00;
            buf_tx[7] = 0x00;
            buf_tx[8] = 0x00;
            buf_tx[9] = 0x00;
            // Nothing here checks the result. The text of the box tells the user to listen for the
            // device's buzzer.
            com1.Write(buf_tx, 0, 10);

            // The 3000 ms killer starts before the blocking box is shown, so the notice titled 提示
            // closes itself after about three seconds if the user has not dismissed it.
            StartKiller(3000);
            MessageBox.Show("已发送编码器方向取反信号，如有蜂鸣器提示，则表示取反成功！", "提示");
        }

        private void Button_Opposite_Motor_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as the encoder button, using code 0x5C for the motor's turning
            // direction.
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x5C;
            buf_tx[2] = 0x00;
            buf_tx[3] = 0x00;
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0x00;
            buf_tx[7] = 0x00;
            buf_tx[8] = 0x00;
            buf_tx[9] = 0x00;
            com1.Write(buf_tx, 0, 10);

            // Same auto-closing notice as the encoder button, again titled 提示 so that
            // KillMessageBox can find it.
            StartKiller(3000);
            MessageBox.Show("已发送电机转动方向取反信号，如有蜂鸣器提示，则表示取反成功！", "提示");
        }

        #region Debug tools

        /// <summary>
        /// FindWindow returns the handle of a top-level window whose title matches exactly, or
        /// IntPtr.Zero when none does. A null class name matches windows of any class.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr FindWindow(string lpClassName,string lpWindowName);
        /// <summary>
        /// PostMessage queues the message to the window's thread and returns without waiting, so it
        /// can be called from the killer timer's thread-pool thread.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        #region MESSAGER_KILLER

        private void StartKiller(int tim)
        {
            // Arms a one-shot close of the box titled 提示. Callers start this just before
            // MessageBox.Show blocks the UI thread. Elapsed is raised on a thread-pool thread, so
            // it still fires while the box is open.
            System.Timers.Timer aTimer = new System.Timers.Timer();
            aTimer.Interval = tim;
            // Each call creates its own timer. Timer_Tick stops that timer through sender after
            // its first Elapsed.
            aTimer.Elapsed += Timer_Tick;
            aTimer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // If no box titled 提示 is open by then, for example because the user already closed it,
            // the call finds nothing and posts nothing.
            KillMessageBox();
            var timer = (System.Timers.Timer)sender;
            timer.Stop();
        }

        private void KillMessageBox()
        {
            // Searches by title alone, so any top-level window titled 提示 is closed, whichever code
            // opened it. Boxes titled 警告 never match this search.
            IntPtr ptr = FindWindow(null, "提示");

            if (ptr != IntPtr.Zero)
            {
                // WM_CLOSE makes the message box close as if dismissed, and the Show call that was
                // blocking returns.
                PostMessage(ptr, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }

        #endregion

        #endregion

        #region Checking input data

        /* Current loop P gain checking. */
        private void TextBox_Current_P_TextChanged(object sender, TextChangedEventArgs e)
        {
            float data = 0.0f;
            try
            {
                // Turns red on every change, including changes made by this handler itself or by
                // the reply parser. The parser sets black again after it writes Text.
                TextBox_Current_P.Foreground = Brushes.Red;
                // Convert.ToSingle uses the current culture and throws on text that is not a
                // number, such as empty text, a lone '-' or a trailing letter. The throw sends
                // control to the catch.
                data = Convert.ToSingle(TextBox_Current_P.Text);
                // A negative value is replaced by 0 with the caret at the end, so pasting "-3"
                // leaves "0". The assignment runs this handler again, which parses 0 and stops.
                if (data < 0.0f)
                {
                    data = 0.0f;
                    TextBox_Current_P.Text = Convert.ToString(0);
                    TextBox_Current_P.Select(TextBox_Current_P.Text.Length, 0);
                }
            }
            catch
            {
                // Empty text and a lone '.' are left alone, so the user can clear the box or begin
                // a decimal. Otherwise the last character is dropped, and "1.2a" becomes "1.2".
                if (TextBox_Current_P.Text != "" && TextBox_Current_P.Text != ".")
                {
                    // This assignment runs the handler again before the warning below appears.
                    // Text with several bad characters, such as "abc", is cut one character per
                    // nested call until it parses or is empty, and each level shows its own
                    // warning.
                    TextBox_Current_P.Text = TextBox_Current_P.Text.Remove(TextBox_Current_P.Text.Length - 1);//输入字符或者小数点自动去掉
                    // Moves the caret to the end after the cut, so typing continues after the text
                    // that was kept.
                    TextBox_Current_P.Select(TextBox_Current_P.Text.Length, 0);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "警告");
                }
            }
        }

        private void TextBox_Current_I_TextChanged(object sender, TextChangedEventArgs e)
        {
            float data = 0.0f;
            try
            {
                TextBox_Current_I.Foreground = Brushes.Red;
                data = Convert.ToSingle(TextBox_Current_I.Text);
                // Pasting a negative number leaves "0", and the nested TextChanged call accepts
                // it.
                if (data < 0.0f)
                {
                    data = 0.0f;
                    TextBox_Current_I.Text = Convert.ToString(0);
                    TextBox_Current_I.Select(TextBox_Current_I.Text.Length, 0);
                }
            }
            catch
            {
                if (TextBox_Current_I.Text != "" && TextBox_Current_I.Text != ".")
                {
                    // Re-enters this handler before warning, so invalid input is trimmed one
                    // character at a time.
                    TextBox_Current_I.Text = TextBox_Current_I.Text.Remove(TextBox_Current_I.Text.Length - 1);//输入字符或者小数点自动去掉
                    TextBox_Current_I.Select(TextBox_Current_I.Text.Length, 0);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "警告");
                }
            }
        }

        /* Speed loop P gain checking. */
        private void TextBox_Speed_P_TextChanged(object sender, TextChangedEventArgs e)
        {
            float data = 0.0f;
            try
            {
                // Speed-loop P box, checked the same way as the current-loop boxes.
                TextBox_Speed_P.Foreground = Brushes.Red;
                data = Convert.ToSingle(TextBox_Speed_P.Text);
                if (data < 0.0f)
                {
                    data = 0.0f;
                    TextBox_Speed_P.Text = Convert.ToString(0);
                    TextBox_Speed_P.Select(TextBox_Speed_P.Text.Length, 0);
                }
            }
            catch
            {
                if (TextBox_Speed_P.Text != "" && TextBox_Speed_P.Text != ".")
                {
                    // The nested call triggered by this assignment checks the shortened text again
                    // before this level's warning is shown.
                    TextBox_Speed_P.Text = TextBox_Speed_P.Text.Remove(TextBox_Speed_P.Text.Length - 1);//输入字符或者小数点自动去掉
                    TextBox_Speed_P.Select(TextBox_Speed_P.Text.Length, 0);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "警告");
                }
            }
        }

        private void TextBox_Speed_I_TextChanged(object sender, TextChangedEventArgs e)
        {
            float data = 0.0f;
            try
            {
                TextBox_Speed_I.Foreground = Brushes.Red;
                data = Convert.ToSingle(TextBox_Speed_I.Text);
                if (data < 0.0f)
                {
                    data = 0.0f;
                    TextBox_Speed_I.Text = Convert.ToString(0);
                    TextBox_Speed_I.Select(TextBox_Speed_I.Text.Length, 0);
                }
            }
            catch
            {
                if (TextBox_Speed_I.Text != "" && TextBox_Speed_I.Text != ".")
                {
                    // Trims the last character; an empty result or a lone '.' stops the nested
                    // calls without another warning.
                    TextBox_Speed_I.Text = TextBox_Speed_I.Text.Remove(TextBox_Speed_I.Text.Length - 1);//输入字符或者小数点自动去掉
                    TextBox_Speed_I.Select(TextBox_Speed_I.Text.Length, 0);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "警告");
                }
            }
        }

        /* Location loop P gain checking. */
        private void TextBox_Location_P_TextChanged(object sender, TextChangedEventArgs e)
        {
            float data = 0.0f;
            try
            {
                // Location-loop P box, with the same validation steps.
                TextBox_Location_P.Foreground = Brushes.Red;
                data = Convert.ToSingle(TextBox_Location_P.Text);
                if (data < 0.0f)
                {
                    data = 0.0f;
                    TextBox_Location_P.Text = Convert.ToString(0);
                    TextBox_Location_P.Select(TextBox_Location_P.Text.Length, 0);
                }
            }
            catch
            {
                if (TextBox_Location_P.Text != "" && TextBox_Location_P.Text != ".")
                {
                    // Removes the character that made the parse fail, then re-checks the shortened
                    // text through TextChanged.
                    TextBox_Location_P.Text = TextBox_Location_P.Text.Remove(TextBox_Location_P.Text.Length - 1);//输入字符或者小数点自动去掉
                    TextBox_Location_P.Select(TextBox_Location_P.Text.Length, 0);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "警告");
                }
            }
        }

        private void TextBox_Location_I_TextChanged(object sender, TextChangedEventArgs e)
        {
            float data = 0.0f;
            try
            {
                TextBox_Location_I.Foreground = Brushes.Red;
                data = Convert.ToSingle(TextBox_Location_I.Text);
                if (data < 0.0f)
                {
                    data = 0.0f;
                    TextBox_Location_I.Text = Convert.ToString(0);
                    TextBox_Location_I.Select(TextBox_Location_I.Text.Length, 0);
                }
            }
            catch
            {
                if (TextBox_Location_I.Text != "" && TextBox_Location_I.Text != ".")
                {
                    // Same one-character trim and nested re-check as the other gain boxes.
                    TextBox_Location_I.Text = TextBox_Location_I.Text.Remove(TextBox_Location_I.Text.Length - 1);//输入字符或者小数点自动去掉
                    TextBox_Location_I.Select(TextBox_Location_I.Text.Length, 0);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "警告");
                }
            }
        }

        private void TextBox_Location_D_TextChanged(object sender, TextChangedEventArgs e)
        {
            float data = 0.0f;
            try
            {
                // Location-loop D box, with the same validation steps.
                TextBox_Location_D.Foreground = Brushes.Red;
                data = Convert.ToSingle(TextBox_Location_D.Text);
                if (data < 0.0f)
                {
                    data = 0.0f;
                    TextBox_Location_D.Text = Convert.ToString(0);
                    TextBox_Location_D.Select(TextBox_Location_D.Text.Length, 0);
                }
            }
            catch
            {
                if (TextBox_Location_D.Text != "" && TextBox_Location_D.Text != ".")
                {
                    // Same one-character trim and nested re-check as the other gain boxes.
                    TextBox_Location_D.Text = TextBox_Location_D.Text.Remove(TextBox_Location_D.Text.Length - 1);//输入字符或者小数点自动去掉
                    TextBox_Location_D.Select(TextBox_Location_D.Text.Length, 0);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "警告");
                }
            }
        }

        #endregion

        #region PID Button

        /* Read PID value. */
        private void Button_Read_PID_Click(object sender, RoutedEventArgs e)
        {
            // Replies are only parsed once comm_DataReceived is attached, so every read button
            // attaches it on its first use. The flag stops a second attachment.
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }

            // Attaches the Read All step handler to the shared timer. The button is disabled
            // below, so a second click cannot attach the handler again before TimeCycle_Read
            // removes it.
            ReadDataTimer.Tick += TimeCycle_Read;
            // 150 ms per tick. A pass is seven request ticks plus one closing tick, about 1.2 s in
            // all.
            ReadDataTimer.Interval = new TimeSpan(0, 0, 0, 0, 150);
            ReadDataTimer.Start();
           
            // Stays disabled until the closing tick of the pass. Write All checks this state to
            // decide whether it may stop the shared timer.
            Button_Read_PID.IsEnabled = false;
        }
        private void TimeCycle_Read(object sender, EventArgs e)
        {
            // Read request layout: 0x55, a code byte set below, four zero payload bytes, then four
            // 0xff bytes. Bytes 6..9 differ from a reply's zeros, so the two kinds of frame cannot
            // be confused. The whole request is written on every tick, because the other buttons
            // share buf_tx and may send between two ticks.
            buf_tx[0] = 0x55;
            buf_tx[2] = 0x00;
            buf_tx[3] = 0x00;
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0xff;
            buf_tx[7] = 0xff;
            buf_tx[8] = 0xff;
            buf_tx[9] = 0xff;
            // Ticks 1 to 7 request codes 0x60 to 0x66 in turn. Each reply is parsed whenever it
            // arrives, not on the tick that asked for it.
            if (read_enter_time == 1)
            {
                buf_tx[1] = 0x60;
                com1.Write(buf_tx, 0, 10);
            }
            else if (read_enter_time == 2)
            {
                buf_tx[1] = 0x61;
                com1.Write(buf_tx, 0, 10);
            }
            else if (read_enter_time == 3)
            {
                buf_tx[1] = 0x62;
                com1.Write(buf_tx, 0, 10);
            }
            else if (read_enter_time == 4)
            {
                buf_tx[1] = 0x63;
                com1.Write(buf_tx, 0, 10);
            }
            else if (read_enter_time == 5)
            {
                buf_tx[1] = 0x64;
                com1.Write(buf_tx, 0, 10);
            }
            else if (read_enter_time == 6)
            {
                buf_tx[1] = 0x65;
                com1.Write(buf_tx, 0, 10);
            }
            else if (read_enter_time == 7)
            {
                buf_tx[1] = 0x66;
                com1.Write(buf_tx, 0, 10);
            }
            else
            {
                // The eighth tick sends nothing. It ends the pass and resets the counter for the
                // next click.
                read_enter_time = 1;

                // Detaching here, rather than only stopping the timer, lets a running Write All
                // pass keep using the same timer alone.
                ReadDataTimer.Tick -= TimeCycle_Read;
                // A Write All pass still running (its button disabled) keeps the shared timer.
                if (Button_Write_PID.IsEnabled)
                    ReadDataTimer.Stop();

                // Re-enabled only after the handler is gone, so the next click attaches exactly
                // one handler.
                Button_Read_PID.IsEnabled = true;
                return;
            }
            // Reached only after a request has been sent, so the counter moves from 1 up to 8.
            read_enter_time++;
        }

        /* Write PID.value. */
        private void Button_Write_PID_Click(object sender, RoutedEventArgs e)
        {
            // All seven boxes are parsed before anything is sent. The first invalid box shows its
            // own warning and returns, so no frame of the pass goes out and the timer is not
            // started.
            try
            {
                Current_P_Gain_Float = (float)Convert.ToSingle(TextBox_Current_P.Text);
            }
            catch
            {
                MessageBox.Show("电流环的P参数的输入值无效！", "警告");
                return;
            }
            try
            {
                Current_I_Gain_Float = (float)Convert.ToSingle(TextBox_Current_I.Text);
            }
            catch
            {
                MessageBox.Show("电流环的I参数的输入值无效！", "警告");
                return;
            }

            try
            {
                Speed_P_Gain_Float = (float)Convert.ToSingle(TextBox_Speed_P.Text);
            }
            catch
            {
                MessageBox.Show("速度环的P参数的输入值无效！", "警告");
                return;
            }
            try
            {
                Speed_I_Gain_Float = (float)Convert.ToSingle(TextBox_Speed_I.Text);
            }
            catch
            {
                MessageBox.Show("速度环的I参数的输入值无效！", "警告");
                return;
            }

            try
            {
                Location_P_Gain_Float = (float)Convert.ToSingle(TextBox_Location_P.Text);
            }
            catch
            {
                MessageBox.Show("位置环的P参数的输入值无效！", "警告");
                return;
            }
            try
            {
                Location_I_Gain_Float = (float)Convert.ToSingle(TextBox_Location_I.Text);
            }
            catch
            {
                MessageBox.Show("位置环的I参数的输入值无效！", "警告");
                return;
            }
            try
            {
                Location_D_Gain_Float = (float)Convert.ToSingle(TextBox_Location_D.Text);
            }
            catch
            {
                MessageBox.Show("位置环的D参数的输入值无效！", "警告");
                return;
            }

            // Reinterprets each float's 32 bits as an int, the reverse of the decoding in
            // process_comm_receive. For example, 0.5f becomes 0x3F000000. These fields are read by
            // later ticks, so the single-value write buttons can still change one of them before
            // its tick comes.
            Current_P_Gain_Int   = BitConverter.ToInt32(BitConverter.GetBytes(Current_P_Gain_Float), 0);
            Current_I_Gain_Int   = BitConverter.ToInt32(BitConverter.GetBytes(Current_I_Gain_Float), 0);
            Speed_P_Gain_Int     = BitConverter.ToInt32(BitConverter.GetBytes(Speed_P_Gain_Float), 0);
            Speed_I_Gain_Int     = BitConverter.ToInt32(BitConverter.GetBytes(Speed_I_Gain_Float), 0);
            Location_P_Gain_Int  = BitConverter.ToInt32(BitConverter.GetBytes(Location_P_Gain_Float), 0);
            Location_I_Gain_Int  = BitConverter.ToInt32(BitConverter.GetBytes(Location_I_Gain_Float), 0);
            Location_D_Gain_Int  = BitConverter.ToInt32(BitConverter.GetBytes(Location_D_Gain_Float), 0);

            // Attaches the Write All step handler. Each tick then sends one gain from the int
            // fields captured above.
            ReadDataTimer.Tick += TimeCycle_Write;
            // Same 150 ms period as Read All, because both passes drive the one timer and its last
            // Interval setting applies to both.
            ReadDataTimer.Interval = new TimeSpan(0, 0, 0, 0, 150);
            ReadDataTimer.Start();

            // Disabled until the closing tick. This blocks a second attachment of TimeCycle_Write
            // and tells Read All that the timer is still in use.
            Button_Write_PID.IsEnabled = false;
        }
        private void TimeCycle_Write(object sender, EventArgs e)
        {
            // Write frame layout: 0x55, the gain's code from 0x60 to 0x66, the bit pattern
            // big-endian in bytes 2..5, and zeros in bytes 6..9. It differs from a read request
            // for the same code only in bytes 2..9.
            if (write_enter_time == 1)
            {
                buf_tx[0] = 0x55;
                buf_tx[1] = 0x60;
                // The shift moves the wanted byte down and the mask keeps it in 0..255, so
                // Convert.ToByte cannot overflow even for a negative pattern. For example,
                // 0xBF800000 (-1.0f) gives BF 80 00 00.
                buf_tx[2] = Convert.ToByte((Current_P_Gain_Int >> 24) & 0xff);
                buf_tx[3] = Convert.ToByte((Current_P_Gain_Int >> 16) & 0xff);
                buf_tx[4] = Convert.ToByte((Current_P_Gain_Int >> 8) & 0xff);
                buf_tx[5] = Convert.ToByte((Current_P_Gain_Int >> 0) & 0xff);
                buf_tx[6] = 0x00;
                buf_tx[7] = 0x00;
                buf_tx[8] = 0x00;
                buf_tx[9] = 0x00;
                com1.Write(buf_tx, 0, 10);
            }
            else if (write_enter_time == 2)
            {
                buf_tx[0] = 0x55;
                buf_tx[1] = 0x61;
                buf_tx[2] = Convert.ToByte((Current_I_Gain_Int >> 24) & 0xff);
                buf_tx[3] = Convert.ToByte((Current_I_Gain_Int >> 16) & 0xff);
                buf_tx[4] = Convert.ToByte((Current_I_Gain_Int >> 8) & 0xff);
                buf_tx[5] = Convert.ToByte((Current_I_Gain_Int >> 0) & 0xff);
                buf_tx[6] = 0x00;
                buf_tx[7] = 0x00;
                buf_tx[8] = 0x00;
                buf_tx[9] = 0x00;
                com1.Write(buf_tx, 0, 10);
            }
            else if (write_enter_time == 3)
            {
                // Tick 3 sends the speed-loop P gain with code 0x62.
                buf_tx[0] = 0x55;
                buf_tx[1] = 0x62;
                buf_tx[2] = Convert.ToByte((Speed_P_Gain_Int >> 24) & 0xff);
                buf_tx[3] = Convert.ToByte((Speed_P_Gain_Int >> 16) & 0xff);
                buf_tx[4] = Convert.ToByte((Speed_P_Gain_Int >> 8) & 0xff);
                buf_tx[5] = Convert.ToByte((Speed_P_Gain_Int >> 0) & 0xff);
                buf_tx[6] = 0x00;
                buf_tx[7] = 0x00;
                buf_tx[8] = 0x00;
                buf_tx[9] = 0x00;
                com1.Write(buf_tx, 0, 10);
            }
            else if (write_enter_time == 4)
            {
                buf_tx[0] = 0x55;
                buf_tx[1] = 0x63;
                buf_tx[2] = Convert.ToByte((Speed_I_Gain_Int >> 24) & 0xff);
                buf_tx[3] = Convert.ToByte((Speed_I_Gain_Int >> 16) & 0xff);
                buf_tx[4] = Convert.ToByte((Speed_I_Gain_Int >> 8) & 0xff);
                buf_tx[5] = Convert.ToByte((Speed_I_Gain_Int >> 0) & 0xff);
                buf_tx[6] = 0x00;
                buf_tx[7] = 0x00;
                buf_tx[8] = 0x00;
                buf_tx[9] = 0x00;
                com1.Write(buf_tx, 0, 10);
            }
            else if (write_enter_time == 5)
            {
                // Tick 5 sends the location-loop P gain with code 0x64.
                buf_tx[0] = 0x55;
                buf_tx[1] = 0x64;
                buf_tx[2] = Convert.ToByte((Location_P_Gain_Int >> 24) & 0xff);
                buf_tx[3] = Convert.ToByte((Location_P_Gain_Int >> 16) & 0xff);
                buf_tx[4] = Convert.ToByte((Location_P_Gain_Int >> 8) & 0xff);
                buf_tx[5] = Convert.ToByte((Location_P_Gain_Int >> 0) & 0xff);
                buf_tx[6] = 0x00;
                buf_tx[7] = 0x00;
                buf_tx[8] = 0x00;
                buf_tx[9] = 0x00;
                com1.Write(buf_tx, 0, 10);
            }
            else if (write_enter_time == 6)
            {
                buf_tx[0] = 0x55;
                buf_tx[1] = 0x65;
                buf_tx[2] = Convert.ToByte((Location_I_Gain_Int >> 24) & 0xff);
                buf_tx[3] = Convert.ToByte((Location_I_Gain_Int >> 16) & 0xff);
                buf_tx[4] = Convert.ToByte((Location_I_Gain_Int >> 8) & 0xff);
                buf_tx[5] = Convert.ToByte((Location_I_Gain_Int >> 0) & 0xff);
                buf_tx[6] = 0x00;
                buf_tx[7] = 0x00;
                buf_tx[8] = 0x00;
                buf_tx[9] = 0x00;
                com1.Write(buf_tx, 0, 10);
            }
            else if (write_enter_time == 7)
            {
                // Tick 7 sends the location-loop D gain with code 0x66, the last frame of the
                // pass.
                buf_tx[0] = 0x55;
                buf_tx[1] = 0x66;
                buf_tx[2] = Convert.ToByte((Location_D_Gain_Int >> 24) & 0xff);
                buf_tx[3] = Convert.ToByte((Location_D_Gain_Int >> 16) & 0xff);
                buf_tx[4] = Convert.ToByte((Location_D_Gain_Int >> 8) & 0xff);
                buf_tx[5] = Convert.ToByte((Location_D_Gain_Int >> 0) & 0xff);
                buf_tx[6] = 0x00;
                buf_tx[7] = 0x00;
                buf_tx[8] = 0x00;
                buf_tx[9] = 0x00;
                com1.Write(buf_tx, 0, 10);
            }
            else
            {
                // Closing tick, as in TimeCycle_Read: no frame is sent, the counter is reset and
                // the handler is detached.
                write_enter_time = 1;

                ReadDataTimer.Tick -= TimeCycle_Write;
                // A Read All pass still running (its button disabled) keeps the shared timer.
                if (Button_Read_PID.IsEnabled)
                    ReadDataTimer.Stop();

                // Re-enabled after detaching, so the next Write All click attaches exactly one
                // handler.
                Button_Write_PID.IsEnabled = true;
                return;
            }
            // Reached only after a frame has been written, so the counter moves from 1 up to 8.
            write_enter_time++;
        }

        private void Button_Restart_Click(object sender, RoutedEventArgs e)
        {
            // The same 0x55 0x55 frame with eight 0xff bytes that the Unloaded handler sends
            // before exiting.
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x55;
            buf_tx[2] = 0xff;
            buf_tx[3] = 0xff;
            buf_tx[4] = 0xff;
            buf_tx[5] = 0xff;
            buf_tx[6] = 0xff;
            buf_tx[7] = 0xff;
            buf_tx[8] = 0xff;
            buf_tx[9] = 0xff;
            com1.Write(buf_tx, 0, 10);
            // Blocks the UI thread for about 200 ms after the write, before the port is handed to
            // the next window.
            delay_ms(200);

            // A new delegate for the same method and target compares equal to the one added
            // earlier, so this removes that subscription. If no read button was ever used, the
            // removal does nothing.
            com1.DataReceived -= new SerialDataReceivedEventHandler(comm_DataReceived);

            // The new window gets the same open port and the same version string.
            ChoiceWindow choiceWindow = new ChoiceWindow(com1, my_version);

            // Hide keeps this window object alive rather than closing it, so its fields and the
            // shared static timer remain.
            Hide();
            choiceWindow.Show();
        }
        #endregion

        private void ComboBox_WindowsTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection change, whether by the user or by the reply parser, turns the text
            // red. The parser sets it back to black right after its own change.
            ComboBox_WindowsTime.Foreground = Brushes.Red;
        }

        private void Button_ReadTime_Click(object sender, RoutedEventArgs e)
        {
            // The time reply is parsed by process_comm_receive, so this button also attaches the
            // handler on first use.
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }
            // Time read request: code 0x72 followed by eight zero bytes. Unlike the gain read
            // requests, its tail is zero, not 0xff.
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x72;
            buf_tx[2] = 0x00;
            buf_tx[3] = 0x00;
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0x00;
            buf_tx[7] = 0x00;
            buf_tx[8] = 0x00;
            buf_tx[9] = 0x00;
            // The reply is handled by the 0x72 branch of process_comm_receive, which selects the
            // matching entry.
            com1.Write(buf_tx, 0, 10);
        }

        private void Button_WriteTime_Click(object sender, RoutedEventArgs e)
        {
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x72;
            // Bytes 4..9 set to 0xff mark this as a write of the window time. The value in ms goes
            // in byte 3, with byte 2 zero.
            buf_tx[2] = 0x00;
            buf_tx[4] = 0xff;
            buf_tx[5] = 0xff;
            buf_tx[6] = 0xff;
            buf_tx[7] = 0xff;
            buf_tx[8] = 0xff;
            buf_tx[9] = 0xff;
           
            // Maps the selected text "Nms" to N in byte 3. For example, "37ms" gives the frame 55
            // 72 00 25 FF FF FF FF FF FF. With nothing selected, ComboBox.Text matches no case.
            switch (ComboBox_WindowsTime.Text)
            {
                case "1ms":
                    buf_tx[3] = 1;
                    break;
                case "2ms":
                    buf_tx[3] = 2;
                    break;
                case "3ms":
                    buf_tx[3] = 3;
                    break;
                case "4ms":
                    buf_tx[3] = 4;
                    break;
                case "5ms":
                    buf_tx[3] = 5;
                    break;
                case "6ms":
                    buf_tx[3] = 6;
                    break;
                case "7ms":
                    buf_tx[3] = 7;
                    break;
                case "8ms":
                    buf_tx[3] = 8;
                    break;
                case "9ms":
                    buf_tx[3] = 9;
                    break;
                case "10ms":
                    buf_tx[3] = 10;
                    break;
                case "11ms":
                    buf_tx[3] = 11;
                    break;
                case "12ms":
                    buf_tx[3] = 12;
                    break;
                case "13ms":
                    buf_tx[3] = 13;
                    break;
                case "14ms":
                    buf_tx[3] = 14;
                    break;
                case "15ms":
                    buf_tx[3] = 15;
                    break;
                case "16ms":
                    buf_tx[3] = 16;
                    break;
                case "17ms":
                    buf_tx[3] = 17;
                    break;
                case "18ms":
                    buf_tx[3] = 18;
                    break;
                case "19ms":
                    buf_tx[3] = 19;
                    break;
                case "20ms":
                    buf_tx[3] = 20;
                    break;
                case "21ms":
                    buf_tx[3] = 21;
                    break;
                case "22ms":
                    buf_tx[3] = 22;
                    break;
                case "23ms":
                    buf_tx[3] = 23;
                    break;
                case "24ms":
                    buf_tx[3] = 24;
                    break;
                case "25ms":
                    buf_tx[3] = 25;
                    break;
                case "26ms":
                    buf_tx[3] = 26;
                    break;
                case "27ms":
                    buf_tx[3] = 27;
                    break;
                case "28ms":
                    buf_tx[3] = 28;
                    break;
                case "29ms":
                    buf_tx[3] = 29;
                    break;
                case "30ms":
                    buf_tx[3] = 30;
                    break;
                case "31ms":
                    buf_tx[3] = 31;
                    break;
                case "32ms":
                    buf_tx[3] = 32;
                    break;
                case "33ms":
                    buf_tx[3] = 33;
                    break;
                case "34ms":
                    buf_tx[3] = 34;
                    break;
                case "35ms":
                    buf_tx[3] = 35;
                    break;
                case "36ms":
                    buf_tx[3] = 36;
                    break;
                case "37ms":
                    buf_tx[3] = 37;
                    break;
                case "38ms":
                    buf_tx[3] = 38;
                    break;
                case "39ms":
                    buf_tx[3] = 39;
                    break;
                case "40ms":
                    buf_tx[3] = 40;
                    break;
                case "41ms":
                    buf_tx[3] = 41;
                    break;
                case "42ms":
                    buf_tx[3] = 42;
                    break;
                case "43ms":
                    buf_tx[3] = 43;
                    break;
                case "44ms":
                    buf_tx[3] = 44;
                    break;
                case "45ms":
                    buf_tx[3] = 45;
                    break;
                case "46ms":
                    buf_tx[3] = 46;
                    break;
                case "47ms":
                    buf_tx[3] = 47;
                    break;
                case "48ms":
                    buf_tx[3] = 48;
                    break;
                case "49ms":
                    buf_tx[3] = 49;
                    break;
                case "50ms":
                    buf_tx[3] = 50;
                    break;
                case "51ms":
                    buf_tx[3] = 51;
                    break;
                case "52ms":
                    buf_tx[3] = 52;
                    break;
                case "53ms":
                    buf_tx[3] = 53;
                    break;
                case "54ms":
                    buf_tx[3] = 54;
                    break;
                case "55ms":
                    buf_tx[3] = 55;
                    break;
                case "56ms":
                    buf_tx[3] = 56;
                    break;
                case "57ms":
                    buf_tx[3] = 57;
                    break;
                case "58ms":
                    buf_tx[3] = 58;
                    break;
                case "59ms":
                    buf_tx[3] = 59;
                    break;
                case "60ms":
                    buf_tx[3] = 60;
                    break;
                case "61ms":
                    buf_tx[3] = 61;
                    break;
                case "62ms":
                    buf_tx[3] = 62;
                    break;
                case "63ms":
                    buf_tx[3] = 63;
                    break;
                case "64ms":
                    buf_tx[3] = 64;
                    break;
                case "65ms":
                    buf_tx[3] = 65;
                    break;
                case "66ms":
                    buf_tx[3] = 66;
                    break;
                case "67ms":
                    buf_tx[3] = 67;
                    break;
                case "68ms":
                    buf_tx[3] = 68;
                    break;
                case "69ms":
                    buf_tx[3] = 69;
                    break;
                case "70ms":
                    buf_tx[3] = 70;
                    break;
                case "71ms":
                    buf_tx[3] = 71;
                    break;
                case "72ms":
                    buf_tx[3] = 72;
                    break;
                case "73ms":
                    buf_tx[3] = 73;
                    break;
                case "74ms":
                    buf_tx[3] = 74;
                    break;
                case "75ms":
                    buf_tx[3] = 75;
                    break;
                case "76ms":
                    buf_tx[3] = 76;
                    break;
                case "77ms":
                    buf_tx[3] = 77;
                    break;
                case "78ms":
                    buf_tx[3] = 78;
                    break;
                case "79ms":
                    buf_tx[3] = 79;
                    break;
                case "80ms":
                    buf_tx[3] = 80;
                    break;
                case "81ms":
                    buf_tx[3] = 81;
                    break;
                case "82ms":
                    buf_tx[3] = 82;
                    break;
                case "83ms":
                    buf_tx[3] = 83;
                    break;
                case "84ms":
                    buf_tx[3] = 84;
                    break;
                case "85ms":
                    buf_tx[3] = 85;
                    break;
                case "86ms":
                    buf_tx[3] = 86;
                    break;
                case "87ms":
                    buf_tx[3] = 87;
                    break;
                case "88ms":
                    buf_tx[3] = 88;
                    break;
                case "89ms":
                    buf_tx[3] = 89;
                    break;
                case "90ms":
                    buf_tx[3] = 90;
                    break;
                case "91ms":
                    buf_tx[3] = 91;
                    break;
                case "92ms":
                    buf_tx[3] = 92;
                    break;
                case "93ms":
                    buf_tx[3] = 93;
                    break;
                case "94ms":
                    buf_tx[3] = 94;
                    break;
                case "95ms":
                    buf_tx[3] = 95;
                    break;
                case "96ms":
                    buf_tx[3] = 96;
                    break;
                case "97ms":
                    buf_tx[3] = 97;
                    break;
                case "98ms":
                    buf_tx[3] = 98;
                    break;
                case "99ms":
                    buf_tx[3] = 99;
                    break;
                case "100ms":
                    buf_tx[3] = 100;
                    break;
                default:
                    // Returns before Write, so no frame goes out. The bytes already placed in
                    // buf_tx are overwritten by the next sender.
                    MessageBox.Show("请先选择再写入", "警告");
                    return;
            }
            // Byte 3 is set only by a matched case, so this write always follows one of the
            // hundred cases.
            com1.Write(buf_tx, 0, 10);
        }

        private void Button_MT1MT2CHACHB_Debug_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Velocity_PID_Debug_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Position_PID_Debug_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Read_Current_P_Click(object sender, RoutedEventArgs e)
        {
            // Single-gain read. It attaches the reply handler on first use, like the other read
            // buttons.
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }
            // Sends the same request that the first Read All tick sends, code 0x60 with an 0xff
            // tail, without using the timer.
            buf_tx[0] = 0x55;
            buf_tx[2] = 0x00;
            buf_tx[3] = 0x00;
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0xff;
            buf_tx[7] = 0xff;
            buf_tx[8] = 0xff;
            buf_tx[9] = 0xff;
            buf_tx[1] = 0x60;
            com1.Write(buf_tx, 0, 10);
        }

        private void Button_Write_Current_P_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Parses only this box. On failure it warns and returns before any frame is built.
                Current_P_Gain_Float = (float)Convert.ToSingle(TextBox_Current_P.Text);
            }
            catch
            {
                MessageBox.Show("电流环的P参数的输入值无效！", "警告");
                return;
            }

            // Overwrites the field that Write All reads, so if a pass has not yet reached this
            // gain, its later tick sends the new value.
            Current_P_Gain_Int = BitConverter.ToInt32(BitConverter.GetBytes(Current_P_Gain_Float), 0);

            // Same frame layout as the 0x60 step of TimeCycle_Write, sent immediately.
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x60;
            buf_tx[2] = Convert.ToByte((Current_P_Gain_Int >> 24) & 0xff);
            buf_tx[3] = Convert.ToByte((Current_P_Gain_Int >> 16) & 0xff);
            buf_tx[4] = Convert.ToByte((Current_P_Gain_Int >> 8) & 0xff);
            buf_tx[5] = Convert.ToByte((Current_P_Gain_Int >> 0) & 0xff);
            buf_tx[6] = 0x00;
            buf_tx[7] = 0x00;
            buf_tx[8] = 0x00;
            buf_tx[9] = 0x00;
            com1.Write(buf_tx, 0, 10);
        }

        private void Button_Read_Current_I_Click(object sender, RoutedEventArgs e)
        {
            // Single-gain read of code 0x61, with the same first-use subscription.
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }
            // Gain read request: 0x55, code 0x61, four zero bytes, then four 0xff bytes.
            buf_tx[0] = 0x55;
            buf_tx[2] = 0x00;
            buf_tx[3] = 0x00;
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0xff;
            buf_tx[7] = 0xff;
            buf_tx[8] = 0xff;
            buf_tx[9] = 0xff;
            buf_tx[1] = 0x61;
            com1.Write(buf_tx, 0, 10);
        }

        private void Button_Write_Current_I_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only this box is parsed. An invalid value warns and returns before any byte of
                // buf_tx changes.
                Current_I_Gain_Float = (float)Convert.ToSingle(TextBox_Current_I.Text);
            }
            catch
            {
                MessageBox.Show("电流环的I参数的输入值无效！", "警告");
                return;
            }

            // Float bits to int, as in Button_Write_PID_Click. The field is shared with Write All.
            Current_I_Gain_Int = BitConverter.ToInt32(BitConverter.GetBytes(Current_I_Gain_Float), 0);

            buf_tx[0] = 0x55;
            buf_tx[1] = 0x61;
            buf_tx[2] = Convert.ToByte((Current_I_Gain_Int >> 24) & 0xff);
            buf_tx[3] = Convert.ToByte((Current_I_Gain_Int >> 16) & 0xff);
            buf_tx[4] = Convert.ToByte((Current_I_Gain_Int >> 8) & 0xff);
            buf_tx[5] = Convert.ToByte((Current_I_Gain_Int >> 0) & 0xff);
            buf_tx[6] = 0x00;
            buf_tx[7] = 0x00;
            buf_tx[8] = 0x00;
            buf_tx[9] = 0x00;
            com1.Write(buf_tx, 0, 10);
        }

        private void Button_Read_Velocity_P_Click(object sender, RoutedEventArgs e)
        {
            // Single-gain read of code 0x62, with the same first-use subscription.
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }
            // Same request layout as the Read All tick for code 0x62.
            buf_tx[0] = 0x55;
            buf_tx[2] = 0x00;
            buf_tx[3] = 0x00;
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0xff;
            buf_tx[7] = 0xff;
            buf_tx[8] = 0xff;
            buf_tx[9] = 0xff;
            buf_tx[1] = 0x62;
            com1.Write(buf_tx, 0, 10);
        }

        private void Button_Write_Velocity_P_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Speed-loop P value, parsed alone before any frame is built.
                Speed_P_Gain_Float = (float)Convert.ToSingle(TextBox_Speed_P.Text);
            }
            catch
            {
                MessageBox.Show("速度环的P参数的输入值无效！", "警告");
                return;
            }

            // Bit pattern for the speed-loop P gain, written to the field shared with Write All.
            Speed_P_Gain_Int = BitConverter.ToInt32(BitConverter.GetBytes(Speed_P_Gain_Float), 0);

            // Speed-loop P write frame with code 0x62, sent at once.
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x62;
            buf_tx[2] = Convert.ToByte((Speed_P_Gain_Int >> 24) & 0xff);
            buf_tx[3] = Convert.ToByte((Speed_P_Gain_Int >> 16) & 0xff);
            buf_tx[4] = Convert.ToByte((Speed_P_Gain_Int >> 8) & 0xff);
            buf_tx[5] = Convert.ToByte((Speed_P_Gain_Int >> 0) & 0xff);
            buf_tx[6] = 0x00;
            buf_tx[7] = 0x00;
            buf_tx[8] = 0x00;
            buf_tx[9] = 0x00;
            com1.Write(buf_tx, 0, 10);
        }

        private void Button_Read_Velocity_I_Click(object sender, RoutedEventArgs e)
        {
            // Single-gain read of code 0x63, with the same first-use subscription.
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }
            // Same request layout as the Read All tick for code 0x63.
            buf_tx[0] = 0x55;
            buf_tx[2] = 0x00;
            buf_tx[3] = 0x00;
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0xff;
            buf_tx[7] = 0xff;
            buf_tx[8] = 0xff;
            buf_tx[9] = 0xff;
            buf_tx[1] = 0x63;
            com1.Write(buf_tx, 0, 10);
        }

        private void Button_Write_Velocity_I_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Speed_I_Gain_Float = (float)Convert.ToSingle(TextBox_Speed_I.Text);
            }
            catch
            {
                MessageBox.Show("速度环的I参数的输入值无效！", "警告");
                return;
            }

            Speed_I_Gain_Int = BitConverter.ToInt32(BitConverter.GetBytes(Speed_I_Gain_Float), 0);

            buf_tx[0] = 0x55;
            buf_tx[1] = 0x63;
            buf_tx[2] = Convert.ToByte((Speed_I_Gain_Int >> 24) & 0xff);
            buf_tx[3] = Convert.ToByte((Speed_I_Gain_Int >> 16) & 0xff);
            buf_tx[4] = Convert.ToByte((Speed_I_Gain_Int >> 8) & 0xff);
            buf_tx[5] = Convert.ToByte((Speed_I_Gain_Int >> 0) & 0xff);
            buf_tx[6] = 0x00;
            buf_tx[7] = 0x00;
            buf_tx[8] = 0x00;
            buf_tx[9] = 0x00;
            com1.Write(buf_tx, 0, 10);
        }

        private void Button_Read_Position_P_Click(object sender, RoutedEventArgs e)
        {
            // Single-gain read of code 0x64, with the same first-use subscription.
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }
            // Same request layout as the Read All tick for code 0x64.
            buf_tx[0] = 0x55;
            buf_tx[2] = 0x00;
            buf_tx[3] = 0x00;
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0xff;
            buf_tx[7] = 0xff;
            buf_tx[8] = 0xff;
            buf_tx[9] = 0xff;
            buf_tx[1] = 0x64;
            com1.Write(buf_tx, 0, 10);
        }

        private void Button_Write_Position_P_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Location-loop P value, parsed alone before any frame is built.
                Location_P_Gain_Float = (float)Convert.ToSingle(TextBox_Location_P.Text);
            }
            catch
            {
                MessageBox.Show("位置环的P参数的输入值无效！", "警告");
                return;
            }

            // Bit pattern for the location-loop P gain, written to the field shared with Write
            // All.
            Location_P_Gain_Int = BitConverter.ToInt32(BitConverter.GetBytes(Location_P_Gain_Float), 0);

            // Location-loop P write frame with code 0x64, sent at once.
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x64;
            buf_tx[2] = Convert.ToByte((Location_P_Gain_Int >> 24) & 0xff);
            buf_tx[3] = Convert.ToByte((Location_P_Gain_Int >> 16) & 0xff);
            buf_tx[4] = Convert.ToByte((Location_P_Gain_Int >> 8) & 0xff);
            buf_tx[5] = Convert.ToByte((Location_P_Gain_Int >> 0) & 0xff);
            buf_tx[6] = 0x00;
            buf_tx[7] = 0x00;
            buf_tx[8] = 0x00;
            buf_tx[9] = 0x00;
            com1.Write(buf_tx, 0, 10);
        }

        private void Button_Read_Position_I_Click(object sender, RoutedEventArgs e)
        {
            // Single-gain read of code 0x65, with the same first-use subscription.
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }
            // Same request layout as the Read All tick for code 0x65.
            buf_tx[0] = 0x55;
            buf_tx[2] = 0x00;
            buf_tx[3] = 0x00;
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0xff;
            buf_tx[7] = 0xff;
            buf_tx[8] = 0xff;
            buf_tx[9] = 0xff;
            buf_tx[1] = 0x65;
            com1.Write(buf_tx, 0, 10);
        }

        private void Button_Write_Position_I_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Location_I_Gain_Float = (float)Convert.ToSingle(TextBox_Location_I.Text);
            }
            catch
            {
                MessageBox.Show("位置环的I参数的输入值无效！", "警告");
                return;
            }

            Location_I_Gain_Int = BitConverter.ToInt32(BitConverter.GetBytes(Location_I_Gain_Float), 0);

            buf_tx[0] = 0x55;
            buf_tx[1] = 0x65;
            buf_tx[2] = Convert.ToByte((Location_I_Gain_Int >> 24) & 0xff);
            buf_tx[3] = Convert.ToByte((Location_I_Gain_Int >> 16) & 0xff);
            buf_tx[4] = Convert.ToByte((Location_I_Gain_Int >> 8) & 0xff);
            buf_tx[5] = Convert.ToByte((Location_I_Gain_Int >> 0) & 0xff);
            buf_tx[6] = 0x00;
            buf_tx[7] = 0x00;
            buf_tx[8] = 0x00;
            buf_tx[9] = 0x00;
            com1.Write(buf_tx, 0, 10);
        }

        private void Button_Read_Position_D_Click(object sender, RoutedEventArgs e)
        {
            // Single-gain read of code 0x66, with the same first-use subscription.
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }
            // Same request layout as the Read All tick for code 0x66.
            buf_tx[0] = 0x55;
            buf_tx[2] = 0x00;
            buf_tx[3] = 0x00;
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0xff;
            buf_tx[7] = 0xff;
            buf_tx[8] = 0xff;
            buf_tx[9] = 0xff;
            buf_tx[1] = 0x66;
            com1.Write(buf_tx, 0, 10);
        }

        private void Button_Write_Position_D_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Location-loop D value, parsed alone before any frame is built.
                Location_D_Gain_Float = (float)Convert.ToSingle(TextBox_Location_D.Text);
            }
            catch
            {
                MessageBox.Show("位置环的D参数的输入值无效！", "警告");
                return;
            }

            // Bit pattern for the location-loop D gain, written to the field shared with Write
            // All.
            Location_D_Gain_Int = BitConverter.ToInt32(BitConverter.GetBytes(Location_D_Gain_Float), 0);

            // Location-loop D write frame with code 0x66, the same bytes as the seventh Write All
            // tick.
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x66;
            buf_tx[2] = Convert.ToByte((Location_D_Gain_Int >> 24) & 0xff);
            buf_tx[3] = Convert.ToByte((Location_D_Gain_Int >> 16) & 0xff);
            buf_tx[4] = Convert.ToByte((Location_D_Gain_Int >> 8) & 0xff);
            buf_tx[5] = Convert.ToByte((Location_D_Gain_Int >> 0) & 0xff);
            buf_tx[6] = 0x00;
            buf_tx[7] = 0x00;
            buf_tx[8] = 0x00;
            buf_tx[9] = 0x00;
            com1.Write(buf_tx, 0, 10);
        }
    }
}
