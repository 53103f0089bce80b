/*
 * Turns a WPF window into a serial-port console for sending position commands and watching the
 * replies. Each send packs a PWM value and a signed 32-bit position into one 10-byte frame in the
 * shared buf_tx buffer. The position is either typed in, zeroed, or stepped by a fixed or
 * configured offset. The port's DataReceived event is marshalled to the UI thread, which either
 * shows the bytes as ASCII text or, while receiving is paused, reads and drops them. The text can
 * be plotted as a line graph or saved to a file, and the PWM and four offset boxes are stored in
 * an INI section. Warning boxes captioned "提示" are closed one second after they open by a timer
 * that finds the window and posts WM_CLOSE to it.
 */
using Microsoft.Win32;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Media;
using Binding = System.Windows.Data.Binding;

namespace SyvoRio
{
    public partial class A5_PWM_Position_Mode_Window : Window
    {
        /// <summary>
        /// Port handed in by the caller and already configured; this window never opens or closes
        /// it, and Button_Return passes the same object on to ChoiceWindow.
        /// </summary>
        private SerialPort com1;

        /// <summary>
        /// Running byte totals shown as "RX:"/"TX:"; rx_cnt grows by each read's length and tx_cnt
        /// by 10 per frame sent, and the clear buttons set them back to zero.
        /// </summary>
        private int rx_cnt = 0;
        private int tx_cnt = 0;

        private string this_driver_version;

        /// <summary>
        /// 0 shows received bytes in the text box; 1 still reads them but drops them. Only these
        /// two values are ever set, by the pause button and the plot toggle.
        /// </summary>
        private int stop_receive_flag = 0;
        public const int WM_CLOSE = 0x0010;

        /// <summary>
        /// PWM value used for full-position sends; it is kept in step with TextBox_PWM by the
        /// TextChanged clamp and the send handlers, and stays 0 if the INI value fails to parse.
        /// </summary>
        private int Init_PWM_Value = 0;

        /// <summary>
        /// One 10-byte frame buffer shared by every send; each sender overwrites all ten bytes
        /// before writing, so no bytes from an earlier frame are carried over.
        /// </summary>
        private byte[] buf_tx = new byte[10];

        /// <summary>
        /// Cleared on every receive, so it holds only the latest chunk before that chunk is
        /// appended to the text box.
        /// </summary>
        private StringBuilder builder = new StringBuilder();
        
        /// <summary>
        /// Line graph last added by Plot_All_Point, kept so that the return-to-text branch can
        /// remove it from the plotter.
        /// </summary>
        private LineGraph datax = new LineGraph();
        
        /// <summary>
        /// Volatile because the timer thread clears it while delay_ms spins on it; without that,
        /// the loop might never see the change.
        /// </summary>
        private volatile int delay_flag = 0;

        /// <summary>
        /// Finds a top-level window by class and/or caption; KillMessageBox passes a null class so
        /// that only the caption is matched.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindow(String lpClassName, String lpWindowName);

