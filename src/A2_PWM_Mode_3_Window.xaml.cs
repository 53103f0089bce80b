/*
 * Sends signed PWM values over a serial port shared with the rest of the program and shows what
 * the device sends back. Buttons, the Enter key and the slider all funnel into
 * Serial_Port_Send_PWM_Value. It builds a 10-byte frame in buf_tx, writes it, and syncs the text
 * box and slider, while click_send_flag stops the slider's change event from sending the same
 * value twice. Incoming bytes are marshalled from the port's event thread to the UI thread, where
 * they are appended as ASCII text unless stop_receive_flag pauses display. The received text can
 * be saved, or parsed as whitespace-separated integers and plotted. Leaving the window writes a
 * frame of 0x55 0x55 and eight 0xFF bytes, either before the process exits or before the port is
 * handed to ChoiceWindow.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Win32;

namespace SyvoRio
{
    /// <summary>
    /// A2_PWM_Mode_3_Window.xaml 的交互逻辑
    /// </summary>
    public partial class A2_PWM_Mode_3_Window : Window
    {
        /// <summary>
        /// Port passed in by the caller and handed unchanged to ChoiceWindow on return; this window
        /// reads from it only while comm_DataReceived is subscribed.
        /// </summary>
        private SerialPort com1;
        /// <summary>
        /// Kept only so the same value can be passed back to ChoiceWindow.
        /// </summary>
        private string this_driver_version;

        //关闭弹窗使用的内容
        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        // 与关闭弹窗相关的“参数”
        public const int WM_CLOSE = 0x0010;
        /// <summary>
        /// PostMessage queues WM_CLOSE for the found window and returns at once, so the timer
        /// thread does not wait on the message box.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Running byte counts shown as RX:/TX:; rx_cnt grows only by bytes that were displayed,
        /// and tx_cnt grows by 10 per frame.
        /// </summary>
        int rx_cnt = 0;
        int tx_cnt = 0;

        /// <summary>
        /// Only 0 and 1 are used: at 0 received bytes are appended, at 1 they are read and
        /// discarded; drawing the chart sets 1 and returning to text sets 0.
        /// </summary>
        int stop_receive_flag = 0;  //  0：表示开始接收，1：表示暂停接收
        /// <summary>
        /// Stays 1 only from a send request until the send routine or the slider handler clears it.
        /// </summary>
        int click_send_flag = 0;  //0：表示通过滑块设置参数，1：表示通过按钮设置参数

        /// <summary>
        /// Shared transmit frame, overwritten in full before each write, so every frame sent is
        /// exactly 10 bytes.
        /// </summary>
        byte[] buf_tx = new byte[10];
        StringBuilder builder = new StringBuilder();  //　避免在事件处理方法中反复的创建，定义到外面。  
        /// <summary>
        /// Placeholder until Plot_All_Point stores the graph it adds; returning to text removes
        /// whichever graph is held here.
        /// </summary>
        LineGraph datax = new LineGraph();

        /// <summary>
        /// volatile so the spin loop in delay_ms rereads the value cleared on the timer thread
        /// instead of reusing a cached copy.
        /// </summary>
        volatile int delay_flag = 0;

        public A2_PWM_Mode_3_Window(SerialPort comx,string driver_version)
        {
            InitializeComponent();

            com1 = comx;

            try
            {
                // Drops stale bytes left from earlier use of the port; a failure is shown but
                // construction goes on.
                com1.DiscardInBuffer();
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            this_driver_version = driver_version;

            TextBox_PWM.Focus();    //获取焦点
            TextBox_PWM.Select(TextBox_PWM.Text.Length, 0);    //将光标移动到文本后面

            com1.NewLine = "/r/n";  //设置结束符
            com1.RtsEnable = true;   //设置Rts值
            com1.ReadExisting();    //丢弃来自串口驱动程序的接收缓冲区的数据
            // Subscribed after the buffer has been emptied; Button_Return_Click unsubscribes it
            // again before leaving.
            com1.DataReceived += comm_DataReceived;     //订阅接收数据事件
        }

        //驱动程序的窗口关闭时
        private void A2_PWM_Mode_3_Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // The 0x55 0x55 and eight 0xFF bytes are the same frame Button_Return_Click sends; it
            // is written before Environment.Exit ends the whole process.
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
            com1.Write(buf_tx, 0, buf_tx.Length);

            Environment.Exit(Environment.ExitCode);
        }

        /// <summary>
        /// 接收串口数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void comm_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {

            try
            {
                // DataReceived is raised on a secondary thread, so reading and display are queued
                // to the UI thread; BeginInvoke returns without waiting.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new delegate1(process_comm_receive)); //异步刷新接收区的数据
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //用于接收串口数据的方法
        public void process_comm_receive()
        {
            // The count is taken when the queued call runs, so one call may take bytes that
            // several events announced, and later calls then read zero bytes and append an empty
            // string.
            int bytes_to_read = com1.BytesToRead;  //获取接收缓冲区中的字节数
            byte[] buf_rx = new byte[bytes_to_read];  //声明数组，数组中的元素个数为接受缓冲区中的元素个数

            if (stop_receive_flag == 0)
            {
                try
                {
                    com1.Read(buf_rx, 0, bytes_to_read); //读取接收缓冲区中的所有字符

                    builder.Clear();//　Clear也不会释放容量  
                    builder.Append(Encoding.ASCII.GetString(buf_rx));
                    TextBox_RxWindow.AppendText(builder.ToString()); //将获得的数据显示到接受区内
                    TextBox_RxWindow.ScrollToEnd();

                    rx_cnt += bytes_to_read;
                    TextBox_Receive_Cnt.Text = "RX:" + rx_cnt.ToString();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else if (stop_receive_flag == 1)
            {
                // While paused, bytes are still read and dropped so the buffer keeps draining and
                // old data does not appear once receiving resumes.
                com1.Read(buf_rx, 0, bytes_to_read); //读取接收缓冲区中的所有字符
            }
        }

        //绘制所有的点
        private void Plot_All_Point()
        {
            // Each call makes a new source and graph; datax keeps only the latest so
            // Button_Display_Click can remove it.
            ObservableDataSource<Point> xDataSource = new ObservableDataSource<Point>();

            datax = ChartPlotter_Data.AddLineGraph(xDataSource, Colors.Blue, 2, "速度 ");
            ChartPlotter_Data.Viewport.FitToView();

            // TextBox.ToString returns the type name, a colon and then the text; Split() with no
            // arguments breaks on each whitespace character, so consecutive separators such as a
            // line ending leave empty strings.
            string[] x_data_total = TextBox_RxWindow.ToString().Split();
            int plot_i = -1;
            int plot_j = 0;

            Point p;

            // The first token is the type-name prefix and is skipped; plot_i starts at -1 and is
            // incremented for it. Example: text "12 -7" gives the prefix, "12" and "-7", plotted
            // as (0,12) and (1,-7).
            int first_data_flag = 0;

            //绘图
            foreach (string mydata in x_data_total)
            {
                if(first_data_flag == 0)
                {
                    first_data_flag = 1;
                }
                else if (mydata != "" && mydata != "-")
                {
                    try
                    {
                        // A token that cannot be parsed is dropped, but still moves x forward.
                        plot_j = Convert.ToInt32(mydata);

                        p = new Point(plot_i, plot_j);
                        // AppendAsync adds the point through the dispatcher, so the plotter is
                        // updated on the UI thread.
                        xDataSource.AppendAsync(Dispatcher, p);
                    }
                    catch
                    {
                    }
                }

                // x advances for every token, including empty strings and "-", so repeated
                // whitespace leaves gaps in x.
                plot_i++;
            }
        }

        void Serial_Port_Send_PWM_Value(int pwm_value)
        {
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x4F;
            // The value is sent high byte first, and masking keeps each byte within 0 to 255 so
            // Convert.ToByte cannot overflow. Example: -500 is 0xFFFFFE0C and goes out as 0xFE
            // 0x0C; 1000 goes out as 0x03 0xE8. Only the low 16 bits are sent.
            buf_tx[2] = Convert.ToByte((pwm_value >> 8) & 0xFF);
            buf_tx[3] = Convert.ToByte(pwm_value & 0xFF);
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0x00;
            buf_tx[7] = 0x00;
            buf_tx[8] = 0x00;
            buf_tx[9] = 0x00;
            com1.Write(buf_tx, 0, buf_tx.Length);

            // Counts the whole frame, not only the two value bytes.
            tx_cnt += 10;
            TextBox_Send_Cnt.Text = "TX:" + tx_cnt.ToString();

            // Setting the slider raises Slider_PWM_ValueChanged. Callers set click_send_flag to 1
            // first so that handler does not send the same value a second time. The slider may
            // not move, so the flag is cleared here too.
            TextBox_PWM.Text = pwm_value.ToString();
            Slider_PWM.Value = pwm_value;
            click_send_flag = 0;
        }

        //设置PWM值为0
        private void Button_Zero_Click(object sender, RoutedEventArgs e)
        {
            // Every fixed-value button follows this pattern: raise the flag, then send; only the
            // argument differs.
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(0);
        }

        //设置PWM值为-500
        private void Button_Send_T500_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(-500);
        }

        //设置PWM值为-1000
        private void Button_Send_T1000_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(-1000);
        }

        //设置PWM值为-1500
        private void Button_Send_T1500_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(-1500);
        }

        //设置PWM值为-2000
        private void Button_Send_T2000_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(-2000);
        }

        //设置PWM值为-2500
        private void Button_Send_T2500_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(-2500);
        }

        //设置PWM值为-3000
        private void Button_Send_T3000_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(-3000);
        }

        //设置PWM值为-3500
        private void Button_Send_T3500_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(-3500);
        }

        //设置PWM值为-4000
        private void Button_Send_T4000_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(-4000);
        }

        //设置PWM值为-4500
        private void Button_Send_T4500_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(-4500);
        }

        //设置PWM值为-5000
        private void Button_Send_T5000_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(-5000);
        }

        //设置PWM值为500
        private void Button_Send_500_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(500);
        }

        //设置PWM值为1000
        private void Button_Send_1000_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(1000);
        }

        //设置PWM值为1500
        private void Button_Send_1500_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(1500);
        }

        //设置PWM值为2000
        private void Button_Send_2000_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(2000);
        }

        //设置PWM值为2500
        private void Button_Send_2500_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(2500);
        }

        //设置PWM值为3000
        private void Button_Send_3000_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(3000);
        }

        //设置PWM值为3500
        private void Button_Send_3500_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(3500);
        }

        //设置PWM值为4000
        private void Button_Send_4000_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(4000);
        }

        //设置PWM值为4500
        private void Button_Send_4500_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(4500);
        }

        //设置PWM值为5000
        private void Button_Send_5000_Click(object sender, RoutedEventArgs e)
        {
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(5000);
        }

        private void Button_Send_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A value that does not parse, such as an empty box or a lone "-", goes to the
                // catch and nothing is sent.
                int pwm_value = int.Parse(TextBox_PWM.Text);

                click_send_flag = 1;
                Serial_Port_Send_PWM_Value(pwm_value);
            }
            catch
            {
                // StartKiller must run before Show, because Show blocks until the box closes;
                // about one second later the timer closes the box titled 提示.
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void Button_TSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int pwm_value = int.Parse(TextBox_PWM.Text);
                // Negation happens after parsing, so 1500 in the box sends -1500 and -5000 in the
                // box sends 5000.
                pwm_value = -pwm_value;

                click_send_flag = 1;
                Serial_Port_Send_PWM_Value(pwm_value);
            }
            catch
            {
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void Slider_PWM_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Convert.ToInt32 rounds the double to the nearest integer, with halves going to the
            // even one; writing the text below also runs TextBox_PWM_TextChanged.
            int pwm_value = Convert.ToInt32(Slider_PWM.Value);

            TextBox_PWM.Text = pwm_value.ToString();

            // A set flag means a button or Enter already sent this value; it is cleared here so
            // the next real slider move sends again.
            if(click_send_flag == 1)
            {
                click_send_flag = 0;
                
                return;
            }

            // A user drag sends the value; the send then sets Slider_PWM.Value to the same value,
            // which does not change the property and so raises no further event.
            Serial_Port_Send_PWM_Value(pwm_value);
        }

        private void TextBox_PWM_TextChanged(object sender, TextChangedEventArgs e)
        {
            int pwm_value = 0;

            try
            {
                pwm_value = int.Parse(TextBox_PWM.Text);

                // Keeps the box within -5000 to 5000; writing the clamped text raises this handler
                // again, which then parses the in-range value. Example: typing 60000 leaves 5000
                // in the box.
                if (pwm_value >= 5000)
                {
                    pwm_value = 5000;
                    TextBox_PWM.Text = 5000.ToString();
                    TextBox_PWM.Select(TextBox_PWM.Text.Length, 0); //将光标移动到文本后面
                }
                else if (pwm_value < -5000)
                {
                    pwm_value = -5000;
                    TextBox_PWM.Text = (-5000).ToString();
                    TextBox_PWM.Select(TextBox_PWM.Text.Length, 0); //将光标移动到文本后面
                }
            }
            catch
            {
                // An empty box or a lone sign counts as unfinished input and is left as typed, so
                // the user can go on to enter a number.
                if (TextBox_PWM.Text == "-" || TextBox_PWM.Text == "" || TextBox_PWM.Text == "+")
                {

                }
                else
                {
                    // Any other text that does not parse, e.g. 12a, is reset to 0 before the
                    // warning appears.
                    TextBox_PWM.Text = "0";
                    TextBox_PWM.Select(TextBox_PWM.Text.Length, 0); //将光标移动到文本后面

                    StartKiller(1000);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                    return;
                }
            }
        }

        private void Button_Display_Click(object sender, RoutedEventArgs e)
        {
            // The button caption doubles as its state: 绘制曲线 switches to the chart, 返回文本 switches
            // back.
            string show_str = Button_Display.Content.ToString();

            if (show_str == "绘制曲线")
            {
                // Receiving is paused before the emptiness check, so it stays paused even when no
                // chart is drawn.
                stop_receive_flag = 1;
                Button_Receive_Stop_Start.Content = "继续接收";

                if (TextBox_RxWindow.Text == string.Empty)
                {
                    StartKiller(1000);
                    MessageBox.Show("文本内容为空!", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    //控件状态调整
                    Button_Display.Content = "返回文本";

                    // While the chart is shown, receiving cannot be resumed and the hidden text
                    // cannot be cleared or saved.
                    Button_Receive_Stop_Start.IsEnabled = false;
                    Button_Receive_Clear.IsEnabled = false;
                    Button_SaveFile.IsEnabled = false;

                    //幕前后转换
                    TextBox_RxWindow.Visibility = Visibility.Hidden;
                    ChartPlotter_Data.Visibility = Visibility.Visible;

                    try
                    {
                        // Any exception from plotting is reported with this framework message,
                        // whatever its cause.
                        Plot_All_Point();
                    }
                    catch
                    {
                        MessageBox.Show("请先安装最新的.NET框架，再使用本功能", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }

                }
            }
            else if(show_str == "返回文本")
            {
                // Returning always resumes receiving, even if it had been paused before the chart
                // was drawn.
                stop_receive_flag = 0;
                Button_Receive_Stop_Start.Content = "暂停接收";

                Button_Display.Content = "绘制曲线";

                //控件状态调整
                Button_Receive_Stop_Start.IsEnabled = true;
                Button_Receive_Clear.IsEnabled = true;
                Button_SaveFile.IsEnabled = true;

                //幕前后转换
                TextBox_RxWindow.Visibility = Visibility.Visible;
                ChartPlotter_Data.Visibility = Visibility.Hidden;

                // Removes the graph added by the last plot, so the next plot does not draw on top
                // of it.
                ChartPlotter_Data.Children.Remove(datax);
            }
        }

        private void Button_Send_Clear_Click(object sender, RoutedEventArgs e)
        {
            // Resets only the TX counter; received text and RX count are kept.
            tx_cnt = 0;
            TextBox_Send_Cnt.Text = "TX:" + tx_cnt.ToString();
        }

        private void Button_Receive_Clear_Click(object sender, RoutedEventArgs e)
        {
            rx_cnt = 0;
            TextBox_Receive_Cnt.Text = "RX:" + rx_cnt.ToString();
            TextBox_RxWindow.Text = "";
        }

        /// <summary>
        /// Flips between the two flag values and sets the caption to the action the next click will
        /// take.
        /// </summary>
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
            // Saving needs receiving to be paused, so the displayed text does not grow while it is
            // written.
            if(stop_receive_flag == 0)
            {
                StartKiller(1000);
                MessageBox.Show("请先点击暂停接收，再执行保存文本操作!", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
                sfd.Filter = "文本文档(.txt)|*.txt";

                if (TextBox_RxWindow.Text == string.Empty)
                {
                    StartKiller(1000);
                    MessageBox.Show("要写入的文件内容不能为空！", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else if(sfd.ShowDialog() == true)
                {
                    // The second argument false replaces an existing file, as the save dialog has asked
                    // the user to confirm.
                    try
                    {
                        using (System.IO.StreamWriter write = new System.IO.StreamWriter(sfd.FileName, false))
                        {
                            // WriteLine adds one line ending after the text.
                            write.WriteLine(TextBox_RxWindow.Text);
                        }

                        StartKiller(1000);
                        MessageBox.Show("写入成功,请打开文件查看！", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
        }

        private void StartKiller(int tim)
        {
            // A new timer per call; its Elapsed handler runs on a thread-pool thread and stops the
            // timer, so it fires once.
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.Interval = tim; //创建一个 tim 毫秒后执行的定时
            timer.Elapsed += Timer_Tick;   // 时间到后触发这个函数，关闭提示框
            timer.Start();
        }

        //定时函数，当定时时间到时，会自动执行本函数
        void Timer_Tick(object sender, EventArgs e)
        {
            this.KillMessageBox(); //关闭提示框
            ((System.Timers.Timer)sender).Stop();
        }

        //关闭提示框
        void KillMessageBox()
        {
            //查找本程序生成的提示弹窗
            IntPtr ptr = FindWindow(null, "提示");

            // FindWindow returns zero when no top-level window has that title, e.g. if the user
            // already closed the box, and then nothing is posted; otherwise the first match is
            // closed, whichever box that is.
            if (ptr != IntPtr.Zero)
            {
                //关闭该弹窗
                PostMessage(ptr, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }

        //在【TextBox_PWM】中输入数值时，回车键可以执行发送
        private void TextBox_PWM_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                //此处为对回车键进行检测是否被按下的部分
                try
                {
                    int pwm_value = int.Parse(TextBox_PWM.Text);

                    click_send_flag = 1;
                    Serial_Port_Send_PWM_Value(pwm_value);
                }
                catch
                {
                    StartKiller(1000);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        //延时tim毫秒
        private void delay_ms(int tim)
        {
            // Blocks the calling thread by spinning until the timer's Elapsed handler, on another
            // thread, clears delay_flag; on the UI thread nothing else is processed during the
            // wait.
            System.Timers.Timer delaytimer = new System.Timers.Timer();

            delaytimer.Interval = tim; //创建一个 tim 毫秒后执行的定时
            delaytimer.Elapsed += Timer_Tick_For_delay_ms;   // 时间到后触发这个函数
            delaytimer.Start();
            delay_flag = 1;
            while (delay_flag == 1) ;
        }

        //定时函数，如果定时时间到，会自动执行本函数
        void Timer_Tick_For_delay_ms(object sender, EventArgs e)
        {
            // Clearing the flag ends the wait loop in delay_ms.
            delay_flag = 0;
            ((System.Timers.Timer)sender).Stop();
        }

        //窗口的“返回按钮”
        private void Button_Return_Click(object sender, RoutedEventArgs e)
        {
            // The choice window gets the same port and version string this window was given.
            ChoiceWindow choiceWindow = new ChoiceWindow(com1, this_driver_version);
            this.Hide();
            // Unsubscribed before the closing frames, so bytes arriving from now on are no longer
            // read by this window.
            com1.DataReceived -= comm_DataReceived;

            // Order of the shutdown sequence: set PWM to 0 through the normal path, wait 100 ms,
            // send the 0x55 0x55 and 0xFF frame, wait 200 ms, then show the choice window; each
            // wait holds the UI thread.
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(0);
            delay_ms(100);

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

            choiceWindow.Show();
        }

        /// <summary>
        /// Parameterless signature matching process_comm_receive, so that method can be queued
        /// through Dispatcher.BeginInvoke.
        /// </summary>
        public delegate void delegate1();
    }
}
