/*
 * Drives a device-settings window over a serial port using 10-byte frames. Button handlers fill
 * the shared buf_tx and send it whole: header 0x55, a command byte, then either eight zero bytes
 * (a read) or a value followed by 0xFF padding (a write). The first read or write button pressed
 * hooks the port's DataReceived event. Replies are then moved to the UI thread, gathered in buf_rx
 * until ten bytes are present, and matched by command byte to update radio buttons or text boxes.
 * Restart sends a fixed frame, unhooks the receiver and hands the port to a new ChoiceWindow,
 * while unloading sends the same frame and ends the process.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.IO.Ports;                                        //申明可用rs232
using System.Diagnostics;
using System.ComponentModel;//DoWorkEventArgs 命名空间
using System.Timers;
using System.Windows.Threading;

namespace SyvoRio
{
    /// <summary>
    /// factoryresetwindow.xaml 的交互逻辑
    /// </summary>
    public partial class FactoryResetWindow : Window
    {
        //Delegate and Cross-thread message transmission
        public delegate void delegate1();
        /// <summary>
        /// Stays 0 until the first read or write click subscribes comm_DataReceived; setting it to
        /// 1 stops later clicks from adding the handler again, which would make each arrival be
        /// processed once per subscription.
        /// </summary>
        int first_read_click = 0;
        /// <summary>
        /// Outgoing frame shared by all senders; every path that reaches Write has set all ten
        /// bytes first, so nothing from an earlier command leaks into a frame.
        /// </summary>
        byte[] buf_tx = new Byte[10];
        /// <summary>
        /// Receive buffer is 100 bytes while a reply is 10; only the bytes that complete a reply
        /// are read, so rx_cnt resets to 0 at exactly 10 and the bytes of the next reply stay in
        /// the port.
        /// </summary>
        byte[] buf_rx = new Byte[100];
        /// <summary>
        /// Number of reply bytes gathered so far, 0..9 between calls; it is also the offset at
        /// which the next Read writes into buf_rx.
        /// </summary>
        int rx_cnt = 0;
        /// <summary>
        /// Set to 1 by delay_ms and cleared by Timer_Tick on a timer thread; volatile makes the
        /// spinning loop reread it on each pass.
        /// </summary>
        volatile int delay_flag = 0;
        /// <summary>
        /// Both start at 0 so the first TextChanged of each box is let through without validation
        /// or recolouring.
        /// </summary>
        int Set_Start_Delay_first_in_flag = 0,Set_CAN_WatchDog_Cycle_first_in_flag = 0;
        /// <summary>
        /// Port supplied by the caller; this window never opens or closes it, only writes, reads
        /// and hooks its DataReceived.
        /// </summary>
        System.IO.Ports.SerialPort com1;               //定义一个串口的变量
        /// <summary>
        /// Kept only to pass on to ChoiceWindow when restarting.
        /// </summary>
        string my_version;

        public FactoryResetWindow(SerialPort comx, string driver_version)
        {
            this.InitializeComponent();

            my_version = driver_version;

            com1 = comx;
            // Both DiscardInBuffer and ReadExisting run so nothing already queued in the port is
            // taken as the start of the first reply; only the first call is inside the try.
            try
            {
                com1.DiscardInBuffer();                     //先清空接收端数据，再接收
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            com1.ReadExisting();                                //返回流中所有的字符并丢弃输出的缓存区
            com1.RtsEnable = true;//必需,否则接收不到

            com1.NewLine = "/r/n";
        }

        /// <summary>
        /// SerialPort raises this on a secondary thread, so it only queues process_comm_receive
        /// onto the UI thread, where the controls may be touched. A call that finds fewer bytes
        /// than needed just stores them and waits for a later call.
        /// </summary>
        public void comm_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new delegate1(process_comm_receive));
        }

        /// <summary>
        /// Collects replies ten bytes at a time and dispatches a complete one by its second byte.
        /// Example: with rx_cnt 4 and 15 bytes waiting, n is min(15, 6) = 6, Read fills
        /// buf_rx[4..9], rx_cnt reaches 10 and the frame is decoded, leaving 9 bytes in the port.
        /// </summary>
        public void process_comm_receive()  //代理 接收到的信息
        {
            // Only the bytes that complete this 10-byte reply are read, and the count that Read
            // returns is what is added to rx_cnt, so the buffer index stays in step with what was
            // copied. The rest stay in the port for the next call.
            int n = Math.Min(com1.BytesToRead, 10 - rx_cnt);
            // If Read throws, n becomes 0, so rx_cnt is unchanged and the partial frame is kept.
            try { n = com1.Read(buf_rx, rx_cnt, n); }
            catch { n = 0; MessageBox.Show("致命错误，软件崩溃T.T", "提示"); }
            rx_cnt += n;

            //判断数据是否完整，仅有10字节为完整数据，暂时判断仅用于小于10的情况
            if (rx_cnt >= 10)
            {
                // Reset before decoding, so an unrecognised frame is simply dropped and the next
                // byte starts a fresh frame instead of landing past index 9.
                rx_cnt = 0;     //reset receive index

                // Toggle replies carry the state in byte 2 (0x01 or 0x02) and need bytes 3..9 to
                // be zero. Any other byte 2 gives the specific warning, while nonzero tail bytes
                // fall through to the generic error at the end.
                if (buf_rx[0] == 0x55 && buf_rx[1] == 0x73 && buf_rx[3] == 0 && buf_rx[4] == 0 && buf_rx[5] == 0 && buf_rx[6] == 0 && buf_rx[7] == 0 && buf_rx[8] == 0 && buf_rx[9] == 0)    //读取或设置蜂鸣器开关指令回复
                {
                    if (buf_rx[2] == 0x01)
                    {
                        // The lines after IsChecked reset both labels to plain text and black,
                        // undoing the yellow asterisk that RadioButton_Beep_ON_Checked applies, so
                        // a value confirmed by the device looks different from a pending choice.
                        RadioButton_Beep_ON.IsChecked = true;

                        RadioButton_Beep_ON.Content = "蜂鸣器打开";
                        RadioButton_Beep_OFF.Content = "蜂鸣器关闭";

                        RadioButton_Beep_ON.Foreground = System.Windows.Media.Brushes.Black;
                        RadioButton_Beep_OFF.Foreground = System.Windows.Media.Brushes.Black;
                    }
                    else if (buf_rx[2] == 0x02)
                    {
                        RadioButton_Beep_OFF.IsChecked = true;

                        RadioButton_Beep_ON.Content = "蜂鸣器打开";
                        RadioButton_Beep_OFF.Content = "蜂鸣器关闭";

                        RadioButton_Beep_ON.Foreground = System.Windows.Media.Brushes.Black;
                        RadioButton_Beep_OFF.Foreground = System.Windows.Media.Brushes.Black;
                    }
                    else
                    {
                        MessageBox.Show("蜂鸣器指令内容不对！", "提示");
                    }
                }
                else if (buf_rx[0] == 0x55 && buf_rx[1] == 0x74 && buf_rx[3] == 0 && buf_rx[4] == 0 && buf_rx[5] == 0 && buf_rx[6] == 0 && buf_rx[7] == 0 && buf_rx[8] == 0 && buf_rx[9] == 0)    //读取或设置PWM频率指令回复
                {
                    // Same pattern as the beep reply, for command byte 0x74 and the 14.4/28.8 KHz
                    // pair.
                    if (buf_rx[2] == 0x01)
                    {
                        RadioButton_14400.IsChecked = true;

                        RadioButton_14400.Content = "14.4 KHz";
                        RadioButton_28800.Content = "28.8 KHz";

                        RadioButton_14400.Foreground = System.Windows.Media.Brushes.Black;
                        RadioButton_28800.Foreground = System.Windows.Media.Brushes.Black;
                    }
                    else if (buf_rx[2] == 0x02)
                    {
                        RadioButton_28800.IsChecked = true;

                        RadioButton_14400.Content = "14.4 KHz";
                        RadioButton_28800.Content = "28.8 KHz";

                        RadioButton_14400.Foreground = System.Windows.Media.Brushes.Black;
                        RadioButton_28800.Foreground = System.Windows.Media.Brushes.Black;
                    }
                    else
                    {
                        MessageBox.Show("PWM频率指令内容不对！", "提示");
                    }
                }
                else if (buf_rx[0] == 0x55 && buf_rx[1] == 0x79 && buf_rx[3] == 0 && buf_rx[4] == 0 && buf_rx[5] == 0 && buf_rx[6] == 0 && buf_rx[7] == 0 && buf_rx[8] == 0 && buf_rx[9] == 0)    //读取或设置上电抱死设置指令回复
                {
                    // Same pattern for command byte 0x79 and the locking pair.
                    if (buf_rx[2] == 0x01)
                    {
                        RadioButton_Yes_Locking.IsChecked = true;

                        RadioButton_Yes_Locking.Content = "上电抱死电机";
                        RadioButton_No_Locking.Content = "上电释放电机";

                        RadioButton_Yes_Locking.Foreground = System.Windows.Media.Brushes.Black;
                        RadioButton_No_Locking.Foreground = System.Windows.Media.Brushes.Black;
                    }
                    else if (buf_rx[2] == 0x02)
                    {
                        RadioButton_No_Locking.IsChecked = true;

                        RadioButton_Yes_Locking.Content = "上电抱死电机";
                        RadioButton_No_Locking.Content = "上电释放电机";

                        RadioButton_Yes_Locking.Foreground = System.Windows.Media.Brushes.Black;
                        RadioButton_No_Locking.Foreground = System.Windows.Media.Brushes.Black;
                    }
                    else
                    {
                        MessageBox.Show("上电抱死设置的指令内容不对！", "提示");
                    }

                }
                else if (buf_rx[0] == 0x55 && buf_rx[1] == 0x7B && buf_rx[4] == 0 && buf_rx[5] == 0 && buf_rx[6] == 0 && buf_rx[7] == 0 && buf_rx[8] == 0 && buf_rx[9] == 0)    //读取设置启动延时时间
                {
                    // Numeric replies hold byte 2 as the high byte and byte 3 as the low byte, so
                    // only bytes 4..9 must be zero. Example: 0x01, 0xF4 gives (1 << 8) | 244 =
                    // 500.
                    int start_delay_temp = (buf_rx[2] << 8) | buf_rx[3];
                    // Setting Text runs TextBox_Start_Delay_TextChanged, which paints the box red
                    // and may clamp the value to 0..32767; the next line turns it black again to
                    // show the value came from the device.
                    TextBox_Start_Delay.Text = start_delay_temp.ToString();
                    TextBox_Start_Delay.Foreground = System.Windows.Media.Brushes.Black;
                    // The write button is enabled here, after a start-delay reply has been
                    // decoded.
                    Button_Write_Start_Delay.IsEnabled = true;
                }
                else if (buf_rx[0] == 0x55 && buf_rx[1] == 0x7C && buf_rx[4] == 0 && buf_rx[5] == 0 && buf_rx[6] == 0 && buf_rx[7] == 0 && buf_rx[8] == 0 && buf_rx[9] == 0)    //读取设置CAN看门狗时间
                {
                    // Same encoding as the start delay; the watchdog box's TextChanged clamps to
                    // 9999 instead.
                    int CAN_WatchDog_Cycle_temp = (buf_rx[2] << 8) | buf_rx[3];
                    TextBox_CAN_WatchDog_Cycle.Text = CAN_WatchDog_Cycle_temp.ToString();
                    TextBox_CAN_WatchDog_Cycle.Foreground = System.Windows.Media.Brushes.Black;
                    Button_Write_CAN_WatchDog_Cycle.IsEnabled = true;
                }
                else
                {
                    // Also reached when a known command byte comes with nonzero tail bytes, and
                    // for any frame whose first byte is not 0x55.
                    MessageBox.Show("错误的数据接收", "提示");
                }

            }
        }

        /// <summary>
        /// Hand cursor while over the download text, set back to the arrow on leave.
        /// </summary>
        private void TextBlock_DownLoad_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }

        private void TextBlock_DownLoad_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void TextBlock_DownLoad_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Process.Start with a web address opens it through the shell in the default browser.
            Process.Start("http://www.motordriver.example/download.html");
        }

        /// <summary>
        /// Sends command byte 0x67 padded with 0x55 and does not subscribe to DataReceived itself.
        /// </summary>
        private void Button_Factory_Reset_Click(object sender, RoutedEventArgs e)
        {
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x67;
            buf_tx[2] = 0x55;
            buf_tx[3] =0x55;
            buf_tx[4] = 0x55;
            buf_tx[5] = 0x55;
            buf_tx[6] = 0x55;
            buf_tx[7] = 0x55;
            buf_tx[8] = 0x55;
            buf_tx[9] = 0x55;

            com1.Write(buf_tx, 0, 10);
        }

        /// <summary>
        /// Sends 0x55, 0x55 and eight 0xFF bytes, then blocks the UI thread for about 200 ms in
        /// delay_ms before handing the port over.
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

            delay_ms(200);

            // Unhooking stops replies from reaching this hidden window once ChoiceWindow uses the
            // same port; removing a handler that was never added does nothing.
            this.com1.DataReceived -= new SerialDataReceivedEventHandler(this.comm_DataReceived);

             ChoiceWindow choiceWindow = new ChoiceWindow(com1, my_version);

            this.Hide(); //隐藏本窗口

            choiceWindow.Show();
        }

        /// <summary>
        /// Sends the same frame as Restart and then exits the whole process, so unloading this
        /// window ends the application rather than returning elsewhere.
        /// </summary>
        private void FactoryResetWindow_Unloaded(object sender, RoutedEventArgs e)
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

            System.Environment.Exit(System.Environment.ExitCode);
        }

        /// <summary>
        /// Byte 2 carries the choice, 0x01 for on and 0x02 for off, the same values the reply
        /// decoder maps back. With neither button checked nothing is sent, though the receive
        /// handler is already hooked by then.
        /// </summary>
        private void Button_Write_Beep_Status_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {

                // Subscribed on the first read or write click rather than in the constructor; the
                // same guard is repeated in each such handler.
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);// *

                first_read_click = 1;
            }

            if (RadioButton_Beep_ON.IsChecked == true)
                buf_tx[2] = 0x01;
            else if (RadioButton_Beep_OFF.IsChecked == true)
                buf_tx[2] = 0x02;
            else
                return;

            buf_tx[0] = 0x55;
            buf_tx[1] = 0x73;
            buf_tx[3] = 0xFF;
            buf_tx[4] = 0xFF;
            buf_tx[5] = 0xFF;
            buf_tx[6] = 0xFF;
            buf_tx[7] = 0xFF;
            buf_tx[8] = 0xFF;
            buf_tx[9] = 0xFF;

            com1.Write(buf_tx, 0, 10);
        }

        /// <summary>
        /// Only sends the query; the radio buttons change later, when process_comm_receive decodes
        /// the reply.
        /// </summary>
        private void Button_Read_Beep_Status_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {

                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);// *

                first_read_click = 1;
            }

            //指令格式：帧头+指令标签+8个0
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x73;
            buf_tx[2] = 0;
            buf_tx[3] = 0;
            buf_tx[4] = 0;
            buf_tx[5] = 0;
            buf_tx[6] = 0;
            buf_tx[7] = 0;
            buf_tx[8] = 0;
            buf_tx[9] = 0;

            com1.Write(buf_tx, 0, 10);
        }

        /// <summary>
        /// Yellow text with an asterisk marks a selection not yet confirmed by the device; a
        /// decoded reply resets both labels to black.
        /// </summary>
        private void RadioButton_Beep_ON_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Beep_ON.Foreground = System.Windows.Media.Brushes.Yellow;//点亮后 选中的显示为黄色
            RadioButton_Beep_ON.Content = "蜂鸣器打开*";

            RadioButton_Beep_OFF.Foreground = System.Windows.Media.Brushes.Black;
            RadioButton_Beep_OFF.Content = "蜂鸣器关闭";
        }

        private void RadioButton_Beep_OFF_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Beep_ON.Foreground = System.Windows.Media.Brushes.Black;
            RadioButton_Beep_ON.Content = "蜂鸣器打开";

            RadioButton_Beep_OFF.Foreground = System.Windows.Media.Brushes.Yellow;
            RadioButton_Beep_OFF.Content = "蜂鸣器关闭*";
        }

        private void RadioButton_14400_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_14400.Foreground = System.Windows.Media.Brushes.Yellow;//点亮后 选中的显示为黄色
            RadioButton_14400.Content = "14.4 KHz*";

            RadioButton_28800.Foreground = System.Windows.Media.Brushes.Black;
            RadioButton_28800.Content = "28.8 KHz";
        }

        private void RadioButton_28800_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_14400.Foreground = System.Windows.Media.Brushes.Black;
            RadioButton_14400.Content = "14.4 KHz";

            RadioButton_28800.Foreground = System.Windows.Media.Brushes.Yellow;
            RadioButton_28800.Content = "28.8 KHz*";
        }

        /// <summary>
        /// Read query for command byte 0x74, following the beep-status pattern.
        /// </summary>
        private void Button_Read_PWM_Frequency_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {

                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);// *

                first_read_click = 1;
            }

            //指令格式：帧头+指令标签+8个0
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x74;
            buf_tx[2] = 0;
            buf_tx[3] = 0;
            buf_tx[4] = 0;
            buf_tx[5] = 0;
            buf_tx[6] = 0;
            buf_tx[7] = 0;
            buf_tx[8] = 0;
            buf_tx[9] = 0;

            com1.Write(buf_tx, 0, 10);

        }

        /// <summary>
        /// Byte 2 is 0x01 for 14.4 KHz and 0x02 for 28.8 KHz; with neither checked nothing is sent.
        /// </summary>
        private void Button_Write_PWM_Frequency_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {

                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);// *

                first_read_click = 1;
            }

            if (RadioButton_14400.IsChecked == true)
                buf_tx[2] = 0x01;
            else if (RadioButton_28800.IsChecked == true)
                buf_tx[2] = 0x02;
            else
                return;

            buf_tx[0] = 0x55;
            buf_tx[1] = 0x74;
            buf_tx[3] = 0xFF;
            buf_tx[4] = 0xFF;
            buf_tx[5] = 0xFF;
            buf_tx[6] = 0xFF;
            buf_tx[7] = 0xFF;
            buf_tx[8] = 0xFF;
            buf_tx[9] = 0xFF;

            com1.Write(buf_tx, 0, 10);
        }

        private void RadioButton_Yes_Locking_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Yes_Locking.Foreground = System.Windows.Media.Brushes.Yellow;//点亮后 选中的显示为黄色
            RadioButton_Yes_Locking.Content = "上电抱死电机*";

            RadioButton_No_Locking.Foreground = System.Windows.Media.Brushes.Black;
            RadioButton_No_Locking.Content = "上电释放电机";
        }

        private void RadioButton_No_Locking_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Yes_Locking.Foreground = System.Windows.Media.Brushes.Black;
            RadioButton_Yes_Locking.Content = "上电抱死电机";

            RadioButton_No_Locking.Foreground = System.Windows.Media.Brushes.Yellow;
            RadioButton_No_Locking.Content = "上电释放电机*";
        }

        /// <summary>
        /// Read query for command byte 0x79.
        /// </summary>
        private void Button_Read_Locking_State_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {

                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);// *

                first_read_click = 1;
            }

            //指令格式：帧头+指令标签+8个0
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x79;
            buf_tx[2] = 0;
            buf_tx[3] = 0;
            buf_tx[4] = 0;
            buf_tx[5] = 0;
            buf_tx[6] = 0;
            buf_tx[7] = 0;
            buf_tx[8] = 0;
            buf_tx[9] = 0;

            com1.Write(buf_tx, 0, 10);
        }

        /// <summary>
        /// Byte 2 is 0x01 for locking at power-up and 0x02 for release.
        /// </summary>
        private void Button_Write_Locking_State_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {

                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);// *

                first_read_click = 1;
            }

            if (RadioButton_Yes_Locking.IsChecked == true)
                buf_tx[2] = 0x01;
            else if (RadioButton_No_Locking.IsChecked == true)
                buf_tx[2] = 0x02;
            else
                return;

            buf_tx[0] = 0x55;
            buf_tx[1] = 0x79;
            buf_tx[3] = 0xFF;
            buf_tx[4] = 0xFF;
            buf_tx[5] = 0xFF;
            buf_tx[6] = 0xFF;
            buf_tx[7] = 0xFF;
            buf_tx[8] = 0xFF;
            buf_tx[9] = 0xFF;

            com1.Write(buf_tx, 0, 10);
        }

        /// <summary>
        /// Blocks the calling thread by spinning until Timer_Tick clears delay_flag. A new Timer is
        /// created per call, and its Elapsed event runs on a thread-pool thread, which is why the
        /// flag is changed there and read as volatile. Example: delay_ms(200) returns after roughly
        /// 200 ms.
        /// </summary>
        private void delay_ms(int tim)
        {
            System.Timers.Timer t = new System.Timers.Timer();
            t.Interval = tim;
            t.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Tick);
            t.Start();
            delay_flag = 1;

            while (delay_flag == 1) ;
        }
        /// <summary>
        /// Stopping the sender matters because System.Timers.Timer repeats by default; without it,
        /// the per-call timer would keep firing.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            delay_flag = 0;
            ((System.Timers.Timer)sender).Stop();//停止定时器
        }

        /// <summary>
        /// Keeps typed text within 0..32767. Setting Text inside the handler raises it again, so
        /// the new value is checked once more. Examples: 40000 becomes "32767", -5 becomes "0", and
        /// "12a" fails to parse, so its last character is removed, leaving "12".
        /// </summary>
        private void TextBox_Start_Delay_TextChanged(object sender, TextChangedEventArgs e)
        {
            int num = 0;
            if (Set_Start_Delay_first_in_flag == 0)
            {
                Set_Start_Delay_first_in_flag = 1;
            }
            else
            {
                try
                {
                    // Red marks text edited locally that no device reply has confirmed yet.
                    TextBox_Start_Delay.Foreground = System.Windows.Media.Brushes.Red;
                    num = int.Parse(TextBox_Start_Delay.Text);
                    if (num >= 32767)
                    {
                        num = 32767;
                        TextBox_Start_Delay.Text = "32767";
                    }
                    if (num <= 0)
                    {
                        num = 0;
                        TextBox_Start_Delay.Text = "0";
                    }
                }
                catch
                {
                    // Empty text also fails to parse but is left as it is, so the box can be
                    // cleared before typing a new number.
                    if (TextBox_Start_Delay.Text != "")
                    {
                        TextBox_Start_Delay.Text = TextBox_Start_Delay.Text.Remove(TextBox_Start_Delay.Text.Length - 1);//del last character 
                        TextBox_Start_Delay.Select(TextBox_Start_Delay.Text.Length, 0);  //  设置当前行光标的位置（可以用于撤销之后光标回位）
                        MessageBox.Show("输入的数值不合法！请重新输入。", "警告");
                    }
                }
            }
        }

        /// <summary>
        /// Read query for command byte 0x7B; the reply fills the text box and enables the write
        /// button.
        /// </summary>
        private void Button_Read_Start_Delay_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {

                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);// *

                first_read_click = 1;
            }

            //指令格式：帧头+指令标签+8个0
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x7B;
            buf_tx[2] = 0;
            buf_tx[3] = 0;
            buf_tx[4] = 0;
            buf_tx[5] = 0;
            buf_tx[6] = 0;
            buf_tx[7] = 0;
            buf_tx[8] = 0;
            buf_tx[9] = 0;

            com1.Write(buf_tx, 0, 10);

        }

        /// <summary>
        /// Sends the number as a big-endian pair in bytes 2 and 3. Example: 500 gives 0x01, 0xF4.
        /// The 0xFF masks keep each part within 0..255, so Convert.ToByte cannot overflow. Text
        /// that does not parse shows a warning and sends nothing.
        /// </summary>
        private void Button_Write_Start_Delay_Click(object sender, RoutedEventArgs e)
        {
            int num = 0;
            if (first_read_click == 0)
            {

                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);// *

                first_read_click = 1;
            }

            buf_tx[0] = 0x55;
            buf_tx[1] = 0x7B;
            buf_tx[4] = 0xFF;
            buf_tx[5] = 0xFF;
            buf_tx[6] = 0xFF;
            buf_tx[7] = 0xFF;
            buf_tx[8] = 0xFF;
            buf_tx[9] = 0xFF;
            try
            {
                num = int.Parse(TextBox_Start_Delay.Text);
                buf_tx[2] = Convert.ToByte(((num >>  8) & 0xFF));//启动延时时间高8位
                buf_tx[3] = Convert.ToByte(((num >> 0) & 0xFF));//启动延时时间低8位
            }
            catch
            {
                MessageBox.Show("上述输入的数值不合法！请重新输入。", "警告");
                return;
            }

            com1.Write(buf_tx, 0, 10);
        }

        /// <summary>
        /// Same scheme as the start delay box, but bounded to 0..9999.
        /// </summary>
        private void TextBox_CAN_WatchDog_Cycle_TextChanged(object sender, TextChangedEventArgs e)
        {
            int num = 0;
            if (Set_CAN_WatchDog_Cycle_first_in_flag == 0)
            {
                Set_CAN_WatchDog_Cycle_first_in_flag = 1;
            }
            else
            {
                try
                {
                    TextBox_CAN_WatchDog_Cycle.Foreground = System.Windows.Media.Brushes.Red;
                    num = int.Parse(TextBox_CAN_WatchDog_Cycle.Text);
                    if (num >= 9999)
                    {
                        num = 9999;
                        TextBox_CAN_WatchDog_Cycle.Text = "9999";
                    }
                    if (num <= 0)
                    {
                        num = 0;
                        TextBox_CAN_WatchDog_Cycle.Text = "0";
                    }
                }
                catch
                {
                    if (TextBox_CAN_WatchDog_Cycle.Text != "")
                    {
                        TextBox_CAN_WatchDog_Cycle.Text = TextBox_CAN_WatchDog_Cycle.Text.Remove(TextBox_CAN_WatchDog_Cycle.Text.Length - 1);//del last character 
                        TextBox_CAN_WatchDog_Cycle.Select(TextBox_CAN_WatchDog_Cycle.Text.Length, 0);  //  设置当前行光标的位置（可以用于撤销之后光标回位）
                        MessageBox.Show("输入的数值不合法！请重新输入。", "警告");
                    }
                }
            }
        }

        /// <summary>
        /// Read query for command byte 0x7C.
        /// </summary>
        private void Button_Read_CAN_WatchDog_Cycle_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {

                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);// *

                first_read_click = 1;
            }

            //指令格式：帧头+指令标签+8个0
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x7C;
            buf_tx[2] = 0;
            buf_tx[3] = 0;
            buf_tx[4] = 0;
            buf_tx[5] = 0;
            buf_tx[6] = 0;
            buf_tx[7] = 0;
            buf_tx[8] = 0;
            buf_tx[9] = 0;

            com1.Write(buf_tx, 0, 10);
        }

        /// <summary>
        /// Same encoding as the start-delay write, with command byte 0x7C; for example, 9999 is
        /// sent as 0x27, 0x0F.
        /// </summary>
        private void Button_Write_CAN_WatchDog_Cycle_Click(object sender, RoutedEventArgs e)
        {
            int num = 0;
            if (first_read_click == 0)
            {

                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);// *

                first_read_click = 1;
            }

            buf_tx[0] = 0x55;
            buf_tx[1] = 0x7C;
            buf_tx[4] = 0xFF;
            buf_tx[5] = 0xFF;
            buf_tx[6] = 0xFF;
            buf_tx[7] = 0xFF;
            buf_tx[8] = 0xFF;
            buf_tx[9] = 0xFF;
            try
            {
                num = int.Parse(TextBox_CAN_WatchDog_Cycle.Text);
                buf_tx[2] = Convert.ToByte(((num >> 8) & 0xFF));//CAN看门狗时间高8位
                buf_tx[3] = Convert.ToByte(((num >> 0) & 0xFF));//CAN看门狗时间低8位
            }
            catch
            {
                MessageBox.Show("上述输入的数值不合法！请重新输入。", "警告");
                return;
            }

            com1.Write(buf_tx, 0, 10);
        }
    }
}
