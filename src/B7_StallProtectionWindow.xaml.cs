/*
 * Reads and writes a device's stall protection settings over a serial port shared with other
 * windows: an on/off mode, a current value and two 16-bit time values. The read and write buttons
 * both attach the DataReceived handler once and send 10-byte frames headed 0x55 0x49. Replies are
 * gathered on the UI thread into buf_rx; a 10-byte reply with the right header fills the radio
 * buttons and the three text boxes. Edited boxes turn red and are range-checked as the user types,
 * and the Checked handlers mark the chosen mode in yellow. Restart and unload send a separate
 * frame, as the version window does.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Timers;

namespace SyvoRio
{
    /// <summary>
    /// Interaction logic for B7_StallProtectionWindow.xaml
    /// </summary>
    public partial class StallProtectionWindow : Window
    {
        private SerialPort com1 = null;
        /// <summary>
        /// Becomes 1 after the first read or write click; both buttons share it, so
        /// comm_DataReceived is attached only once.
        /// </summary>
        int first_read_click = 0;
        private byte[] buf_tx = new byte[10];
        /// <summary>
        /// Only the first 10 bytes are filled; rx_cnt, 0 to 9 between calls, counts how many bytes
        /// a partial reply holds.
        /// </summary>
        private byte[] buf_rx = new byte[100];
        private int rx_cnt = 0;

        /// <summary>
        /// Each of these flags makes its TextChanged handler ignore the first call it receives and
        /// check every later one.
        /// </summary>
        private int Set_Current_first_in_flag = 0;
        private int Set_Time_first_in_flag = 0;
        private int Rec_Time_first_in_flag = 0;

        private string my_version;

        /// <summary>
        /// Set by delay_ms and cleared by Timer_Tick on a timer thread; volatile keeps the spin
        /// loop rereading it.
        /// </summary>
        private volatile int delay_flag=0;
        
        public StallProtectionWindow(SerialPort comx,string driver_version)//当要用到两个以上的Window就用此方法构造函数。
        {
            InitializeComponent();

            my_version = driver_version;
            com1 = comx;

            try
            {
                com1.DiscardInBuffer();
            }
            catch (Exception ex)//捕获驱动程序中com的异常
            {
                MessageBox.Show(ex.Message);
            }

            // Drops bytes left over from earlier traffic, so a reply starts at buf_rx[0].
            com1.ReadExisting();
            com1.RtsEnable = true;           
            com1.NewLine = "/r/n"; 
        }

        public void comm_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {           
            // Queued to the dispatcher because DataReceived runs on a worker thread and the
            // handler updates controls.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new delegate1(process_comm_receive)); //使用UI线程来更新收到的数据并显示		
        }

        public delegate void delegate1();
        public void process_comm_receive()//此函数负责对接受到的数据段的操作。
        {
            // A read posted earlier may already have drained the port, so n can be 0. Only the
            // bytes that complete this 10-byte reply are read; the rest stay in the port for the
            // next call.
            int n = Math.Min(com1.BytesToRead, 10 - rx_cnt);//读取数据长度

			try
            {
                n = com1.Read(buf_rx, rx_cnt, n);
            }
            catch
            {
                n = 0;
                MessageBox.Show("致命错误，软件崩溃T.T", "提示");
            }					

            rx_cnt += n;
            // A partial reply keeps its bytes and rx_cnt, and the next event continues filling
            // from there.
            if (rx_cnt<10)//用数据长度来判断异常是否发生
            {
                return;
            }
            // Reset before the check, so a rejected reply does not shift the next one.
            rx_cnt = 0;

            // Accepts only replies with 0x55 0x49 in bytes 0 and 1 and 0x55 in byte 3, the same
            // layout the write button sends.
            if((buf_rx[0]==0x55)&&(buf_rx[1]==0x49)&&(buf_rx[3]==0x55))
            {
                // Mode 1 checks the close button and mode 2 the open button; any other value
                // leaves both as they were. Setting IsChecked runs the Checked handler, which
                // paints the choice yellow and adds a star.
                if(buf_rx[2]==1)
                    RadioButton_Close_Function.IsChecked = true;
                else if(buf_rx[2]==2)
                    RadioButton_Open_Function.IsChecked = true;

                // Undoes that yellow and star, so values just read from the device show as
                // unchanged.
                RadioButton_Close_Function.Foreground = Brushes.Black; 
                RadioButton_Open_Function.Foreground = Brushes.Black;
                RadioButton_Close_Function.Content = "关闭堵转保护功能";
                RadioButton_Open_Function.Content = "开启堵转保护功能";

                // Each value is two bytes read big-endian; for example, bytes 4 and 5 of 0x01 and
                // 0x2C give 300.
                int Set_Current = (buf_rx[4]<<8)|buf_rx[5];
                int Set_Time = (buf_rx[6]<<8)|buf_rx[7];
                int Rec_Time = (buf_rx[8]<<8)|buf_rx[9];
                // Setting Text raises TextChanged, which turns the box red, so the black reset
                // below must come after these writes.
                TextBox_Set_Current.Text = Set_Current.ToString();
                TextBox_Set_Time.Text = Set_Time.ToString();
                TextBox_Rec_Time.Text = Rec_Time.ToString();
                TextBox_Set_Current.Foreground = Brushes.Black;
                TextBox_Set_Time.Foreground = Brushes.Black;
                TextBox_Rec_Time.Foreground = Brushes.Black;

                // Writing is enabled once a valid reply has been shown.
                Button_Write_Parameters.IsEnabled = true;
            }
            else
            {
                MessageBox.Show("错误的数据接收","提示");
            }
        }

        private void StallProtectionWindow_Unloaded(object sender, RoutedEventArgs e)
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
            com1.Write(buf_tx, 0, 10);//发送请求数据数组

            System.Environment.Exit(System.Environment.ExitCode);//结束所有线程
        }

        private void TextBox_Set_Current_TextChanged(object sender, TextChangedEventArgs e)
        {
            int n = 0;

            if(Set_Current_first_in_flag==0)//屏蔽窗口导入时的响应响应
            {
                Set_Current_first_in_flag = 1;
                return;
            }

            try
            {
                // Red marks a value that has been edited since the last reply.
                TextBox_Set_Current.Foreground = Brushes.Red;

                // Non-digits, an empty box or a number beyond int range throw here and go to the
                // catch.
                n = int.Parse(TextBox_Set_Current.Text);//判断输入框内是否为数字

                // The current value is clamped to 0 through 32767, so 40000 becomes "32767" and -5
                // becomes "0"; assigning Text runs this handler again with the clamped text.
                if (n >= 32767)
                {
                    n = 32767;
                    TextBox_Set_Current.Text = "32767";
                }

                if (n <= 0)
                {
                    n = 0;
                    TextBox_Set_Current.Text = "0";
                }
            }
            catch
            {
                // An empty box passes without a warning; otherwise the last character is dropped,
                // so "12a" becomes "12", and the caret moves to the end. The assignment re-enters
                // this handler with the shorter text.
                if (TextBox_Set_Current.Text != "")
                {
                    TextBox_Set_Current.Text = TextBox_Set_Current.Text.Remove(TextBox_Set_Current.Text.Length - 1);                                     
                    TextBox_Set_Current.Select(TextBox_Set_Current.Text.Length, 0);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "警告");
                }
            }           
        }

        private void TextBox_Set_Time_TextChanged(object sender, TextChangedEventArgs e)
        {
            int n = 0;
            
            if(Set_Time_first_in_flag==0)//屏蔽窗口导入时的响应响应
            {
                Set_Time_first_in_flag = 1;
                return;
            }

            try
            {
                TextBox_Set_Time.Foreground = Brushes.Red;

                n = int.Parse(TextBox_Set_Time.Text);//判断输入框内是否为数字

                // Both time values are clamped to 0 through 65535, the range that fits in two
                // bytes.
                if (n >= 65535)
                {
                    n = 65535;
                    TextBox_Set_Time.Text = n.ToString();
                }

                if (n <= 0)
                {
                    n = 0;
                    TextBox_Set_Time.Text = "0";
                }
            }
            catch
            {
                // Same trimming as the current box: an empty box stays silent, and "7x" becomes
                // "7" with a warning.
                if (TextBox_Set_Time.Text != "")
                {
                    TextBox_Set_Time.Text = TextBox_Set_Time.Text.Remove(TextBox_Set_Time.Text.Length - 1);    
                    TextBox_Set_Time.Select(TextBox_Set_Time.Text.Length, 0);                
                    MessageBox.Show("输入的数值不合法！请重新输入。", "警告");
                }
            }           
        }

        private void TextBox_Rec_Time_TextChanged(object sender, TextChangedEventArgs e)
        {
            int n = 0;
            
            if(Rec_Time_first_in_flag==0)
            {
                Rec_Time_first_in_flag = 1;
                return;
            }
            try
            {
                TextBox_Rec_Time.Foreground = Brushes.Red;

                n = int.Parse(TextBox_Rec_Time.Text);//判断输入框内是否为数字

                if (n >= 65535)
                {
                    n = 65535;
                    TextBox_Rec_Time.Text = n.ToString();
                }

                if (n <= 0)
                {
                    n = 0;
                    TextBox_Rec_Time.Text ="0";
                }
            }
            catch
            {
                if (TextBox_Rec_Time.Text != "")
                {
                    TextBox_Rec_Time.Text = TextBox_Rec_Time.Text.Remove(TextBox_Rec_Time.Text.Length - 1);
                    TextBox_Rec_Time.Select(TextBox_Rec_Time.Text.Length, 0);
                    MessageBox.Show("输入的数值不合法！请重新输入。", "警告");
                }
            }          
        }

        private void Button_Write_Parameters_Click(object sender, RoutedEventArgs e)
        {
            // The boxes are parsed again here because TextChanged lets an empty box through.
            int Set_Current1=0, Set_Time1=0, Rec_Time1=0;
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);//发出获取数据命令后，返回数据都会触发comm_DataReceived函数
                first_read_click = 1;
            }

            buf_tx[0] = 0x55;
            buf_tx[1] = 0x49;
            // If neither radio button is checked, byte 2 keeps whatever the previous frame left in
            // buf_tx.
            if(RadioButton_Close_Function.IsChecked==true)
            {
                buf_tx[2] = 0x01;
            }      
            else if(RadioButton_Open_Function.IsChecked==true)
            {
                buf_tx[2] = 0x02;
            }
            buf_tx[3] = 0x55;

            // An empty or invalid box makes Parse throw, so the warning shows and nothing is sent.
            try
            {
                Set_Current1 = int.Parse(TextBox_Set_Current.Text);
                Set_Time1 = int.Parse(TextBox_Set_Time.Text);
                Rec_Time1 = int.Parse(TextBox_Rec_Time.Text);

                // Masking with 0xff keeps each byte within 0 to 255, so ToByte cannot overflow;
                // 300 becomes 0x01, then 0x2C.
                buf_tx[4] = System.Convert.ToByte((Set_Current1 >> 8) & 0xff);
                buf_tx[5] = System.Convert.ToByte((Set_Current1 >> 0) & 0xff);
                buf_tx[6] = System.Convert.ToByte((Set_Time1 >> 8) & 0xff);
                buf_tx[7] = System.Convert.ToByte((Set_Time1 >> 0) & 0xff);
                buf_tx[8] = System.Convert.ToByte((Rec_Time1 >> 8) & 0xff);
                buf_tx[9] = System.Convert.ToByte((Rec_Time1 >> 0) & 0xff);
            }
            catch
            {
                MessageBox.Show("上述输入的数值不合法！请重新输入。", "警告");
                return;
            }
            
            // A reply to this frame comes back through comm_DataReceived and is parsed like a read
            // reply.
            com1.Write(buf_tx, 0, 10);//发送请求数据数组
        }

        private void Button_Read_Parameters_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }

            //接下来就开始进行数据发送啦！
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x49;
            // Byte 2 is 0 here, whereas a write puts 1 or 2 there.
            buf_tx[2] = 0x00;
            buf_tx[3] = 0x00;
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0x00;
            buf_tx[7] = 0x00;
            buf_tx[8] = 0x00;
            buf_tx[9] = 0x00;
            com1.Write(buf_tx, 0, 10);//发送请求数据数组
        }

        private void Button_Restart_Click(object sender, RoutedEventArgs e)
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
            com1.Write(buf_tx, 0, 10);//发送请求数据数组

            // Blocks this thread until Timer_Tick clears delay_flag, after about 200 ms.
            delay_ms(200);//等待数据发送完毕		

            // A new delegate for the same method and instance compares equal, so this removes the
            // handler added on the first click; without it, later replies on the shared port would
            // still reach this window.
            com1.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(comm_DataReceived);

            // The same port object and version string are handed to the next window.
            ChoiceWindow choiceWindow = new ChoiceWindow(com1, my_version);
            this.Hide();
            choiceWindow.Show();
        }

        /// <summary>
        /// Only marks the choice on screen; nothing is sent until the write button is pressed.
        /// </summary>
        private void RadioButton_Close_Function_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Open_Function.Foreground = Brushes.Black;
            RadioButton_Close_Function.Foreground = Brushes.Yellow;

            RadioButton_Open_Function.Content = "开启堵转保护功能";
            RadioButton_Close_Function.Content = "关闭堵转保护功能 *";
        }

        private void RadioButton_Open_Function_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_Open_Function.Foreground = Brushes.Yellow;
            RadioButton_Close_Function.Foreground = Brushes.Black;

            RadioButton_Open_Function.Content = "开启堵转保护功能 *";
            RadioButton_Close_Function.Content = "关闭堵转保护功能";
        }

        private void delay_ms(int tim)
        {
            // Elapsed runs on a thread-pool thread, so Timer_Tick can clear the flag while this
            // thread spins.
            System.Timers.Timer dispatcherTimer = new System.Timers.Timer();
            dispatcherTimer.Interval = tim;
            dispatcherTimer.Elapsed += Timer_Tick;
            dispatcherTimer.Start();
            delay_flag = 1;
            while (delay_flag == 1);
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopping on the first tick keeps the timer from raising Elapsed again.
            delay_flag = 0;
            ((System.Timers.Timer)sender).Stop();
        }
    }
}
