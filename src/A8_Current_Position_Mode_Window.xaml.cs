/*
 * A WPF window that drives a device over a serial port, which it receives from its creator and
 * hands on to ChoiceWindow. It sends ten-byte frames carrying a current limit and a 32-bit
 * position, and shows the bytes the port returns either as text or as a plotted curve. Button and
 * Enter-key handlers read the current and position boxes and pass the values to two send methods,
 * which fill the shared buf_tx and write it to the port. The TX/RX counters and stop_receive_flag
 * are shared by the send, receive, plot and save paths. The current limit and four preset offsets
 * are loaded from the INI section Current_Position_Mode on construction and written back when the
 * window is left. Warning boxes titled 提示 are closed after about a second by a timer that posts
 * WM_CLOSE.
 */
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace SyvoRio
{
    public partial class A8_Current_Position_Mode_Window : Window
    {
        /// <summary>
        /// Port owned by the caller; this window subscribes to its DataReceived only while it is
        /// active, and passes the same instance to ChoiceWindow on return.
        /// </summary>
        private SerialPort com1;
        private string this_driver_version;
        public delegate void delegate1();
        /// <summary>
        /// FindWindow and PostMessage let the timer close a message box by its caption, because
        /// MessageBox.Show blocks the UI thread until the box is dismissed.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = CharSet.Auto)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        public const int WM_CLOSE = 0x10;

        /// <summary>
        /// Running byte counts shown as "RX:n" and "TX:n"; the two clear buttons reset them
        /// independently.
        /// </summary>
        private int rx_cnt = 0;
        private int tx_cnt = 0;
        /// <summary>
        /// 0 means received bytes are appended to the text window; 1 means they are still read from
        /// the port but discarded, which keeps the text fixed for plotting and saving.
        /// </summary>
        private int stop_receive_flag = 0;
        /// <summary>
        /// Current limit used in every frame sent. Keeps 0 if the stored INI value fails to parse,
        /// and is updated by the current box's TextChanged handler and before each absolute send.
        /// </summary>
        private int Init_Current_Value=0;
        /// <summary>
        /// A single frame buffer reused by every sender; each send overwrites all ten bytes before
        /// writing, so no bytes from an earlier frame carry over.
        /// </summary>
        byte[] buf_tx = new byte[10];
        StringBuilder builder = new StringBuilder();
        /// <summary>
        /// Holds the graph added by Plot_All_Point so that the "返回文本" branch can remove it from the
        /// plotter again.
        /// </summary>
        LineGraph datax = new LineGraph();
        /// <summary>
        /// Set to 1 by delay_ms and cleared to 0 on a timer thread; the busy-wait depends on
        /// volatile so that it sees the change.
        /// </summary>
        volatile int delay_flag=0;

        public A8_Current_Position_Mode_Window(SerialPort comx, string driver_version)
        {
            InitializeComponent();
            com1 = comx;

            try
            {
                // Drops bytes that were buffered before this window took the port, so output from
                // the previous screen is not shown here.
                com1.DiscardInBuffer();//void SerialPort.DiscardInBuffer()丢弃接收缓冲区的数据。
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            this_driver_version = driver_version;//保存上次版本号

            TextBox_Position.Focus();
            TextBox_Position.Select(TextBox_Position.Text.Length, 0);

            // Section and key names must match those written in the Unloaded and Return handlers,
            // or saved settings will not reload.
            TextBox_Current.Text = INI.ReadIni("Current_Position_Mode", "Current");
            TextBox_Left_Top.Text = INI.ReadIni("Current_Position_Mode", "LEFT_TOP");
            TextBox_Left_Bottom.Text = INI.ReadIni("Current_Position_Mode", "LEFT_BOTTOM");
            TextBox_Right_Top.Text = INI.ReadIni("Current_Position_Mode", "RIGHT_TOP");
            TextBox_Right_Bottom.Text = INI.ReadIni("Current_Position_Mode", "RIGHT_BOTTOM");

            try
            {
                // An empty or non-numeric stored value shows a warning and leaves
                // Init_Current_Value at 0.
                Init_Current_Value = int.Parse(TextBox_Current.Text);
            }
            catch
            {
                MessageBox.Show("初始化的“电流限制值”非法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            com1.NewLine = "/r/n";
            com1.RtsEnable = true;
            // The handler is attached only after this last drain, so only data that arrives from
            // now on reaches the text window.
            com1.ReadExisting();
            com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
        }

        private void A8_Current_Position_Mode_Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Saves the same five INI keys as Button_Return_Click before the process exits.
            INI.WriteIni("Current_Position_Mode", "Current", TextBox_Current.Text);
            INI.WriteIni("Current_Position_Mode", "LEFT_TOP", TextBox_Left_Top.Text);
            INI.WriteIni("Current_Position_Mode", "LEFT_BOTTOM", TextBox_Left_Bottom.Text);
            INI.WriteIni("Current_Position_Mode", "RIGHT_TOP", TextBox_Right_Top.Text);
            INI.WriteIni("Current_Position_Mode", "RIGHT_BOTTOM", TextBox_Right_Bottom.Text);

            // Final frame: 0x55, 0x55, then eight 0xFF bytes. It is written once more before
            // Environment.Exit ends the whole process, not only this window.
            buf_tx[0] = 0x55; buf_tx[1] = 0x55;
            buf_tx[2] = 0xff; buf_tx[3] = 0xff;
            buf_tx[4] = 0xff; buf_tx[5] = 0xff; buf_tx[6] = 0xff; buf_tx[7] = 0xff;
            buf_tx[8] = 0xff; buf_tx[9] = 0xff;

            com1.Write(buf_tx, 0, 10);

            System.Environment.Exit(System.Environment.ExitCode);
        }

        //接收时触发中断
        public void comm_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // DataReceived runs on a thread-pool thread, so reading and UI updates are queued
                // to the window's Dispatcher. Several events may be queued before one runs, and
                // later runs can then find fewer or no bytes.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new delegate1(process_comm_receive));
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //接收完成处理函数
        public void process_comm_receive()
        {
            // Takes whatever is buffered at the moment this dispatcher callback runs, which may
            // cover bytes from several DataReceived events.
            int n = com1.BytesToRead;
            byte[] buf = new byte[n];
            if (stop_receive_flag == 0)
            {
                try
                {
                    com1.Read(buf, 0, n);
                    // The builder is reused and cleared for each chunk, so it only ever holds the
                    // bytes of the current read.
                    builder.Clear();//cleat string buffer
                    // ASCII decoding turns any byte above 0x7F into '?', so non-text data shows up
                    // as question marks.
                    builder.Append(Encoding.ASCII.GetString(buf));
                    TextBox_RxWindow.AppendText(builder.ToString());
                    TextBox_RxWindow.ScrollToEnd();

                    // Counts n, the number of bytes requested from the port, for each displayed
                    // chunk; bytes discarded while paused are not counted.
                    rx_cnt += n;
                    TextBox_Receive_Cnt.Text = "RX:" + rx_cnt.ToString();
                }
                catch(Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else if (stop_receive_flag == 1) 
            {
                // While paused, the bytes are still read so the input buffer drains, but they are
                // thrown away and not counted.
                com1.Read(buf, 0, n);
            }
        }

        //位置增加值发送
        private void Serial_Port_Send_Current_Position_Value_Add(int add_position_value)
        {
            // Relative move: it reads the current position from the box, adds the step and sends
            // the sum as the new absolute target. For example, position 250 with step -100 sends
            // 150 and shows 150.
            int I_value=0;
            int Position_value=0;

            try
            {
                // If either box fails to parse, nothing is sent and the boxes are left unchanged.
                I_value = int.Parse(TextBox_Current.Text);
                Position_value = int.Parse(TextBox_Position.Text);
            }
            catch
            {
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Position_value = Position_value + add_position_value;

            buf_tx[0] = 0x55; buf_tx[1] = 0x51;
            // Bytes 2–3 hold the current big-endian. For example, 1200 = 0x04B0 gives 0x04, 0xB0.
            // The & 0xff mask keeps each value in 0–255, so Convert.ToByte cannot throw.
            buf_tx[2] = Convert.ToByte((I_value >> 8) & 0xff);
            buf_tx[3] = Convert.ToByte(I_value & 0xff);
            buf_tx[4] = 0x00; buf_tx[5] = 0x00;
            // Bytes 6–9 hold the position as a big-endian 32-bit two's-complement value. For
            // example, -1 gives 0xFF 0xFF 0xFF 0xFF, because >> on an int keeps the sign bits.
            buf_tx[6] = Convert.ToByte((Position_value >> 24) & 0xff);
            buf_tx[7] = Convert.ToByte((Position_value >> 16) & 0xff);
            buf_tx[8] = Convert.ToByte((Position_value >> 8) & 0xff);
            buf_tx[9] = Convert.ToByte(Position_value & 0xff);

            com1.Write(buf_tx, 0, 10);

            tx_cnt += 10;
            TextBox_Send_Cnt.Text = "TX:" + tx_cnt.ToString();

            // Writing the boxes fires their TextChanged handlers, which re-validate the values
            // and, for the current box, store the value into Init_Current_Value.
            TextBox_Current.Text = I_value.ToString();
            TextBox_Position.Text = Position_value.ToString();
        }

        //位置值发送
        private void Serial_Port_Send_Current_Position_Value(int current_value, int position_value)
        {
            // Same frame layout as the relative sender, but with the given absolute values and no
            // parsing. Callers must validate the values first.
            buf_tx[0] = 0x55; buf_tx[1] = 0x51;
            buf_tx[2] = Convert.ToByte((current_value >> 8) & 0xff);
            buf_tx[3] = Convert.ToByte(current_value & 0xff);
            buf_tx[4] = 0x00; buf_tx[5] = 0x00;
            buf_tx[6] = Convert.ToByte((position_value >> 24) & 0xff);
            buf_tx[7] = Convert.ToByte((position_value >> 16) & 0xff);
            buf_tx[8] = Convert.ToByte((position_value >> 8) & 0xff);
            buf_tx[9] = Convert.ToByte(position_value & 0xff);

            com1.Write(buf_tx, 0, 10);

            tx_cnt += 10;
            TextBox_Send_Cnt.Text = "TX:" + tx_cnt.ToString();

            // Shows Init_Current_Value rather than current_value. Every caller in this window
            // passes Init_Current_Value, so the two are equal here.
            TextBox_Current.Text = Init_Current_Value.ToString();
            TextBox_Position.Text = position_value.ToString();
        }

        private void Button_Zero_Click(object sender, RoutedEventArgs e)
        {
            // Sends position 0 with the stored current limit; this does not depend on what the
            // position box holds.
            Serial_Port_Send_Current_Position_Value(Init_Current_Value, 0);
        }

        private void Button_Send_L1_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_Current_Position_Value_Add(-1);
        }

        private void Button_Send_L2_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_Current_Position_Value_Add(-10);
        }

        private void Button_Send_L3_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_Current_Position_Value_Add(-100);
        }

        private void Button_Send_L4_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_Current_Position_Value_Add(-1000);
        }

        private void Button_Send_L5_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_Current_Position_Value_Add(-10000);
        }

        /// <summary>
        /// Adds the offset typed in the left-top preset box to the current position. The value may
        /// be negative; a bad entry sends nothing.
        /// </summary>
        private void Button_Send_L6_Click(object sender, RoutedEventArgs e)
        {
            int left_position_value = 0;

            try
            {
                left_position_value = int.Parse(TextBox_Left_Top.Text);
            }
            catch
            {
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Serial_Port_Send_Current_Position_Value_Add(left_position_value);
        }

        /// <summary>
        /// Same as L6, but uses the left-bottom preset box as the offset.
        /// </summary>
        private void Button_Send_L7_Click(object sender, RoutedEventArgs e)
        {
            int left_position_value = 0;

            try
            {
                left_position_value = int.Parse(TextBox_Left_Bottom.Text);
            }
            catch
            {
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Serial_Port_Send_Current_Position_Value_Add(left_position_value);
        }

        private void Button_Send_R1_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_Current_Position_Value_Add(1);
        }

        private void Button_Send_R2_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_Current_Position_Value_Add(10);
        }

        private void Button_Send_R3_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_Current_Position_Value_Add(100);
        }

        private void Button_Send_R4_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_Current_Position_Value_Add(1000);
        }

        private void Button_Send_R5_Click(object sender, RoutedEventArgs e)
        {
            Serial_Port_Send_Current_Position_Value_Add(10000);
        }

        /// <summary>
        /// Adds the right-top preset offset to the current position, in the same way as the left
        /// presets.
        /// </summary>
        private void Button_Send_R6_Click(object sender, RoutedEventArgs e)
        {
            int right_position_value = 0;

            try
            {
                right_position_value = int.Parse(TextBox_Right_Top.Text);
            }
            catch
            {
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Serial_Port_Send_Current_Position_Value_Add(right_position_value);
        }

        /// <summary>
        /// Uses the right-bottom preset box as the offset to add.
        /// </summary>
        private void Button_Send_R7_Click(object sender, RoutedEventArgs e)
        {
            int right_position_value = 0;

            try
            {
                right_position_value = int.Parse(TextBox_Right_Bottom.Text);
            }
            catch
            {
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Serial_Port_Send_Current_Position_Value_Add(right_position_value);
        }

        /// <summary>
        /// Absolute send: both boxes are parsed, the current is stored, and the frame is sent. Any
        /// parse failure skips the send and shows the auto-closing warning.
        /// </summary>
        private void Button_Send_Click(object sender, RoutedEventArgs e)
        {
            int Position_value = 0;

            try
            {
                Position_value = int.Parse(TextBox_Position.Text);
                Init_Current_Value = int.Parse(TextBox_Current.Text);
                Serial_Port_Send_Current_Position_Value(Init_Current_Value, Position_value);
            }
            catch
            {
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            
        }

        private void Button_TSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int Position_value = int.Parse(TextBox_Position.Text);
                // Sends the negated box value. For example, 500 is sent as -500 and the position
                // box then shows -500.
                Position_value = -Position_value;
                Init_Current_Value = int.Parse(TextBox_Current.Text);
                Serial_Port_Send_Current_Position_Value(Init_Current_Value, Position_value);
            }
            catch
            {
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Splits the received text on whitespace and plots each numeric token against its token
        /// index. The first token is skipped, because it is the type name that TextBox.ToString
        /// puts before the text.
        /// </summary>
        private void Plot_All_Point()
        {
            // A fresh data source and line graph are created on every plot; the previous graph is
            // removed in the "返回文本" branch of Button_Display_Click.
            ObservableDataSource<System.Windows.Point> source = new ObservableDataSource<System.Windows.Point>();

            datax = ChartPlotter_Data.AddLineGraph(source, Colors.Blue, 2, "位置 ");
            ChartPlotter_Data.Viewport.FitToView();

            string string_buf = TextBox_RxWindow.ToString();

            // Split() with no arguments breaks on every whitespace character, so a "\r\n" pair
            // yields an empty token. For example, "System.Windows.Controls.TextBox: 12\r\n34"
            // gives ["…TextBox:", "12", "", "34"], which plots (0,12) and (2,34).
            string[] strArray = string_buf.Split();
            
            // Starts at -1 because the skipped header token also increments x, so the first data
            // token lands at x = 0.
            int x_data = -1;
            int y_data = 0;
            int first_flag = 0;

            foreach (string s in strArray)
            {
                if (first_flag == 0)
                {
                    first_flag = 1;
                }
                else if ((s != "") && (s != "-"))
                {
                    try
                    {
                        // A token that fails to parse is dropped, but still takes an x position.
                        y_data = Convert.ToInt32(s);
                        Point p1 = new Point(x_data, y_data);
                        // AppendAsync adds the point through the given Dispatcher rather than
                        // directly, so the chart updates on the UI thread.
                        source.AppendAsync(this.Dispatcher, p1);
                    }
                    catch 
                    { 
                        
                    }
                }

                // Empty and "-" tokens are not plotted but still advance x, so gaps in the text
                // become gaps along the x axis.
                x_data++;
            }
        }

        private void Button_Display_Click(object sender, RoutedEventArgs e)
        {
            // The button's caption is its state: "绘制曲线" means text view is showing and "返回文本"
            // means the chart is showing.
            if (Button_Display.Content.ToString() == "绘制曲线")
            {
                // Receiving is paused first so that the text being plotted stops changing. This
                // happens even when the text is empty and the view does not switch.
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

                    // Pause, clear and save are disabled while the chart is shown, so the receive
                    // state cannot change under the plot.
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
                        // Every exception from plotting ends here, whatever its cause, and shows
                        // this one message.
                        MessageBox.Show("请先安装最新的.NET框架，再使用本功能", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            else if (Button_Display.Content.ToString() == "返回文本")
            {
                // Leaving the chart resumes receiving and restores the pause button's caption,
                // whatever pause state was set before plotting.
                stop_receive_flag = 0;
                Button_Receive_Stop_Start.Content = "暂停接收";
                Button_Display.Content = "绘制曲线";

                Button_Receive_Stop_Start.IsEnabled = true;
                Button_Receive_Clear.IsEnabled = true;
                Button_SaveFile.IsEnabled = true;

                TextBox_RxWindow.Visibility = Visibility.Visible;
                ChartPlotter_Data.Visibility = Visibility.Hidden;

                ChartPlotter_Data.Children.Remove(datax);
            }
        }

        /// <summary>
        /// Resets only the TX counter; no data is sent or cleared.
        /// </summary>
        private void Button_Send_Clear_Click(object sender, RoutedEventArgs e)
        {
            tx_cnt = 0;
            TextBox_Send_Cnt.Text = "TX:" + tx_cnt.ToString();
        }

        /// <summary>
        /// Resets the RX counter and clears the displayed text, but does not touch the port's
        /// buffer.
        /// </summary>
        private void Button_Receive_Clear_Click(object sender, RoutedEventArgs e)
        {
            rx_cnt = 0;
            TextBox_Receive_Cnt.Text = "RX:" + rx_cnt.ToString();
            TextBox_RxWindow.Text = "";
        }

        /// <summary>
        /// Toggles between showing and discarding incoming bytes and updates the caption to name
        /// the next action.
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

        //保存文本
        private void Button_SaveFile_Click(object sender, RoutedEventArgs e)
        {
            // Saving is allowed only while paused, so the text cannot grow during the write.
            if (stop_receive_flag == 0)
            {
                StartKiller(1000);
                MessageBox.Show("请先点击暂停接收，再执行保存文本操作!", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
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
                            // The whole text window is written with one WriteLine, which adds a
                            // trailing line break.
                            using (StreamWriter sw = new StreamWriter(saveFileDialog.FileName, false))//True表示追加，false表示覆盖原内容
                            {
                                sw.WriteLine(TextBox_RxWindow.Text);
                            }
                            // The timer is started before the modal box opens, because Show does
                            // not return until the box is closed.
                            StartKiller(1000);//超时取消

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
        /// Creates a timer that closes the next 提示 box after tim milliseconds. Elapsed runs on a
        /// thread-pool thread, and Timer_Tick stops the timer because AutoReset would otherwise
        /// fire it again every interval.
        /// </summary>
        private void StartKiller(int tim)
        {
            System.Timers.Timer t1 = new System.Timers.Timer();

            t1.Interval = tim;

            t1.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Tick);

            t1.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // If the user has already closed the box, FindWindow finds nothing and no message is
            // posted. Boxes shown with only ex.Message have no such caption and stay open.
            KillMessageBox();
            ((System.Timers.Timer)sender).Stop();
        }

        private void KillMessageBox()
        {
            // Looks up a top-level window by caption only, matching the 提示 title used by this
            // window's warning boxes.
            IntPtr ptr = FindWindow(null, "提示");
            if (ptr != IntPtr.Zero)
            {
                PostMessage(ptr, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }


        /// <summary>
        /// Clamps the current limit to 0–5000 as the user types. For example, 6000 becomes 5000 and
        /// -3 becomes 0, with the caret moved to the end, and the clamped value is stored in
        /// Init_Current_Value.
        /// </summary>
        private void TextBox_Current_TextChanged(object sender, TextChangedEventArgs e)
        {
            int I_value = 0;

            try
            {
                I_value = int.Parse(TextBox_Current.Text);

                if (I_value >= 5000)
                {
                    I_value = 5000;
                    TextBox_Current.Text = I_value.ToString();
                    TextBox_Current.Select(TextBox_Current.Text.Length, 0);
                }
                else if (I_value < 0)
                {
                    I_value = 0;
                    TextBox_Current.Text = I_value.ToString();
                    TextBox_Current.Select(TextBox_Current.Text.Length, 0);
                }

                Init_Current_Value = I_value;
            }
            catch
            {
                // An empty box or a lone "+" is accepted as partial input. Anything else,
                // including "-", is reset to "0", which fires this handler again and stores 0.
                if ((TextBox_Current.Text != "") && (TextBox_Current.Text != "+"))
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
        /// Position input is only checked here and not stored; senders parse the box again when
        /// they send.
        /// </summary>
        private void TextBox_Position_TextChanged(object sender, TextChangedEventArgs e)
        {
            int position_value = 0;

            try
            {
                position_value = int.Parse(TextBox_Position.Text);

                if (position_value >= int.MaxValue)
                {
                    position_value = int.MaxValue;
                    TextBox_Position.Text = position_value.ToString();
                    TextBox_Position.Select(TextBox_Position.Text.Length, 0);
                }
                else if (position_value < int.MinValue)
                {
                    position_value = int.MinValue;
                    TextBox_Position.Text = position_value.ToString();
                    TextBox_Position.Select(TextBox_Position.Text.Length, 0);
                }
            }
            catch
            {
                // "-", "+" and empty are left as partial input. Text that does not parse,
                // including numbers outside the int range such as 3000000000, for which int.Parse
                // throws OverflowException, is reset to "0".
                if ((TextBox_Position.Text != "-") && (TextBox_Position.Text != "") && (TextBox_Position.Text != "+"))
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
        /// Pressing Enter in the position box does the same absolute send as the Send button.
        /// </summary>
        private void TextBox_Position_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                int Position_value = 0;

                try
                {
                    Position_value = int.Parse(TextBox_Position.Text);
                    Init_Current_Value = int.Parse(TextBox_Current.Text);
                    Serial_Port_Send_Current_Position_Value(Init_Current_Value, Position_value);
                }
                catch
                {
                    StartKiller(1000);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Pressing Enter in the current box also sends; it parses the position box as well, so an
        /// invalid position blocks the send too.
        /// </summary>
        private void TextBox_Current_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                int Position_value = 0;

                try
                {
                    Position_value = int.Parse(TextBox_Position.Text);
                    Init_Current_Value = int.Parse(TextBox_Current.Text);
                    Serial_Port_Send_Current_Position_Value(Init_Current_Value, Position_value);
                }
                catch
                {
                    StartKiller(1000);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Blocks the calling thread for about tim milliseconds by spinning until the timer's
        /// Elapsed handler clears delay_flag. When called from a click handler, the UI does not
        /// respond during the wait.
        /// </summary>
        private void delay_ms(int tim)
        {
            System.Timers.Timer t1 = new System.Timers.Timer();

            t1.Interval = tim;

            t1.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Tick_For_delay_ms);

            t1.Start();

            delay_flag = 1;

            // delay_flag is volatile, so this loop sees the other thread's write.
            while (delay_flag == 1)
            {

            }
        }

        /// <summary>
        /// Runs on a timer thread; clearing the flag ends the spin in delay_ms, and stopping the
        /// timer prevents repeated ticks.
        /// </summary>
        private void Timer_Tick_For_delay_ms(object sender, EventArgs e)
        {
            delay_flag = 0;
            ((System.Timers.Timer)sender).Stop();
        }

        /// <summary>
        /// Saves settings, hides this window, releases the port and then shows ChoiceWindow with
        /// the same port and driver version.
        /// </summary>
        private void Button_Return_Click(object sender, RoutedEventArgs e)
        {
            INI.WriteIni("Current_Position_Mode", "Current", TextBox_Current.Text);
            INI.WriteIni("Current_Position_Mode", "LEFT_TOP", TextBox_Left_Top.Text);
            INI.WriteIni("Current_Position_Mode", "LEFT_BOTTOM", TextBox_Left_Bottom.Text);
            INI.WriteIni("Current_Position_Mode", "RIGHT_TOP", TextBox_Right_Top.Text);
            INI.WriteIni("Current_Position_Mode", "RIGHT_BOTTOM", TextBox_Right_Bottom.Text);

            // ChoiceWindow is constructed before this window's handler is detached, but it is only
            // shown after the final frame has been written.
            ChoiceWindow choiceWindow = new ChoiceWindow(com1, this_driver_version);//将串口传到选择页面
            this.Hide();

            // Detaching the handler stops this hidden window from reading and displaying port data
            // once control passes to the next screen.
            com1.DataReceived -= comm_DataReceived;
            // A 100 ms pause before the final frame, and a 200 ms pause after it, separate the
            // write from the data and the screen change around it.
            delay_ms(100);

            // Same final frame as on unload: 0x55, 0x55 and eight 0xFF bytes, sent here without
            // exiting the process.
            buf_tx[0] = 0x55; buf_tx[1] = 0x55;
            buf_tx[2] = 0xff; buf_tx[3] = 0xff;
            buf_tx[4] = 0xff; buf_tx[5] = 0xff; buf_tx[6] = 0xff; buf_tx[7] = 0xff;
            buf_tx[8] = 0xff; buf_tx[9] = 0xff;

            com1.Write(buf_tx, 0, 10);

            delay_ms(200);

            choiceWindow.Show();
        }
    }
}
