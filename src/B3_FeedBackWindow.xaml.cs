using System;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Timers;
using System.Windows.Threading;
using System.Threading;

namespace SyvoRio
{
    /// <summary>
    /// B3_FeedBackWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FeedBackWindow : Window
    {
        /// <summary>
        /// Delegate type with the same empty signature as process_comm_receive, so that method can
        /// be queued on the window's Dispatcher.
        /// </summary>
        public delegate void delegate1();
        /// <summary>
        /// Stays 0 until either read button subscribes comm_DataReceived to the port, then 1, so
        /// pressing both read buttons or pressing one repeatedly adds the handler only once.
        /// </summary>
        int first_read_click = 0;
        SerialPort com1;
        string my_version;
        /// <summary>
        /// One transmit buffer shared by every send handler; each handler rewrites all ten bytes
        /// before writing, so no frame depends on what a previous one left behind.
        /// </summary>
        byte[] buf_tx = new byte[10];
        /// <summary>
        /// Only the first ten bytes are ever filled, because each read is capped at 10 minus
        /// rx_cnt.
        /// </summary>
        byte[] buf_rx = new byte[100];
        /// <summary>
        /// Number of bytes gathered so far for the current ten-byte frame; between calls it is
        /// always 0 to 9.
        /// </summary>
        int rx_cnt = 0;
        /// <summary>
        /// Volatile so the spin loop in delay_ms re-reads the value that Timer_Tick writes from the
        /// timer's thread.
        /// </summary>
        volatile int delay_flag = 0;

        /// <summary>
        /// The port is used as passed in; if DiscardInBuffer throws, for example on a closed port,
        /// the message is shown and construction carries on.
        /// </summary>
        public FeedBackWindow(SerialPort comx, string driver_version)
        {
            InitializeComponent();
            my_version = driver_version;
            com1 = comx;
            
            try
            {
                com1.DiscardInBuffer();
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            com1.ReadExisting();                            //清空接收缓存区
            com1.RtsEnable = true;

            com1.NewLine = "/r/n";
        }

        public void comm_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // BeginInvoke queues the call and returns at once, so several serial events can queue
            // several calls, and each one reads whatever bytes are waiting when it runs.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new delegate1(process_comm_receive));
        }

        public void process_comm_receive()
        {
            // Runs on the UI thread through the dispatcher, because the serial event fires on a
            // worker thread and the text boxes may only be touched from the UI thread. Only the
            // bytes that complete this 10-byte frame are read; the rest stay in the port for the
            // next call.
            int rx_num = Math.Min(com1.BytesToRead, 10 - rx_cnt);
            try
            {
                // Read returns the number of bytes actually copied, which may be fewer than asked
                // for; on an exception the count becomes 0, so rx_cnt is left unchanged.
                rx_num = com1.Read(buf_rx, rx_cnt, rx_num);
            }
            catch
            {
                rx_num = 0;
                MessageBox.Show("致命错误，软件崩溃T.T", "提示");
            }

            rx_cnt = rx_cnt + rx_num;                   //获取接收到的字节数

            if (rx_cnt >= 10)
            {
                rx_cnt = 0;
                // The count resets before the check, so a partial or shifted frame is not
                // resynchronised and later bytes are read from wherever the previous read left off.
                if ((buf_rx[0] == 0x55) && (buf_rx[1] == 0x78) && (buf_rx[6] == 0x00) && (buf_rx[7] == 0x00) && (buf_rx[8] == 0x00) && (buf_rx[9] == 0x00) )
                {
                    // Big-endian 16-bit value, for example bytes 0x01,0xF4 give 500, so the 4x PLL
                    // box shows 2000 and the RPM resolution shows 15000/500 = 30.
                    int temp_encoder_par = buf_rx[2] << 8 | buf_rx[3];
                    TextBox_Encoder_Parameter.Text = temp_encoder_par.ToString();
                    TextBox_FourPLL_Parameter.Text = (temp_encoder_par * 4).ToString();
                    TextBox_RPM_Resolution.Text = Convert.ToSingle(15000.0 / temp_encoder_par).ToString();
                    int temp_current_par = buf_rx[4] << 8 | buf_rx[5];
                    TextBox_Current_Resolution.Text = temp_current_par.ToString();
                    // Writing parameters becomes possible only after one valid parameter frame has
                    // been read from the device.
                    Button_Write_Parameters.IsEnabled = true;
                    // Setting Text above fires the TextChanged handlers, which turn the boxes red,
                    // so resetting them to black must come after those assignments to mark the
                    // values as matching the device.
                    TextBox_Encoder_Parameter.Foreground    = Brushes.Black;
                    TextBox_Current_Resolution.Foreground   = Brushes.Black;
                }
                else if ((buf_rx[0] == 0x55) && (buf_rx[1] == 0x7a) && (buf_rx[6] == 0x55) && (buf_rx[7] == 0x55) && (buf_rx[8] == 0x55) && (buf_rx[9] == 0x55))
                {
                    // Big-endian 32-bit value, for example 0x7F,0xFF,0xFF,0xFF gives 2147483647; a
                    // top byte of 0x80 or more gives a negative number.
                    int temp_mfe = buf_rx[2] << 24 | buf_rx[3] << 16 | buf_rx[4] << 8 | buf_rx[5];
                    TextBox_Max_Following_Error.Text = temp_mfe.ToString();
                    TextBox_Max_Following_Error.Foreground = Brushes.Black;
                }
                else
                {
                    // Any ten bytes that match neither reply pattern are dropped after this
                    // message.
                    MessageBox.Show("错误的数据接收", "提示");
                }
            }
        }

        private void Button_Reset_Click(object sender, RoutedEventArgs e)
        {
            // Reset frame: header 0x55 0x55 followed by eight 0xFF bytes.
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x55;             //帧头
            buf_tx[2] = 0xff;                   //index
            buf_tx[3] = 0xff;
            buf_tx[4] = 0xff;
            buf_tx[5] = 0xff;
            buf_tx[6] = 0xff;
            buf_tx[7] = 0xff;
            buf_tx[8] = 0xff;
            buf_tx[9] = 0xff;
            com1.Write(buf_tx, 0, 10);          //通过com1端口发送buf_tx数组10个字节大小的数据
            // The wait comes before the handler is removed and the window is switched, so the
            // device has time to act on the frame first.
            delay_ms(200);                      //延时等待指令被处理完成
            // After this, incoming bytes are no longer handled by this window; the port object is
            // handed on to the new ChoiceWindow.
            com1.DataReceived -= new SerialDataReceivedEventHandler(comm_DataReceived);     //取消串口接收中断函数
            ChoiceWindow choiceWindow = new ChoiceWindow(com1, my_version);                 //打开电机选择窗口
            this.Hide();
            choiceWindow.Show();
        }

        private void FeedBackWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            /* 当关闭主界面时，发送控制指令结束控制 */
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x55;             //帧头
            buf_tx[2] = 0xff;                   //index
            buf_tx[3] = 0xff;
            buf_tx[4] = 0xff;
            buf_tx[5] = 0xff;
            buf_tx[6] = 0xff;
            buf_tx[7] = 0xff;
            buf_tx[8] = 0xff;
            buf_tx[9] = 0xff;
            com1.Write(buf_tx, 0, 10);          //通过com1端口发送buf_tx数组10个字节大小的数据
            // Environment.Exit ends the whole process, including any other open windows.
            Environment.Exit(Environment.ExitCode);     //退出应用程序
        }

