/*
 * Sends 10-byte frames over a serial port that is handed in already set up, each frame carrying a
 * signed 16-bit value from preset buttons, the text box or the slider, and shows whatever the port
 * returns as ASCII text. SerialPort raises DataReceived off the UI thread, so the handler only
 * queues process_comm_receive on the dispatcher; that method either shows the bytes or drops them
 * while reception is paused. click_send_flag is shared between the send path and the slider
 * handler so a value the send path puts on the slider is not sent again. The received text can be
 * drawn as a line chart or saved to a file, and warning boxes captioned "提示" are closed by a timer
 * after about a second. Leaving through Button_Return_Click or unloading the window sends a
 * closing frame of 0x55, 0x55 and eight 0xff bytes.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Text;
using System.Windows.Input;
using System.Windows.Threading;

using Microsoft.Research.DynamicDataDisplay;//线性图
using Microsoft.Research.DynamicDataDisplay.DataSources;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows.Controls;

namespace SyvoRio
{
    public partial class A0_PWM_Mode_1_Window : Window
    {
        /// <summary>
        /// KillMessageBox uses FindWindow to find a message box by its caption and PostMessage to
        /// ask it to close.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]//窗口关闭代码
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The port comes from the caller and is passed on to ChoiceWindow on return; this class
        /// opens and closes nothing itself.
        /// </summary>
        SerialPort com1;

        /// <summary>
        /// One buffer is shared by every frame; each sender fills all ten bytes in place before
        /// writing, so no byte is left over from the last frame.
        /// </summary>
        byte[] buf_tx = new byte[10];

        string this_driver_version;

        /// <summary>
        /// rx_cnt and tx_cnt are the byte totals shown in the RX/TX boxes; stop_receive_flag 1
        /// means incoming bytes are read and dropped; click_send_flag 1 tells the next slider
        /// change not to transmit.
        /// </summary>
        int rx_cnt = 0, tx_cnt = 0, stop_receive_flag = 0, click_send_flag = 0;
        public const int WM_CLOSE = 0x0010;

        StringBuilder builder = new StringBuilder();

        LineGraph datax = new LineGraph();//线性图

        /// <summary>
        /// The timer thread clears this while delay_ms spins on it; volatile makes the loop read it
        /// again on each pass.
        /// </summary>
        volatile int delay_flag = 0;

        public A0_PWM_Mode_1_Window(SerialPort comx, string driver_version)
        {
            InitializeComponent();
            com1 = comx;
            // DiscardInBuffer throws if the port is not open; the message is shown and
            // construction still goes on.
            try
            {
                com1.DiscardInBuffer();//清除串口收到数据
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            this_driver_version = driver_version;
            TextBox_PWM.Focus();//获取文本输入框焦点
            TextBox_PWM.Select(TextBox_PWM.Text.Length, 0);//将光标置于尾部

            com1.NewLine = "/r/n";
            com1.RtsEnable = true;
            com1.ReadExisting();//清空SerialPort对象缓冲区

            // The handler is attached after both buffers are cleared, so only bytes that arrive
            // later are shown; Button_Return_Click detaches it before the port is handed on.
            com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
        }

        /// <summary>
        /// Sends the same closing frame as Button_Return_Click, then ends the whole process rather
        /// than only this window.
        /// </summary>
        private void A0_PWM_Mode_1_Window_Unloaded(object sender, RoutedEventArgs e)
        {
            //驱动器设置为速度模式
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
            System.Environment.Exit(System.Environment.ExitCode);
        }

        public void comm_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Text boxes may only be touched on the UI thread, so the read and display are
                // queued there; several events can queue several calls, and a later one may find
                // nothing left to read.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new delegate1(process_comm_receive));//通过UI线程异步执行process_comm_receive
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public delegate void delegate1();
        public void process_comm_receive()
        {
            // BytesToRead is read once; bytes that arrive afterwards wait for the next queued
            // call.
            int n = com1.BytesToRead;
            byte[] buf = new byte[n];
            if (stop_receive_flag == 0)
            {
                try
                {
                    com1.Read(buf, 0, n);
                    builder.Clear();//清除字符串构造器的内容  
                    // Encoding.ASCII turns every byte above 0x7F into '?', so only plain ASCII
                    // output reads correctly here.
                    builder.Append(Encoding.ASCII.GetString(buf));
                    TextBox_RxWindow.AppendText(builder.ToString());
                    TextBox_RxWindow.ScrollToEnd();//滚动到当前行
                    // Only bytes that are displayed are counted; bytes dropped while paused leave
                    // rx_cnt unchanged.
                    rx_cnt += n;
                    TextBox_Receive_Cnt.Text = "RX:" + rx_cnt.ToString();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else if (stop_receive_flag == 1)
            {
                // Bytes are still read while paused so they do not pile up in the port buffer and
                // all appear at once on resume.
                com1.Read(buf, 0, n);//丢弃发送过来的数据
            }
        }

        /// <summary>
        /// Splits the received text on whitespace and plots each integer token against its
        /// position. Token i, counting from zero, lands at x = i - 1 because the first token is
        /// skipped. Tokens that do not parse are dropped but still advance x, leaving a gap.
        /// Example: the tokens "T:", "10", "abc", "30" plot 10 at x=0 and 30 at x=2.
        /// </summary>
        private void Plot_All_Point()//从文本窗口画出数据曲线
        {
            //画图
            ObservableDataSource<Point> source = new ObservableDataSource<Point>();//创建动态数据源对象  

            // Each call adds a new graph and keeps only the newest one in datax, which is the one
            // Button_Display_Click removes.
            datax = ChartPlotter_Data.AddLineGraph(source, Colors.Blue, 2, "电流 ");//添加数据源到线性图上  
            //绘图区自动缩放比例  
            ChartPlotter_Data.Viewport.FitToView();

            // For a WPF TextBox, ToString gives the type name, a colon and then the text, so the
            // first token is that type name; the flag below skips it.
            string string_InputData = TextBox_RxWindow.ToString();//获取文本框字符串
            // An empty separator array makes Split break on whitespace; runs of whitespace give
            // empty tokens, which the check below skips while x still moves on.
            string[] arr_Str = string_InputData.Split(new Char[] { });//创建数组，转换为字符串数组

            //添加数据点  
            int x = -1, data = 0;
            Point p1;
            int flag = 0;//第一个进行遍历的元素不能被绘制

            foreach (var item in arr_Str)
            {
                if (flag == 0)
                {
                    flag = 1;
                }
                else if (item != "" && item != "-")//点击开始记录时有一个无效的""字符
                {
                    try
                    {
                        data = Convert.ToInt32(item);
                        p1 = new Point(x, data);
                        // AppendAsync adds each point through the dispatcher instead of straight
                        // into the source.
                        source.AppendAsync(Dispatcher, p1);
                    }
                    catch { }
                }
                x += 1;
            }
        }

        /// <summary>
        /// Builds a frame of two fixed header bytes, then the high and low byte of the value's
        /// lowest 16 bits in two's complement, then six zero bytes. Example: -500 is 0xFFFFFE0C, so
        /// bytes 2 and 3 are 0xFE and 0x0C; 5000 gives 0x13 and 0x88. Values outside -32768..32767
        /// keep only their low 16 bits.
        /// </summary>
        private void Serial_Port_Send_PWM_Value(int pwm_value)
        {
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x57;
            buf_tx[2] = Convert.ToByte((pwm_value >> 8) & 0xff);
            buf_tx[3] = Convert.ToByte(pwm_value & 0xff);
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0x00;
            buf_tx[7] = 0x00;
            buf_tx[8] = 0x00;
            buf_tx[9] = 0x00;

            com1.Write(buf_tx, 0, 10);
            // Each frame adds exactly 10 bytes to the TX count.
            tx_cnt += 10;
            TextBox_Send_Cnt.Text = "TX:" + tx_cnt.ToString();
            // Setting the text runs TextBox_PWM_TextChanged, which rewrites values of 5000 or more
            // as 5000 and values below -5000 as -5000 in the box.
            TextBox_PWM.Text = pwm_value.ToString();
            // Moving the slider here fires Slider_PWM_ValueChanged; callers set click_send_flag
            // first so that handler does not send the same value a second time. The slider may
            // not move, so the flag is cleared here too.
            Slider_PWM.Value = pwm_value;
            click_send_flag = 0;
        }

        /// <summary>
        /// Each preset button sets click_send_flag before sending its fixed value, for the reason
        /// given in Serial_Port_Send_PWM_Value.
        /// </summary>
        private void Button_Zero_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(0);
        }
        /// <summary>
        /// The T buttons send the negated presets, from -500 down to -5000.
        /// </summary>
        private void Button_Send_T500_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(-500);
        }
        private void Button_Send_T1000_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(-1000);
        }
        private void Button_Send_T1500_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(-1500);
        }
        private void Button_Send_T2000_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(-2000);
        }
        private void Button_Send_T2500_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(-2500);
        }
        private void Button_Send_T3000_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(-3000);
        }
        private void Button_Send_T3500_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(-3500);
        }
        private void Button_Send_T4000_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(-4000);
        }
        private void Button_Send_T4500_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(-4500);
        }
        private void Button_Send_T5000_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(-5000);
        }

        private void Button_Send_500_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(500);
        }
        private void Button_Send_1000_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(1000);
        }
        private void Button_Send_1500_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(1500);
        }
        private void Button_Send_2000_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(2000);
        }
        private void Button_Send_2500_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(2500);
        }
        private void Button_Send_3000_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(3000);
        }
        private void Button_Send_3500_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(3500);
        }
        private void Button_Send_4000_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(4000);
        }
        private void Button_Send_4500_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(4500);
        }
        private void Button_Send_5000_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(5000);
        }

        /// <summary>
        /// The flag is set only after the parse succeeds, so bad input leaves it as it was.
        /// StartKiller runs before MessageBox.Show because Show blocks until the box closes.
        /// </summary>
        private void Button_Send_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int pwm_value = int.Parse(TextBox_PWM.Text);
                click_send_flag = 1;
                Serial_Port_Send_PWM_Value(pwm_value);
            }
            catch
            {
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Sends the negated typed value, so typing 300 sends -300 and typing -300 sends 300.
        /// </summary>
        private void Button_TSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int pwm_value = int.Parse(TextBox_PWM.Text);
                pwm_value = -pwm_value;
                click_send_flag = 1;
                Serial_Port_Send_PWM_Value(pwm_value);
            }
            catch
            {
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Convert.ToInt32 rounds to the nearest whole number and takes the even one on a tie, so
        /// 2.5 becomes 2 and 3.5 becomes 4. A set flag means the change came from
        /// Serial_Port_Send_PWM_Value, which has already sent the frame, so the flag is only
        /// cleared; otherwise the user moved the slider and the value is sent.
        /// </summary>
        private void Slider_PWM_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int pwm_value = Convert.ToInt32(Slider_PWM.Value);
            TextBox_PWM.Text = pwm_value.ToString();
            if (click_send_flag == 1)
            {
                click_send_flag = 0;
            }
            else
                Serial_Port_Send_PWM_Value(pwm_value);
        }

        /// <summary>
        /// The limits hold the box to -5000..5000. Setting Text inside this handler runs it once
        /// more with the new value, which then parses cleanly. Example: typing 60000 becomes 5000.
        /// </summary>
        private void TextBox_PWM_TextChanged(object sender, TextChangedEventArgs e)
        {
            int pwm_value = 0;
            try
            {
                pwm_value = int.Parse(TextBox_PWM.Text);
                if (pwm_value >= 5000)
                {
                    pwm_value = 5000;
                    TextBox_PWM.Text = 5000.ToString();
                    TextBox_PWM.Select(TextBox_PWM.Text.Length, 0);
                }
                else if (pwm_value < -5000)
                {
                    pwm_value = -5000;
                    TextBox_PWM.Text = (-5000).ToString();
                    TextBox_PWM.Select(TextBox_PWM.Text.Length, 0);
                }
            }
            catch
            {
                // A lone sign or an empty box is left alone so the user can keep typing; any other
                // text that is not a number is reset to 0 and a warning is shown.
                if (TextBox_PWM.Text != "-" && TextBox_PWM.Text != "" && TextBox_PWM.Text != "+")
                {
                    TextBox_PWM.Text = "0";
                    TextBox_PWM.Select(TextBox_PWM.Text.Length, 0);

                    StartKiller(1000);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
        }

        private void Button_Display_Click(object sender, RoutedEventArgs e)
        {
            // The mode is read back from the button caption, so these literals must match the
            // captions this method assigns.
            if (Button_Display.Content.ToString() == "绘制曲线")
            {
                // Reception is paused before the empty check, so with an empty box it stays paused
                // and the button reads "继续接收".
                stop_receive_flag = 1;
                Button_Receive_Stop_Start.Content = "继续接收";
                if (TextBox_RxWindow.Text == string.Empty)
                {
                    StartKiller(1000);
                    MessageBox.Show("文本内容为空!", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else
                {
                    Button_Display.Content = "返回文本";
                    Button_Receive_Stop_Start.IsEnabled = false;
                    Button_Receive_Clear.IsEnabled = false;
                    Button_SaveFile.IsEnabled = false;
                    TextBox_RxWindow.Visibility = Visibility.Hidden;
                    ChartPlotter_Data.Visibility = Visibility.Visible;
                    try
                    {
                        Plot_All_Point();

                    }
                    catch
                    {
                        // Any exception from Plot_All_Point ends up here and shows this one
                        // message, whatever caused it.
                        MessageBox.Show("请先安装最新的.NET框架，再使用本功能", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            else if (Button_Display.Content.ToString() == "返回文本")
            {
                stop_receive_flag = 0;
                Button_Receive_Stop_Start.Content = "暂停接收";
                Button_Display.Content = "绘制曲线";
                Button_Receive_Stop_Start.IsEnabled = true;
                Button_Receive_Clear.IsEnabled = true;
                Button_SaveFile.IsEnabled = true;
                TextBox_RxWindow.Visibility = Visibility.Visible;
                ChartPlotter_Data.Visibility = Visibility.Hidden;
                // Only the graph held in datax is removed.
                ChartPlotter_Data.Children.Remove(datax);
            }
        }
        private void Button_Send_Clear_Click(object sender, RoutedEventArgs e)
        {
            tx_cnt = 0;
            TextBox_Send_Cnt.Text = "TX:" + tx_cnt.ToString();
        }
        /// <summary>
        /// Resets the counter and the display; bytes still waiting in the port are not touched.
        /// </summary>
        private void Button_Receive_Clear_Click(object sender, RoutedEventArgs e)
        {
            rx_cnt = 0;
            TextBox_Receive_Cnt.Text = "RX:" + rx_cnt.ToString();
            TextBox_RxWindow.Text = "";
        }
        private void Button_Receive_Stop_Start_Click(object sender, RoutedEventArgs e)
        {
            if (stop_receive_flag == 0)
            {
                stop_receive_flag = 1;
                Button_Receive_Stop_Start.Content = "继续接收";
            }
            else if (stop_receive_flag == 1)
            {
                stop_receive_flag = 0;
                Button_Receive_Stop_Start.Content = "暂停接收";
            }
        }

        private void Button_SaveFile_Click(object sender, RoutedEventArgs e)
        {
            // Saving is refused until reception is paused.
            if (stop_receive_flag == 0)
            {
                StartKiller(1000);
                MessageBox.Show("请先点击暂停接收，再执行保存文本操作!", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();

            saveFileDialog.Filter = "文本文档(.txt)|*.txt";

            if (TextBox_RxWindow.Text == string.Empty)
            {
                StartKiller(1000);
                MessageBox.Show("要写入的文件内容不能为空！", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                if (saveFileDialog.ShowDialog() == true)
                {
                    // The second argument false replaces an existing file, as the save dialog has asked
                    // the user to confirm.
                    try
                    {
                        // Passing false replaces the file instead of appending to it.
                        using (System.IO.StreamWriter sw = new System.IO.StreamWriter(saveFileDialog.FileName, false))
                        {
                            // WriteLine adds a line ending after the whole text.
                            sw.WriteLine(TextBox_RxWindow.Text);
                        }
                        StartKiller(1000);
                        MessageBox.Show("写入成功,请打开文件查看！", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }

        }

        /// <summary>
        /// Each call makes a new timer. Its first tick closes a window captioned "提示", if one
        /// exists, and stops the timer; System.Timers raises that tick on a thread-pool thread.
        /// </summary>
        private void StartKiller(int tim)//自定义关闭提示框
        {
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.Interval = tim;
            timer.Elapsed += Timer_Tick;
            timer.Start();
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            KillMessageBox();
            ((System.Timers.Timer)sender).Stop();
        }
        private void KillMessageBox()
        {
            // With a null class name FindWindow matches on the caption alone and returns the first
            // window it finds with that caption.
            IntPtr ptr = FindWindow(null, "提示");//消息框标题名称
            if (ptr != IntPtr.Zero)
            {
                PostMessage(ptr, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }

        private void TextBox_PWM_KeyDown(object sender, KeyEventArgs e)//指定输入框回车响应函数
        {
            // Enter sends the typed value in the same way as Button_Send_Click.
            if (e.Key == Key.Return)
            {
                try
                {
                    int value = int.Parse(TextBox_PWM.Text);
                    click_send_flag = 1;
                    Serial_Port_Send_PWM_Value(value);
                }
                catch
                {
                    StartKiller(1000);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Keeps the calling thread in this loop until the timer thread clears delay_flag after
        /// about tim milliseconds; nothing queued on that thread runs in the meantime.
        /// </summary>
        private void delay_ms(int tim)
        {
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.Interval = tim;
            timer.Elapsed += Timer_Tick_For_delay_ms;
            timer.Start();
            delay_flag = 1;
            while (delay_flag == 1) ;
        }
        private void Timer_Tick_For_delay_ms(object sender, EventArgs e)
        {
            delay_flag = 0; //进入定时器函数说明延时时间到
            ((System.Timers.Timer)sender).Stop();
        }

        /// <summary>
        /// The order matters. The handler is detached so replies are no longer shown here. A zero
        /// value goes out first, then the closing frame 100 ms later, and after 200 ms more the
        /// next window, which shares com1, is shown.
        /// </summary>
        private void Button_Return_Click(object sender, RoutedEventArgs e)
        {
            ChoiceWindow choiceWindow = new ChoiceWindow(com1, this_driver_version);
            Hide();
            com1.DataReceived -= new SerialDataReceivedEventHandler(comm_DataReceived);

            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(0);
            delay_ms(100);
            //驱动器设置为速度模式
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

            delay_ms(200);
            choiceWindow.Show();
        }
    }
}
