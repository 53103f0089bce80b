/*
 * A WPF window that drives a motor driver through a serial port it receives already opened,
 * sending it 10-byte frames that carry a signed PWM value and showing the text the device sends
 * back. The text box, the slider, the Enter key and the preset buttons all lead to
 * Serial_Port_Send_PWM_Value, and click_send_flag keeps the slider's ValueChanged from sending a
 * value a second time. Received bytes arrive on a serial thread and are handed to the UI thread
 * through the Dispatcher, where they can be shown, paused, saved to a file or plotted. Warning
 * boxes titled "提示" are closed after a second by a timer that posts WM_CLOSE. Leaving the window
 * sends a frame of 0x55 0x55 followed by eight 0xff bytes, then either exits the process or
 * returns to the choice window.
 */
using Microsoft.Win32;
using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using System.Collections.Generic;
using System.Windows.Threading;
using Console = System.Console;
using MessageBox = System.Windows.MessageBox;

namespace SyvoRio
{
    /// <summary>
    /// A1_PWM_Mode_2_Window.xaml 的交互逻辑
    /// </summary>
    public partial class A1_PWM_Mode_2_Window : Window
    {
        //-----------------------串口-----------------------//
        SerialPort com1;
        
        //-----------------------驱动器版本号----------------//
        string this_driver_version;//用于当前所使用的驱动器版本

        //-------------------WIN32 API------------------//
        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
       
        /// <summary>
        /// KillMessageBox uses this to queue a close request to a window found by title, without
        /// waiting for that window to handle it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        public const int WM_CLOSE = 0x0010;

        //-------------------通信缓存计数----------------//
        int rx_cnt = 0;
        /// <summary>
        /// tx_cnt and rx_cnt are byte totals shown as "TX:" and "RX:". tx_cnt grows by 10 for each
        /// frame and is reset only by Button_Send_Clear_Click.
        /// </summary>
        int tx_cnt = 0;

        /// <summary>
        /// 0 means received text is shown; 1 means incoming bytes are still read but dropped.
        /// Plotting sets it to 1, and saving requires it to be 1.
        /// </summary>
        int stop_receive_flag = 0;

        /// <summary>
        /// Set to 1 just before a deliberate send. Cleared either by Slider_PWM_ValueChanged or at
        /// the end of Serial_Port_Send_PWM_Value.
        /// </summary>
        int click_send_flag = 0;

        /// <summary>
        /// A single frame buffer is shared by every send, so each sender fills all 10 bytes before
        /// writing.
        /// </summary>
        byte[] buf_tx = new byte[10];

        /// <summary>
        /// Reused for each receive batch and cleared first, so it never holds more than one batch.
        /// </summary>
        StringBuilder builder = new StringBuilder();

        /// <summary>
        /// Holds the graph most recently added by Plot_All_Point, so Button_Display_Click can
        /// remove exactly that graph when returning to text.
        /// </summary>
        LineGraph datax = new LineGraph();//声明一个画线类

        //=========delay_ms========// 
        volatile int delay_flag = 0;

        //*******************************构造函数*********************//
        public A1_PWM_Mode_2_Window(SerialPort comx,string driver_version)
        {
            InitializeComponent();
            com1 = comx;
            // Drops bytes that arrived before this window opened. An error is only shown, and
            // construction continues.
            try { com1.DiscardInBuffer(); }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }

            // Kept only so it can be passed back to ChoiceWindow in Button_Return_Click.
            this_driver_version = driver_version;
            TextBox_PWM.Focus();//进入窗口则让赋值控件成为焦点。
            TextBox_PWM.Select(TextBox_PWM.Text.Length, 0);//设置光标位置，从当前最后一位置开始，选中0个字符

            com1.NewLine = "/r/n";
            com1.RtsEnable = true;

            //接收驱动器端发回的数据参数
            com1.ReadExisting();//丢弃来自串行驱动程序的接收缓冲区的数据
            // Button_Return_Click removes this handler before the port is handed on, so a hidden
            // instance stops reacting to data.
            com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
        }
        //***************************************************************************//