        /// <summary>
        /// Runs on every user edit and also whenever code assigns Text, as process_comm_receive and
        /// the clamp below do, so those assignments re-enter this handler.
        /// </summary>
        private void TextBox_Encoder_Parameter_TextChanged(object sender, TextChangedEventArgs e)
        {
            //将编码器参数文本框内容改变的时候，自动更新下面两个窗口的值
            //自动更新4xPLL的值
            //自动更新RPM resolution的分辨率
            int temp = 0;
            try
            {
                TextBox_Encoder_Parameter.Foreground = Brushes.Red;
                // int.Parse throws on empty, non-numeric or out-of-int-range text, and all of
                // these go to the catch block.
                temp = int.Parse(TextBox_Encoder_Parameter.Text);      
                // Typing 70000 clamps to 60000 and rewrites the text, which re-enters this handler
                // and then parses cleanly; negative values are not clamped.
                if (temp > 60000)
                {
                    temp = 60000;
                    TextBox_Encoder_Parameter.Text = "60000";
                }
                TextBox_FourPLL_Parameter.Text = (temp * 4).ToString();
                // With 0 the double division gives infinity rather than throwing, and that is what
                // the RPM box shows.
                TextBox_RPM_Resolution.Text = Convert.ToSingle(15000.0 / temp).ToString();
            }
            catch
            {
                // An empty box is left alone so the user can clear it and retype; any other
                // invalid text is replaced with 500 and the caret is moved to the end.
                if (TextBox_Encoder_Parameter.Text != "")
                {
                    TextBox_Encoder_Parameter.Text = "500";
                    TextBox_Encoder_Parameter.Select(TextBox_Encoder_Parameter.Text.Length, 0);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void Button_Read_Parameters_Click(object sender, RoutedEventArgs e)
        {
            // Subscribes the receive handler on the first read only.
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);     //绑定串口接收中断函数            
                first_read_click = 1;
            }
            // Read request 0x55 0x78 plus eight zero bytes; the reply is recognised in
            // process_comm_receive by the same header and zeros in bytes 6 to 9.
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x78;             //帧头
            buf_tx[2] = 0x00;                   //index
            buf_tx[3] = 0x00;
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0x00;
            buf_tx[7] = 0x00;
            buf_tx[8] = 0x00;
            buf_tx[9] = 0x00;
            com1.Write(buf_tx, 0, 10);          //通过com1端口发送buf_tx数组10个字节大小的数据
        }

        private void Button_Write_Parameters_Click(object sender, RoutedEventArgs e)
        {
            int temp_encoder_par = 0;
            int temp_current_par = 0;
            // Uses the same header as the read request; the four 0xFF tail bytes set at the end
            // are what make it a write.
            buf_tx[0] = 0x55;             //帧头
            buf_tx[1] = 0x78;
            try
            {
                temp_encoder_par = int.Parse(TextBox_Encoder_Parameter.Text);
                // Big-endian split of the low 16 bits, for example 60000 = 0xEA60 gives 0xEA,0x60;
                // masking with 0xff keeps Convert.ToByte in range, and any bits above 16 are
                // dropped.
                buf_tx[2] = Convert.ToByte((temp_encoder_par >> 8) & 0xff);
                buf_tx[3] = Convert.ToByte((temp_encoder_par >> 0) & 0xff);
            }
            catch
            {
                // Returning here means nothing is sent, even though the header bytes have already
                // been rewritten.
                MessageBox.Show("编码器参数数值输入不合法！", "警告");
                return;
            }
            try
            {
                temp_current_par = int.Parse(TextBox_Current_Resolution.Text);
                buf_tx[4] = Convert.ToByte((temp_current_par >> 8) & 0xff);
                buf_tx[5] = Convert.ToByte((temp_current_par >> 0) & 0xff);
            }
            catch
            {
                MessageBox.Show("编码器参数数值输入不合法！", "警告");
                return;
            }
            buf_tx[6] = 0xff;
            buf_tx[7] = 0xff;
            buf_tx[8] = 0xff;
            buf_tx[9] = 0xff;
            com1.Write(buf_tx, 0, 10);          //通过com1端口发送buf_tx数组10个字节大小的数据
        }

        /// <summary>
        /// Same pattern as the encoder box: clamp to 60000, ignore empty text, and fall back to
        /// 13434 on other invalid input; it does not update any dependent box.
        /// </summary>
        private void TextBox_Current_Resolution_TextChanged(object sender, TextChangedEventArgs e)
        {
            int temp = 0;
            try
            {
                TextBox_Current_Resolution.Foreground = Brushes.Red;
                temp = int.Parse(TextBox_Current_Resolution.Text);
                if (temp > 60000)
                {
                    temp = 60000;
                    TextBox_Current_Resolution.Text = "60000";
                }
            }
            catch
            {
                if (TextBox_Current_Resolution.Text != "")
                {
                    TextBox_Current_Resolution.Text = "13434";
                    TextBox_Current_Resolution.Select(TextBox_Current_Resolution.Text.Length, 0);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void Button_Read_Max_Following_Error_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);     //绑定串口接收中断函数            
                first_read_click = 1;
            }
            // Request 0x55 0x7a with zero payload; the reply is recognised by 0x55 in bytes 6 to
            // 9.
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x7a;             //帧头
            buf_tx[2] = 0x00;                   //index
            buf_tx[3] = 0x00;
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0x00;
            buf_tx[7] = 0x00;
            buf_tx[8] = 0x00;
            buf_tx[9] = 0x00;
            com1.Write(buf_tx, 0, 10);          //通过com1端口发送buf_tx数组10个字节大小的数据
        }

        private void Button_Write_Max_Following_Error_Click(object sender, RoutedEventArgs e)
        {
            int temp_max_following_error = 0;
            // The write frame ends in four 0x55 bytes, the same tail that the device's reply to
            // 0x7a carries.
            buf_tx[0] = 0x55;             //帧头
            buf_tx[1] = 0x7a;
            try
            {
                temp_max_following_error = int.Parse(TextBox_Max_Following_Error.Text);
                // Big-endian split of all 32 bits, for example 100000 = 0x000186A0 gives 00 01 86
                // A0.
                buf_tx[2] = Convert.ToByte((temp_max_following_error >> 24) & 0xff);
                buf_tx[3] = Convert.ToByte((temp_max_following_error >> 16) & 0xff);
                buf_tx[4] = Convert.ToByte((temp_max_following_error >> 8)  & 0xff);
                buf_tx[5] = Convert.ToByte((temp_max_following_error >> 0)  & 0xff);
            }
            catch
            {
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            buf_tx[6] = 0x55;
            buf_tx[7] = 0x55;
            buf_tx[8] = 0x55;
            buf_tx[9] = 0x55;
            com1.Write(buf_tx, 0, 10);          //通过com1端口发送buf_tx数组10个字节大小的数据
        }

        /// <summary>
        /// Only validates; int.Parse already limits input to the int range, so the fallback is
        /// int.MaxValue and there is no clamp.
        /// </summary>
        private void TextBox_Max_Following_Error_TextChanged(object sender, TextChangedEventArgs e)
        {
            int temp = 0;
            try
            {
                TextBox_Max_Following_Error.Foreground = Brushes.Red;
        
                temp = int.Parse(TextBox_Max_Following_Error.Text);
            }
            catch
            {
                if (TextBox_Max_Following_Error.Text != "")
                {
                    TextBox_Max_Following_Error.Text = "2147483647";
                    TextBox_Max_Following_Error.Select(TextBox_Max_Following_Error.Text.Length, 0);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Starts a one-shot timer, then spins the calling thread until the timer's Elapsed handler
        /// clears delay_flag. When called from a click handler this blocks the UI thread for the
        /// whole delay, while Elapsed still runs on a thread-pool thread.
        /// </summary>
        private void delay_ms(int tim)
        {
            //延时函数，tim表示延时的时间
            System.Timers.Timer aTimer = new System.Timers.Timer();

            aTimer.Interval = tim;                                              // 绑定时间等于定时时间
            aTimer.Elapsed += new ElapsedEventHandler(Timer_Tick);              // 绑定计时函数
            aTimer.Start();                                                     // 计时开始

            delay_flag = 1;
            while (delay_flag == 1) ;                                           // 等待定时器到时
        }

        /// <summary>
        /// Stopping the timer here makes it fire only once per delay_ms call.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // 定时器时间到之后的函数
            delay_flag = 0;
            (sender as System.Timers.Timer).Stop();                             // 计时停止
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // F12 enables the write button for max following error.
            if(e.Key == Key.F12)                                       //debug不监控最大允许跟踪误差
            {
                Button_Write_Max_Following_Error.IsEnabled = true;
            }
        }
    }
}