        /// <summary>
        /// Queues a message to a window without waiting for it to be handled; here it is used only
        /// to post WM_CLOSE to the warning box.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = CharSet.Auto)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// DiscardInBuffer throws if the port is not open, so that case only shows a message and
        /// construction goes on.
        /// </summary>
        public A5_PWM_Position_Mode_Window(SerialPort comx, string driver_version)
        {
            InitializeComponent();

            com1 = comx;

            try         //如果在配置完串口之后，直接启动脉冲控制测试程序，
            {           //且选择的串口并不是打印测试工具正在使用的串口
                com1.DiscardInBuffer();      //那么在调用com.DiscardInBuffer();就会提示错误，详见函数说明中的异常.  2016-03-08 17:10:58
            }
            catch (Exception p)
            {
                MessageBox.Show(p.Message);
            }

            this_driver_version = driver_version;

            TextBox_Position.Focus();
            TextBox_Position.Select(TextBox_Position.Text.Length, 0);

//--------------------------------------------------------------------
            TextBox_PWM.Text = INI.ReadIni("PWM_Position_Mode", "PWM");
            TextBox_Left_Top.Text = INI.ReadIni("PWM_Position_Mode", "LEFT_TOP");
            TextBox_Left_Bottom.Text = INI.ReadIni("PWM_Position_Mode", "LEFT_BOTTOM");
            TextBox_Right_Top.Text = INI.ReadIni("PWM_Position_Mode", "RIGHT_TOP");
            TextBox_Right_Bottom.Text = INI.ReadIni("PWM_Position_Mode", "RIGHT_BOTTOM");

            try
            {
                Init_PWM_Value = int.Parse(TextBox_PWM.Text);
            }
            catch
            {
                MessageBox.Show("初始化的“PWM限制值”非法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
//--------------------------------------------------------------------
            com1.NewLine = "/r/n";//设置结束符
            com1.RtsEnable = true;//自动响应“Request to Send”

            // Pending input is read and dropped before the handler is attached, so text already
            // waiting on the port does not show up in the receive box.
            com1.ReadExisting();
            // The handler runs on a serial-port worker thread, not the UI thread; Button_Return
            // removes it again before handing the port on.
            com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);//串口接收事件通用事件

        }

        /// <summary>
        /// Saves the same INI keys as Button_Return, sends the same closing frame, and then ends
        /// the whole process, not just this window.
        /// </summary>
        private void A5_PWM_Position_Mode_Window_Unloaded(object sender, RoutedEventArgs e)
        {
            INI.WriteIni("PWM_Position_Mode", "PWM", TextBox_PWM.Text);
            INI.WriteIni("PWM_Position_Mode", "LEFT_TOP", TextBox_Left_Top.Text);
            INI.WriteIni("PWM_Position_Mode", "LEFT_BOTTOM", TextBox_Left_Bottom.Text);
            INI.WriteIni("PWM_Position_Mode", "RIGHT_TOP", TextBox_Right_Top.Text);
            INI.WriteIni("PWM_Position_Mode", "RIGHT_BOTTOM", TextBox_Right_Bottom.Text);

            // Frame of 0x55, 0x55 followed by eight 0xff bytes, the same bytes Button_Return
            // writes before switching windows.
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

            com1.Write(buf_tx, 0, 10);//防止丢失数据帧2016-06-07 17:56

            Environment.Exit(Environment.ExitCode);//终止该程序 2016-09-22 16:20:56
        }
        public delegate void delegate1();//增加以支持多线程访问（更新）相关UI 
        /// <summary>
        /// Does no reading here; it only queues process_comm_receive on the UI dispatcher, because
        /// the text boxes can only be touched from the UI thread.
        /// </summary>
        public void comm_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new delegate1(process_comm_receive));//用于非UI线程访问（更新）UI
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Runs on the UI thread. Several queued calls may follow one another, and a later one can
        /// find BytesToRead at 0, which reads an empty array and appends nothing.
        /// </summary>
        public void process_comm_receive()
        {
            int byte_num;
            // The count is taken once, so bytes that arrive after this line wait for the next
            // DataReceived event.
            byte_num = com1.BytesToRead;
            byte[] RxData = new byte[byte_num];

            // Bytes are decoded as ASCII, so any byte above 0x7F shows as '?'.
            if (stop_receive_flag == 0)
            {
                try
                {
                    com1.Read(RxData, 0, byte_num);
                    builder.Clear();
                    builder.Append(Encoding.ASCII.GetString(RxData));
                    TextBox_RxWindow.AppendText(builder.ToString());
                    TextBox_RxWindow.ScrollToEnd();
                    rx_cnt = rx_cnt + byte_num;
                    TextBox_Receive_Cnt.Text = "RX:" + rx_cnt.ToString();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else if (stop_receive_flag == 1)
            {
                // While paused the bytes are still read, so they leave the input buffer and are
                // not shown in a burst when receiving resumes.
                com1.Read(RxData, 0, byte_num);
            }
        }
//------------------------------------------  
        //位置模式
//------------------------------------------
        private void Serial_Port_Send_PWM_Position_Value(int pwm_value, int position_value)
        {
            // Frame layout: 0x55, 0x53, PWM high and low byte, two zero bytes, then the position
            // big-endian. For example, PWM 5000 (0x1388) gives bytes 2 to 3 of 0x13, 0x88, and
            // position -1 gives bytes 6 to 9 of 0xFF 0xFF 0xFF 0xFF.
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x53;//S
            buf_tx[2] = Convert.ToByte((pwm_value >> 8) & 0xff);
            buf_tx[3] = Convert.ToByte((pwm_value) & 0xff);
            buf_tx[4] = 0;
            buf_tx[5] = 0;
            buf_tx[6] = Convert.ToByte((position_value >> 24) & 0xff);
            buf_tx[7] = Convert.ToByte((position_value >> 16) & 0xff);
            buf_tx[8] = Convert.ToByte((position_value >> 8) & 0xff);
            buf_tx[9] = Convert.ToByte((position_value) & 0xff);
            com1.Write(buf_tx, 0, 10);
            tx_cnt = tx_cnt + 10;
            TextBox_Send_Cnt.Text = "TX:" + tx_cnt.ToString();

            // Both boxes are rewritten with the values just sent; this raises their TextChanged
            // handlers, which find the values valid and leave them as they are.
            TextBox_PWM.Text = Init_PWM_Value.ToString();
            TextBox_Position.Text = position_value.ToString();
        }
//------------------------------------------  
        //位置模式
//------------------------------------------
        private void Serial_Port_Send_PWM_Position_Value_Add(int add_position_value)
        {
            // Takes the current box values as the base, so a step is relative to what is shown,
            // not to any value the device has reported.
            int pwm_value = 0;
            int position_value = 0;

            try
            {
                pwm_value = int.Parse(TextBox_PWM.Text);
                position_value = int.Parse(TextBox_Position.Text);
            }
            catch
            {
                StartKiller(1000);    //1s后自动关闭警告提示窗口
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Example: a box value of 250 with the +100 button gives 350, which is sent and
            // written back to TextBox_Position, so repeated clicks accumulate.
            position_value = position_value + add_position_value;

            buf_tx[0] = 0x55;
            buf_tx[1] = 0x53;
            buf_tx[2] = Convert.ToByte((pwm_value >> 8) & 0xff);
            buf_tx[3] = Convert.ToByte((pwm_value) & 0xff);
            buf_tx[4] = 0;
            buf_tx[5] = 0;
            buf_tx[6] = Convert.ToByte((position_value >> 24) & 0xff);
            buf_tx[7] = Convert.ToByte((position_value >> 16) & 0xff);
            buf_tx[8] = Convert.ToByte((position_value >> 8) & 0xff);
            buf_tx[9] = Convert.ToByte((position_value) & 0xff);
            com1.Write(buf_tx, 0, 10);
            tx_cnt = tx_cnt + 10;
            TextBox_Send_Cnt.Text = "TX:" + tx_cnt.ToString();

            TextBox_PWM.Text = pwm_value.ToString();
            TextBox_Position.Text = position_value.ToString();
        }
        /// <summary>
        /// Sends position 0 with the stored Init_PWM_Value, not with whatever is currently typed in
        /// TextBox_PWM.
        /// </summary>
        private void Button_Zero_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Position_Value(Init_PWM_Value, 0);
        }
        
        /// <summary>
        /// Each L and R button steps the position by a fixed power of ten, minus for L and plus for
        /// R, from 1 to 10000.
        /// </summary>
        private void Button_Send_L1_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Position_Value_Add(-1);
        }


        private void Button_Send_L2_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Position_Value_Add(-10);
        }


