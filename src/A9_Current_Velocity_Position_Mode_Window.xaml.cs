/*
 * Builds 10-byte command frames from the current, velocity and position text boxes and writes them
 * to a serial port shared with ChoiceWindow. The frames carry a current value, a velocity value
 * and a 32-bit position. Incoming bytes are raised on the port's own thread and marshalled to the
 * UI thread. They are then appended as ASCII to a receive box, which can be paused, saved to a
 * .txt file or split into integers and plotted. The current and velocity boxes are clamped to
 * 0..32767 and mirrored into Init_Current_Value and Init_Velocity_Value, which the absolute-send
 * paths reuse. The six boxes persist in the INI section Current_Velocity_Position_Mode: they are
 * read in the constructor and written on Unloaded and on return, and both of those exits also send
 * the 0x55 0x55 frame padded with 0xFF.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Windows.Threading;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace SyvoRio
{
    /// <summary>
    /// A9_Current_Velocity_Position_Mode.xaml 的交互逻辑
    /// </summary>
    public partial class A9_Current_Velocity_Position_Mode_Window : Window
    {
        /// <summary>
        /// Port handed in by the creating window and passed on unchanged to the new ChoiceWindow on
        /// return; this window never opens or closes it.
        /// </summary>
        private SerialPort com1;
        /// <summary>
        /// Kept only so it can be passed to ChoiceWindow in Button_Return_Click.
        /// </summary>
        private string this_driver_version;
        /// <summary>
        /// Used by KillMessageBox to find an open dialog by its caption alone, since the class name
        /// argument is passed as null.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        /// <summary>
        /// Win32 WM_CLOSE message; posting it to a message box closes it as if the user had
        /// dismissed it.
        /// </summary>
        public const int WM_CLOSE = 0x10;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);


        /// <summary>
        /// Byte counters shown as RX: and TX:. rx_cnt counts only bytes displayed while receiving,
        /// not bytes discarded while paused; tx_cnt grows by 10 per frame sent.
        /// </summary>
        private int rx_cnt = 0;
        private int tx_cnt = 0;

        /// <summary>
        /// 0 means received bytes are shown, 1 means they are read and dropped. Both
        /// Button_Receive_Stop_Start_Click and Button_Display_Click set it, and
        /// Button_SaveFile_Click requires it to be 1.
        /// </summary>
        private int stop_receive_flag = 0;

        /// <summary>
        /// Last accepted current and velocity values; the TextChanged handlers and every absolute
        /// send update them, and the absolute send writes them back into the boxes.
        /// </summary>
        private int Init_Current_Value = 0;
        private int Init_Velocity_Value = 0;

        /// <summary>
        /// One frame buffer reused by every sender; all of them are UI event handlers, so each
        /// frame is fully built and written before another sender touches it.
        /// </summary>
        private Byte[] buf_tx = new Byte[10];  //发送指令

        /// <summary>
        /// Cleared before every append, so it only ever holds the text of one read.
        /// </summary>
        private StringBuilder builder = new StringBuilder();

        /// <summary>
        /// Holds the curve most recently added by Plot_All_Point so the 返回文本 branch removes exactly
        /// that curve; the initial empty graph is never added to the plotter.
        /// </summary>
        private LineGraph datax = new LineGraph();

        /// <summary>
        /// Takes a port that is already set up by the caller; the order below matters: drain stale
        /// bytes, load the boxes, then subscribe to DataReceived last.
        /// </summary>
        public A9_Current_Velocity_Position_Mode_Window(SerialPort comx, string driver_version)
        {
            InitializeComponent();
            com1 = comx;
            try
            {
                // Drops bytes already waiting in the receive buffer; a failure is only reported,
                // and construction continues.
                com1.DiscardInBuffer();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            this_driver_version = driver_version;

            TextBox_Position.Focus();//把光标定位到TextBox
            TextBox_Position.Select(TextBox_Position.Text.Length, 0);//把光标定位到文本最后

            TextBox_Current.Text = INI.ReadIni("Current_Velocity_Position_Mode", "Current"); //读取
            TextBox_Velocity.Text = INI.ReadIni("Current_Velocity_Position_Mode", "Velocity"); //读取
            TextBox_Left_Top.Text = INI.ReadIni("Current_Velocity_Position_Mode", "LEFT_TOP"); //读取
            TextBox_Left_Bottom.Text = INI.ReadIni("Current_Velocity_Position_Mode", "LEFT_BOTTOM"); //读取
            TextBox_Right_Top.Text = INI.ReadIni("Current_Velocity_Position_Mode", "RIGHT_TOP"); //读取
            TextBox_Right_Bottom.Text = INI.ReadIni("Current_Velocity_Position_Mode", "RIGHT_BOTTOM"); //读取
            // A value that is not a whole number leaves the field at 0 and shows a warning, while
            // the box keeps its bad text until the user edits it.
            try
            {
                Init_Current_Value = int.Parse(TextBox_Current.Text);
            }
            catch
            {
                MessageBox.Show("初始化的“电流限制值”非法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            try
            {
                Init_Velocity_Value = int.Parse(TextBox_Velocity.Text);
            }
            catch
            {
                MessageBox.Show("初始化的“速度限制值”非法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            com1.NewLine = "/r/n";
            com1.RtsEnable = true;
            //关闭第一次打开时的自动接收，因为第一次打开可能会接收以前的缓存（如果以前没有使用系统自带串口软件关闭串口，缓存就会有数据）
            com1.ReadExisting();
            // Subscribed only after the drain above, so the first event shows only bytes that
            // arrive from this point on.
            com1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(comm_DataReceived);
        }

        /// <summary>
        /// Saves the six boxes, sends the 0x55 0x55 frame with eight 0xFF bytes, then ends the
        /// whole process with Environment.Exit; the saves and the write must come first because
        /// nothing after the exit runs.
        /// </summary>
        private void A9_Current_Velocity_Position_Mode_Window_Unloaded(object sender, RoutedEventArgs e)
        {
            INI.WriteIni("Current_Velocity_Position_Mode", "Current", TextBox_Current.Text); //写入
            INI.WriteIni("Current_Velocity_Position_Mode", "Velocity", TextBox_Velocity.Text); //写入
            INI.WriteIni("Current_Velocity_Position_Mode", "LEFT_TOP", TextBox_Left_Top.Text); //写入
            INI.WriteIni("Current_Velocity_Position_Mode", "LEFT_BOTTOM", TextBox_Left_Bottom.Text); //写入
            INI.WriteIni("Current_Velocity_Position_Mode", "RIGHT_TOP", TextBox_Right_Top.Text); //写入
            INI.WriteIni("Current_Velocity_Position_Mode", "RIGHT_BOTTOM", TextBox_Right_Bottom.Text); //写入

            // Same 10-byte frame as in Button_Return_Click: header 0x55 0x55 followed by eight
            // 0xFF bytes.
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
            Environment.Exit(Environment.ExitCode);
        }

        /// <summary>
        /// SerialPort raises this on a worker thread, where WPF controls must not be touched, so it
        /// only queues process_comm_receive on the dispatcher; the actual read happens later on the
        /// UI thread.
        /// </summary>
        public void comm_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new delegate1(process_comm_receive));
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public delegate void delegate1();

        /// <summary>
        /// Reads whatever is buffered when the queued call runs, so several queued calls can share
        /// one burst; later calls then find n = 0, read nothing and append an empty string.
        /// </summary>
        public void process_comm_receive()
        {
            int n = com1.BytesToRead;
            byte[] buf_rx = new byte[n];
            // While paused, the bytes are still read so they are discarded rather than left to
            // pile up and appear all at once on resume.
            if (stop_receive_flag == 0)
            {
                try
                {
                    com1.Read(buf_rx, 0, n);   //读出缓冲区，放进buf_tob中
                    builder.Clear();//清除字符串构造器的内容
                    // ASCII turns each byte above 0x7F into '?', so binary replies appear as
                    // question marks; text split across two events is simply appended in arrival
                    // order.
                    builder.Append(Encoding.ASCII.GetString(buf_rx)); //把字符串数组转换为ASCII编码的字符串，并取代之前的字符串（如果StringBuilder开头设置了初始值的话就取代初始值）
                    TextBox_RxWindow.AppendText(builder.ToString());//后面直接跟字符串，意思是在字符串尾添加内容
                    TextBox_RxWindow.ScrollToEnd();//如果文本过大，自动滚动到结尾出（最近接收到的数据出）

                    // Counts only bytes that reach the display; bytes dropped in the paused branch
                    // are not added.
                    rx_cnt += n;//统计字节数
                    TextBox_Receive_Cnt.Text = "RX:" + rx_cnt.ToString();//把收到的字节数用字符串表示出来
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else if (stop_receive_flag == 1)
            {
                com1.Read(buf_rx, 0, n);
            }

        }

        /// <summary>
        /// Relative move: parses all three boxes, adds the step to the position, sends the frame
        /// and writes the parsed values back, which normalizes text such as "+5" to "5".
        /// Init_Current_Value and Init_Velocity_Value are not changed here. Example: Position 250
        /// and R3 (+100) sends 350, and the box then shows 350.
        /// </summary>
        private void Serial_Port_Send_Current_Velocity_Position_Value_Add(int add_position_value)
        {
            int current_value = 0;
            int velocity_value = 0;
            int position_value = 0;
            try
            {
                current_value = int.Parse(TextBox_Current.Text);
                velocity_value = int.Parse(TextBox_Velocity.Text);
                position_value = int.Parse(TextBox_Position.Text);
            }
            catch
            {
                // The timer is started before MessageBox.Show because Show blocks until the box
                // closes; after 1000 ms KillMessageBox closes it by its caption 提示.
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            position_value = position_value + add_position_value;
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x50;
            // Big-endian layout: bytes 2-3 hold current, 4-5 velocity, 6-9 position. Example:
            // current 1000 = 0x03E8 gives 0x03, 0xE8; position -1 gives four 0xFF bytes because >>
            // on a negative int keeps the sign bits. The 0xff mask keeps every value in 0..255, so
            // Convert.ToByte cannot throw, and bits of current or velocity above 16 are dropped.
            buf_tx[2] = Convert.ToByte(current_value >> 8 & 0xff);
            buf_tx[3] = Convert.ToByte(current_value & 0xff);
            buf_tx[4] = Convert.ToByte(velocity_value >> 8 & 0xff);
            buf_tx[5] = Convert.ToByte(velocity_value & 0xff);
            buf_tx[6] = Convert.ToByte(position_value >> 24 & 0xff);
            buf_tx[7] = Convert.ToByte(position_value >> 16 & 0xff);
            buf_tx[8] = Convert.ToByte(position_value >> 8 & 0xff);
            buf_tx[9] = Convert.ToByte(position_value & 0xff);
            com1.Write(buf_tx, 0, 10);

            // Counted only after Write returns; if Write throws, the counter is not advanced.
            tx_cnt += 10;
            TextBox_Send_Cnt.Text = "TX:" + tx_cnt.ToString();

            TextBox_Current.Text = current_value.ToString();
            TextBox_Velocity.Text = velocity_value.ToString();
            TextBox_Position.Text = position_value.ToString();
        }

        /// <summary>
        /// Absolute send with values already parsed by the caller. Unlike the relative version, it
        /// refills the current and velocity boxes from Init_Current_Value and Init_Velocity_Value
        /// rather than from its arguments; every caller in this window passes those same fields, so
        /// the boxes show what was sent.
        /// </summary>
        private void Serial_Port_Send_Current_Velocity_Position_Value(int current_value, int velocity_value, int position_value)
        {
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x50;
            buf_tx[2] = Convert.ToByte(current_value >> 8 & 0xff);
            buf_tx[3] = Convert.ToByte(current_value & 0xff);
            buf_tx[4] = Convert.ToByte(velocity_value >> 8 & 0xff);
            buf_tx[5] = Convert.ToByte(velocity_value & 0xff);
            buf_tx[6] = Convert.ToByte(position_value >> 24 & 0xff);
            buf_tx[7] = Convert.ToByte(position_value >> 16 & 0xff);
            buf_tx[8] = Convert.ToByte(position_value >> 8 & 0xff);
            buf_tx[9] = Convert.ToByte(position_value & 0xff);
            com1.Write(buf_tx, 0, 10);

            tx_cnt += 10;
            TextBox_Send_Cnt.Text = "TX:" + tx_cnt.ToString();

            TextBox_Current.Text = Init_Current_Value.ToString();
            TextBox_Velocity.Text = Init_Velocity_Value.ToString();
            TextBox_Position.Text = position_value.ToString();
        }

        /// <summary>
        /// Uses the stored Init fields, not the boxes' current text, and sends position 0.
        /// </summary>
        private void Button_Zero_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_Current_Velocity_Position_Value(Init_Current_Value, Init_Velocity_Value, 0);
        }

        /// <summary>
        /// L1 to L5 send fixed relative steps of -1, -10, -100, -1000 and -10000; R1 to R5 below
        /// are their positive mirrors.
        /// </summary>
        private void Button_Send_L1_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_Current_Velocity_Position_Value_Add(-1);
        }

        private void Button_Send_L2_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_Current_Velocity_Position_Value_Add(-10);
        }

        private void Button_Send_L3_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_Current_Velocity_Position_Value_Add(-100);
        }

        private void Button_Send_L4_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_Current_Velocity_Position_Value_Add(-1000);
        }

        private void Button_Send_L5_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_Current_Velocity_Position_Value_Add(-10000);
        }

        /// <summary>
        /// L6, L7, R6 and R7 take their step from one of the four step boxes instead. The step is
        /// parsed first, so a bad step sends nothing, and any of them may hold a negative step.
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
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Serial_Port_Send_Current_Velocity_Position_Value_Add(add_position_value);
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
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Serial_Port_Send_Current_Velocity_Position_Value_Add(add_position_value);
        }

        private void Button_Send_R1_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_Current_Velocity_Position_Value_Add(1);
        }

        private void Button_Send_R2_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_Current_Velocity_Position_Value_Add(10);
        }

        private void Button_Send_R3_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_Current_Velocity_Position_Value_Add(100);
        }

        private void Button_Send_R4_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_Current_Velocity_Position_Value_Add(1000);
        }

        private void Button_Send_R5_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_Current_Velocity_Position_Value_Add(10000);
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
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Serial_Port_Send_Current_Velocity_Position_Value_Add(add_position_value);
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
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Serial_Port_Send_Current_Velocity_Position_Value_Add(add_position_value);
        }

        /// <summary>
        /// Position is parsed first, so if it fails the Init fields keep their old values. If
        /// current parses but velocity fails, Init_Current_Value already holds the new value and
        /// nothing is sent.
        /// </summary>
        private void Button_Send_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int position_value = int.Parse(TextBox_Position.Text);
                Init_Current_Value = int.Parse(TextBox_Current.Text);
                Init_Velocity_Value = int.Parse(TextBox_Velocity.Text);
                Serial_Port_Send_Current_Velocity_Position_Value(Init_Current_Value, Init_Velocity_Value, position_value);
            }
            catch
            {
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }

        /// <summary>
        /// Same as Button_Send_Click but with the position negated, and the box then shows the
        /// negated value. Example: 500 sends -500, and a second press sends 500.
        /// </summary>
        private void Button_TSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int position_value = int.Parse(TextBox_Position.Text);
                position_value = -position_value;
                Init_Current_Value = int.Parse(TextBox_Current.Text);
                Init_Velocity_Value = int.Parse(TextBox_Velocity.Text);
                Serial_Port_Send_Current_Velocity_Position_Value(Init_Current_Value, Init_Velocity_Value, position_value);
            }
            catch
            {
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }

        /// <summary>
        /// Plots each integer token of the receive text as (index, value), where index counts every
        /// token after the first, including ones that yield no point.
        /// </summary>
        private void Plot_All_Point()
        {
            ObservableDataSource<System.Windows.Point> source = new ObservableDataSource<System.Windows.Point>();
            datax = ChartPlotter_Data.AddLineGraph(source, Colors.Blue, 2, "位置 ");
            
            ChartPlotter_Data.Viewport.FitToView(); //使ribbon不需要手动选择 ViewMode="Auto"
            // WPF's TextBox.ToString yields the type name followed by the text; the skip_flag
            // logic below drops the first whitespace-separated token, which here is that type
            // name.
            string str = TextBox_RxWindow.ToString();
            string[] processing_data;
            // Split() with no arguments splits on any whitespace, and consecutive separators
            // produce empty strings, which are filtered below but still advance index.
            processing_data = str.Split();//默认是空格分隔符
            // Trace: tokens "A", "5", "", "7" give: A skipped (index -1 to 0), point (0,5), the
            // empty token moves index to 2, then point (2,7).
            int index = -1; //第一列横坐标数据
            int temp_data = 0;
            int skip_flag = 0;
            foreach (var s in processing_data)
            {
                if (skip_flag == 0)
                {
                    skip_flag = 1;
                }
                else if (s != "" && s != "-")
                {
                    try
                    {
                        // When a token fails to parse, no point is added, but index still moves
                        // on.
                        temp_data = Convert.ToInt32(s);
                        System.Windows.Point point = new System.Windows.Point(index, temp_data);
                        // Points are appended through this window's dispatcher.
                        source.AppendAsync(this.Dispatcher, point);//添加新的数据，然后就会自动更新图片的，通过DispatcherPriority来设置更新的优先级
                    }
                    catch
                    {
                    }
                }
                index++;
            }
        }

        /// <summary>
        /// Uses the button's own caption as the state, switching between 绘制曲线 and 返回文本. Entering
        /// chart view pauses reception first, even when the text is empty and the chart is never
        /// shown.
        /// </summary>
        private void Button_Display_Click(object sender, RoutedEventArgs e)
        {
            if (Button_Display.Content.ToString() == "绘制曲线")
            {
                stop_receive_flag = 1;
                Button_Receive_Stop_Start.Content = "继续接收";

                if (TextBox_RxWindow.Text == string.Empty)
                {
                    StartKiller(1000);
                    MessageBox.Show("文本内容为空!", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    Button_Display.Content = "返回文本";
                    // While the chart is visible, the text cannot be resumed, cleared or saved, so
                    // what is plotted stays unchanged.
                    Button_Receive_Stop_Start.IsEnabled=false;
                    Button_Receive_Clear.IsEnabled=false;
                    Button_SaveFile.IsEnabled=false;
                    TextBox_RxWindow.Visibility = Visibility.Hidden;
                    ChartPlotter_Data.Visibility = Visibility.Visible;

                    try
                    {
                        // Any exception thrown while plotting shows the same framework message,
                        // whatever its cause.
                        Plot_All_Point();
                    }
                    catch
                    {
                        MessageBox.Show("请先安装最新的.NET框架，再使用本功能", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }

            }
            else if (Button_Display.Content.ToString() == "返回文本")
            {
                // Leaving the chart always resumes reception, even if reception had been paused
                // before plotting.
                stop_receive_flag = 0;
                Button_Receive_Stop_Start.Content = "暂停接收";
                Button_Display.Content = "绘制曲线";
                Button_Receive_Stop_Start.IsEnabled = true;
                Button_Receive_Clear.IsEnabled = true;
                Button_SaveFile.IsEnabled = true;
                TextBox_RxWindow.Visibility = Visibility.Visible;
                ChartPlotter_Data.Visibility = Visibility.Hidden;
                // Removes only datax, the curve added by the last plot.
                ChartPlotter_Data.Children.Remove(datax);//删除曲线
            }
        }

        private void Button_Send_Clear_Click(object sender, RoutedEventArgs e)
        {
            tx_cnt = 0;
            TextBox_Send_Cnt.Text = "TX:" + tx_cnt.ToString();
        }

        /// <summary>
        /// Resets the counter and empties the receive text together.
        /// </summary>
        private void Button_Receive_Clear_Click(object sender, RoutedEventArgs e)
        {
            rx_cnt = 0;
            TextBox_Receive_Cnt.Text = "RX:" + rx_cnt.ToString();
            TextBox_RxWindow.Text = "";
        }

        /// <summary>
        /// Flips stop_receive_flag between 0 and 1 and relabels the button to offer the opposite
        /// action.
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

        /// <summary>
        /// Saving requires reception to be paused so the text cannot change while it is written.
        /// Empty text is rejected before the dialog opens, and the chosen file is overwritten
        /// (append false), with WriteLine adding a trailing newline.
        /// </summary>
        private void Button_SaveFile_Click(object sender, RoutedEventArgs e)
        {
            if (stop_receive_flag == 0)
            {
                StartKiller(1000);
                MessageBox.Show("请先点击暂停接收，再执行保存文本操作!", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                //创建保存文件的对话框
                SaveFileDialog sfd = new SaveFileDialog();
                //设置为只能存储为txt类型
                sfd.Filter = "文本文档(.txt)|*.txt";

                if (TextBox_RxWindow.Text == string.Empty)
                {
                    StartKiller(1000);
                    MessageBox.Show("要写入的文件内容不能为空！", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    //判断是否为ture ,如果点击"确定"按钮
                    if (sfd.ShowDialog() == true)
                    {
                        //新建一个文本输入流
                        try
                        {
                            using (StreamWriter sw = new StreamWriter(sfd.FileName, false))
                            {
                                //将文本框中的文本写入选中的保存路径中
                                sw.WriteLine(TextBox_RxWindow.Text);
                            }
                            // The success box is captioned 提示 and closes itself after a second;
                            // the exception box below has no caption and stays open.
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

        }

        /// <summary>
        /// Creates a new timer on every call; its Elapsed event fires on a thread-pool thread after
        /// tim milliseconds.
        /// </summary>
        private void StartKiller(int tim)
        {
            System.Timers.Timer t = new System.Timers.Timer();
            t.Interval = tim;
            t.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Tick);
            t.Start();
        }
        /// <summary>
        /// Timer AutoReset defaults to true, so stopping it after the first tick makes it fire
        /// once. If no matching box is open by then, nothing is posted.
        /// </summary>
        void Timer_Tick(object sender, EventArgs e)
        {
            KillMessageBox();
            ((System.Timers.Timer)sender).Stop();
        }
        /// <summary>
        /// Matches a top-level window whose title is exactly 提示. Boxes shown with other captions,
        /// such as the bare ex.Message boxes, are never closed this way, and PostMessage returns
        /// without waiting for the close.
        /// </summary>
        private void KillMessageBox()
        {
            IntPtr ptr = FindWindow(null, "提示");
            if (ptr != IntPtr.Zero)
            {
                PostMessage(ptr, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Clamps to 0..32767 and stores accepted values in Init_Current_Value. Example: "40000"
        /// becomes 32767 and "-5" becomes 0. Unparsable text such as "abc", a lone "-" or an
        /// out-of-range "99999999999" resets to 0 with a warning. Empty text and a lone "+" are
        /// tolerated as unfinished input and leave Init_Current_Value unchanged.
        /// </summary>
        private void TextBox_Current_TextChanged(object sender, TextChangedEventArgs e)
        {
            int Current_value = 0;

            try//把文本转换为int型数据
            {
                Current_value = int.Parse(TextBox_Current.Text);
                // The cap keeps the value within the two bytes the frame carries for it, with the
                // high byte at most 0x7F.
                if (Current_value >= 32767) //根据电机电流和我们输入的参数之间的关系调整
                {
                    Current_value = 32767;
                    TextBox_Current.Text = Current_value.ToString();
                    TextBox_Current.Select(TextBox_Current.Text.Length, 0);//把光标定位到文本最后
                }
                else if (Current_value < 0)
                {
                    Current_value = 0;
                    TextBox_Current.Text = Current_value.ToString();
                    TextBox_Current.Select(TextBox_Current.Text.Length, 0);
                }
                Init_Current_Value = Current_value;
            }
            catch//如果文本不能转换，就弹出对话框警示
            {
                // The exemptions let the user clear the box or start typing a sign without
                // triggering the warning.
                if (TextBox_Current.Text != "" && TextBox_Current.Text != "+")
                {
                    TextBox_Current.Text = "0";
                    TextBox_Current.Select(TextBox_Current.Text.Length, 0);
                    StartKiller(1000);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }            
        }

        /// <summary>
        /// Same rules as the current box, 0..32767, but the accepted value is stored in
        /// Init_Velocity_Value.
        /// </summary>
        private void TextBox_Velocity_TextChanged(object sender, TextChangedEventArgs e)
        {
            int velocity_value = 0;

            try//把文本转换为int型数据
            {
                velocity_value = int.Parse(TextBox_Velocity.Text);
                if (velocity_value >= 32767)
                {
                    velocity_value = 32767;
                    TextBox_Velocity.Text = velocity_value.ToString();
                    TextBox_Velocity.Select(TextBox_Velocity.Text.Length, 0);//把光标定位到文本最后
                }
                else if (velocity_value < 0)
                {
                    velocity_value = 0;
                    TextBox_Velocity.Text = velocity_value.ToString();
                    TextBox_Velocity.Select(TextBox_Velocity.Text.Length, 0);
                }
                Init_Velocity_Value = velocity_value;
            }
            catch//如果文本不能转换，就弹出对话框警示
            {
                if (TextBox_Velocity.Text != "" && TextBox_Velocity.Text != "+")
                {
                    TextBox_Velocity.Text = "0";
                    TextBox_Velocity.Select(TextBox_Velocity.Text.Length, 0);
                    StartKiller(1000);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
        }

        /// <summary>
        /// Unlike current and velocity, position has no range limit beyond int and no Init field,
        /// and a lone "-" is also tolerated so negative targets can be typed. Text outside the int
        /// range makes int.Parse throw, which lands in the catch and resets the box to 0.
        /// </summary>
        private void TextBox_Position_TextChanged(object sender, TextChangedEventArgs e)
        {
            int position_value = 0;

            try//把文本转换为int型数据
            {
                position_value = int.Parse(TextBox_Position.Text);
                if (position_value >= int.MaxValue)
                {
                    position_value = int.MaxValue;
                    TextBox_Position.Text = position_value.ToString();
                    TextBox_Position.Select(TextBox_Position.Text.Length, 0);//把光标定位到文本最后
                }
                else if (position_value < int.MinValue)
                {
                    position_value = int.MinValue;
                    TextBox_Position.Text = position_value.ToString();
                    TextBox_Position.Select(TextBox_Position.Text.Length, 0);
                }
            }
            catch//如果文本不能转换，就弹出对话框警示
            {
                if (TextBox_Position.Text != "-" && TextBox_Position.Text != "" && TextBox_Position.Text != "+")
                {
                    TextBox_Position.Text = "0";
                    TextBox_Position.Select(TextBox_Position.Text.Length, 0);
                    StartKiller(1000);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
        }

        /// <summary>
        /// Return in this box sends the absolute frame exactly as Button_Send_Click does; other
        /// keys are ignored.
        /// </summary>
        private void TextBox_Position_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) // 回车
            {                
                try
                {
                    int position_value = int.Parse(TextBox_Position.Text);
                    Init_Current_Value = int.Parse(TextBox_Current.Text);
                    Init_Velocity_Value = int.Parse(TextBox_Velocity.Text);
                    Serial_Port_Send_Current_Velocity_Position_Value(Init_Current_Value, Init_Velocity_Value, position_value);
                }
                catch
                {
                    StartKiller(1000);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
        }

        /// <summary>
        /// Same Return handling as the position box.
        /// </summary>
        private void TextBox_Velocity_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) // 回车
            {
                try
                {
                    int position_value = int.Parse(TextBox_Position.Text);
                    Init_Current_Value = int.Parse(TextBox_Current.Text);
                    Init_Velocity_Value = int.Parse(TextBox_Velocity.Text);
                    Serial_Port_Send_Current_Velocity_Position_Value(Init_Current_Value, Init_Velocity_Value, position_value);
                }
                catch
                {
                    StartKiller(1000);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
        }

        /// <summary>
        /// Same Return handling as the position box.
        /// </summary>
        private void TextBox_Current_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) // 回车
            {
                try
                {
                    int position_value = int.Parse(TextBox_Position.Text);
                    Init_Current_Value = int.Parse(TextBox_Current.Text);
                    Init_Velocity_Value = int.Parse(TextBox_Velocity.Text);
                    Serial_Port_Send_Current_Velocity_Position_Value(Init_Current_Value, Init_Velocity_Value, position_value);
                }
                catch
                {
                    StartKiller(1000);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
        }

        /// <summary>
        /// volatile so the spin loop in delay_ms rereads the value that the timer thread clears.
        /// </summary>
        volatile int delay_flag = 0;
        /// <summary>
        /// 毫秒级延时函数
        /// </summary>
        /// <param name="tim">单位为ms</param>
        private void delay_ms(int tim)
        {
            // Blocks the calling thread, which is the UI thread in Button_Return_Click, by
            // spinning until the timer tick clears delay_flag after tim ms; no window messages are
            // processed meanwhile.
            System.Timers.Timer t = new System.Timers.Timer();
            t.Interval = tim;
            t.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Tick_For_delay_ms);
            t.Start();
            delay_flag = 1;
            while (delay_flag == 1) ;
        }
        /// <summary>
        /// Clears the flag to release the spin loop and stops the timer so it fires only once.
        /// </summary>
        private void Timer_Tick_For_delay_ms(object sender, EventArgs e)
        {
            delay_flag = 0;
            ((System.Timers.Timer)sender).Stop();
        }



        /// <summary>
        /// Saves the boxes, builds ChoiceWindow on the same port, hides this window and
        /// unsubscribes comm_DataReceived so later bytes are left for the next window. Removing a
        /// freshly created delegate works because delegates compare by target and method. Then it
        /// waits 100 ms, sends the 0x55 0x55 frame, waits 200 ms and shows the chooser. This window
        /// is hidden, not closed.
        /// </summary>
        private void Button_Return_Click(object sender, RoutedEventArgs e)
        {
            INI.WriteIni("Current_Velocity_Position_Mode", "Current", TextBox_Current.Text); //写入
            INI.WriteIni("Current_Velocity_Position_Mode", "Velocity", TextBox_Velocity.Text); //写入
            INI.WriteIni("Current_Velocity_Position_Mode", "LEFT_TOP", TextBox_Left_Top.Text); //写入
            INI.WriteIni("Current_Velocity_Position_Mode", "LEFT_BOTTOM", TextBox_Left_Bottom.Text); //写入
            INI.WriteIni("Current_Velocity_Position_Mode", "RIGHT_TOP", TextBox_Right_Top.Text); //写入
            INI.WriteIni("Current_Velocity_Position_Mode", "RIGHT_BOTTOM", TextBox_Right_Bottom.Text); //写入

            // Created before Hide so that the port and driver version are handed over while this
            // window still holds them.
            ChoiceWindow choiceWindow = new ChoiceWindow(com1, this_driver_version);
            Hide();
            com1.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(comm_DataReceived);
            //在此之前要停止读取数，负责又会出现错误
            //因为Hide之后发送数据还发送不了
            delay_ms(100);//单位ms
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
            //改变串口通信模式时，要发送停止命令
            //这个延时是为了让发送命令完成
            delay_ms(200);
            choiceWindow.Show();
        }
    }
}
