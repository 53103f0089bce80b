/*
 * A WPF window that sends speed commands over a serial port and shows, counts, plots and saves the
 * ASCII text coming back. Every command is a 10-byte frame carrying the current PWM limit and a
 * signed velocity, built in Serial_Port_Send_PWM_Velocity_Value. Preset buttons, the Send buttons
 * and Enter in either text box all reach that method. Incoming bytes arrive on the port's event
 * thread and are handed to the UI thread through the Dispatcher. Reception can be paused, and the
 * receive text can be plotted or saved. Warning boxes titled "提示" are closed by a timer after
 * about a second. Leaving the window sends a zero command, then a frame of 0x55 0x55 and eight
 * 0xff bytes, before the choice window is shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Timers;
using Microsoft.Win32;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;




namespace SyvoRio
{
    /// <summary>
    /// A4_PWM_Velocity_Mode_Window.xaml 的交互逻辑
    /// </summary>
    public partial class A4_PWM_Velocity_Mode_Window : Window
    {
        /// <summary>
        /// The port comes in from the caller and is handed on unchanged to ChoiceWindow on return,
        /// so this window shares it rather than owning it; it never opens or closes it.
        /// </summary>
        private SerialPort com1;
        /// <summary>
        /// Kept only so it can be passed back to ChoiceWindow in Button_Return_Click.
        /// </summary>
        private String this_driver_version;

        public const int WM_CLOSE = 0x0010;//定义关闭消息

        /// <summary>
        /// Running byte totals shown as "RX:n" and "TX:n". Each sent frame adds 10 to the TX total;
        /// both are reset by their Clear buttons.
        /// </summary>
        private int rx_cnt = 0;
        private int tx_cnt = 0;
        /// <summary>
        /// Receive state: 0 shows incoming text, 1 reads and drops it. It is set to 1 by the pause
        /// button, by plotting and in order to save.
        /// </summary>
        private int stop_receive_flag = 0;

        /// <summary>
        /// PWM limit placed in bytes 2–3 of every frame. It is kept in the range 0..5000 by
        /// TextBox_PWM_TextChanged and re-read from the box before each typed send.
        /// </summary>
        private int Init_PWM_Value = 0;

        /// <summary>
        /// One buffer serves both frame kinds. Each sender overwrites all 10 bytes before writing,
        /// so no stale bytes leak between frames.
        /// </summary>
        private Byte[] buf_tx = new Byte[10];
        private StringBuilder builder = new StringBuilder();

        /// <summary>
        /// Holds the graph added by the last plot so that returning to the text view can remove it.
        /// </summary>
        private LineGraph datax = new LineGraph();

        public delegate void delegate1();


        /// <summary>
        /// Restores the saved PWM limit, puts the cursor at the end of the velocity box and hooks
        /// the receive handler. The handler must be detached again before another window takes the
        /// port.
        /// </summary>
        public A4_PWM_Velocity_Mode_Window(SerialPort comx, String driver_version)
        {
            InitializeComponent();
            com1 = comx;
            try
            {
                // If the port is not open this throws. The message is shown, but construction
                // carries on.
                com1.DiscardInBuffer();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            this_driver_version = driver_version;
            TextBox_PWM.Text = INI.ReadIni("PWM_Velocity_Mode", "PWM");
            TextBox_Velocity.Focus();//获取焦点  
            TextBox_Velocity.Select(TextBox_Velocity.Text.Length, 0);//设置光标的位置到文字最后 
            try
            {
                // If the saved text does not parse, Init_PWM_Value stays 0 until the PWM box gets
                // a valid number.
                Init_PWM_Value = int.Parse(TextBox_PWM.Text);
            }
            catch
            {
                MessageBox.Show("初始化的“PWM限制值”非法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            com1.NewLine = "/r/n";
            com1.RtsEnable = true;
            com1.ReadExisting();//清空缓存区（防止残留在缓存中的值干扰）
            // Subscribed last, so bytes left over from before were already drained by ReadExisting
            // and never reach the receive box.
            com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
        }

        private void A4_PWM_Velocity_Mode_Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Saves the PWM text so the next constructor can restore it.
            INI.WriteIni("PWM_Velocity_Mode", "PWM", TextBox_PWM.Text);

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
            this.com1.Write(buf_tx, 0, 10);//发送另一个模式复位指令

            // Ends the whole process, so unloading this window closes the application rather than
            // going back to ChoiceWindow.
            Environment.Exit(Environment.ExitCode);
        }

        //串口数据接收事件（转到界面线程处理）
        public void comm_DataReceived(Object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // DataReceived is raised on a pool thread, and text boxes may only be touched on
                // the UI thread, so the work is queued there. Several events can queue several
                // calls, and a later call may then find nothing to read.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new delegate1(process_comm_receive));//调用进程里的主函数 process_comm_receive()
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        public void process_comm_receive()
        {
            // Only the bytes present at this moment are read; anything arriving afterwards is left
            // for the next queued call.
            int iCount = com1.BytesToRead;
            Byte[] arrByte = new Byte[iCount];

            if (stop_receive_flag == 0)
            {
                try
                {
                    com1.Read(arrByte, 0, iCount);
                    builder.Clear();
                    // ASCII decoding turns any byte above 0x7F into '?'. The builder is cleared
                    // first, so it holds just this chunk.
                    builder.Append(Encoding.ASCII.GetString(arrByte));
                    TextBox_RxWindow.AppendText(builder.ToString());
                    TextBox_RxWindow.ScrollToEnd();//滚动至最后一行

                    rx_cnt += iCount;
                    TextBox_Receive_Cnt.Text = "RX:" + rx_cnt.ToString();

                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else if (stop_receive_flag == 1)//暂停接收
            {
                // While paused, the bytes are still read so they do not pile up in the driver
                // buffer and flood the box on resume. This read is outside the try.
                com1.Read(arrByte, 0, iCount);
            }
        }

        /// <summary>
        /// Frame layout: 0x55, 0x58, PWM high and low bytes, velocity high and low bytes, then four
        /// zero bytes. Only the low 16 bits of each value are sent. For example, PWM 5000 = 0x1388
        /// gives 13 88, and velocity -1000 (two's complement 0xFC18) gives FC 18.
        /// </summary>
        private void Serial_Port_Send_PWM_Velocity_Value(int pwm_value, int velocity_value)
        {

            buf_tx[0] = (Byte)0x55;
            buf_tx[1] = (Byte)0x58;
            buf_tx[2] = Convert.ToByte((pwm_value >> 8) & 0xff);
            buf_tx[3] = Convert.ToByte((pwm_value) & 0xff);
            buf_tx[4] = Convert.ToByte((velocity_value >> 8) & 0xff);
            buf_tx[5] = Convert.ToByte((velocity_value) & 0xff);
            buf_tx[6] = 0x00;
            buf_tx[7] = 0x00;
            buf_tx[8] = 0x00;
            buf_tx[9] = 0x00;

            com1.Write(buf_tx, 0, 10);
            tx_cnt += 10;
            TextBox_Send_Cnt.Text = "TX:" + tx_cnt.ToString();

            // Echoing the value into the velocity box shows which preset was sent. The echo also
            // re-runs TextBox_Velocity_TextChanged.
            TextBox_Velocity.Text = velocity_value.ToString();
        }






        private void Button_Zero_Click(object sender, RoutedEventArgs e)
        {

            // Presets use the stored Init_PWM_Value rather than re-reading the PWM box.
            // TextChanged keeps it in step whenever the box holds a valid number.
            Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, 0);
        }

        private void Button_Send_L1_Click(object sender, RoutedEventArgs e)
        {
            // The L buttons send -1000 to -9000 in steps of 1000; the R buttons further down send
            // the same magnitudes as positive values.
            Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, -1000);
        }

        private void Button_Send_L2_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, -2000);
        }

        private void Button_Send_L3_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, -3000);
        }

        private void Button_Send_L4_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, -4000);
        }

        private void Button_Send_L5_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, -5000);
        }

        private void Button_Send_L6_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, -6000);
        }

        private void Button_Send_L7_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, -7000);
        }

        private void Button_Send_L8_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, -8000);
        }

        private void Button_Send_L9_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, -9000);
        }


        private void Button_Send_R1_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, 1000);
        }

        private void Button_Send_R2_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, 2000);
        }

        private void Button_Send_R3_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, 3000);
        }

        private void Button_Send_R4_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, 4000);
        }

        private void Button_Send_R5_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, 5000);

        }

        private void Button_Send_R6_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, 6000);
        }

        private void Button_Send_R7_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, 7000);
        }

        private void Button_Send_R8_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, 8000);
        }

        private void Button_Send_R9_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, 9000);
        }
        /// 正常发送
        private void Button_Send_Click(object sender, RoutedEventArgs e)
        {
            int temp;
            try
            {
                // Both boxes are parsed before anything is written. If either parse fails, no
                // frame is sent. If only the PWM parse fails, Init_PWM_Value keeps its old value.
                temp = int.Parse(TextBox_Velocity.Text);
                Init_PWM_Value = int.Parse(TextBox_PWM.Text);
                Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, temp);
            }
            catch
            {
                // The close timer is started before Show because Show blocks until the box is
                // dismissed; about a second later the timer closes it.
                StartKiller(1000);
                System.Windows.MessageBox.Show("输入的数值不合法！请重新输入。", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
        }
        private void Button_TSend_Click(object sender, RoutedEventArgs e)
        {
            int temp;
            try
            {
                temp = int.Parse(TextBox_Velocity.Text);
                // Same as Send, but the typed velocity is negated before sending: 1500 becomes
                // -1500, sent as FA 24.
                temp = -temp;
                Init_PWM_Value = int.Parse(TextBox_PWM.Text);
                Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, temp);
            }
            catch
            {
                StartKiller(1000);
                System.Windows.MessageBox.Show("输入的数值不合法！请重新输入。", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
        }

        /// 限制 PWM 输入值
        private void TextBox_PWM_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clamps the PWM box to 0..5000 and stores the result. Writing the clamped text
            // re-enters this handler with an in-range value, so the recursion stops after one
            // step. For example, typing 7000 becomes 5000.
            int temp = 0;
            try
            {
                temp = int.Parse(TextBox_PWM.Text);
                if (temp >= 5000)
                {
                    temp = 5000;
                    TextBox_PWM.Text = temp.ToString();
                    TextBox_PWM.Select(TextBox_PWM.Text.Length, 0);//设置光标的位置到文字最后 
                }
                else if (temp < 0)
                {
                    temp = 0;
                    TextBox_PWM.Text = temp.ToString();
                    TextBox_PWM.Select(TextBox_PWM.Text.Length, 0);//设置光标的位置到文字最后 
                }
                Init_PWM_Value = temp;
            }
            catch
            {
                // An empty box or a lone "+" is left alone as an unfinished entry, and
                // Init_PWM_Value keeps its previous value. Any other unparsable text, including a
                // lone "-", is reset to "0" with a warning.
                if (TextBox_PWM.Text != "" && TextBox_PWM.Text != "+")
                {
                    TextBox_PWM.Text = "0";
                    TextBox_PWM.Select(TextBox_PWM.Text.Length, 0);//设置光标的位置到文字最后 
                    StartKiller(1000);
                    System.Windows.MessageBox.Show("输入的数值不合法！请重新输入。", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                }
            }


        }

        /// 限制 Velocity 输入值
        private void TextBox_Velocity_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clamps the velocity box to the signed 16-bit range; -(30000 + 2768 + 1) is -32769,
            // so anything at or below it becomes -32768. Unlike the PWM handler, nothing is stored
            // here: the velocity is parsed again at send time.
            int temp = 0;
            try
            {
                temp = int.Parse(TextBox_Velocity.Text);
                if (temp >= 32767)
                {
                    temp = 32767;
                    TextBox_Velocity.Text = (32767).ToString();
                    TextBox_Velocity.Select(TextBox_Velocity.Text.Length, 0);//设置光标的位置到文字最后 
                }
                else if (temp <= -(30000 + 2768 + 1))
                {
                    temp = -32768;
                    TextBox_Velocity.Text = (-32768).ToString();
                    TextBox_Velocity.Select(TextBox_Velocity.Text.Length, 0);//设置光标的位置到文字最后 
                }
            }
            catch
            {
                // Lone "-", "+" and empty are exempt here so a negative number can be typed.
                // Numbers too long for int also land here and are reset to "0".
                if (TextBox_Velocity.Text != "-" && TextBox_Velocity.Text != "" && TextBox_Velocity.Text != "+")
                {
                    TextBox_Velocity.Text = "0";
                    TextBox_Velocity.Select(TextBox_Velocity.Text.Length, 0);//设置光标的位置到文字最后 
                    StartKiller(1000);
                    System.Windows.MessageBox.Show("输入的数值不合法！请重新输入。", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                }
            }
        }
        /// <summary>
        /// Plots each whitespace-separated number in the receive box against its token position.
        /// TextBox.ToString returns the type name, a colon, then the text. The first token is that
        /// name, and the flag skips it.
        /// </summary>
        private void Plot_All_Point()
        {
            var dataSource = new ObservableDataSource<Point>();
            datax = ChartPlotter_Data.AddLineGraph(dataSource, Colors.Blue, 2, "速度 ");
            ChartPlotter_Data.Viewport.FitToView();
            string text = TextBox_RxWindow.ToString();
            string[] tokens = text.Split();
            // x starts at -1 so the first data token lands at 0. For the text "10 20", the tokens
            // are the type name, "10" and "20", giving points (0,10) and (1,20).
            int x = -1;
            int y = 0;
            Point point;
            int flag = 0;
            foreach (string token in tokens)
            {
                if (flag == 0)
                {
                    flag = 1;
                }
                else if (token != "" && token != "-")
                {
                    try
                    {
                        // A token that is not a number is not plotted, but still advances x.
                        y = System.Convert.ToInt32(token);
                        point = new Point(x, y);
                        dataSource.AppendAsync(Dispatcher, point);
                    }
                    catch { }
                }
                // Empty tokens from repeated whitespace also advance x, so "10  20" plots (0,10)
                // and (2,20).
                x++;
            }
        }
        private void Button_Display_Click(object sender, RoutedEventArgs e)
        {
            // The button's label is the view state. The strings compared here must match the
            // strings assigned in the other branch, or the toggle stops working.
            if (Button_Display.Content.ToString() == "绘制曲线")
            {
                // Reception is paused before plotting so the text cannot change mid-parse. It
                // stays paused even when the box turns out to be empty.
                stop_receive_flag = 1;
                Button_Receive_Stop_Start.Content = "继续接收";
                if (TextBox_RxWindow.Text == string.Empty)
                {
                    StartKiller(1000);
                    System.Windows.MessageBox.Show("文本内容为空!", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                }
                else
                {
                    Button_Display.Content = "返回文本";
                    // Buttons that would pause, clear or save the text are disabled while the
                    // chart is showing.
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
                        // Any exception from plotting is reported with this one fixed message,
                        // whatever its cause.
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
                TextBox_RxWindow.Visibility = System.Windows.Visibility.Visible;
                ChartPlotter_Data.Visibility = System.Windows.Visibility.Hidden;
                // Removes the previous graph, so plotting again does not stack a second line on
                // the chart.
                ChartPlotter_Data.Children.Remove(datax);
                return;
            }
        }
        private void Button_Send_Clear_Click(object sender, RoutedEventArgs e)
        {
            tx_cnt = 0;
            TextBox_Send_Cnt.Text = "TX:0";
        }

        private void Button_Receive_Clear_Click(object sender, RoutedEventArgs e)
        {
            rx_cnt = 0;
            TextBox_Receive_Cnt.Text = "RX:0";
            // Clearing the receive count also empties the text, so the count and the text stay in
            // agreement.
            TextBox_RxWindow.Text = "";
        }

        private void Button_Receive_Stop_Start_Click(object sender, RoutedEventArgs e)
        {
            if (stop_receive_flag == 0)//正在接收 ->暂停接收
            {
                stop_receive_flag = 1;
                Button_Receive_Stop_Start.Content = "继续接收";
            }
            else if (stop_receive_flag == 1)//暂停接收 -> 继续接收
            {
                stop_receive_flag = 0;
                Button_Receive_Stop_Start.Content = "暂停接收";
            }
            else return;
        }

        private void Button_SaveFile_Click(object sender, RoutedEventArgs e)
        {
            // Saving requires reception to be paused, so the text is not appended to while it is
            // being written.
            if (stop_receive_flag == 0)
            {
                StartKiller(1000);
                System.Windows.MessageBox.Show("请先点击暂停接收，再执行保存文本操作!", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.Filter = "文本文档(.txt)|*.txt";

            if (TextBox_RxWindow.Text == string.Empty)
            {
                StartKiller(1000);
                System.Windows.MessageBox.Show("要写入的文件内容不能为空！", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }
            // ShowDialog returns a nullable bool. Only an explicit confirm, which gives true,
            // writes the file.
            if (sfd.ShowDialog() == true)
            {
                // The second argument false replaces an existing file, as the save dialog has asked
                // the user to confirm.
                try
                {
                    using (StreamWriter sw = new StreamWriter(sfd.FileName, false))
                    {
                        // WriteLine appends one line break after the text. StreamWriter's default
                        // encoding is UTF-8 without a byte-order mark.
                        sw.WriteLine(TextBox_RxWindow.Text);
                    }

                    StartKiller(1000);
                    System.Windows.MessageBox.Show("写入成功,请打开文件查看！", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
            else return;
        }

        ///
        /// msgbox自动关闭
        ///
        //查询标题为“提示”的Win32窗口，找到则返回句柄，找不到返回 IntPtr.Zero
        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr FindWindow(String lpClassName, String lpWindowName);
        //启动定时器，到时后关闭提示框
        private void StartKiller(int tim)
        {
            // A fresh timer is made per call. It ticks on a pool thread and by default would
            // repeat, so Timer_Tick stops it after the first tick. It closes whatever "提示" window
            // exists then, which may not be the one shown after this call.
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.Interval = tim;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Tick);
            timer.Start();
        }
        //定时器关闭未操作提示框
        private void Timer_Tick(object sender, EventArgs e)
        {
            // This runs on the timer thread. It uses only Win32 calls and no WPF objects, so it
            // does not go through the Dispatcher.
            KillMessageBox();
            ((System.Timers.Timer)sender).Stop();
        }

        private void KillMessageBox()
        {
            //查找标题为"提示"的窗口，找到则发送关闭消息
            IntPtr ptrWnd = FindWindow(null, "提示");
            // If the user already closed the box, FindWindow returns zero and nothing is posted.
            if (ptrWnd != IntPtr.Zero)
            {
                // WM_CLOSE asks the box to close, just as its close button would; PostMessage does
                // not wait for that to happen.
                PostMessage(ptrWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }

        //PostMessage 将消息放入 hWnd 指定窗口的消息队列并立即返回
        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);



        /// <summary>
        /// Pressing Enter in the velocity box does exactly what the Send button does.
        /// </summary>
        private void TextBox_Velocity_KeyDown(object sender, KeyEventArgs e)
        {
            int temp;
            if (e.Key == Key.Return)
            {
                try
                {
                    temp = int.Parse(TextBox_Velocity.Text);
                    Init_PWM_Value = int.Parse(TextBox_PWM.Text);
                    Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, temp);
                }
                catch
                {
                    StartKiller(1000);
                    System.Windows.MessageBox.Show("输入的数值不合法！请重新输入。", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Pressing Enter in the PWM box also sends, using the current velocity text.
        /// </summary>
        private void TextBox_PWM_KeyDown(object sender, KeyEventArgs e)
        {
            int temp;
            if (e.Key == Key.Return)
            {
                try
                {
                    temp = int.Parse(TextBox_Velocity.Text);
                    Init_PWM_Value = int.Parse(TextBox_PWM.Text);
                    Serial_Port_Send_PWM_Velocity_Value(Init_PWM_Value, temp);
                }
                catch
                {
                    StartKiller(1000);
                    System.Windows.MessageBox.Show("输入的数值不合法！请重新输入。", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// volatile makes the busy loop in delay_ms re-read the flag that the timer thread clears.
        /// </summary>
        volatile int delay_flag = 0;
        /// <summary>
        /// Blocks the calling thread, here the UI thread, by spinning until the timer clears the
        /// flag. While it waits, no window messages or queued receive calls are handled.
        /// </summary>
        private void delay_ms(int tim)
        {
            System.Timers.Timer timer = new System.Timers.Timer();//延时，用于发送指令后等待返回
            timer.Interval = tim;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Tick_For_delay_ms);
            timer.Start();
            delay_flag = 1;
            while (delay_flag == 1) ;//阻塞状态下等 delay_flag 标志位被定时器中断置 0
        }

        private void Timer_Tick_For_delay_ms(object sender, EventArgs e)
        {
            delay_flag = 0;
            ((System.Timers.Timer)sender).Stop();
        }
        /// <summary>
        /// Order matters: save the PWM limit, hide, detach the receive handler, send a zero PWM and
        /// velocity frame, wait 100 ms, send the 0x55 0x55 frame, wait 200 ms, then show the choice
        /// window.
        /// </summary>
        private void Button_Return_Click(object sender, RoutedEventArgs e)
        {
            INI.WriteIni("PWM_Velocity_Mode", "PWM", TextBox_PWM.Text);//保存当前 PWM 输入框值 到INI
            ChoiceWindow choiceWindow = new ChoiceWindow(com1, this_driver_version);
            // Hide does not unload the window, so the Unloaded handler, which ends the process,
            // does not run here.
            Hide();//隐藏这个窗体

            // A new delegate for the same method on the same instance compares equal, so this
            // removes the handler added in the constructor.
            com1.DataReceived -= new SerialDataReceivedEventHandler(comm_DataReceived);//注销 com1 接受处理函数
            Serial_Port_Send_PWM_Velocity_Value(0, 0);//发送 PWM 与 速度都置 0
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
            com1.Write(buf_tx, 0, 10);//发送另一个模式复位指令
            delay_ms(200);
            choiceWindow.Show();
        }
    }
}
