/*
 * Provides a window that sends motion commands to a device over a serial port and shows, counts,
 * pauses, saves and plots what the device sends back. Every command is a 10-byte frame: two header
 * bytes, a 16-bit PWM limit, a 16-bit velocity limit and a 32-bit position, all big-endian.
 * Offsets from buttons or preset boxes are added to the position in the text box, while absolute
 * sends use the boxes as typed. Incoming bytes arrive on a serial thread and are handed to the UI
 * dispatcher, decoded as ASCII and appended to the receive box. Leaving the window saves the box
 * values to an INI section and sends a frame of 0x55 0x55 and eight 0xFF. Warnings titled "提示" are
 * closed after a second by a timer that finds them by title and posts WM_CLOSE.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.IO;
using System.Windows.Resources;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace SyvoRio
{
    /// <summary>
    /// A6_PWM_Velocity_Position_Mode_Window.xaml 的交互逻辑
    /// </summary>
    public partial class A6_PWM_Velocity_Position_Mode_Window : Window
    {
        // 通信设置
        private SerialPort com1;
        /// <summary>
        /// Kept only so it can be passed on to ChoiceWindow when the user returns.
        /// </summary>
        private string this_driver_version;

        // 关闭消息
        public const int WM_CLOSE = 0x10;

        // 接收发送计数
        private int rx_cnt = 0;
        /// <summary>
        /// rx_cnt grows by the number of bytes read, and tx_cnt by 10 for each frame, which is the
        /// fixed frame length; both are cleared only by their Clear buttons.
        /// </summary>
        private int tx_cnt = 0;

        // 暂停接收
        private int stop_receive_flag = 0;

        // 初始化走过的值
        private int Init_PWM_Value = 0;
        /// <summary>
        /// Both fields are refreshed by the TextChanged clamps and by the absolute-send handlers.
        /// Button_Zero sends them directly, and the absolute send writes them back into the PWM and
        /// velocity boxes.
        /// </summary>
        private int Init_Velocity_Value = 0;

        // 发送数据
        private byte[] buf_tx = new byte[10];

        // 输出数据
        private StringBuilder builder = new StringBuilder();

        /// <summary>
        /// Holds the graph last added by Plot_All_Point, so that returning to text view can remove
        /// that same graph from the plotter.
        /// </summary>
        LineGraph datax = new LineGraph();

        /// <summary>
        /// delay_ms sets this on the UI thread and the timer thread clears it; volatile makes the
        /// spin loop re-read it instead of caching it.
        /// </summary>
        private volatile int delay_flag = 0;
        
        /// <summary>
        /// Takes a serial port that the caller already owns and opened. Saved values are restored
        /// before the PWM and velocity defaults are parsed from them, and the receive handler is
        /// attached only at the end.
        /// </summary>
        public A6_PWM_Velocity_Position_Mode_Window(SerialPort comx, string driver_version)
        {
            this.InitializeComponent();

            com1 = comx;
            try
            {
                // Drops stale input before the window starts showing data; on failure the message
                // is shown and construction goes on.
                com1.DiscardInBuffer();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            this_driver_version = driver_version;

            TextBox_Position.Focus();
            // Puts the caret after the existing text so typing appends to it.
            TextBox_Position.Select(TextBox_Position.Text.Length, 0);

            // The same six keys are written back by the Unloaded handler and by
            // Button_Return_Click.
            TextBox_PWM.Text = INI.ReadIni("PWM_Velocity_Position_Mode", "PWM");
            TextBox_Velocity.Text = INI.ReadIni("PWM_Velocity_Position_Mode", "Velocity");
            TextBox_Left_Top.Text = INI.ReadIni("PWM_Velocity_Position_Mode", "LEFT_TOP");
            TextBox_Left_Bottom.Text = INI.ReadIni("PWM_Velocity_Position_Mode", "LEFT_BOTTOM");
            TextBox_Right_Top.Text = INI.ReadIni("PWM_Velocity_Position_Mode", "RIGHT_TOP");
            TextBox_Right_Bottom.Text = INI.ReadIni("PWM_Velocity_Position_Mode", "RIGHT_BOTTOM");

            try
            {
                // If the saved text does not parse, the field keeps 0 and only a warning is shown.
                Init_PWM_Value = Int32.Parse(TextBox_PWM.Text);
            }
            catch
            {
                MessageBox.Show("初始化的“PWM限制值”非法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            try
            {
                Init_Velocity_Value = Int32.Parse(TextBox_Velocity.Text);
            }
            catch
            {
                MessageBox.Show("初始化的“速度限制值”非法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            //订阅接收函数
            com1.NewLine = "/r/n";
            com1.RtsEnable = true;
            // Reads and ignores anything still pending, so text received before the handler is
            // attached is not displayed.
            com1.ReadExisting();
            // SerialPort raises DataReceived on a secondary thread, not on the UI thread.
            com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
        }

        /// <summary>
        /// Saves the box values, sends the exit frame and then ends the whole process, not just
        /// this window.
        /// </summary>
        private void A6_PWM_Velocity_Position_Mode_Window_Unloaded(object sender, RoutedEventArgs e)
        {
            INI.WriteIni("PWM_Velocity_Position_Mode", "PWM", TextBox_PWM.Text);
            INI.WriteIni("PWM_Velocity_Position_Mode", "Velocity", TextBox_Velocity.Text);
            INI.WriteIni("PWM_Velocity_Position_Mode", "LEFT_TOP", TextBox_Left_Top.Text);
            INI.WriteIni("PWM_Velocity_Position_Mode", "LEFT_BOTTOM", TextBox_Left_Bottom.Text);
            INI.WriteIni("PWM_Velocity_Position_Mode", "RIGHT_TOP", TextBox_Right_Top.Text);
            INI.WriteIni("PWM_Velocity_Position_Mode", "RIGHT_BOTTOM", TextBox_Right_Bottom.Text);

            // Exit frame: the 0x55 0x55 header followed by eight 0xFF bytes, the same bytes
            // Button_Return_Click sends.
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

            //关闭程序
            System.Environment.Exit(System.Environment.ExitCode);
        }

        /// <summary>
        /// Parameterless delegate used to queue process_comm_receive on the dispatcher.
        /// </summary>
        public delegate void delegate1();
        //接收委托
        public void comm_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // BeginInvoke queues the read on the UI thread and returns at once. Several events can
            // queue before one runs, so a later call may find no bytes and append an empty string.
            try
            {
                //匿名委托和匿名函数的使用
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new delegate1(process_comm_receive));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads only the bytes buffered at the moment it runs. While paused it still reads them
        /// and drops them, so they do not pile up and later appear all at once after resuming.
        /// </summary>
        public void process_comm_receive()
        {
            // Bytes that arrive after this count is taken are left for the next queued call.
            int n = com1.BytesToRead;
            byte[] buf_rx = new byte[n];

            if (stop_receive_flag == 0)
            {

                try
                {
                    com1.Read(buf_rx, 0, n);//先读取数据
                    //将buf_rx中的数据加到builder的末尾，并以字符串的形式返回
                    builder.Clear();//清除字符串构造器的内容


                    //因为要访问UI资源，所以需要使用invoke方式同步ui.
                    builder.Append(Encoding.ASCII.GetString(buf_rx));
                    // ASCII decoding turns any byte above 0x7F into '?', so only text output
                    // displays faithfully.
                    TextBox_RxWindow.AppendText(builder.ToString());
                    TextBox_RxWindow.ScrollToEnd();

                    //统计接收字符的数量
                    rx_cnt += n;
                    // Counts bytes, not lines; for example, a device sending "123\r\n" adds 5.
                    TextBox_Receive_Cnt.Text = "RX:" + rx_cnt.ToString();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else if (stop_receive_flag == 1)
            {
                // Paused path: the data is consumed and discarded, and this read is not inside the
                // try.
                com1.Read(buf_rx, 0, n);//先读取数据
            }
        }

        /// <summary>
        /// Parses all three boxes, adds the offset only to the position, sends the frame and writes
        /// the three values back. For example, PWM 3000, velocity 200, position 250 and offset -100
        /// send 55 59 0B B8 00 C8 00 00 00 96. Nothing is sent if any box fails to parse.
        /// </summary>
        void Serial_Port_Send_PWM_Velocity_Position_Value_Add(int add_position_value)
        {
            int temp_pwm_value = 0;
            int temp_velocity_value = 0;
            int temp_position_value = 0;
            try
            {
                temp_pwm_value = Int32.Parse(TextBox_PWM.Text);
                temp_velocity_value = Int32.Parse(TextBox_Velocity.Text);
                temp_position_value = Int32.Parse(TextBox_Position.Text);
            }
            catch
            {
                // The timer is started before Show, because Show blocks until the box closes; one
                // second later the timer closes it.
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            temp_position_value += add_position_value;

            buf_tx[0] = 0x55;
            buf_tx[1] = 0x59;
            // Masking with 0xFF keeps each value in 0..255 so Convert.ToByte cannot throw. Only
            // the low 16 bits of PWM and velocity are sent, so a value of -1 would go out as FF
            // FF.
            buf_tx[2] = Convert.ToByte(temp_pwm_value >> 8 & 0xFF);     //高8位
            buf_tx[3] = Convert.ToByte(temp_pwm_value & 0xFF);          //低8位
            buf_tx[4] = Convert.ToByte(temp_velocity_value >> 8 & 0xFF);//高8位
            buf_tx[5] = Convert.ToByte(temp_velocity_value & 0xFF);     //低8位
            // Position goes out as four bytes, most significant first; -1 gives FF FF FF FF and
            // 150 gives 00 00 00 96.
            buf_tx[6] = Convert.ToByte(temp_position_value >> 24 & 0xFF);
            buf_tx[7] = Convert.ToByte(temp_position_value >> 16 & 0xFF);
            buf_tx[8] = Convert.ToByte(temp_position_value >> 8 & 0xFF);
            buf_tx[9] = Convert.ToByte(temp_position_value & 0xFF);
            com1.Write(buf_tx, 0, 10);

            //统计发送字符的数量(共10字节)
            tx_cnt += 10;
            TextBox_Send_Cnt.Text = "TX:" + tx_cnt.ToString();

            // Writing the parsed numbers back normalises the text; for example, "+05" becomes "5".
            TextBox_PWM.Text = temp_pwm_value.ToString();
            TextBox_Velocity.Text = temp_velocity_value.ToString();
            TextBox_Position.Text = temp_position_value.ToString();
        }
        /// <summary>
        /// Sends the given values as they are, with no offset. Afterwards it shows Init_PWM_Value
        /// and Init_Velocity_Value rather than its own parameters; every caller here passes those
        /// two fields, so the boxes match what was sent.
        /// </summary>
        void Serial_Port_Send_PWM_Velocity_Position_Value(int pwm_value,int velocity_value,int position_value)
        {
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x59;
            buf_tx[2] = Convert.ToByte(pwm_value >> 8 & 0xFF);          //高8位
            buf_tx[3] = Convert.ToByte(pwm_value & 0xFF);               //低8位
            buf_tx[4] = Convert.ToByte(velocity_value >> 8 & 0xFF);     //高8位
            buf_tx[5] = Convert.ToByte(velocity_value & 0xFF);          //低8位
            buf_tx[6] = Convert.ToByte(position_value >> 24 & 0xFF);
            buf_tx[7] = Convert.ToByte(position_value >> 16 & 0xFF);
            buf_tx[8] = Convert.ToByte(position_value >> 8 & 0xFF);
            buf_tx[9] = Convert.ToByte(position_value & 0xFF);
            com1.Write(buf_tx, 0, 10);

            //统计发送字符的数量(共10字节)
            tx_cnt += 10;
            TextBox_Send_Cnt.Text = "TX:" + tx_cnt.ToString();

            TextBox_PWM.Text = Init_PWM_Value.ToString();
            TextBox_Velocity.Text = Init_Velocity_Value.ToString();
            TextBox_Position.Text = position_value.ToString();
        }
        private void Button_Zero_Click(object sender, RoutedEventArgs e)
        {
            // Uses the stored limits rather than parsing the boxes, so it still works while a box
            // is empty or holds only "+".
            Serial_Port_Send_PWM_Velocity_Position_Value(Init_PWM_Value, Init_Velocity_Value, 0);//一次发送速度和位置
        }

        /// <summary>
        /// L1 to L5 step the position down by 1, 10, 100, 1000 and 10000; R1 to R5 step it up by
        /// the same amounts.
        /// </summary>
        private void Button_Send_L1_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Position_Value_Add(-1);
        }
        private void Button_Send_L2_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Position_Value_Add(-10);
        }
        private void Button_Send_L3_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Position_Value_Add(-100);
        }
        private void Button_Send_L4_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Position_Value_Add(-1000);
        }
        private void Button_Send_L5_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Position_Value_Add(-10000);
        }
        /// <summary>
        /// The offset comes from the Left_Top preset box and is added to the current position; a
        /// negative preset moves the position the other way.
        /// </summary>
        private void Button_Send_L6_Click(object sender, RoutedEventArgs e)
        {
            int temp_position_value = 0;
            try
            {
                temp_position_value = Int32.Parse(TextBox_Left_Top.Text);
            }
            catch
            {
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Serial_Port_Send_PWM_Velocity_Position_Value_Add(temp_position_value);
        }
        /// <summary>
        /// Same as L6 but takes its offset from the Left_Bottom box.
        /// </summary>
        private void Button_Send_L7_Click(object sender, RoutedEventArgs e)
        {
            int temp_position_value = 0;
            try
            {
                temp_position_value = Int32.Parse(TextBox_Left_Bottom.Text);
            }
            catch
            {
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Serial_Port_Send_PWM_Velocity_Position_Value_Add(temp_position_value);
        }

        /// <summary>
        /// Adds +1; R2 to R5 follow with 10, 100, 1000 and 10000.
        /// </summary>
        private void Button_Send_R1_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Position_Value_Add(1);
        }
        private void Button_Send_R2_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Position_Value_Add(10);
        }
        private void Button_Send_R3_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Position_Value_Add(100);
        }
        private void Button_Send_R4_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Position_Value_Add(1000);
        }
        private void Button_Send_R5_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Position_Value_Add(10000);
        }
        /// <summary>
        /// Same as L6, using the Right_Top preset.
        /// </summary>
        private void Button_Send_R6_Click(object sender, RoutedEventArgs e)
        {
            int temp_position_value = 0;
            try
            {
                temp_position_value = Int32.Parse(TextBox_Right_Top.Text);
            }
            catch
            {
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Serial_Port_Send_PWM_Velocity_Position_Value_Add(temp_position_value);
        }
        /// <summary>
        /// Same as L6, using the Right_Bottom preset.
        /// </summary>
        private void Button_Send_R7_Click(object sender, RoutedEventArgs e)
        {
            int temp_position_value = 0;
            try
            {
                temp_position_value = Int32.Parse(TextBox_Right_Bottom.Text);
            }
            catch
            {
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Serial_Port_Send_PWM_Velocity_Position_Value_Add(temp_position_value);
        }

        /// <summary>
        /// Absolute send of the position box. Parsing also refreshes the stored limits, in order,
        /// so if velocity fails to parse, Init_PWM_Value has already taken the new PWM.
        /// </summary>
        private void Button_Send_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int temp_position_value = Int32.Parse(TextBox_Position.Text);
                Init_PWM_Value = Int32.Parse(TextBox_PWM.Text);
                Init_Velocity_Value = Int32.Parse(TextBox_Velocity.Text);

                Serial_Port_Send_PWM_Velocity_Position_Value(Init_PWM_Value, Init_Velocity_Value, temp_position_value);
            }
            catch
            {
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }
        
        /// <summary>
        /// Sends the negated position; for example, a box showing 500 sends -500, and the box then
        /// shows -500.
        /// </summary>
        private void Button_TSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int temp_position_value = Int32.Parse(TextBox_Position.Text);
                temp_position_value = -temp_position_value;
                Init_PWM_Value = Int32.Parse(TextBox_PWM.Text);
                Init_Velocity_Value = Int32.Parse(TextBox_Velocity.Text);

                Serial_Port_Send_PWM_Velocity_Position_Value(Init_PWM_Value, Init_Velocity_Value, temp_position_value);
            }
            catch
            {
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }

        /// <summary>
        /// Builds a new data source and graph, then turns each whitespace-separated token of the
        /// receive text into a point. The point's x is the token's index, and its y is the token's
        /// integer value.
        /// </summary>
        void Plot_All_Point()
        {
            //画曲线

            ObservableDataSource<Point> source = new ObservableDataSource<Point>();
            // Each call adds a new graph, and datax is replaced, so it is the graph that the
            // return-to-text branch removes.
            datax = ChartPlotter_Data.AddLineGraph(source, Colors.Blue, 2, "位置 ");

            ChartPlotter_Data.Viewport.FitToView();

            //将数据显示到ChartPlotter_Data上
            string s;
            // TextBox.ToString returns the type name, a colon and a space before the text, so the
            // first token here is the type name and not received data.
            s = TextBox_RxWindow.ToString();
            // An empty separator array splits on whitespace, and each run of adjacent separators
            // yields empty tokens.
            string[] tokens = s.Split(new char[0]);
            // x starts at -1 and is increased for every token, including empty ones, so x is the
            // token's position. For example, text "10 20" gives the points (0,10) and (1,20).
            int x = -1;//横坐标值
            int y = 0;//纵坐标值
            Point point;
            // Makes the loop drop the first token, which is the type-name prefix from ToString.
            int first_number_flag = 0;
            foreach (var i in tokens)
            {
                if (first_number_flag == 0)//去掉第一个数，因为一开始设置的TextBox_RxWindow的字符串自带一个0
                {
                    first_number_flag = 1;
                }
                else if ((i != "") && (i != "-"))
                {
                    try
                    {
                        // A token that does not parse gets no point, but still takes an x
                        // position.
                        y = Convert.ToInt32(i);

                        point = new Point(x, y);//转化为Point类型
                        // AppendAsync adds the point through the given dispatcher.
                        source.AppendAsync(Dispatcher, point);//将数据加入到source
                    }
                    catch
                    {
                    }
                }
                x++;
            }
        }

        /// <summary>
        /// The view state lives only in the button's Content, so these two strings must match
        /// exactly what the button displays.
        /// </summary>
        private void Button_Display_Click(object sender, RoutedEventArgs e)
        {
            if (Button_Display.Content.ToString() == "绘制曲线")
            {
                // Receiving is paused before the empty check, so it stays paused with the "继续接收"
                // label even when the plot is refused.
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
                    // The pause, clear and save buttons are disabled while the plot is shown, so
                    // the text being plotted cannot change.
                    Button_Receive_Stop_Start.IsEnabled = false;
                    Button_Receive_Clear.IsEnabled = false;
                    Button_SaveFile.IsEnabled = false;

                    //显示曲线界面，隐藏文本界面
                    TextBox_RxWindow.Visibility = Visibility.Hidden;
                    ChartPlotter_Data.Visibility = Visibility.Visible;

                    // Any exception while plotting is reported with the framework message,
                    // whatever its cause.
                    try
                    {
                        Plot_All_Point();//画图
                    }
                    catch
                    {
                        System.Windows.MessageBox.Show("请先安装最新的.NET框架，再使用本功能", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            //显示文本界面，隐藏曲线界面
            else if (Button_Display.Content.ToString() == "返回文本")
            {
                // Resumes receiving and restores the controls that the plot branch disabled.
                stop_receive_flag = 0;
                Button_Receive_Stop_Start.Content="暂停接收";
                Button_Display.Content = "绘制曲线";
                Button_Receive_Stop_Start.IsEnabled = true;
                Button_Receive_Clear.IsEnabled = true;
                Button_SaveFile.IsEnabled = true;

                //显示文本界面，隐藏曲线界面
                TextBox_RxWindow.Visibility = Visibility.Visible;
                ChartPlotter_Data.Visibility = Visibility.Hidden;

                //清除graph
                ChartPlotter_Data.Children.Remove(datax);
            }
        }

        /// <summary>
        /// Resets only the counter; the text boxes are left as they are.
        /// </summary>
        private void Button_Send_Clear_Click(object sender, RoutedEventArgs e)
        {
            //清除发送计数
            tx_cnt = 0;
            TextBox_Send_Cnt.Text = "TX:" + tx_cnt.ToString();
        }

        /// <summary>
        /// Clears both the count and the text, so a later plot or save starts from empty.
        /// </summary>
        private void Button_Receive_Clear_Click(object sender, RoutedEventArgs e)
        {
            //清除接收计数
            rx_cnt = 0;
            TextBox_Receive_Cnt.Text = "RX:" + rx_cnt.ToString();

            //清空接收文本框
            TextBox_RxWindow.Text = "";
        }

        /// <summary>
        /// Toggles between 0 and 1 and sets the label to the action the next click will take.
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
        /// Saving requires receive to be paused, so the text cannot grow while it is written. An
        /// empty receive box or a cancelled dialog writes nothing.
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
                SaveFileDialog sFileDialog = new Microsoft.Win32.SaveFileDialog();
                sFileDialog.Filter = "文本文档(.txt)|*.txt";
                if (TextBox_RxWindow.Text == string.Empty)
                {
                    StartKiller(1000);
                    MessageBox.Show("要写入的文件内容不能为空！", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);//写入文本编辑框中的内容不能为空
                }
                else
                {
                    if (sFileDialog.ShowDialog() == true)
                    {
                        // The second argument false replaces an existing file, as the save dialog has asked
                        // the user to confirm.
                        try
                        {
                            using (StreamWriter writestream = new StreamWriter(sFileDialog.FileName, false))//保存文件
                            {
                                // WriteLine adds one line break after the whole text.
                                writestream.WriteLine(TextBox_RxWindow.Text);//写入
                            }
                            StartKiller(1000);
                            MessageBox.Show("写入成功,请打开文件查看！", "提示", MessageBoxButton.OK, MessageBoxImage.Information);//写入成功提示
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
            }
        }

        #region //导入DLL中为了弹出不能自动关闭的弹窗
        /// <summary>
        /// A null class name makes FindWindow match any top-level window with the given title.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);//找到程序MessageBox的窗口句柄

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        #endregion

        #region //弹窗要消掉到时间才消失
        /// <summary>
        /// Arms a timer that tries once, after tim milliseconds, to close a window titled "提示". It
        /// must be started before the blocking MessageBox.Show call.
        /// </summary>
        private void StartKiller(int tim)//消除提示框,1000表示1s后消除
        {
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.Interval = tim;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Tick);
            timer.Start();
        }
        /// <summary>
        /// Runs on a thread-pool thread, which is why the box can be closed while Show blocks the
        /// UI thread. Stopping the timer here limits it to a single attempt.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            KillMessageBox();
            System.Timers.Timer timer = (System.Timers.Timer)sender;
            timer.Stop();
        }
        /// <summary>
        /// Closes the first top-level window with that title, whichever code showed it; if none
        /// exists, nothing happens.
        /// </summary>
        private void KillMessageBox()
        {
            IntPtr ptr = FindWindow(null, "提示");  // MessageBox的窗口句柄利用FindWindow函数进行查找.
            if (ptr != IntPtr.Zero)// 进行非空判断，万一程序啊没有找到窗口就可能返回一个空指针
            {
                // 找到非空窗口后，然后使用PostMessage进行信息投递，给第一个参数中句柄指向的窗口所在的线程里的消息队列一个WM_CLOSE消息，要求关闭窗口。
                PostMessage(ptr, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }
        #endregion

        #region //TextBox_Position Position区的文本框输入值从int.MinValue~int.MaxValue，单个字符只能输入数字（和减号）
        /// <summary>
        /// Clamps PWM to 0..5000 and stores it; for example, "6000" becomes "5000" and "-3" becomes
        /// "0". Setting Text raises this event again, this time with valid text. Empty and "+" are
        /// left alone so typing can go on, and the stored value keeps its old number; "-" is reset
        /// to "0" with a warning.
        /// </summary>
        private void TextBox_PWM_TextChanged(object sender, TextChangedEventArgs e)
        {
            int pwm_value = 0;

            try
            {
                pwm_value = Int32.Parse(TextBox_PWM.Text);//Text[]为Unicode类型，Int32.Parse为static方法Int32类型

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
                Init_PWM_Value = pwm_value;
            }
            catch
            {
                if ((TextBox_PWM.Text != "") && ((TextBox_PWM.Text != "+")))  //排除掉空和正号
                {
                    TextBox_PWM.Text = "0";
                    TextBox_PWM.Select(TextBox_PWM.Text.Length, 0);
                    StartKiller(1000);//1000ms关闭弹窗
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Same as the PWM handler, but clamps to 0..32767, which fits the two velocity bytes as a
        /// non-negative signed 16-bit value.
        /// </summary>
        private void TextBox_Velocity_TextChanged(object sender, TextChangedEventArgs e)
        {
            int velocity_value = 0;

            try
            {
                velocity_value = Int32.Parse(TextBox_Velocity.Text);//Text[]为Unicode类型，Int32.Parse为static方法Int32类型

                if (velocity_value >= 32767)
                {
                    velocity_value = 32767;
                    TextBox_Velocity.Text = velocity_value.ToString();
                    TextBox_Velocity.Select(TextBox_Velocity.Text.Length, 0);
                }
                else if (velocity_value < 0)
                {
                    velocity_value = 0;
                    TextBox_Velocity.Text = velocity_value.ToString();
                    TextBox_Velocity.Select(TextBox_Velocity.Text.Length, 0);
                }
                Init_Velocity_Value = velocity_value;
            }
            catch
            {
                if ((TextBox_Velocity.Text != "") && ((TextBox_Velocity.Text != "+")))  //排除掉空和正号
                {
                    TextBox_Velocity.Text = "0";
                    TextBox_Velocity.Select(TextBox_Velocity.Text.Length, 0);
                    StartKiller(1000);//1000ms关闭弹窗
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
        }

        /// <summary>
        /// Unlike the other boxes, this one does not store the value, and it also lets a lone "-"
        /// through so negative numbers can be typed. Text outside the Int32 range, such as
        /// 3000000000, fails Parse and is reset to "0" with a warning.
        /// </summary>
        private void TextBox_Position_TextChanged(object sender, TextChangedEventArgs e)
        {
            int position_value = 0;

            try
            {
                position_value = Int32.Parse(TextBox_Position.Text);//Text[]为Unicode类型，Int32.Parse为static方法Int32类型

                if (position_value >= Int32.MaxValue)
                {
                    position_value = Int32.MaxValue;
                    TextBox_Position.Text = position_value.ToString();
                    TextBox_Position.Select(TextBox_Position.Text.Length, 0);
                }
                else if (position_value < Int32.MinValue)
                {
                    position_value = Int32.MinValue;
                    TextBox_Position.Text = position_value.ToString();
                    TextBox_Position.Select(TextBox_Position.Text.Length, 0);
                }
            }
            catch
            {
                if ((TextBox_Position.Text != "-") && (TextBox_Position.Text != "") && ((TextBox_Position.Text != "+")))  //排除掉字符1个负号和正号
                {
                    TextBox_Position.Text = "0";
                    TextBox_Position.Select(TextBox_Position.Text.Length, 0);
                    StartKiller(1000);//1000ms关闭弹窗
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
        }

        /// <summary>
        /// Enter in the position box does the same absolute send as Button_Send.
        /// </summary>
        private void TextBox_Position_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            { 
                try
                {
                    int temp_position_value = Int32.Parse(TextBox_Position.Text);
                    Init_PWM_Value = Int32.Parse(TextBox_PWM.Text);
                    Init_Velocity_Value = Int32.Parse(TextBox_Velocity.Text);

                    Serial_Port_Send_PWM_Velocity_Position_Value(Init_PWM_Value, Init_Velocity_Value, temp_position_value);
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
        /// Enter in the velocity box does the same absolute send.
        /// </summary>
        private void TextBox_Velocity_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    int temp_position_value = Int32.Parse(TextBox_Position.Text);
                    Init_PWM_Value = Int32.Parse(TextBox_PWM.Text);
                    Init_Velocity_Value = Int32.Parse(TextBox_Velocity.Text);

                    Serial_Port_Send_PWM_Velocity_Position_Value(Init_PWM_Value, Init_Velocity_Value, temp_position_value);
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
        /// Enter in the PWM box does the same absolute send.
        /// </summary>
        private void TextBox_PWM_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    int temp_position_value = Int32.Parse(TextBox_Position.Text);
                    Init_PWM_Value = Int32.Parse(TextBox_PWM.Text);
                    Init_Velocity_Value = Int32.Parse(TextBox_Velocity.Text);

                    Serial_Port_Send_PWM_Velocity_Position_Value(Init_PWM_Value, Init_Velocity_Value, temp_position_value);
                }
                catch
                {
                    StartKiller(1000);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
        }
        #endregion

        #region //延时子程序
        //****************************延时子程序
        void delay_ms(int tim)
        {
            // Blocks the calling thread in a busy loop until the timer's Elapsed handler, running
            // on a thread-pool thread, clears delay_flag. Called from the UI thread, it freezes
            // the window for about tim milliseconds.
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.Interval = tim;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Tick_For_delay_ms);
            timer.Start();

            delay_flag = 1;

            while (delay_flag == 1)
            {

            }
        }
        /// <summary>
        /// Stopping the timer keeps it from firing again and restarting the wait.
        /// </summary>
        private void Timer_Tick_For_delay_ms(object sender, EventArgs e)
        {
            delay_flag = 0;
            System.Timers.Timer timer = (System.Timers.Timer)sender;
            timer.Stop();
        }
        //****************************延时子程序
        #endregion

        private void Button_Return_Click(object sender, RoutedEventArgs e)
        {
            // Saves the same keys as the Unloaded handler before leaving for ChoiceWindow.
            INI.WriteIni("PWM_Velocity_Position_Mode", "PWM", TextBox_PWM.Text);
            INI.WriteIni("PWM_Velocity_Position_Mode", "Velocity", TextBox_Velocity.Text);
            INI.WriteIni("PWM_Velocity_Position_Mode", "LEFT_TOP", TextBox_Left_Top.Text);
            INI.WriteIni("PWM_Velocity_Position_Mode", "LEFT_BOTTOM", TextBox_Left_Bottom.Text);
            INI.WriteIni("PWM_Velocity_Position_Mode", "RIGHT_TOP", TextBox_Right_Top.Text);
            INI.WriteIni("PWM_Velocity_Position_Mode", "RIGHT_BOTTOM", TextBox_Right_Bottom.Text);

            //打开设置窗口
            ChoiceWindow choiceWindow = new ChoiceWindow(com1, this_driver_version);
            // Hiding rather than closing leaves the window loaded; closing it would run the
            // Unloaded handler, which ends the process.
            this.Hide();

            //取消订阅接收函数
            com1.DataReceived -= new SerialDataReceivedEventHandler(comm_DataReceived);

            // The handler has been removed, so this window no longer reads the port; removal works
            // with a new delegate because delegates compare equal by target and method.
            delay_ms(100);
            //缓冲100ms，防止下面的退出解锁指令失效


            buf_tx[0] = 0x55;
            // Exit frame: the 0x55 0x55 header followed by eight 0xFF bytes, as in the Unloaded
            // handler.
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


            // ChoiceWindow is shown only after this wait, so the exit frame goes out before the
            // next window starts using the port.
            delay_ms(200);
            //缓冲200ms，防止发送指令太快，从站来不及回复
            choiceWindow.Show();
        }

    }
}