        //***********************************退出事件********************************//
        private void A1_PWM_Mode_2_Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stop frame: header 0x55 0x55, then eight 0xff bytes. Button_Return_Click sends the
            // same frame.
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
            // Ends the whole process, not just this window.
            System.Environment.Exit(System.Environment.ExitCode);
        }
        //*********************************************************************//


        //**************数据接收处理**********************//
        public void comm_DataReceived(Object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // DataReceived runs on a pool thread, and process_comm_receive touches controls,
                // so it is queued on the UI thread. Bytes are counted when the queued call runs,
                // so one run may take bytes from several events, and a later run may find none.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new delegate1(process_comm_receive));
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }
        }

        public delegate void delegate1();
        public void process_comm_receive()
        {
            // n may be 0 if an earlier queued run already took the bytes. The empty array then
            // decodes to an empty string.
            int n = com1.BytesToRead;
            byte[] buf = new byte[n];
            switch (stop_receive_flag)
            {
                case 0://需要接收
                    try
                    {
                        com1.Read(buf, 0, n);
                        builder.Clear();//cancel previous content
                        // ASCII decoding turns any byte above 0x7F into '?'.
                        builder.Append(Encoding.ASCII.GetString(buf));//将字节数据转成字符

                        TextBox_RxWindow.AppendText(builder.ToString());
                        TextBox_RxWindow.ScrollToEnd();
                        rx_cnt += n;//累计接收计数
                        TextBox_Receive_Cnt.Text = "RX:" + rx_cnt.ToString();
                    }
                    catch (Exception error)
                    {
                        MessageBox.Show(error.Message);
                    }
                    break;
                case 1://暂停接收
                    // Paused data is read and thrown away so it does not show up when receiving
                    // resumes.
                    com1.Read(buf, 0, n);
                    break;
            }
        }

        //*********************************加载曲线**************************//
        private void Plot_All_Point()
        {
            //创建 DataSource 储存坐标点
            ObservableDataSource<Point> dataSource = new ObservableDataSource<Point>();

            // Each call adds a new graph to the plotter. Button_Display_Click removes it again on
            // the way back to text.
            datax = ChartPlotter_Data.AddLineGraph(dataSource, Colors.Blue, 2, "速度 ");//画线种类，以及加载到哪个图表控件里
            ChartPlotter_Data.Viewport.FitToView();

            // The string holds the control's type name ahead of its text, so the first token is
            // never data, which is why the head case discards it.
            string str = TextBox_RxWindow.ToString();

            // 按空白字符进行分割
            string[] tokens = str.Split();
            // Starts at -1 so the discarded first token brings it to 0. For example, with tokens
            // [type name, "12", "", "7"]: the name is dropped, "12" plots at (0,12), "" is skipped
            // but uses x=1, and "7" plots at (2,7).
            int index_x = -1;
            int data_y = 0;
            Point point;
            //===头空数据丢弃===//
            int head = 0;
            foreach (var item in tokens)
            {
                switch (head)
                {
                    case 0://头空数据丢弃
                        head = 1;
                        break;
                    default:
                        // Split() with no arguments gives an empty token between consecutive
                        // whitespace characters. These tokens, and a lone "-", get no point but
                        // still advance x.
                        if (item != "" && item != "-")
                        {
                            try
                            {
                                // A token that fails to parse gets no point, but still takes an
                                // x position.
                                data_y = Convert.ToInt32(item);
                                point = new Point(index_x, data_y);
                                // The point is appended through this window's Dispatcher.
                                dataSource.AppendAsync(Dispatcher, point);//新加入进去的点
                            }
                            catch { }
                        }
                        break;
                }
                index_x = index_x + 1;
            }
        }

        //********************************发送数据处理*************************//
        void Serial_Port_Send_PWM_Value(int pwm_value)
        {
            // Frame layout: 0x55 0x56, the PWM high byte, the PWM low byte, then six zero bytes.
            // Only the low 16 bits are sent, in two's complement. For example, -500 is 0xFFFFFE0C,
            // giving 0xFE 0x0C, and 1000 gives 0x03 0xE8.
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x56;
            buf_tx[2] = Convert.ToByte(((pwm_value >> 8) & 0xff));
            buf_tx[3] = Convert.ToByte((pwm_value & 0xff));
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0x00;
            buf_tx[7] = 0x00;
            buf_tx[8] = 0x00;
            buf_tx[9] = 0x00;
            com1.Write(buf_tx, 0, 10);

            // Counts frame bytes written, not values sent.
            tx_cnt = tx_cnt + 10;
            TextBox_Send_Cnt.Text = "TX:" + tx_cnt.ToString();

            // Writing back to the text box and slider keeps the controls in step. Setting the
            // slider raises ValueChanged, which is where click_send_flag takes effect. If the
            // slider does not move, no event fires, so the flag is cleared here too.
            TextBox_PWM.Text = pwm_value.ToString();
            Slider_PWM.Value = pwm_value;
            click_send_flag = 0;
        }

        //================按钮发送预设PWM值=============//

        private void Button_Zero_Click(object sender, RoutedEventArgs e)
        {
            // Marks this send as already done, so the slider ValueChanged raised by
            // Serial_Port_Send_PWM_Value does not send the same value a second time.
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(0);
        }

        /// <summary>
        /// The T buttons send the negative of the matching preset. Both sets run from 500 to 5000
        /// in steps of 500.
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


        //***************************************自定义PWM值发送************************//
        private void Button_Send_Click(object sender, RoutedEventArgs e)
        {
            // Empty text, a lone sign, non-digits or a value beyond int range all fail to parse
            // and go to the warning.
            try
            {
                //将输入值转换成int类型的数值
                int passed_value = int.Parse(TextBox_PWM.Text);
                click_send_flag = 1;
                Serial_Port_Send_PWM_Value(passed_value);
            }
            catch
            {
                // The timer is started before Show because Show blocks until the box closes. After
                // 1000 ms the timer closes it.
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void Button_TSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int temp_pwm_value = int.Parse(TextBox_PWM.Text);
                // Sends the negated entry. For example, typing 1200 sends -1200 and writes "-1200"
                // back to the box and the slider.
                temp_pwm_value = -temp_pwm_value;
                click_send_flag = 1;
                Serial_Port_Send_PWM_Value(temp_pwm_value);
            }
            catch
            {
                StartKiller(1000);
                MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        //***************************************滑动条响应**********************************//
        private void Slider_PWM_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Convert.ToInt32 rounds to the nearest integer, with ties to even, so 2.5 becomes 2
            // and 3.5 becomes 4.
            int temp_data = Convert.ToInt32(Slider_PWM.Value);
            // Writing the text runs TextBox_PWM_TextChanged, which clamps the value.
            TextBox_PWM.Text = temp_data.ToString();
            //当发送命令后，应该抑制滑动条位置改变事件被激活。
            //按钮发送PWM数据格式
            //字符"UV" PWM数据高字节 PWM数据低字节 ”0x0000 0x0000 0x0000 0x0000"
            if (click_send_flag == 1)
            {
                click_send_flag = 0;
            }
            else
            {
                // A drag raises many ValueChanged events, and each one that is not suppressed
                // sends its own frame. Writing the slider back to the same value raises no further
                // event.
                Serial_Port_Send_PWM_Value(temp_data);
            }
        }

        //*****************************合法性检验***********************************//
        //文本框内容检验。该函数会影响并触发Slider_PWM_ValueChanged函数。
        //进而影响数据发送
        private void TextBox_PWM_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the text within -5000..5000. Writing Text here runs this handler again with
            // the clamped value, which then passes untouched. For example, "50001" becomes "5000".
            int passed_value = 0;
            try
            {
                //判断输入值是否在正确范围内。将输入值转换成int类型的数值
                passed_value = int.Parse(TextBox_PWM.Text);
                //判读转换出来的数据是否合法
                //最大值
                if (passed_value >= 5000)
                {
                    passed_value = 5000;
                    TextBox_PWM.Text = 5000.ToString();
                    TextBox_PWM.Select(TextBox_PWM.Text.Length, 0);//设置光标位置，从当前最后一位置开始，选中0个字符
                }
                //最小值
                else if (passed_value < -5000)
                {
                    passed_value = -5000;
                    TextBox_PWM.Text = (-5000).ToString();
                    TextBox_PWM.Select(TextBox_PWM.Text.Length, 0);//设置光标位置，从当前最后一位置开始，选中0个字符
                }
            }
            catch
            {
                // "", "-" and "+" are let through so the user can clear the box or type a sign
                // before digits. Anything else that fails to parse becomes "0", including digit
                // strings too large for int, which do not clamp to 5000.
                if (TextBox_PWM.Text != "-" && TextBox_PWM.Text != "" && TextBox_PWM.Text != "+")
                {
                    TextBox_PWM.Text = "0";
                    TextBox_PWM.Select(TextBox_PWM.Text.Length, 0);//设置光标位置，从当前最后一位置开始，选中0个字符
                    //此处应该弹窗，提示输入的数值不合法！请重新输入。
                    StartKiller(1000);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
        }

//***********************************数据解析并绘图*************************************//
private void Button_Display_Click(object sender, RoutedEventArgs e)
{
    // The button label is the mode state, so these strings must match the button's content
    // exactly.
    if (Button_Display.Content.ToString() == "绘制曲线")//画图显示
    {
        // Receiving is paused even when the empty-text check below returns early, and it stays
        // paused.
        stop_receive_flag = 1;
        Button_Receive_Stop_Start.Content = "继续接收";

        if (TextBox_RxWindow.Text == String.Empty)
        {
            StartKiller(1000);
            MessageBox.Show("文本内容为空!", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        Button_Display.Content = "返回文本";
        // Pause, clear and save are disabled while the chart is shown, so the plotted text cannot
        // change meanwhile.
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
            // Any exception from plotting leads to this same message.
            MessageBox.Show("请先安装最新的.NET框架，再使用本功能", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
    else if (Button_Display.Content.ToString() == "返回文本")//返回文本显示
    {
        stop_receive_flag = 0;
        Button_Receive_Stop_Start.Content = "暂停接收";
        Button_Display.Content = "绘制曲线";
        Button_Receive_Stop_Start.IsEnabled = true;
        Button_Receive_Clear.IsEnabled = true;
        Button_SaveFile.IsEnabled = true;

        TextBox_RxWindow.Visibility = Visibility.Visible;
        ChartPlotter_Data.Visibility = Visibility.Hidden;

        // Without this removal, the next plot would add a second line on top of the first.
        ChartPlotter_Data.Children.Remove(datax);
    }
}
//---------------------------------------------------------------------//

//================发送区清零按键事件================//
private void Button_Send_Clear_Click(object sender, RoutedEventArgs e)
{
    // Resets only the counter. No data is sent.
    tx_cnt = 0;
    TextBox_Send_Cnt.Text = "TX:" + tx_cnt.ToString();
}

//================接收区清零按键事件================//
private void Button_Receive_Clear_Click(object sender, RoutedEventArgs e)
{
    // Clears the received text along with its counter.
    rx_cnt = 0;
    TextBox_Receive_Cnt.Text = "RX:" + rx_cnt.ToString();
    TextBox_RxWindow.Text = "";
}

//================暂停/继续接收接收数据事件================//
private void Button_Receive_Stop_Start_Click(object sender, RoutedEventArgs e)
{
    // Toggles between showing and dropping incoming data, and the button shows the action that
    // comes next.
    switch (stop_receive_flag)
    {
        case 0: //如果需要接收
            stop_receive_flag = 1;
            Button_Receive_Stop_Start.Content = "继续接收";
            break;
        case 1: //如果需要暂停
            stop_receive_flag = 0;
            Button_Receive_Stop_Start.Content = "暂停接收";
            break;
    }
}

//================保存接收的数据事件================//
private void Button_SaveFile_Click(object sender, RoutedEventArgs e)
{
    SaveFileDialog dlg = new SaveFileDialog();//调出一个保存文件对话框

    //设置文本文件类型
    dlg.Filter = "文本文档(.txt)|*.txt";

    // Saving requires receiving to be paused, so the text cannot grow while the file is written.
    if (stop_receive_flag == 0)
    {
        StartKiller(1000);
        MessageBox.Show("请先点击暂停接收，再执行保存文本操作!", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
        return;
    }

    if (TextBox_RxWindow.Text == String.Empty)
    {
        StartKiller(1000);
        MessageBox.Show("要写入的文件内容不能为空！", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
    }
    else
    {
        bool? result = dlg.ShowDialog();

        if (result == true)//如果按下“确定”按钮
        {
            //将TextBox中的文本保存
            try
            {
                // false overwrites an existing file instead of appending. WriteLine adds one line
                // break after the text.
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(dlg.FileName, false))
                {
                    file.WriteLine(TextBox_RxWindow.Text);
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
//------------------------------------------------------------------------------------//
private void StartKiller(int tim)
{
    // Each call makes a new timer whose Elapsed runs on a pool thread. That is why the box is
    // closed through FindWindow and PostMessage rather than through WPF.
    System.Timers.Timer aTimer = new System.Timers.Timer();
    aTimer.Interval = tim;
    aTimer.Elapsed += new ElapsedEventHandler(Timer_Tick);
    aTimer.Start();
}
/// <summary>
/// Stopping the timer makes each StartKiller close at most one box.
/// </summary>
private void Timer_Tick(object sender, System.EventArgs e)
{
    KillMessageBox();
    ((System.Timers.Timer)sender).Stop();
}
private void KillMessageBox()
{
    // With a null class name, the match is by title alone, so any top-level window titled "提示" can
    // be closed. Boxes shown with only a message and no title are not affected.
    IntPtr ptr = FindWindow(null, "提示");
    if (ptr != IntPtr.Zero)
    {
        PostMessage(ptr, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
    }
}
//-------------------回车发送手动输入的数值------------//
private void TextBox_PWM_KeyDown(object sender, KeyEventArgs e)
{
    if (e.Key == Key.Return)
    {
        try
        {
            //将输入值转换成int类型的数值
            int passed_value = int.Parse(TextBox_PWM.Text);
            click_send_flag = 1;
            Serial_Port_Send_PWM_Value(passed_value);
        }
        catch
        {
            StartKiller(1000);
            MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
//---------------------------------------------------------//
private void delay_ms(int tim)
{
    // Busy-waits on the calling thread, which is the UI thread here, until the timer's pool-thread
    // callback clears delay_flag. The field is volatile so the loop sees that change. The window
    // does not respond while it waits.
    System.Timers.Timer aTimer = new System.Timers.Timer();
    aTimer.Interval = tim;
    aTimer.Elapsed += new ElapsedEventHandler(Timer_Tick_For_delay_ms);
    aTimer.Start();
    delay_flag = 1;
    while (delay_flag == 1) { }
}
private void Timer_Tick_For_delay_ms(object sender, System.EventArgs e)
{
    delay_flag = 0;
    ((System.Timers.Timer)sender).Stop();
}
//-------------------------返回上一页---------------------//
private void Button_Return_Click(object sender, RoutedEventArgs e)
{
    // The next window gets the same open port and version string.
    ChoiceWindow choiceWindow = new ChoiceWindow(com1, this_driver_version);
    this.Hide();//隐藏当前窗口
    // A new delegate instance still removes the handler, because delegates compare equal when
    // target and method match.
    com1.DataReceived -= new SerialDataReceivedEventHandler(comm_DataReceived);//取消数据接收事件

    // Shutdown order: send PWM 0, wait 100 ms, send the stop frame, wait 200 ms, then show the
    // choice window. The flag suppresses the slider event raised by moving the slider back to 0.
    click_send_flag = 1;
    Serial_Port_Send_PWM_Value(0);
    delay_ms(100);
    //断开控制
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

    // Shown only after both frames have been written and both waits have passed.
    choiceWindow.Show();//显示新窗口
}
//------------------------------------------------------//
    }
}
