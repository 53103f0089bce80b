/*
 * Reads and writes two groups of drive settings over a serial port using fixed 10-byte frames that
 * start with 0x55 and carry a command letter: 'L' for the analog input mode and control mode, 'K'
 * for scaling, PWM limit, current limit and dead voltage. Each read button sends a request frame
 * with a zero payload. Replies raise DataReceived, which posts process_comm_receive to the UI
 * thread; that method gathers bytes into buf_rx until it has 10 and then loads them into the radio
 * buttons and text boxes. The receive handler is attached once, on the first read or write click,
 * and the reset button detaches it before handing the port to a ChoiceWindow. Radio and text
 * handlers mark user edits in yellow or red, and a decoded reply paints them black again. Every
 * outgoing frame is built in the shared buf_tx.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Timers;

namespace SyvoRio
{
    /// <summary>
    /// AinPortSetWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AinPortSetWindow : Window
    {
        /// <summary>
        /// Port handed in by the caller. Every send and receive in this window goes through it, and
        /// the reset button passes it on to the next window.
        /// </summary>
        private SerialPort com1;
        /// <summary>
        /// Kept only to pass on to ChoiceWindow when the reset button is pressed.
        /// </summary>
        private String my_version;

        /// <summary>
        /// Stays 0 until one of the four read/write buttons attaches comm_DataReceived, so the
        /// handler is added once and each arrival posts a single decode call.
        /// </summary>
        private int first_read_click = 0;
        /// <summary>
        /// One outgoing frame shared by every send. Bytes that a handler does not set keep whatever
        /// the previous frame left in them.
        /// </summary>
        private byte[] buf_tx = new byte[10];
        /// <summary>
        /// Only the first 10 bytes are ever filled, because every read is capped at 10 - rx_cnt.
        /// </summary>
        private byte[] buf_rx = new byte[100];
        /// <summary>
        /// Count of bytes of the current incoming frame gathered so far; it is between 0 and 9
        /// between calls.
        /// </summary>
        private int rx_cnt = 0;
        /// <summary>
        /// Each of these four flags lets the first TextChanged of its box pass without painting it
        /// red or validating; every later change is handled.
        /// </summary>
        private int DeadVoltage_first_in_flag = 0;
        private int Scaling_first_in_flag = 0;
        private int PWM_Limit_first_in_flag = 0;
        private int Current_Limit_first_in_flag = 0;
        /// <summary>
        /// Set to 1 by delay_ms and cleared by Timer_Tick on a timer thread; volatile makes the
        /// spin loop re-read it each pass.
        /// </summary>
        private volatile int delay_flag = 0;

        /// <summary>
        /// Clears anything already buffered on the port so stale bytes do not shift the first reply
        /// frame; a failed discard is shown but construction continues.
        /// </summary>
        public AinPortSetWindow(SerialPort comx, String driver_version)
        {
            InitializeComponent();
            my_version = driver_version;

            com1 = comx;
            try
            {
                com1.DiscardInBuffer();//清除接收区的数据
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            com1.ReadExisting();//清空串口
            com1.RtsEnable = true;//使能RTS线，用于流控制

            com1.NewLine ="/r/n";
        }

        /// <summary>
        /// Sends the frame with 0x55 in both of its first two bytes and 0xff in the rest (the same
        /// frame as the reset button), then ends the whole process. Closing this window therefore
        /// closes the application.
        /// </summary>
        private void AinPortSetWindow_Unloaded(object sender, RoutedEventArgs e)
        {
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

            // The write comes first so the frame is handed to the port before the process
            // terminates.
            Environment.Exit(Environment.ExitCode);//退出进程
        }

        /// <summary>
        /// Runs on the SerialPort's event thread and reads nothing itself; it queues
        /// process_comm_receive on the UI dispatcher so reading and control updates happen on the
        /// UI thread. Because the posting is asynchronous, a queued call may find the bytes already
        /// consumed and read zero.
        /// </summary>
        public void comm_DataReceived(object sender, SerialDataReceivedEventArgs e)  //comm_DataReceived 串口接收事件处理
        {                                                                   //接收中断服务函数
            this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                            new delegate1(process_comm_receive)
            );
        }

        /// <summary>
        /// Parameterless delegate type used only to wrap process_comm_receive for BeginInvoke.
        /// </summary>
        public delegate void delegate1();

        /// <summary>
        /// Builds frames by byte count alone, with no search for the 0x55 header. Example: 4 bytes
        /// arrive, then 8 more. The first call reads 4 (rx_cnt 4), the second reads min(8, 6) = 6
        /// (rx_cnt 10) and decodes, and the last 2 bytes wait in the port for a later DataReceived.
        /// </summary>
        public void process_comm_receive()
        {

            // Only the bytes that complete this 10-byte frame are read; the rest stay in the port
            // for the next call.
            int n = Math.Min(com1.BytesToRead, 10 - rx_cnt);
            try
            {
                // Read may return fewer bytes than requested, so its return value replaces n and
                // rx_cnt counts only bytes actually stored.
                n = com1.Read(buf_rx, (int)rx_cnt, (int)n); //读取数据
            }
            catch
            {
                // On a failed read nothing is added, so rx_cnt keeps its partial count.
                n = 0;
                MessageBox.Show("致命错误，软件崩溃T.T", "提示");
            }

            rx_cnt += n;

            // Once 10 bytes have been gathered they are decoded, and rx_cnt goes back to 0.
            if (rx_cnt >= 10)
            {
                // Reset before the frame is validated, so a rejected frame is dropped whole and
                // the next byte starts a new one.
                rx_cnt = 0;
                if (buf_rx[0] == 0x55)
                {
                    // A P1 reply is accepted only with 'L' and zero in bytes 4 to 9. Byte 2
                    // carries input mode 1–5 and byte 3 control mode 1–3, the same codes
                    // Button_Write_P1 sends.
                    if (buf_rx[1] == 'L' && buf_rx[4] == 0 && buf_rx[5] == 0 && buf_rx[6] == 0 && buf_rx[7] == 0 && buf_rx[8] == 0 && buf_rx[9] == 0)//P1
                    {
                        // Setting IsChecked fires that button's Checked handler, which paints it
                        // yellow with an asterisk; the black colour and plain labels set below
                        // override this to show the values now match the reply.
                        if(buf_rx[2] == 1)
                        {
                            RadioButton_NotUse.IsChecked = true;
                        }
                        else if (buf_rx[2] == 2)
                        {
                            RadioButton_5V_Dir.IsChecked = true;
                        }
                        else if (buf_rx[2] == 3)
                        {
                            RadioButton_5V_No.IsChecked = true;
                        }
                        else if (buf_rx[2] == 4)
                        {
                            RadioButton_10V_Dir.IsChecked = true;
                        }
                        else if (buf_rx[2] == 5)
                        {
                            RadioButton_10V_No.IsChecked = true;
                        }
                        else
                        {
                            // Returns before byte 3 is looked at or any colour is reset. If byte 2
                            // is valid but byte 3 is not, the input radio has already changed and
                            // keeps its yellow mark.
                            MessageBox.Show("错误的数据接收", "提示");
                            return;
                        }

                        if (buf_rx[3] == 1)
                        {
                            RadioButton_PWM.IsChecked = true;
                        }
                        else if (buf_rx[3] == 2)
                        {
                            RadioButton_PWM_Velocity.IsChecked = true;
                        }
                        else if (buf_rx[3] == 3)
                        {
                            RadioButton_PWM_Current.IsChecked = true;
                        }
                        else
                        {
                            MessageBox.Show("错误的数据接收", "提示");
                            return;
                        }
                        // Clears every edit mark in both groups, since both selections now come
                        // from the device.
                        RadioButton_NotUse.Foreground = Brushes.Black;
                        RadioButton_5V_Dir.Foreground = Brushes.Black;
                        RadioButton_5V_No.Foreground = Brushes.Black;
                        RadioButton_10V_Dir.Foreground = Brushes.Black;
                        RadioButton_10V_No.Foreground = Brushes.Black;
                        RadioButton_PWM.Foreground = Brushes.Black;
                        RadioButton_PWM_Velocity.Foreground = Brushes.Black;
                        RadioButton_PWM_Current.Foreground = Brushes.Black;	
                    
                        RadioButton_NotUse.Content = "不使用";
                        RadioButton_5V_Dir.Content = "0-5V模拟输入，需要DSIN辅助";
                        RadioButton_5V_No.Content = "0-5V模拟输入，无需DSIN辅助";
                        RadioButton_10V_Dir.Content = "0-10V模拟输入，需要DSIN辅助";
                        RadioButton_10V_No.Content = "0-10V模拟输入，无需DSIN辅助";
                        RadioButton_PWM.Content = "开环模式";
                        RadioButton_PWM_Velocity.Content = "速度模式";
                        RadioButton_PWM_Current.Content = "电流模式";
                        // A valid P1 reply leaves both groups selected, so writing is enabled.
                        Button_Write_P1.IsEnabled = true;
                    }
                    else if (buf_rx[1] == 'K')//P2
                    {
                        // Bytes 2–5 are the float's bit pattern, most significant byte first.
                        // Example: 3F 80 00 00 gives buf 0x3F800000, and GetBytes/ToSingle
                        // reinterpret those bits in machine order as 1.0.
                        float Scaling = 0;
                        Int32 buf = 0;
                        buf = (buf_rx[2] << 24) + (buf_rx[3] << 16) + (buf_rx[4] << 8) + (buf_rx[5]);
                        Scaling = BitConverter.ToSingle(BitConverter.GetBytes(buf), 0);

                        TextBox_Scaling.Text = Scaling.ToString();
                        // Byte 6 is the PWM limit and byte 9 the dead voltage (0–255 each); bytes
                        // 7–8 form a big-endian current limit, e.g. 07 D0 gives 2000.
                        TextBox_PWM_Limit.Text = buf_rx[6].ToString();
                        TextBox_Current_Limit.Text = ((buf_rx[7] << 8)|(buf_rx[8])).ToString();
                        TextBox_DeadVoltage.Text = buf_rx[9].ToString();

                        // This must follow the Text assignments. Each assignment raises
                        // TextChanged, which turns the box red, so painting black afterwards marks
                        // the shown values as read from the device.
                        TextBox_DeadVoltage.Foreground = Brushes.Black;
                        TextBox_Scaling.Foreground = Brushes.Black;
                        TextBox_PWM_Limit.Foreground = Brushes.Black;
                        TextBox_Current_Limit.Foreground = Brushes.Black;
                    }
                    else
                    {
                        // Header matched but the command letter is neither 'L' nor 'K', or an 'L'
                        // frame had non-zero padding; the frame is dropped.
                        MessageBox.Show("错误的数据接收", "提示");
                    }
                }
                else
                {
                    // First byte was not 0x55; all 10 bytes are discarded and framing continues
                    // from the next byte.
                    MessageBox.Show("错误的数据接收", "提示");
                }
            }
        }

        /// <summary>
        /// Sends the P1 read request ('L', zero payload). The reply is not awaited here;
        /// process_comm_receive fills the radio buttons when it arrives.
        /// </summary>
        private void Button_Read_P1_Click(object sender, RoutedEventArgs e)
        {
            //P1
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }
            buf_tx[0] = 0x55;
            buf_tx[1] = (byte)'L';
            buf_tx[2] = 0x00;
            buf_tx[3] = 0;
            buf_tx[4] = 0;
            buf_tx[5] = 0;
            buf_tx[6] = 0;
            buf_tx[7] = 0;
            buf_tx[8] = 0;
            buf_tx[9] = 0;
            com1.Write(buf_tx, 0, 10);
        }

        /// <summary>
        /// Sends the two radio selections with the same codes the P1 decoder expects. If a group
        /// has nothing checked, its byte keeps the value from the previous frame in buf_tx.
        /// </summary>
        private void Button_Write_P1_Click(object sender, RoutedEventArgs e)
        {
            //P1
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }

            // Set 模拟口形式
            if (RadioButton_NotUse.IsChecked == true)
            {
                buf_tx[2] = 0x01;
            }
            else if (RadioButton_5V_Dir.IsChecked == true)	
            {
                buf_tx[2] = 0x02;
            }
            else if (RadioButton_5V_No.IsChecked == true)
            {
                buf_tx[2] = 0x03;
            }
            else if (RadioButton_10V_Dir.IsChecked == true)
            {
                buf_tx[2] = 0x04;
            }
            else if (RadioButton_10V_No.IsChecked == true)
            {
                buf_tx[2] = 0x05;
            }
            
            // 设置 模拟通道控制方式
            if (RadioButton_PWM.IsChecked == true)
            {
                buf_tx[3] = 0x01;
            }
            else if (RadioButton_PWM_Velocity.IsChecked == true)
            {
                buf_tx[3] = 0x02;
            }
            else if (RadioButton_PWM_Current.IsChecked == true)
            {
                buf_tx[3] = 0x03;
            }

            // The header and padding are filled after the mode bytes; order does not matter
            // because nothing is sent until the Write below.
            buf_tx[0] = 0x55;
            buf_tx[1] = (byte)'L';
            buf_tx[4] = 0x00;
            buf_tx[5] = 0;
            buf_tx[6] = 0;
            buf_tx[7] = 0;
            buf_tx[8] = 0;
            buf_tx[9] = 0;

            com1.Write(buf_tx, 0, 10);
        }

        /// <summary>
        /// Sends the P2 read request ('K', zero payload); the reply fills the four text boxes
        /// through process_comm_receive.
        /// </summary>
        private void Button_Read_P2_Click(object sender, RoutedEventArgs e)
        {
            //P2
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }
            buf_tx[0] = 0x55;
            buf_tx[1] = (byte)'K';
            buf_tx[2] = 0x00;
            buf_tx[3] = 0;
            buf_tx[4] = 0;
            buf_tx[5] = 0;
            buf_tx[6] = 0;
            buf_tx[7] = 0;
            buf_tx[8] = 0;
            buf_tx[9] = 0;
            com1.Write(buf_tx, 0, 10);
        }

        /// <summary>
        /// Parses all four boxes before sending. If any parse fails, a warning is shown and no
        /// frame is sent. float.Parse and int.Parse use the current culture, and int.Parse also
        /// fails on out-of-range text.
        /// </summary>
        private void Button_Write_P2_Click(object sender, RoutedEventArgs e)
        {
            int DeadVoltage;
            float Scaling;
            Int32 buf;
            int PWM_Limit;
            int Current_Limit;

            //P2
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }

            // The header is written before parsing; on a parse failure these bytes stay in buf_tx,
            // but nothing is sent.
            buf_tx[0] = 0x55;
            buf_tx[1] = (byte)'K';

            try
            {
                DeadVoltage = int.Parse(TextBox_DeadVoltage.Text);
                Scaling = float.Parse(TextBox_Scaling.Text);
                PWM_Limit = int.Parse(TextBox_PWM_Limit.Text);
                Current_Limit = int.Parse(TextBox_Current_Limit.Text);

                // Scaling
                buf = BitConverter.ToInt32(BitConverter.GetBytes(Scaling), 0);
                // The bit pattern is sent most significant byte first, the order the P2 decoder
                // reassembles. Example: 1.5f is 0x3FC00000, sent as 3F C0 00 00. Masking with 0xff
                // keeps each value within Convert.ToByte's range.
                buf_tx[2] = Convert.ToByte((buf >> 24) & 0xff);
                buf_tx[3] = Convert.ToByte((buf >> 16) & 0xff);
                buf_tx[4] = Convert.ToByte((buf >> 8) & 0xff);
                buf_tx[5] = Convert.ToByte((buf >> 0) & 0xff);
                // PWM_Limit
                buf_tx[6] = Convert.ToByte((PWM_Limit >> 0) & 0xff);
                // Current_Limit
                buf_tx[7] = Convert.ToByte((Current_Limit >> 8) & 0xff);
                // Only the low 16 bits of the current limit are sent, high byte first; 2000 goes
                // out as 07 D0.
                buf_tx[8] = Convert.ToByte((Current_Limit >> 0) & 0xff);
                
                // Only the low byte is sent; masking turns a negative entry such as -1 into 255.
                buf_tx[9] = Convert.ToByte((DeadVoltage >> 0) & 0xff);
            }
            catch
            {
                // The header is already in buf_tx, but the early return means no frame is sent.
                MessageBox.Show("上述输入的数值不合法！请重新输入。", "警告");
                return;
            }

            com1.Write(buf_tx, 0, 10);
        }

        /// <summary>
        /// Checked fires both when the user picks the button and when the P1 decoder sets
        /// IsChecked. The chosen input mode turns yellow with an asterisk and the others go plain
        /// black. Write_P1 is enabled once a control mode is also selected; no handler here
        /// disables it.
        /// </summary>
        private void RadioButton_NotUse_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_NotUse.Foreground = Brushes.Yellow;
            RadioButton_5V_Dir.Foreground = Brushes.Black;
            RadioButton_5V_No.Foreground = Brushes.Black;
            RadioButton_10V_Dir.Foreground = Brushes.Black;
            RadioButton_10V_No.Foreground = Brushes.Black;

            RadioButton_NotUse.Content = "不使用 *";
            RadioButton_5V_Dir.Content = "0-5V模拟输入，需要DSIN辅助";
            RadioButton_5V_No.Content = "0-5V模拟输入，无需DSIN辅助";
            RadioButton_10V_Dir.Content = "0-10V模拟输入，需要DSIN辅助";
            RadioButton_10V_No.Content = "0-10V模拟输入，无需DSIN辅助";

            if((RadioButton_NotUse.IsChecked == true)||
               (RadioButton_5V_Dir.IsChecked == true)||
               (RadioButton_5V_No.IsChecked == true)||
               (RadioButton_10V_Dir.IsChecked == true)||
               (RadioButton_10V_No.IsChecked == true))
            {
                if ((RadioButton_PWM.IsChecked == true) ||
                    (RadioButton_PWM_Velocity.IsChecked == true) ||
                    (RadioButton_PWM_Current.IsChecked == true))
                {
                    Button_Write_P1.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Same marking as the other input-mode handlers, with the 0-5V-with-DSIN option
        /// highlighted.
        /// </summary>
        private void RadioButton_5V_Dir_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_NotUse.Foreground = Brushes.Black;
            RadioButton_5V_Dir.Foreground = Brushes.Yellow;
            RadioButton_5V_No.Foreground = Brushes.Black;
            RadioButton_10V_Dir.Foreground = Brushes.Black;
            RadioButton_10V_No.Foreground = Brushes.Black;

            RadioButton_NotUse.Content = "不使用";
            RadioButton_5V_Dir.Content = "0-5V模拟输入，需要DSIN辅助 *";
            RadioButton_5V_No.Content = "0-5V模拟输入，无需DSIN辅助";
            RadioButton_10V_Dir.Content = "0-10V模拟输入，需要DSIN辅助";
            RadioButton_10V_No.Content = "0-10V模拟输入，无需DSIN辅助";

            if ((RadioButton_NotUse.IsChecked == true) ||
               (RadioButton_5V_Dir.IsChecked == true) ||
               (RadioButton_5V_No.IsChecked == true) ||
               (RadioButton_10V_Dir.IsChecked == true) ||
               (RadioButton_10V_No.IsChecked == true))
            {
                if ((RadioButton_PWM.IsChecked == true) ||
                    (RadioButton_PWM_Velocity.IsChecked == true) ||
                    (RadioButton_PWM_Current.IsChecked == true))
                {
                    Button_Write_P1.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Same marking, with the 0-5V-without-DSIN option highlighted.
        /// </summary>
        private void RadioButton_5V_No_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_NotUse.Foreground = Brushes.Black;
            RadioButton_5V_Dir.Foreground = Brushes.Black;
            RadioButton_5V_No.Foreground = Brushes.Yellow;
            RadioButton_10V_Dir.Foreground = Brushes.Black;
            RadioButton_10V_No.Foreground = Brushes.Black;

            RadioButton_NotUse.Content = "不使用";
            RadioButton_5V_Dir.Content = "0-5V模拟输入，需要DSIN辅助";
            RadioButton_5V_No.Content = "0-5V模拟输入，无需DSIN辅助 *";
            RadioButton_10V_Dir.Content = "0-10V模拟输入，需要DSIN辅助";
            RadioButton_10V_No.Content = "0-10V模拟输入，无需DSIN辅助";

            if ((RadioButton_NotUse.IsChecked == true) ||
               (RadioButton_5V_Dir.IsChecked == true) ||
               (RadioButton_5V_No.IsChecked == true) ||
               (RadioButton_10V_Dir.IsChecked == true) ||
               (RadioButton_10V_No.IsChecked == true))
            {
                if ((RadioButton_PWM.IsChecked == true) ||
                    (RadioButton_PWM_Velocity.IsChecked == true) ||
                    (RadioButton_PWM_Current.IsChecked == true))
                {
                    Button_Write_P1.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Same marking, with the 0-10V-with-DSIN option highlighted.
        /// </summary>
        private void RadioButton_10V_Dir_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_NotUse.Foreground = Brushes.Black;
            RadioButton_5V_Dir.Foreground = Brushes.Black;
            RadioButton_5V_No.Foreground = Brushes.Black;
            RadioButton_10V_Dir.Foreground = Brushes.Yellow;
            RadioButton_10V_No.Foreground = Brushes.Black;

            RadioButton_NotUse.Content = "不使用";
            RadioButton_5V_Dir.Content = "0-5V模拟输入，需要DSIN辅助";
            RadioButton_5V_No.Content = "0-5V模拟输入，无需DSIN辅助";
            RadioButton_10V_Dir.Content = "0-10V模拟输入，需要DSIN辅助 *";
            RadioButton_10V_No.Content = "0-10V模拟输入，无需DSIN辅助";

            if ((RadioButton_NotUse.IsChecked == true) ||
               (RadioButton_5V_Dir.IsChecked == true) ||
               (RadioButton_5V_No.IsChecked == true) ||
               (RadioButton_10V_Dir.IsChecked == true) ||
               (RadioButton_10V_No.IsChecked == true))
            {
                if ((RadioButton_PWM.IsChecked == true) ||
                    (RadioButton_PWM_Velocity.IsChecked == true) ||
                    (RadioButton_PWM_Current.IsChecked == true))
                {
                    Button_Write_P1.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Same marking, with the 0-10V-without-DSIN option highlighted.
        /// </summary>
        private void RadioButton_10V_No_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_NotUse.Foreground = Brushes.Black;
            RadioButton_5V_Dir.Foreground = Brushes.Black;
            RadioButton_5V_No.Foreground = Brushes.Black;
            RadioButton_10V_Dir.Foreground = Brushes.Black;
            RadioButton_10V_No.Foreground = Brushes.Yellow;

            RadioButton_NotUse.Content = "不使用";
            RadioButton_5V_Dir.Content = "0-5V模拟输入，需要DSIN辅助";
            RadioButton_5V_No.Content = "0-5V模拟输入，无需DSIN辅助";
            RadioButton_10V_Dir.Content = "0-10V模拟输入，需要DSIN辅助";
            RadioButton_10V_No.Content = "0-10V模拟输入，无需DSIN辅助 *";

            if ((RadioButton_NotUse.IsChecked == true) ||
               (RadioButton_5V_Dir.IsChecked == true) ||
               (RadioButton_5V_No.IsChecked == true) ||
               (RadioButton_10V_Dir.IsChecked == true) ||
               (RadioButton_10V_No.IsChecked == true))
            {
                if ((RadioButton_PWM.IsChecked == true) ||
                    (RadioButton_PWM_Velocity.IsChecked == true) ||
                    (RadioButton_PWM_Current.IsChecked == true))
                {
                    Button_Write_P1.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// After the first event, any change turns the box red. A value of 255 or more is replaced
        /// by "255", which raises TextChanged again; that call parses 255 and stops. Text that does
        /// not parse loses its last character, which also re-enters this handler, so "12a" becomes
        /// "12". Empty text is left alone, so clearing the box gives no warning. Negative numbers
        /// parse and are not clamped.
        /// </summary>
        private void TextBox_DeadVoltage_TextChanged(object sender, TextChangedEventArgs e)
        {
            int write_buf;

            if (DeadVoltage_first_in_flag == 0)
            {
                DeadVoltage_first_in_flag = 1;
            }
            else
            {
                TextBox_DeadVoltage.Foreground = Brushes.Red;
                try
                {
                    write_buf = int.Parse(TextBox_DeadVoltage.Text);
                    if (write_buf >= 255)
                    {
                        write_buf = 255;
                        TextBox_DeadVoltage.Text = write_buf.ToString();
                    }
                }
                catch
                {
                    if (TextBox_DeadVoltage.Text != "")
                    {
                        TextBox_DeadVoltage.Text = TextBox_DeadVoltage.Text.Remove(TextBox_DeadVoltage.Text.Length - 1);
                        // Moves the caret to the end so typing continues after the trimmed text.
                        TextBox_DeadVoltage.Select(TextBox_DeadVoltage.Text.Length, 0);

                        MessageBox.Show("输入的数值不合法！请重新输入。", "警告");
                    }
                }
            }
        }

        /// <summary>
        /// Same scheme as the dead-voltage box but with no range limit. "", "." and "-" are left as
        /// partial input while a number is being typed; "1.5x" is trimmed to "1.5".
        /// </summary>
        private void TextBox_Scaling_TextChanged(object sender, TextChangedEventArgs e)
        {
            float write_buf;

            if (Scaling_first_in_flag == 0)
            {
                Scaling_first_in_flag = 1;
            }
            else
            {
                TextBox_Scaling.Foreground = Brushes.Red;
                try
                {
                    write_buf = float.Parse(TextBox_Scaling.Text);
                }
                catch
                {
                    //输入非规定数值时的逻辑
                    if ((TextBox_Scaling.Text != "") 
                        && (TextBox_Scaling.Text != ".")
                        && (TextBox_Scaling.Text != "-"))
                    {
                        TextBox_Scaling.Text = TextBox_Scaling.Text.Remove(TextBox_Scaling.Text.Length - 1);
                        TextBox_Scaling.Select(TextBox_Scaling.Text.Length, 0);

                        MessageBox.Show("输入的数值不合法！请重新输入。", "警告");
                    }
                }
            }
        }

        /// <summary>
        /// Same scheme as the dead-voltage box, with values of 100 or more replaced by "100".
        /// </summary>
        private void TextBox_PWM_Limit_TextChanged(object sender, TextChangedEventArgs e)
        {
            int write_buf;

            if (PWM_Limit_first_in_flag == 0)
            {
                PWM_Limit_first_in_flag = 1;
            }
            else
            {
                TextBox_PWM_Limit.Foreground = Brushes.Red;
                try
                {
                    write_buf = int.Parse(TextBox_PWM_Limit.Text);
                    if (write_buf >= 100)
                    {
                        write_buf = 100;
                        TextBox_PWM_Limit.Text = write_buf.ToString();
                    }
                }
                catch
                {
                    if (TextBox_PWM_Limit.Text != "")
                    {
                        TextBox_PWM_Limit.Text = TextBox_PWM_Limit.Text.Remove(TextBox_PWM_Limit.Text.Length - 1);
                        TextBox_PWM_Limit.Select(TextBox_PWM_Limit.Text.Length, 0);

                        MessageBox.Show("输入的数值不合法！请重新输入。", "警告");
                    }
                }
            }
        }

        /// <summary>
        /// Same scheme as the dead-voltage box, with values of 2000 or more replaced by "2000",
        /// which fits the two bytes Write_P2 sends.
        /// </summary>
        private void TextBox_Current_Limit_TextChanged(object sender, TextChangedEventArgs e)
        {
            int write_buf;

            if (Current_Limit_first_in_flag == 0)
            {
                Current_Limit_first_in_flag = 1;
            }
            else
            {
                TextBox_Current_Limit.Foreground = Brushes.Red;
                try
                {
                    write_buf = int.Parse(TextBox_Current_Limit.Text);
                    if (write_buf >= 2000)
                    {
                        write_buf = 2000;
                        TextBox_Current_Limit.Text = write_buf.ToString();
                    }
                }
                catch
                {
                    if (TextBox_Current_Limit.Text != "")
                    {
                        TextBox_Current_Limit.Text = TextBox_Current_Limit.Text.Remove(TextBox_Current_Limit.Text.Length - 1);
                        TextBox_Current_Limit.Select(TextBox_Current_Limit.Text.Length, 0);
                        MessageBox.Show("输入的数值不合法！请重新输入。", "警告");
                    }
                }
            }
        }

        /// <summary>
        /// Sends the same all-0xff frame as the Unloaded handler and waits 200 ms. It then detaches
        /// the receive handler so later replies do not reach this hidden window, and hands the port
        /// and version to a new ChoiceWindow.
        /// </summary>
        private void Button_Read_Reset_Click(object sender, RoutedEventArgs e)
        {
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

            // delay_ms spins on the UI thread, so queued process_comm_receive calls and redraws
            // cannot run during the wait.
            delay_ms(200);//延时200ms

            com1.DataReceived -= comm_DataReceived;

            ChoiceWindow choiceWindow = new ChoiceWindow(com1, my_version);
            this.Hide();
            choiceWindow.Show();
        }



        /// <summary>
        /// Control-mode counterpart of the input-mode handlers: open-loop is highlighted, and
        /// Write_P1 is enabled when an input mode is also selected.
        /// </summary>
        private void RadioButton_PWM_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM.Foreground = Brushes.Yellow;
            RadioButton_PWM_Velocity.Foreground = Brushes.Black;
            RadioButton_PWM_Current.Foreground = Brushes.Black;
            
            RadioButton_PWM.Content = "开环模式*";
            RadioButton_PWM_Velocity.Content = "速度模式";
            RadioButton_PWM_Current.Content = "电流模式";

            if ((RadioButton_NotUse.IsChecked == true) ||
               (RadioButton_5V_Dir.IsChecked == true) ||
               (RadioButton_5V_No.IsChecked == true) ||
               (RadioButton_10V_Dir.IsChecked == true) ||
               (RadioButton_10V_No.IsChecked == true))
            {
                if ((RadioButton_PWM.IsChecked == true) ||
                    (RadioButton_PWM_Velocity.IsChecked == true) ||
                    (RadioButton_PWM_Current.IsChecked == true))
                {
                    Button_Write_P1.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Same marking, with velocity mode highlighted.
        /// </summary>
        private void RadioButton_PWM_Velocity_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity.Foreground = Brushes.Yellow;
            RadioButton_PWM_Current.Foreground = Brushes.Black;

            RadioButton_PWM.Content = "开环模式";
            RadioButton_PWM_Velocity.Content = "速度模式*";
            RadioButton_PWM_Current.Content = "电流模式";

            if ((RadioButton_NotUse.IsChecked == true) ||
               (RadioButton_5V_Dir.IsChecked == true) ||
               (RadioButton_5V_No.IsChecked == true) ||
               (RadioButton_10V_Dir.IsChecked == true) ||
               (RadioButton_10V_No.IsChecked == true))
            {
                if ((RadioButton_PWM.IsChecked == true) ||
                    (RadioButton_PWM_Velocity.IsChecked == true) ||
                    (RadioButton_PWM_Current.IsChecked == true))
                {
                    Button_Write_P1.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Same marking, with current mode highlighted.
        /// </summary>
        private void RadioButton_PWM_Current_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity.Foreground = Brushes.Black;
            RadioButton_PWM_Current.Foreground = Brushes.Yellow;

            RadioButton_PWM.Content = "开环模式";
            RadioButton_PWM_Velocity.Content = "速度模式";
            RadioButton_PWM_Current.Content = "电流模式*";

            if ((RadioButton_NotUse.IsChecked == true) ||
               (RadioButton_5V_Dir.IsChecked == true) ||
               (RadioButton_5V_No.IsChecked == true) ||
               (RadioButton_10V_Dir.IsChecked == true) ||
               (RadioButton_10V_No.IsChecked == true))
            {
                if ((RadioButton_PWM.IsChecked == true) ||
                    (RadioButton_PWM_Velocity.IsChecked == true) ||
                    (RadioButton_PWM_Current.IsChecked == true))
                {
                    Button_Write_P1.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Blocks the calling thread until a System.Timers.Timer fires after tim milliseconds.
        /// Elapsed runs on a thread-pool thread, and the loop spins at full CPU until Timer_Tick
        /// clears delay_flag.
        /// </summary>
        private void delay_ms(int tim)
        {
            Timer t1 = new Timer();
            t1.Interval = tim;
            t1.Elapsed += new ElapsedEventHandler(Timer_Tick);
            t1.Start();
            delay_flag = 1;
            while (delay_flag == 1) ;//等待定时器产生中断
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Clearing the flag releases the spin loop in delay_ms. Stopping the timer afterwards
            // makes it fire only once, since a System.Timers.Timer repeats by default.
            delay_flag = 0;
            ((System.Timers.Timer)sender).Stop();                   //通过传入的sender参数，停止定时器，关闭中断
        }


    }

}
