/*
 * Reads and writes a device's CTL1/CTL2 port settings over a serial port, using fixed 10-byte
 * frames that start with 0x55 and carry a command byte at index 1. Each Read or Write button fills
 * the shared buf_tx and writes it. The first such click attaches comm_DataReceived, which hands
 * off to process_comm_receive on the UI thread; that method assembles replies in buf_rx and copies
 * the decoded values into the controls. Checked and TextChanged handlers mark local edits with
 * yellow text, an asterisk or red text, and a decoded reply resets those marks to black. Closing
 * the window or pressing Restart sends one more frame, after which the process exits or control
 * passes to ChoiceWindow with the same port.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Timers;
using System.Threading;
using System.Collections.Generic;
using System.IO.Ports;

namespace SyvoRio
{
    /// <summary>
    /// CtlPortSetWindow.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class CtlPortSetWindow : Window
    {
        /// <summary>
        /// Zero until any Read or Write button first attaches comm_DataReceived. It is then set to
        /// 1 so later clicks do not attach the handler again, which would run process_comm_receive
        /// more than once per event.
        /// </summary>
        private int first_read_click = 0;
        /// <summary>
        /// Each of these six flags belongs to one text box. While a flag is zero, that box's
        /// TextChanged handler only sets it to 1, so the first change the box reports is neither
        /// validated nor turned red.
        /// </summary>
        private int CLK_DIR_Scaling_first_in_flag = 0;
        private int CLK_DIR_PWM_Limit_first_in_flag = 0;
        private int CLK_DIR_Velocity_Limit_first_in_flag = 0;
        private int PWM_Input_Scaling_first_in_flag = 0;
        private int PWM_Input_PWM_Limit_first_in_flag = 0;
        private int PWM_Input_Current_Limit_first_in_flag = 0;

        /// <summary>
        /// Port passed in by the caller. This window writes to it, subscribes to its DataReceived
        /// event and hands it on to ChoiceWindow on Restart.
        /// </summary>
        private SerialPort com1;

        /// <summary>
        /// Outgoing frame shared by every sender. Each sender sets the bytes it needs and then
        /// writes bytes 0 to 9.
        /// </summary>
        private byte[] buf_tx = new byte[10];
        /// <summary>
        /// Receive buffer. process_comm_receive caps each read at 10 - rx_cnt, so only indices 0 to
        /// 9 are ever filled.
        /// </summary>
        private byte[] buf_rx = new byte[100];
        /// <summary>
        /// Number of bytes gathered so far for the current reply frame, from 0 to 10; it is reset
        /// to 0 once a frame is complete.
        /// </summary>
        private int rx_cnt = 0;

        /// <summary>
        /// Set to 1 by delay_ms and cleared by Timer_Tick on a thread pool thread. volatile makes
        /// the spin loop in delay_ms reread the field on every pass.
        /// </summary>
        private volatile int delay_flag = 0;
        /// <summary>
        /// Version string kept only to pass on to ChoiceWindow on Restart.
        /// </summary>
        private string my_version;

        /// <summary>
        /// Takes an existing port and the version string. Both groups of detailed settings start
        /// hidden until a mode radio button is checked or F12 is pressed.
        /// </summary>
        public CtlPortSetWindow(SerialPort comx, string driver_version)
        {
            InitializeComponent();

            GroupBox_CLK_DIR.Visibility = Visibility.Hidden;
            GroupBox_PWM_Input.Visibility = Visibility.Hidden;

            my_version = driver_version;
            com1 = comx;
            try
            {
                // Drops bytes left in the input buffer so an old reply is not taken as the first
                // frame here. A failure is shown in a message box, but the constructor carries on.
                com1.DiscardInBuffer();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Reads and discards whatever is still buffered. This call sits outside the try, so an
            // exception here leaves the constructor.
            com1.ReadExisting();

            com1.RtsEnable = true;               //一定要使用RTS信号，否则数传模块无法向上发结束位   
            com1.NewLine = "/r/n";
        }

        /// <summary>
        /// SerialPort raises this on a worker thread. BeginInvoke queues process_comm_receive on
        /// the window's dispatcher so controls are only touched on the UI thread, and it returns
        /// without waiting for that work.
        /// </summary>
        public void comm_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new delegate1(process_comm_receive));
        }
        /// <summary>
        /// Parameterless delegate type that wraps process_comm_receive for Dispatcher.BeginInvoke.
        /// </summary>
        public delegate void delegate1();
        /// <summary>
        /// Runs on the UI thread once per DataReceived event and may see only part of a frame.
        /// Bytes are accumulated in buf_rx until ten are present, and the frame is then decoded by
        /// its command byte at index 1.
        /// </summary>
        public void process_comm_receive()
        {
            // Only the bytes that complete this 10-byte frame are read, and the count that Read
            // returns is what is added, so the two agree even if more bytes arrive in between. The
            // rest stay in the port for the next call.
            int n = Math.Min(com1.BytesToRead, 10 - rx_cnt);//先记录下来，避免某种原因，人为的原因，操作几次之间时间长，缓存不一致
            try
            {
                n = com1.Read(buf_rx, rx_cnt, n);
            }
            catch
            {
                // If Read throws, nothing is counted for this call, and the partial frame gathered
                // so far stays in buf_rx.
                n = 0;
                MessageBox.Show("致命错误，软件崩溃T.T", "提示");
            }

            rx_cnt += n;//累加收到的数据的个数

            if (rx_cnt >= 10)//收到至少10个bytes
            {
                rx_cnt = 0;//清空计数值，防止超出byte可表示范围，也令新的数据包合理
                // A frame whose first byte is not 0x55 is dropped whole with an error message. The
                // code does not search for a later header byte, so the next ten bytes are taken as
                // the next frame.
                if (buf_rx[0] == 0x55)
                {
                    // Reply with command 0x6B: byte 2 holds the mode, and bytes 3 to 9 must all be
                    // zero. Otherwise the frame ends in the final error message below.
                    if ((buf_rx[1] == 0x6B) && (buf_rx[3] == 0x00) && (buf_rx[4] == 0x00) && (buf_rx[5] == 0x00) && (buf_rx[6] == 0x00) && (buf_rx[7] == 0x00) && (buf_rx[8] == 0x00) && (buf_rx[9] == 0x00))
                    {
                        // The mode codes 0x01, 0x03 and 0x05 match the ones
                        // Button_CTL1_CTL2_Function_Write_Click sends for the three radio buttons.
                        if (buf_rx[2] == 0x01)
                        {
                            RadioButton_Not_Use.IsChecked = true;
                        }
                        else if (buf_rx[2] == 0x03)
                        {
                            RadioButton_CLK_DIR.IsChecked = true;
                        }
                        else if (buf_rx[2] == 0x05)
                        {
                            RadioButton_PWM_Input.IsChecked = true;
                        }
                        else
                        {
                            MessageBox.Show("错误的数据接收", "提示");
                            // An unknown mode code returns before the colours are reset. rx_cnt is
                            // already zero, so the next frame starts cleanly.
                            return;
                        }
                        // Checking a button above raises its Checked handler, which shows or hides
                        // the group boxes and paints that button yellow with an asterisk. These
                        // lines run afterwards and repaint all three black, marking the choice as
                        // matching the device.
                        RadioButton_Not_Use.Foreground = Brushes.Black;
                        RadioButton_Not_Use.Content = "不使用";
                        RadioButton_CLK_DIR.Foreground = Brushes.Black;
                        RadioButton_CLK_DIR.Content = "脉冲和方向";
                        RadioButton_PWM_Input.Foreground = Brushes.Black;
                        RadioButton_PWM_Input.Content = "PWM输入";
                    }
                    else if (buf_rx[1] == 0x6C)
                    {
                        // Bytes 2 to 5 are a float's bit pattern, most significant byte first. For
                        // example, 3F 80 00 00 gives 0x3F800000, which reads as 1.0. A high byte
                        // of 0x80 or more makes temp negative without changing its bits.
                        int temp = (buf_rx[2] << 24) | (buf_rx[3] << 16) | (buf_rx[4] << 8) | buf_rx[5];
                        // GetBytes and ToSingle both use the machine's byte order, so this round
                        // trip reinterprets the int's bits as a float rather than converting its
                        // numeric value.
                        float v_temp = BitConverter.ToSingle(BitConverter.GetBytes(temp), 0);
                        // Setting Text raises the box's TextChanged handler, which turns the text
                        // red; the Foreground line after it sets the text back to black.
                        TextBox_CLK_DIR_Scaling.Text = v_temp.ToString();
                        TextBox_CLK_DIR_Scaling.Foreground = Brushes.Black;
                        // Byte 6 is the PWM limit as a single unsigned byte.
                        TextBox_CLK_DIR_PWM_Limit.Text = buf_rx[6].ToString();
                        // Bytes 7 and 8 form an unsigned 16-bit value, high byte first: 03 E8
                        // gives 0x03E8 = 1000.
                        TextBox_CLK_DIR_Velocity_Limit.Text = (((buf_rx[7] << 8) & 0xff00) | (buf_rx[8] & 0xff)).ToString();
                        TextBox_CLK_DIR_PWM_Limit.Foreground = Brushes.Black;
                        TextBox_CLK_DIR_Velocity_Limit.Foreground = Brushes.Black;
                        // Byte 9 chooses between the two CLK_DIR modes, matching the 0x00 and 0x01
                        // that Button_CLK_DIR_Write_Click sends. Any other value shows an error
                        // and skips the colour reset, even though the text boxes above were
                        // already filled.
                        if (buf_rx[9] == 0x00)
                        {
                            RadioButton_CLK_DIR_PWM_Position.IsChecked = true;
                        }
                        else if (buf_rx[9] == 0x01)
                        {
                            RadioButton_CLK_DIR_Velocity_Position.IsChecked = true;
                        }
                        else
                        {
                            MessageBox.Show("错误的数据接收", "提示");
                            return;
                        }
                        RadioButton_CLK_DIR_PWM_Position.Content = "位置模式";
                        RadioButton_CLK_DIR_PWM_Position.Foreground = Brushes.Black;
                        RadioButton_CLK_DIR_Velocity_Position.Content = "速度位置模式";
                        RadioButton_CLK_DIR_Velocity_Position.Foreground = Brushes.Black;
                    }
                    else if (buf_rx[1] == 0x6E)
                    {
                        // Same layout as the 0x6C reply: float scaling in bytes 2 to 5, PWM limit
                        // in byte 6, and a 16-bit current limit in bytes 7 and 8.
                        int temp = (buf_rx[2] << 24) | (buf_rx[3] << 16) | (buf_rx[4] << 8) | buf_rx[5];
                        float v_temp = BitConverter.ToSingle(BitConverter.GetBytes(temp), 0);
                        TextBox_PWM_Input_Scaling.Text = v_temp.ToString();
                        TextBox_PWM_Input_Scaling.Foreground = Brushes.Black;
                        TextBox_PWM_Input_PWM_Limit.Text = buf_rx[6].ToString();
                        TextBox_PWM_Input_Current_Limit.Text = (((buf_rx[7] << 8) & 0xff00) | (buf_rx[8] & 0xff)).ToString();
                        TextBox_PWM_Input_PWM_Limit.Foreground = Brushes.Black;
                        TextBox_PWM_Input_Current_Limit.Foreground = Brushes.Black;
                        // The low nibble of byte 9 selects the input style, 1 to 4. A value
                        // outside that range leaves all four buttons as they were, with no error.
                        if ((buf_rx[9] & 0x0f) == 0x01)
                        {
                            RadioButton_PWM_Input_PPM_Need_DIR.IsChecked = true;
                        }
                        else if ((buf_rx[9] & 0x0f) == 0x02)
                        {
                            RadioButton_PWM_Input_PPM_No_DIR.IsChecked = true;
                        }
                        else if ((buf_rx[9] & 0x0f) == 0x03)
                        {
                            RadioButton_PWM_Input_Duty_Need_DIR.IsChecked = true;
                        }
                        else if ((buf_rx[9] & 0x0f) == 0x04)
                        {
                            RadioButton_PWM_Input_Duty_No_DIR.IsChecked = true;
                        }
                        // The high nibble selects the control mode, 0x10 to 0x40. For example,
                        // 0x34 checks the duty-cycle, no-direction style and the current mode,
                        // which is the same byte Button_PWM_Input_Write_Click builds from those
                        // choices.
                        if ((buf_rx[9] & 0xf0) == 0x10)
                        {
                            RadioButton_PWM_Input_PWM.IsChecked = true;
                        }
                        else if ((buf_rx[9] & 0xf0) == 0x20)
                        {
                            RadioButton_PWM_Input_Velocity.IsChecked = true;
                        }
                        else if ((buf_rx[9] & 0xf0) == 0x30)
                        {
                            RadioButton_PWM_Input_Current.IsChecked = true;
                        }
                        else if ((buf_rx[9] & 0xf0) == 0x40)
                        {
                            RadioButton_PWM_Input_Current_Velocity.IsChecked = true;
                        }
                        // Repainted black after the IsChecked changes, so the yellow marks set by
                        // their Checked handlers are cleared.
                        RadioButton_PWM_Input_PPM_Need_DIR.Foreground = Brushes.Black;
                        RadioButton_PWM_Input_PPM_Need_DIR.Content = "PPM方式，CTL1决定转向";
                        RadioButton_PWM_Input_PPM_No_DIR.Foreground = Brushes.Black;
                        RadioButton_PWM_Input_PPM_No_DIR.Content = "PPM方式，1500us分割正反转";
                        RadioButton_PWM_Input_Duty_Need_DIR.Foreground = Brushes.Black;
                        RadioButton_PWM_Input_Duty_Need_DIR.Content = "占空比方式，CTL1决定转向";
                        RadioButton_PWM_Input_Duty_No_DIR.Foreground = Brushes.Black;
                        RadioButton_PWM_Input_Duty_No_DIR.Content = "占空比方式，50%分割正反转";
                        RadioButton_PWM_Input_PWM.Foreground = Brushes.Black;
                        RadioButton_PWM_Input_PWM.Content = "开环模式";
                        RadioButton_PWM_Input_Velocity.Foreground = Brushes.Black;
                        RadioButton_PWM_Input_Velocity.Content = "速度模式";
                        RadioButton_PWM_Input_Current.Foreground = Brushes.Black;
                        RadioButton_PWM_Input_Current.Content = "电流模式";
                        RadioButton_PWM_Input_Current_Velocity.Foreground = Brushes.Black;
                        RadioButton_PWM_Input_Current_Velocity.Content = "电流速度模式";
                    }
                    else
                    {
                        // Any command byte other than 0x6B, 0x6C or 0x6E ends here.
                        MessageBox.Show("错误的数据接收", "提示");
                    }
                }
                else
                {
                    MessageBox.Show("错误的数据接收", "提示");
                }
            }
        }

        /// <summary>
        /// Asks the device for the current CTL1/CTL2 function. The reply, command 0x6B, is decoded
        /// in process_comm_receive, which checks the matching radio button.
        /// </summary>
        private void Button_CTL1_CTL2_Function_Read_Click(object sender, RoutedEventArgs e)
        {
            // Attaches the receive handler on the first Read or Write click of any kind. The same
            // block repeats in every handler that sends a request, so whichever button is pressed
            // first subscribes.
            if (first_read_click == 0)
            {
                com1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }

            buf_tx[0] = 0x55;
            buf_tx[1] = 0x6B;
            buf_tx[2] = 0x00;
            buf_tx[3] = 0x00;
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0x00;
            buf_tx[7] = 0x00;
            buf_tx[8] = 0x00;
            buf_tx[9] = 0x00;
            com1.Write(buf_tx, 0, 10);   // 发送读取CTL1和CTL2功能数据请求
        }

        /// <summary>
        /// Sends the checked mode in byte 2 (0x01, 0x03 or 0x05), using the same command byte as
        /// the read request, with bytes 3 to 9 set to zero.
        /// </summary>
        private void Button_CTL1_CTL2_Function_Write_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {
                com1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }

            if (RadioButton_Not_Use.IsChecked == true)
            {
                buf_tx[2] = 0x01;
            }
            else if (RadioButton_CLK_DIR.IsChecked == true)
            {
                buf_tx[2] = 0x03;
            }
            else if (RadioButton_PWM_Input.IsChecked == true)
            {
                buf_tx[2] = 0x05;
            }
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x6B;
            buf_tx[3] = 0x00;
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0x00;
            buf_tx[7] = 0x00;
            buf_tx[8] = 0x00;
            buf_tx[9] = 0x00;
            com1.Write(buf_tx, 0, 10);   // 发送写入CTL1和CTL2功能数据请求
        }

        /// <summary>
        /// Hides both detail groups and paints this choice yellow with an asterisk, marking it as
        /// chosen here but not yet read back. It also enables the Write button.
        /// </summary>
        private void RadioButton_Not_Use_Checked(object sender, RoutedEventArgs e)
        {
            GroupBox_CLK_DIR.Visibility = Visibility.Hidden;
            GroupBox_PWM_Input.Visibility = Visibility.Hidden;

            RadioButton_Not_Use.Foreground = Brushes.Yellow;
            RadioButton_Not_Use.Content = "不使用*";
            RadioButton_CLK_DIR.Foreground = Brushes.Black;
            RadioButton_CLK_DIR.Content = "脉冲和方向";
            RadioButton_PWM_Input.Foreground = Brushes.Black;
            RadioButton_PWM_Input.Content = "PWM输入";
            Button_CTL1_CTL2_Function_Write.IsEnabled = true;
        }

        /// <summary>
        /// Shows only the CLK_DIR group, using the same colouring scheme as
        /// RadioButton_Not_Use_Checked.
        /// </summary>
        private void RadioButton_CLK_DIR_Checked(object sender, RoutedEventArgs e)
        {
            GroupBox_CLK_DIR.Visibility = Visibility.Visible;
            GroupBox_PWM_Input.Visibility = Visibility.Hidden;

            RadioButton_Not_Use.Foreground = Brushes.Black;
            RadioButton_Not_Use.Content = "不使用";
            RadioButton_CLK_DIR.Foreground = Brushes.Yellow;
            RadioButton_CLK_DIR.Content = "脉冲和方向*";
            RadioButton_PWM_Input.Foreground = Brushes.Black;
            RadioButton_PWM_Input.Content = "PWM输入";
            Button_CTL1_CTL2_Function_Write.IsEnabled = true;
        }

        /// <summary>
        /// Shows only the PWM input group, using the same colouring scheme as
        /// RadioButton_Not_Use_Checked.
        /// </summary>
        private void RadioButton_PWM_Input_Checked(object sender, RoutedEventArgs e)
        {
            GroupBox_CLK_DIR.Visibility = Visibility.Hidden;
            GroupBox_PWM_Input.Visibility = Visibility.Visible;

            RadioButton_Not_Use.Foreground = Brushes.Black;
            RadioButton_Not_Use.Content = "不使用";
            RadioButton_CLK_DIR.Foreground = Brushes.Black;
            RadioButton_CLK_DIR.Content = "脉冲和方向";
            RadioButton_PWM_Input.Foreground = Brushes.Yellow;
            RadioButton_PWM_Input.Content = "PWM输入*";
            Button_CTL1_CTL2_Function_Write.IsEnabled = true;
        }

        /// <summary>
        /// When the window is unloaded, sends a frame with 0x55 in bytes 0 and 1 and 0xFF in bytes
        /// 2 to 9, then ends the process. Button_Restart_Click sends the same frame.
        /// </summary>
        private void CtlPortSetWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            //关窗后：恢复电机编码器算法    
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
            com1.Write(buf_tx, 0, 10);   // 发送数据请求
            // Environment.Exit ends the whole process at once with the current exit code, not just
            // this window.
            Environment.Exit(Environment.ExitCode);  // 直接关闭
        }

        /// <summary>
        /// Sends the same frame as the Unloaded handler, waits about 200 ms, detaches the receive
        /// handler, hides this window and opens ChoiceWindow with the same port and version.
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
            com1.Write(buf_tx, 0, 10);   // 发送数据请求
            // delay_ms spins on the UI thread, so the window does not respond during the wait.
            delay_ms(200);

            // A new delegate for the same instance method compares equal to the attached one, so
            // this removes it. If the handler was never attached, the removal does nothing.
            com1.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(comm_DataReceived);
            ChoiceWindow choiceWindow = new ChoiceWindow(com1, my_version);       //com1传给choice窗体
            this.Hide();
            choiceWindow.Show();
        }

        /// <summary>
        /// Requests the CLK_DIR settings with command 0x6C. The reply fills the scaling, limit and
        /// mode controls.
        /// </summary>
        private void Button_CLK_DIR_Read_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {
                com1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }

            buf_tx[0] = 0x55;
            buf_tx[1] = 0x6C;
            buf_tx[2] = 0x00;
            buf_tx[3] = 0x00;
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0x00;
            buf_tx[7] = 0x00;
            buf_tx[8] = 0x00;
            buf_tx[9] = 0x00;
            com1.Write(buf_tx, 0, 10);   // 发送读取CTL1脉冲和方向功能数据请求
        }

        /// <summary>
        /// Encodes the CLK_DIR text boxes and mode into a 0x6C frame, using the same layout the
        /// reply is decoded with. A box that does not parse shows a warning and returns before
        /// anything is written.
        /// </summary>
        private void Button_CLK_DIR_Write_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {
                com1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }

            buf_tx[0] = 0x55;
            buf_tx[1] = 0x6C;
            int temp;
            float v_temp;
            try
            {
                v_temp = float.Parse(TextBox_CLK_DIR_Scaling.Text);
            }
            catch
            {
                MessageBox.Show("上述输入的数值不合法！请重新输入。", "警告");
                return;
            }
            // Takes the float's bit pattern as an int so its four bytes can be sent high byte
            // first: 1.5 becomes 0x3FC00000, sent as 3F C0 00 00.
            temp = BitConverter.ToInt32(BitConverter.GetBytes(v_temp), 0);
            buf_tx[2] = Convert.ToByte((temp >> 24) & 0xff);
            buf_tx[3] = Convert.ToByte((temp >> 16) & 0xff);
            buf_tx[4] = Convert.ToByte((temp >> 8) & 0xff);
            buf_tx[5] = Convert.ToByte((temp >> 0) & 0xff);
            try
            {
                temp = int.Parse(TextBox_CLK_DIR_PWM_Limit.Text);
            }
            catch
            {
                MessageBox.Show("上述输入的数值不合法！请重新输入。", "警告");
                return;
            }
            // The box's TextChanged handler clamps typed values to 0..100. The mask keeps the
            // value passed to Convert.ToByte within 0..255.
            buf_tx[6] = Convert.ToByte(temp & 0xff);
            try
            {
                temp = int.Parse(TextBox_CLK_DIR_Velocity_Limit.Text);
            }
            catch
            {
                MessageBox.Show("上述输入的数值不合法！请重新输入。", "警告");
                return;
            }
            // Sent high byte first: 1000 becomes 0x03 then 0xE8. The TextChanged handler clamps
            // typed values to 0..32767, which fits in these two bytes.
            buf_tx[7] = Convert.ToByte((temp >> 8) & 0xff);
            buf_tx[8] = Convert.ToByte(temp & 0xff);
            if (RadioButton_CLK_DIR_PWM_Position.IsChecked == true)
            {
                buf_tx[9] = 0x00;
            }
            else if (RadioButton_CLK_DIR_Velocity_Position.IsChecked == true)
            {
                buf_tx[9] = 0x01;
            }
            else
            {
                buf_tx[9] = 0x02;  // 用于检查是否正确选上单选框
            }
            com1.Write(buf_tx, 0, 10);   // 发送写入CTL1脉冲和方向功能数据请求
        }

        /// <summary>
        /// Sends a read request with command 0x6D and zeros in bytes 2 to 9.
        /// </summary>
        private void Button_Master_Encoder_Read_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {
                com1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }

            buf_tx[0] = 0x55;
            buf_tx[1] = 0x6D;
            buf_tx[2] = 0x00;
            buf_tx[3] = 0x00;
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0x00;
            buf_tx[7] = 0x00;
            buf_tx[8] = 0x00;
            buf_tx[9] = 0x00;
            com1.Write(buf_tx, 0, 10);   // 发送读取电机编码器功能数据请求
        }

        /// <summary>
        /// Requests the PWM input settings with command 0x6E. The reply is decoded in the 0x6E
        /// branch of process_comm_receive.
        /// </summary>
        private void Button_PWM_Input_Read_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {
                com1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }

            buf_tx[0] = 0x55;
            buf_tx[1] = 0x6E;
            buf_tx[2] = 0x00;
            buf_tx[3] = 0x00;
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0x00;
            buf_tx[7] = 0x00;
            buf_tx[8] = 0x00;
            buf_tx[9] = 0x00;
            com1.Write(buf_tx, 0, 10);   // 发送读取CTL1PWM输入功能数据请求
        }

        /// <summary>
        /// Builds a 0x6E frame with the same float, byte and 16-bit layout as
        /// Button_CLK_DIR_Write_Click, except that byte 9 packs two choices.
        /// </summary>
        private void Button_PWM_Input_Write_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {
                com1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }

            buf_tx[0] = 0x55;
            buf_tx[1] = 0x6E;
            int temp;
            float v_temp;
            try
            {
                v_temp = float.Parse(TextBox_PWM_Input_Scaling.Text);
            }
            catch
            {
                MessageBox.Show("上述输入的数值不合法！请重新输入。", "警告");
                return;
            }
            temp = BitConverter.ToInt32(BitConverter.GetBytes(v_temp), 0);
            buf_tx[2] = Convert.ToByte((temp >> 24) & 0xff);
            buf_tx[3] = Convert.ToByte((temp >> 16) & 0xff);
            buf_tx[4] = Convert.ToByte((temp >> 8) & 0xff);
            buf_tx[5] = Convert.ToByte((temp >> 0) & 0xff);
            try
            {
                temp = int.Parse(TextBox_PWM_Input_PWM_Limit.Text);
            }
            catch
            {
                MessageBox.Show("上述输入的数值不合法！请重新输入。", "警告");
                return;
            }
            buf_tx[6] = Convert.ToByte(temp & 0xff);
            try
            {
                temp = int.Parse(TextBox_PWM_Input_Current_Limit.Text);
            }
            catch
            {
                MessageBox.Show("上述输入的数值不合法！请重新输入。", "警告");
                return;
            }
            buf_tx[7] = Convert.ToByte((temp >> 8) & 0xff);
            buf_tx[8] = Convert.ToByte(temp & 0xff);
            // Byte 9 starts at zero so the input style can be ORed into the low nibble and the
            // control mode into the high nibble. For example, PPM with CTL1 direction (0x01) and
            // velocity mode (0x20) give 0x21. A group with no button checked leaves its nibble at
            // 0.
            buf_tx[9] = 0x00;
            if (RadioButton_PWM_Input_PPM_Need_DIR.IsChecked == true)
            {
                buf_tx[9] |= 0x01;
            }
            else if (RadioButton_PWM_Input_PPM_No_DIR.IsChecked == true)
            {
                buf_tx[9] |= 0x02;
            }
            else if (RadioButton_PWM_Input_Duty_Need_DIR.IsChecked == true)
            {
                buf_tx[9] |= 0x03;
            }
            else if (RadioButton_PWM_Input_Duty_No_DIR.IsChecked == true)
            {
                buf_tx[9] |= 0x04;
            }
            if (RadioButton_PWM_Input_PWM.IsChecked == true)
            {
                buf_tx[9] |= 0x10;
            }
            else if (RadioButton_PWM_Input_Velocity.IsChecked == true)
            {
                buf_tx[9] |= 0x20;
            }
            else if (RadioButton_PWM_Input_Current.IsChecked == true)
            {
                buf_tx[9] |= 0x30;
            }
            else if (RadioButton_PWM_Input_Current_Velocity.IsChecked == true)
            {
                buf_tx[9] |= 0x40;
            }
            com1.Write(buf_tx, 0, 10);   // 发送写入CTL1PWM输入功能数据请求
        }

        /// <summary>
        /// Marks position mode as the local choice, repaints the other CLK_DIR mode button black,
        /// and enables the CLK_DIR Write button.
        /// </summary>
        private void RadioButton_CLK_DIR_PWM_Position_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_CLK_DIR_PWM_Position.Foreground = Brushes.Yellow;
            RadioButton_CLK_DIR_PWM_Position.Content = "位置模式*";
            RadioButton_CLK_DIR_Velocity_Position.Foreground = Brushes.Black;
            RadioButton_CLK_DIR_Velocity_Position.Content = "速度位置模式";
            Button_CLK_DIR_Write.IsEnabled = true;
        }

        private void RadioButton_CLK_DIR_Velocity_Position_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_CLK_DIR_PWM_Position.Foreground = Brushes.Black;
            RadioButton_CLK_DIR_PWM_Position.Content = "位置模式";
            RadioButton_CLK_DIR_Velocity_Position.Foreground = Brushes.Yellow;
            RadioButton_CLK_DIR_Velocity_Position.Content = "速度位置模式*";
            Button_CLK_DIR_Write.IsEnabled = true;
        }

        /// <summary>
        /// Each of the four input-style handlers paints its own button yellow with an asterisk,
        /// paints the other three black, and enables the PWM input Write button.
        /// </summary>
        private void RadioButton_PWM_Input_PPM_Need_DIR_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Input_PPM_Need_DIR.Foreground = Brushes.Yellow;
            RadioButton_PWM_Input_PPM_Need_DIR.Content = "PPM方式，CTL1决定转向*";
            RadioButton_PWM_Input_PPM_No_DIR.Foreground = Brushes.Black;
            RadioButton_PWM_Input_PPM_No_DIR.Content = "PPM方式，1500us分割正反转";
            RadioButton_PWM_Input_Duty_Need_DIR.Foreground = Brushes.Black;
            RadioButton_PWM_Input_Duty_Need_DIR.Content = "占空比方式，CTL1决定转向";
            RadioButton_PWM_Input_Duty_No_DIR.Foreground = Brushes.Black;
            RadioButton_PWM_Input_Duty_No_DIR.Content = "占空比方式，50%分割正反转";
            Button_PWM_Input_Write.IsEnabled = true;
        }

        private void RadioButton_PWM_Input_PPM_No_DIR_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Input_PPM_Need_DIR.Foreground = Brushes.Black;
            RadioButton_PWM_Input_PPM_Need_DIR.Content = "PPM方式，CTL1决定转向";
            RadioButton_PWM_Input_PPM_No_DIR.Foreground = Brushes.Yellow;
            RadioButton_PWM_Input_PPM_No_DIR.Content = "PPM方式，1500us分割正反转*";
            RadioButton_PWM_Input_Duty_Need_DIR.Foreground = Brushes.Black;
            RadioButton_PWM_Input_Duty_Need_DIR.Content = "占空比方式，CTL1决定转向";
            RadioButton_PWM_Input_Duty_No_DIR.Foreground = Brushes.Black;
            RadioButton_PWM_Input_Duty_No_DIR.Content = "占空比方式，50%分割正反转";
            Button_PWM_Input_Write.IsEnabled = true;
        }

        private void RadioButton_PWM_Input_Duty_Need_DIR_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Input_PPM_Need_DIR.Foreground = Brushes.Black;
            RadioButton_PWM_Input_PPM_Need_DIR.Content = "PPM方式，CTL1决定转向";
            RadioButton_PWM_Input_PPM_No_DIR.Foreground = Brushes.Black;
            RadioButton_PWM_Input_PPM_No_DIR.Content = "PPM方式，1500us分割正反转";
            RadioButton_PWM_Input_Duty_Need_DIR.Foreground = Brushes.Yellow;
            RadioButton_PWM_Input_Duty_Need_DIR.Content = "占空比方式，CTL1决定转向*";
            RadioButton_PWM_Input_Duty_No_DIR.Foreground = Brushes.Black;
            RadioButton_PWM_Input_Duty_No_DIR.Content = "占空比方式，50%分割正反转";
            Button_PWM_Input_Write.IsEnabled = true;
        }

        private void RadioButton_PWM_Input_Duty_No_DIR_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Input_PPM_Need_DIR.Foreground = Brushes.Black;
            RadioButton_PWM_Input_PPM_Need_DIR.Content = "PPM方式，CTL1决定转向";
            RadioButton_PWM_Input_PPM_No_DIR.Foreground = Brushes.Black;
            RadioButton_PWM_Input_PPM_No_DIR.Content = "PPM方式，1500us分割正反转";
            RadioButton_PWM_Input_Duty_Need_DIR.Foreground = Brushes.Black;
            RadioButton_PWM_Input_Duty_Need_DIR.Content = "占空比方式，CTL1决定转向";
            RadioButton_PWM_Input_Duty_No_DIR.Foreground = Brushes.Yellow;
            RadioButton_PWM_Input_Duty_No_DIR.Content = "占空比方式，50%分割正反转*";
            Button_PWM_Input_Write.IsEnabled = true;
        }

        /// <summary>
        /// The four control-mode handlers use the same colouring, but unlike the input-style
        /// handlers they do not enable the Write button.
        /// </summary>
        private void RadioButton_PWM_Input_PWM_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Input_PWM.Foreground = Brushes.Yellow;
            RadioButton_PWM_Input_PWM.Content = "开环模式*";
            RadioButton_PWM_Input_Velocity.Foreground = Brushes.Black;
            RadioButton_PWM_Input_Velocity.Content = "速度模式";
            RadioButton_PWM_Input_Current.Foreground = Brushes.Black;
            RadioButton_PWM_Input_Current.Content = "电流模式";
            RadioButton_PWM_Input_Current_Velocity.Foreground = Brushes.Black;
            RadioButton_PWM_Input_Current_Velocity.Content = "电流速度模式";
        }

        private void RadioButton_PWM_Input_Velocity_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Input_PWM.Foreground = Brushes.Black;
            RadioButton_PWM_Input_PWM.Content = "开环模式";
            RadioButton_PWM_Input_Velocity.Foreground = Brushes.Yellow;
            RadioButton_PWM_Input_Velocity.Content = "速度模式*";
            RadioButton_PWM_Input_Current.Foreground = Brushes.Black;
            RadioButton_PWM_Input_Current.Content = "电流模式";
            RadioButton_PWM_Input_Current_Velocity.Foreground = Brushes.Black;
            RadioButton_PWM_Input_Current_Velocity.Content = "电流速度模式";
        }

        private void RadioButton_PWM_Input_Current_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Input_PWM.Foreground = Brushes.Black;
            RadioButton_PWM_Input_PWM.Content = "开环模式";
            RadioButton_PWM_Input_Velocity.Foreground = Brushes.Black;
            RadioButton_PWM_Input_Velocity.Content = "速度模式";
            RadioButton_PWM_Input_Current.Foreground = Brushes.Yellow;
            RadioButton_PWM_Input_Current.Content = "电流模式*";
            RadioButton_PWM_Input_Current_Velocity.Foreground = Brushes.Black;
            RadioButton_PWM_Input_Current_Velocity.Content = "电流速度模式";
        }

        private void RadioButton_PWM_Input_Current_Velocity_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Input_PWM.Foreground = Brushes.Black;
            RadioButton_PWM_Input_PWM.Content = "开环模式";
            RadioButton_PWM_Input_Velocity.Foreground = Brushes.Black;
            RadioButton_PWM_Input_Velocity.Content = "速度模式";
            RadioButton_PWM_Input_Current.Foreground = Brushes.Black;
            RadioButton_PWM_Input_Current.Content = "电流模式";
            RadioButton_PWM_Input_Current_Velocity.Foreground = Brushes.Yellow;
            RadioButton_PWM_Input_Current_Velocity.Content = "电流速度模式*";
        }

        /// <summary>
        /// F12 shows both detail groups at once, whatever mode is checked; checking a mode radio
        /// button hides them again as that handler sets.
        /// </summary>
        private void CtlPortSetWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F12)
            {
                GroupBox_CLK_DIR.Visibility = Visibility.Visible;
                GroupBox_PWM_Input.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Validates the scaling text on each change after the first one the box reports. Text that
        /// parses as a float stays red to mark an unsaved edit. Otherwise the last character is
        /// removed and a warning shown, unless the text is empty, a lone '.' or a lone '-', which
        /// are let through as partial input.
        /// </summary>
        private void TextBox_CLK_DIR_Scaling_TextChanged(object sender, TextChangedEventArgs e)
        {
            float temp = 0;
            if (CLK_DIR_Scaling_first_in_flag == 0)
            {
                CLK_DIR_Scaling_first_in_flag = 1;
            }
            else
            {
                try
                {
                    // The colour is set before parsing, so red marks any change, valid or not.
                    TextBox_CLK_DIR_Scaling.Foreground = Brushes.Red;
                    temp = float.Parse(TextBox_CLK_DIR_Scaling.Text);
                }
                catch
                {
                    if ((TextBox_CLK_DIR_Scaling.Text != "")
                        && (TextBox_CLK_DIR_Scaling.Text != ".")
                        && (TextBox_CLK_DIR_Scaling.Text != "-"))
                    {
                        // Setting Text raises this handler again with the shortened text. For
                        // example, '1.2x' becomes '1.2', which parses in the nested call. The
                        // warning is then shown once control returns here.
                        TextBox_CLK_DIR_Scaling.Text = TextBox_CLK_DIR_Scaling.Text.Remove(TextBox_CLK_DIR_Scaling.Text.Length - 1);
                        TextBox_CLK_DIR_Scaling.Select(TextBox_CLK_DIR_Scaling.Text.Length, 0);   //把光标下移，以免接着打字的字符在数字的前面。
                        MessageBox.Show("输入的数值不合法！请重新输入。", "警告");
                    }
                }
            }
        }

        /// <summary>
        /// Integer version of the same check, clamped to 0..100: '150' is rewritten to '100', and
        /// '-5' parses and is rewritten to '0'. Only an empty box is left alone when parsing fails,
        /// so a lone '-' is cut back to empty. A number too large for an int also fails to parse
        /// and loses its last digit.
        /// </summary>
        private void TextBox_CLK_DIR_PWM_Limit_TextChanged(object sender, TextChangedEventArgs e)
        {
            int temp = 0;
            if (CLK_DIR_PWM_Limit_first_in_flag == 0)
            {
                CLK_DIR_PWM_Limit_first_in_flag = 1;
            }
            else
            {
                try
                {
                    TextBox_CLK_DIR_PWM_Limit.Foreground = Brushes.Red;
                    temp = int.Parse(TextBox_CLK_DIR_PWM_Limit.Text);
                    if (temp >= 100)
                    {
                        temp = 100;
                        TextBox_CLK_DIR_PWM_Limit.Text = "100";
                    }
                    if (temp <= 0)
                    {
                        temp = 0;
                        TextBox_CLK_DIR_PWM_Limit.Text = "0";
                    }
                }
                catch
                {
                    if (TextBox_CLK_DIR_PWM_Limit.Text != "")
                    {
                        TextBox_CLK_DIR_PWM_Limit.Text = TextBox_CLK_DIR_PWM_Limit.Text.Remove(TextBox_CLK_DIR_PWM_Limit.Text.Length - 1);
                        TextBox_CLK_DIR_PWM_Limit.Select(TextBox_CLK_DIR_PWM_Limit.Text.Length, 0);
                        MessageBox.Show("输入的数值不合法！请重新输入。", "警告");
                    }
                }
            }
        }

        /// <summary>
        /// Same as the PWM limit check, but clamped to 0..32767, the range the write handler splits
        /// into two bytes.
        /// </summary>
        private void TextBox_CLK_DIR_Velocity_Limit_TextChanged(object sender, TextChangedEventArgs e)
        {
            int temp = 0;
            if (CLK_DIR_Velocity_Limit_first_in_flag == 0)
            {
                CLK_DIR_Velocity_Limit_first_in_flag = 1;
            }
            else
            {
                try
                {
                    TextBox_CLK_DIR_Velocity_Limit.Foreground = Brushes.Red;
                    temp = int.Parse(TextBox_CLK_DIR_Velocity_Limit.Text);
                    if (temp >= 32767)
                    {
                        temp = 32767;
                        TextBox_CLK_DIR_Velocity_Limit.Text = "32767";
                    }
                    if (temp <= 0)
                    {
                        temp = 0;
                        TextBox_CLK_DIR_Velocity_Limit.Text = "0";
                    }
                }
                catch
                {
                    if (TextBox_CLK_DIR_Velocity_Limit.Text != "")
                    {
                        TextBox_CLK_DIR_Velocity_Limit.Text = TextBox_CLK_DIR_Velocity_Limit.Text.Remove(TextBox_CLK_DIR_Velocity_Limit.Text.Length - 1);
                        TextBox_CLK_DIR_Velocity_Limit.Select(TextBox_CLK_DIR_Velocity_Limit.Text.Length, 0);
                        MessageBox.Show("输入的数值不合法！请重新输入。", "警告");
                    }
                }
            }
        }

        /// <summary>
        /// Same rules as TextBox_CLK_DIR_Scaling_TextChanged, applied to the PWM input scaling box.
        /// </summary>
        private void TextBox_PWM_Input_Scaling_TextChanged(object sender, TextChangedEventArgs e)
        {
            float temp = 0;
            if (PWM_Input_Scaling_first_in_flag == 0)
            {
                PWM_Input_Scaling_first_in_flag = 1;
            }
            else
            {
                try
                {
                    TextBox_PWM_Input_Scaling.Foreground = Brushes.Red;
                    temp = float.Parse(TextBox_PWM_Input_Scaling.Text);
                }
                catch
                {
                    if ((TextBox_PWM_Input_Scaling.Text != "")
                        && (TextBox_PWM_Input_Scaling.Text != ".")
                        && (TextBox_PWM_Input_Scaling.Text != "-"))
                    {
                        TextBox_PWM_Input_Scaling.Text = TextBox_PWM_Input_Scaling.Text.Remove(TextBox_PWM_Input_Scaling.Text.Length - 1);
                        TextBox_PWM_Input_Scaling.Select(TextBox_PWM_Input_Scaling.Text.Length, 0);   //把光标下移，以免接着打字的字符在数字的前面。
                        MessageBox.Show("输入的数值不合法！请重新输入。", "警告");
                    }
                }
            }
        }

        /// <summary>
        /// Same clamping to 0..100 as the CLK_DIR PWM limit box; the value goes out as byte 6 of
        /// the 0x6E frame.
        /// </summary>
        private void TextBox_PWM_Input_PWM_Limit_TextChanged(object sender, TextChangedEventArgs e)
        {
            int temp = 0;
            if (PWM_Input_PWM_Limit_first_in_flag == 0)
            {
                PWM_Input_PWM_Limit_first_in_flag = 1;
            }
            else
            {
                try
                {
                    TextBox_PWM_Input_PWM_Limit.Foreground = Brushes.Red;
                    temp = int.Parse(TextBox_PWM_Input_PWM_Limit.Text);
                    if (temp >= 100)
                    {
                        temp = 100;
                        TextBox_PWM_Input_PWM_Limit.Text = "100";
                    }
                    if (temp <= 0)
                    {
                        temp = 0;
                        TextBox_PWM_Input_PWM_Limit.Text = "0";
                    }
                }
                catch
                {
                    if (TextBox_PWM_Input_PWM_Limit.Text != "")
                    {
                        TextBox_PWM_Input_PWM_Limit.Text = TextBox_PWM_Input_PWM_Limit.Text.Remove(TextBox_PWM_Input_PWM_Limit.Text.Length - 1);
                        TextBox_PWM_Input_PWM_Limit.Select(TextBox_PWM_Input_PWM_Limit.Text.Length, 0);
                        MessageBox.Show("输入的数值不合法！请重新输入。", "警告");
                    }
                }
            }
        }

        /// <summary>
        /// Clamped to 0..32767 like the CLK_DIR velocity limit; the value goes out in bytes 7 and 8
        /// of the 0x6E frame.
        /// </summary>
        private void TextBox_PWM_Input_Current_Limit_TextChanged(object sender, TextChangedEventArgs e)
        {
            int temp = 0;
            if (PWM_Input_Current_Limit_first_in_flag == 0)
            {
                PWM_Input_Current_Limit_first_in_flag = 1;
            }
            else
            {
                try
                {
                    TextBox_PWM_Input_Current_Limit.Foreground = Brushes.Red;
                    temp = int.Parse(TextBox_PWM_Input_Current_Limit.Text);
                    if (temp >= 32767)
                    {
                        temp = 32767;
                        TextBox_PWM_Input_Current_Limit.Text = "32767";
                    }
                    if (temp <= 0)
                    {
                        temp = 0;
                        TextBox_PWM_Input_Current_Limit.Text = "0";
                    }
                }
                catch
                {
                    if (TextBox_PWM_Input_Current_Limit.Text != "")
                    {
                        TextBox_PWM_Input_Current_Limit.Text = TextBox_PWM_Input_Current_Limit.Text.Remove(TextBox_PWM_Input_Current_Limit.Text.Length - 1);
                        TextBox_PWM_Input_Current_Limit.Select(TextBox_PWM_Input_Current_Limit.Text.Length, 0);
                        MessageBox.Show("输入的数值不合法！请重新输入。", "警告");
                    }
                }
            }
        }

        /// <summary>
        /// Blocks the calling thread for about tim milliseconds. A System.Timers.Timer raises
        /// Elapsed on a thread pool thread, and Timer_Tick clears delay_flag to end the spin loop.
        /// </summary>
        void delay_ms(int tim)
        {
            System.Timers.Timer t = new System.Timers.Timer();//Timer类
            t.Interval = tim;
            t.Elapsed += new ElapsedEventHandler(Timer_Tick);
            t.Start();

            // The loop spins without sleeping until Timer_Tick writes 0.
            delay_flag = 1;
            while (delay_flag == 1) ;//等待延时
        }

        /// <summary>
        /// Runs on a thread pool thread and clears the flag that releases the loop in delay_ms.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            delay_flag = 0;
            ((System.Timers.Timer)sender).Stop();//停止计时器，否则会马上再次触发Timer_Tick事件
        }
    }
}