        private void Button_Send_L3_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Position_Value_Add(-100);
        }


        private void Button_Send_L4_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Position_Value_Add(-1000);
        }


        private void Button_Send_L5_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Position_Value_Add(-10000);
        }
        /// <summary>
        /// Buttons 6 and 7 on each side step by the number typed in the matching offset box, so a
        /// negative number there moves the other way.
        /// </summary>
        private void Button_Send_L6_Click(object sender, RoutedEventArgs e)
        {
            int add_position_value = 0;

            try
            {
                add_position_value = int.Parse(TextBox_Left_Top.Text);
            }
            catch
            {
                StartKiller(1000);    //1s后自动关闭警告提示窗口
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            Serial_Port_Send_PWM_Position_Value_Add(add_position_value);
        }
        private void Button_Send_L7_Click(object sender, RoutedEventArgs e)
        {
            int add_position_value = 0;

            try
            {
                add_position_value = int.Parse(TextBox_Left_Bottom.Text);
            }
            catch
            {
                StartKiller(1000);    //1s后自动关闭警告提示窗口
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            Serial_Port_Send_PWM_Position_Value_Add(add_position_value);
        }
        private void Button_Send_R1_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Position_Value_Add(1);
        }


        private void Button_Send_R2_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Position_Value_Add(10);
        }


        private void Button_Send_R3_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Position_Value_Add(100);
        }


        private void Button_Send_R4_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Position_Value_Add(1000);
        }


        private void Button_Send_R5_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Position_Value_Add(10000);
        }
        private void Button_Send_R6_Click(object sender, RoutedEventArgs e)
        {
            int add_position_value = 0;

            try
            {
                add_position_value = int.Parse(TextBox_Right_Top.Text);
            }
            catch
            {
                StartKiller(1000);    //1s后自动关闭警告提示窗口
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            Serial_Port_Send_PWM_Position_Value_Add(add_position_value);
        }
        private void Button_Send_R7_Click(object sender, RoutedEventArgs e)
        {
            int add_position_value = 0;

            try
            {
                add_position_value = int.Parse(TextBox_Right_Bottom.Text);
            }
            catch
            {
                StartKiller(1000);    //1s后自动关闭警告提示窗口
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            Serial_Port_Send_PWM_Position_Value_Add(add_position_value);
        }
        
        /// <summary>
        /// Any exception in the block, including one from the port write, ends in the same "invalid
        /// input" warning.
        /// </summary>
        private void Button_Send_Click(object sender, RoutedEventArgs e)
        {
            int position_value = 0;

            try
            {
                position_value = int.Parse(TextBox_Position.Text);
                Init_PWM_Value = int.Parse(TextBox_PWM.Text);
                Serial_Port_Send_PWM_Position_Value(Init_PWM_Value, position_value);
            }
            catch
            {
                StartKiller(1000);    //1s后自动关闭警告提示窗口
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        private void Button_TSend_Click(object sender, RoutedEventArgs e)
        {
            int position_value = 0;

            try
            {
                position_value = int.Parse(TextBox_Position.Text);
                // Sends the typed position with its sign flipped, but does not change the box
                // until the send writes the negated value back. For example, 300 is sent as -300.
                position_value = -position_value;
                Init_PWM_Value = int.Parse(TextBox_PWM.Text);
                Serial_Port_Send_PWM_Position_Value(Init_PWM_Value, position_value);
            }
            catch
            {
                StartKiller(1000);    //1s后自动关闭警告提示窗口
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
//------------------------------------------
//
//------------------------------------------        
        private void Plot_All_Point()
        {
            // The plotter gets a new line graph on each call; the previous one is removed only
            // when the display is toggled back to text.
            var dataSource = new ObservableDataSource<System.Windows.Point>();
            {
                datax = ChartPlotter_Data.AddLineGraph(dataSource, Colors.Blue, 2, "位置 ");//蓝色线   
                ChartPlotter_Data.Viewport.FitToView();//根据数据确定视图界面显示的大小
                // The first token of this string is skipped below, and the rest of the text is
                // split on whitespace.
                string receivedString = TextBox_RxWindow.ToString();//获取文本框字符
                string[] tokens = receivedString.Split();//检测到空白符号，就开始新分行，并且加入字符串数组
                // cnt starts at -1 and the skipped first token moves it to 0, so the second token
                // is plotted at x=0. For example, tokens [a, 12, "", 30] plot (0,12) and (2,30),
                // because the empty token still advances x.
                int cnt = -1;
                int data = 0;
                System.Windows.Point p1;
                int start_flag = 0;

                foreach (string str in tokens)
                {
                    if (start_flag == 0)
                    {
                        start_flag = 1;
                    }
                    else
                    {
                        // Empty tokens come from runs of whitespace such as "\r\n"; these and a
                        // lone "-" are skipped without a parse attempt.
                        if (str != "" && str != "-")
                        {
                            try
                            {
                                // A token that does not parse gets no point, but still advances
                                // x.
                                data = Convert.ToInt32(str);

                                p1 = new System.Windows.Point(cnt, data);
                                // AppendAsync adds the point through the window's dispatcher, so
                                // the graph is updated on the UI thread.
                                dataSource.AppendAsync(Dispatcher, p1);
                            }
                            catch
                            {
                            }
                        }
                    }

                    cnt++;
                }
            }
        }
        private void Button_Display_Click(object sender, RoutedEventArgs e)
        {
            // The button's caption is the only state for this toggle, so the two caption strings
            // here must match the ones set below.
            if (Button_Display.Content.ToString() == "绘制曲线")
            {
                // Receiving is paused before plotting, so the text stays fixed while it is drawn;
                // it stays paused even when the text is empty and no plot is shown.
                stop_receive_flag = 1;
                Button_Receive_Stop_Start.Content = "继续接收";

                if (TextBox_RxWindow.Text == string.Empty)
                {
                    StartKiller(1000);    //1s后自动关闭警告提示窗口
                    MessageBox.Show("文本内容为空!", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    Button_Display.Content = "返回文本";
                    // Pause, clear and save are disabled while the graph is shown, so the text and
                    // pause state cannot change underneath it.
                    Button_Receive_Stop_Start.IsEnabled = false;
                    Button_Receive_Clear.IsEnabled = false;
                    Button_SaveFile.IsEnabled = false;

                    TextBox_RxWindow.Visibility = System.Windows.Visibility.Hidden;
                    ChartPlotter_Data.Visibility = System.Windows.Visibility.Visible;
                    try
                    {
                        Plot_All_Point();
                    }
                    catch
                    {
                        // Any exception thrown while plotting shows this hint.
                        MessageBox.Show("请先安装最新的.NET框架，再使用本功能", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
            }
            else if (Button_Display.Content.ToString() == "返回文本")
            {
                // Returning to text always resumes receiving, whatever the pause state was before
                // plotting.
                stop_receive_flag = 0;
                Button_Receive_Stop_Start.Content = "暂停接收";

                Button_Display.Content = "绘制曲线";
                Button_Receive_Stop_Start.IsEnabled = true;
                Button_Receive_Clear.IsEnabled = true;
                Button_SaveFile.IsEnabled = true;

                TextBox_RxWindow.Visibility = System.Windows.Visibility.Visible;
                ChartPlotter_Data.Visibility = System.Windows.Visibility.Hidden;
                // The graph is removed so the next plot does not draw on top of an old line.
                ChartPlotter_Data.Children.Remove(datax);//清空折线图
            }
        }
     
        private void Button_Send_Clear_Click(object sender, RoutedEventArgs e)
        {
            tx_cnt = 0;
            TextBox_Send_Cnt.Text = "TX:" + tx_cnt.ToString();

        }
        /// <summary>
        /// Clears the displayed text and the RX count together, so the count matches the text
        /// shown.
        /// </summary>
        private void Button_Receive_Clear_Click(object sender, RoutedEventArgs e)
        {
            rx_cnt = 0;
            TextBox_Receive_Cnt.Text = "RX:" + rx_cnt.ToString();
            TextBox_RxWindow.Text = "";
        }
        /// <summary>
        /// Flips between the two stop_receive_flag values and shows the action the next click will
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
            // Saving needs receiving paused, so the text cannot grow while it is written; empty
            // text is refused before the dialog opens.
            if (stop_receive_flag == 0)
            {
                StartKiller(1000);    //1s后自动关闭警告提示窗口
                MessageBox.Show("请先点击暂停接收，再执行保存文本操作!", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                SaveFileDialog savefiledialog = new SaveFileDialog();
                savefiledialog.Filter = "文本文档(.txt)|*.txt";

                if (TextBox_RxWindow.Text == string.Empty)
                {
                    StartKiller(1000);    //1s后自动关闭警告提示窗口
                    MessageBox.Show("要写入的文件内容不能为空！", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    if (savefiledialog.ShowDialog() == true)
                    {
                        // The second argument false replaces an existing file, as the save dialog has asked
                        // the user to confirm.
                        try
                        {
                            using (StreamWriter sw = new StreamWriter(@savefiledialog.FileName, false))
                            {
                                // WriteLine adds a line terminator after the text box contents.
                                sw.WriteLine(TextBox_RxWindow.Text);
                            }
                            StartKiller(1000);    //1s后自动关闭警告提示窗口
                            MessageBox.Show("写入成功,请打开文件查看！", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
            }

        }

//---------------------------------------------------------------------------
        //以下代码的目的是用来自动关闭弹窗口
        private void StartKiller(int tim)
        {
            // A new timer is made on each call. It must be started before MessageBox.Show, because
            // Show blocks until the box is closed; the Elapsed event then fires on a thread-pool
            // thread.
            System.Timers.Timer aTimer = new System.Timers.Timer();
            aTimer.Interval = tim;//执行定时任务的时间间隔 ,单位ms
            aTimer.Elapsed += new ElapsedEventHandler(Timer_Tick);//Timer控件的Tick事件
            aTimer.Start();//启动定时器
        }
        /// <summary>
        /// Stops the timer after one tick, so each StartKiller call tries to close a box once.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e) //Timer控件的Tick事件
        {
            KillMessageBox();//关闭目标MessageBox窗口（注：必须在启动MessageBox窗口计时器启动后才能被关闭，否则不能关闭）
            ((System.Timers.Timer)sender).Stop();//停止计时器
        }
        /// <summary>
        /// Finds a window by its exact caption "提示", so only message boxes shown with that caption
        /// can be closed, and only one such window per call.
        /// </summary>
        private void KillMessageBox()
        {
            String className = null;
            String windowTitle = "提示";//提示窗口的窗口标头，比如提示、警告等，必须是精确的，即用Spy++能查询到的
            IntPtr ptrHandle = FindWindow(className, windowTitle);
            if (ptrHandle != IntPtr.Zero)
            {
                // WM_CLOSE is posted rather than sent, so the timer thread does not wait for the
                // UI thread to close the box.
                PostMessage(ptrHandle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);//向指定的窗口发送关闭消息
            }
        }
        //---------------------------------------------------------------------------
        private void TextBox_PWM_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Re-entrant: setting Text inside this handler raises it again, and the second pass
            // finds the value in range and changes nothing.
            int pwm_value = 0;
            //------------------------------------------------------------
            try         //检查数值是否合法
            {
                pwm_value = int.Parse(TextBox_PWM.Text);
                // Clamped to 0..5000, so the PWM value always fits in the two frame bytes; for
                // example, typing 7000 becomes 5000, which is sent as 0x13 0x88.
                if (pwm_value >= 5000)
                {
                    pwm_value = 5000;
                    TextBox_PWM.Text = pwm_value.ToString();
                    TextBox_PWM.Select(TextBox_PWM.Text.Length, 0);
                }
                else if (pwm_value < 0)
                {
                    pwm_value = 0;
                    TextBox_PWM.Text = pwm_value.ToString();
                    TextBox_PWM.Select(TextBox_PWM.Text.Length, 0);
                }
                // Any valid typed PWM value updates Init_PWM_Value at once, so the next zero or
                // full send uses it.
                Init_PWM_Value = pwm_value;
            }
            catch
            {
                // An empty box or a lone "+" is left alone so the user can finish typing; anything
                // else unparseable, including a minus sign, is reset to "0" with a warning.
                if (TextBox_PWM.Text != "" && TextBox_PWM.Text != "+")
                {
                    TextBox_PWM.Text = "0";
                    TextBox_PWM.Select(TextBox_PWM.Text.Length, 0);
                    StartKiller(1000);    //1s后自动关闭警告提示窗口
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }
        }
        /// <summary>
        /// Only validates; the position is not stored anywhere else until a send reads the box.
        /// </summary>
        private void TextBox_Position_TextChanged(object sender, TextChangedEventArgs e)
        {
            int position_value = 0;
            //------------------------------------------------------------
            try         //检查数值是否合法
            {
                // int.Parse throws on text outside the int range, so overflowing input goes to the
                // reset branch below.
                position_value = int.Parse(TextBox_Position.Text);
                if (position_value >= 2147483647)
                {
                    position_value = 2147483647;
                    TextBox_Position.Text = position_value.ToString();
                    TextBox_Position.Select(TextBox_Position.Text.Length, 0);
                }
                else if (position_value < -2147483648)
                {
                    position_value = -2147483648;
                    TextBox_Position.Text = position_value.ToString();
                    TextBox_Position.Select(TextBox_Position.Text.Length, 0);
                }
            }
            catch
            {
                // A lone "-", "+" or an empty box is allowed so that a signed number can be typed;
                // any other unparseable text is reset to "0".
                if (TextBox_Position.Text != "-" && TextBox_Position.Text != "" && TextBox_Position.Text != "+")
                {
                    TextBox_Position.Text = "0";
                    TextBox_Position.Select(TextBox_Position.Text.Length, 0);
                    StartKiller(1000);    //1s后自动关闭警告提示窗口
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }
        }
        /// <summary>
        /// Enter in the position box sends the same full-position frame as Button_Send, using both
        /// boxes.
        /// </summary>
        void TextBox_Position_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                try
                {
                    int position_value = 0;
                    position_value = int.Parse(TextBox_Position.Text);
                    Init_PWM_Value = int.Parse(TextBox_PWM.Text);
                    Serial_Port_Send_PWM_Position_Value(Init_PWM_Value, position_value);
                }
                catch
                {
                    StartKiller(1000);    //1s后自动关闭警告提示窗口
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }
        /// <summary>
        /// Enter in the PWM box behaves the same way, so a new PWM value can be applied without
        /// leaving the box.
        /// </summary>
        void TextBox_PWM_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                try
                {
                    int position_value = 0;
                    position_value = int.Parse(TextBox_Position.Text);
                    Init_PWM_Value = int.Parse(TextBox_PWM.Text);
                    Serial_Port_Send_PWM_Position_Value(Init_PWM_Value, position_value);
                }
                catch
                {
                    StartKiller(1000);    //1s后自动关闭警告提示窗口
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }                     
//---------------------------------------------------------------------------
        //延时tim毫秒
        private void delay_ms(int tim)
        {
            // Blocks the calling thread for about tim milliseconds by spinning until the timer's
            // Elapsed handler clears delay_flag.
            System.Timers.Timer aTimer = new System.Timers.Timer();
            aTimer.Interval = tim;//执行定时任务的时间间隔 ,单位ms
            aTimer.Elapsed += new ElapsedEventHandler(Timer_Tick_For_delay_ms);//Timer控件的Tick事件
            aTimer.Start();//启动定时器
            delay_flag = 1;
            // The loop exits only after Timer_Tick_For_delay_ms has run on a timer thread; the UI
            // does not repaint or process input while it spins.
            while (delay_flag == 1)
            {
            }
        }
        /// <summary>
        /// Clears the flag that delay_ms waits on, then stops the timer so it fires only once.
        /// </summary>
        private void Timer_Tick_For_delay_ms(object sender, EventArgs e) //Timer控件的Tick事件
        {
            delay_flag = 0;
            ((System.Timers.Timer)sender).Stop();//停止计时器
        }
        /// <summary>
        /// Settings are saved first, as on unload, so the next time this window is opened it shows
        /// the same PWM and offset values.
        /// </summary>
        private void Button_Return_Click(object sender, RoutedEventArgs e)
        {
            INI.WriteIni("PWM_Position_Mode", "PWM", TextBox_PWM.Text);
            INI.WriteIni("PWM_Position_Mode", "LEFT_TOP", TextBox_Left_Top.Text);
            INI.WriteIni("PWM_Position_Mode", "LEFT_BOTTOM", TextBox_Left_Bottom.Text);
            INI.WriteIni("PWM_Position_Mode", "RIGHT_TOP", TextBox_Right_Top.Text);
            INI.WriteIni("PWM_Position_Mode", "RIGHT_BOTTOM", TextBox_Right_Bottom.Text);

            // The next window gets the same port and driver version string; it is created now but
            // shown only after the closing frame and delays.
            ChoiceWindow choiceWindow = new ChoiceWindow(com1, this_driver_version);
            this.Hide();             //隐藏当前窗口

            // A new delegate instance still removes the handler, because delegates compare equal
            // when target and method match; after this, this window stops reading the port.
            com1.DataReceived -= new SerialDataReceivedEventHandler(comm_DataReceived);//去掉串口数据接收的事件处理方法 
            // The short wait before the closing frame and the longer one after it space the frame
            // apart from any traffic around it on the port.
            delay_ms(100);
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

            com1.Write(buf_tx, 0, 10);//防止丢失数据帧2016-06-07 17:56

            delay_ms(200);

            // Showing the next window comes last, after this one is hidden and has stopped
            // handling received data.
            choiceWindow.Show();
        }
    }
}
