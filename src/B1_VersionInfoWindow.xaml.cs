/*
 * Shows the firmware date reported by a device on a serial port shared with other windows, next to
 * the local build date taken from a file's timestamp. The constructor clears pending input. The
 * read button attaches the DataReceived handler once and sends a 10-byte query. Each serial event
 * queues process_comm_receive on the UI thread, which gathers bytes in buf_rx until a full 10-byte
 * reply has arrived. The restart button sends a different 10-byte frame, blocks for 200 ms,
 * detaches the handler and passes the port to a ChoiceWindow; unloading sends that same frame and
 * ends the process.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Timers;

namespace SyvoRio
{
    /// <summary>
    /// Interaction logic for B1_VersionInfoWindow.xaml
    /// </summary>
    public partial class VersionInfoWindow : Window
    {
        private SerialPort com1 = null;
        /// <summary>
        /// Becomes 1 after the first read click, so comm_DataReceived is attached to the port only
        /// once; a second attach would queue two receive calls per serial event.
        /// </summary>
        int first_read_click = 0;
        private byte[] buf_tx = new byte[10];
        private byte[] buf_rx = new byte[100];
        /// <summary>
        /// Number of reply bytes gathered so far in buf_rx, 0 to 9 between calls; only the first 10
        /// of buf_rx's 100 bytes are used.
        /// </summary>
        private int rx_cnt = 0;

        private string my_version;

        /// <summary>
        /// Set to 1 by delay_ms and cleared by Timer_Tick on a timer thread; volatile makes the
        /// spin loop read it afresh on each pass.
        /// </summary>
        private volatile int delay_flag=0;
        
        public VersionInfoWindow(SerialPort comx,string driver_version)//当要用到两个以上的Window就用此方法构造函数。
        {
            //构造构造函数时自动调用了InitializeComponent()方法
            //用于读取XAML中Window的相关属性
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

            // Reads and drops whatever arrived since the discard, so the first reply starts at
            // buf_rx[0] with rx_cnt at 0.
            com1.ReadExisting();
            com1.RtsEnable = true;           
            com1.NewLine = "/r/n"; 

            // 获取本地程序版本信息
            string exepath = "RMDS_Debuger.exe";
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(exepath);
            // The relative path resolves against the current directory, and only the date part of
            // the last write time is shown.
            TextBox_DRV_Version.Text = fileInfo.LastWriteTime.Date.ToLongDateString();
        }

        public void comm_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {           
            // DataReceived fires on a worker thread, so the work is queued to the dispatcher
            // because process_comm_receive updates controls.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new delegate1(process_comm_receive)); //使用UI线程来更新收到的数据并显示		
        }

        public delegate void delegate1();
        public void process_comm_receive()//此函数负责对接受到的数据段的操作。
        {
            // Only the bytes that complete this 10-byte reply are read; the rest stay in the port
            // for the next call.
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

            // For example, 4 bytes on one event give rx_cnt 4; on the next event, with 8 waiting,
            // 6 are read, rx_cnt reaches 10, and 2 bytes stay for the next reply.
            rx_cnt += n;
            if (rx_cnt<10)//用数据长度来判断异常是否发生
            {
                return;
            }
            // Reset before the check, so a rejected reply does not shift where the next one lands.
            rx_cnt = 0;

            // 'q' is 0x71, the command byte the read button sends, so the reply must echo it after
            // header 0x55 and end with four zero bytes.
            if((buf_rx[0]==0x55)&&(buf_rx[1]=='q')&&(buf_rx[6]==0x00)&&(buf_rx[7]==0x00)&&(buf_rx[8]==0x00)&&(buf_rx[9]==0x00))
            {
                // The year is bytes 2 and 3 read big-endian, so 0x01 and 0x02 give 258; the month
                // and day are single bytes.
                TextBox_Firmware_Version.Text = ((buf_rx[2]<<8)|buf_rx[3]).ToString()+"年"+buf_rx[4]+"月"+buf_rx[5]+"日";
            }
            else
            {
                MessageBox.Show("错误的数据接收","提示");
            }
        }

        private void VersionInfoWindow_Unloaded(object sender, RoutedEventArgs e)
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

        private void Button_Read_Firmware_Version_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);//发出获取数据命令后，返回数据都会触发comm_DataReceived函数
                first_read_click = 1;
            }

            buf_tx[0] = 0x55;
            buf_tx[1] = 0x71;
            buf_tx[2] = 0x00;
            buf_tx[3] = 0x00;
            buf_tx[4] = 0x00;
            buf_tx[5] = 0x00;
            buf_tx[6] = 0xff;
            buf_tx[7] = 0xff;
            buf_tx[8] = 0xff;
            buf_tx[9] = 0xff;
            
            // The reply is not awaited here; it arrives later through comm_DataReceived.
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

            // Blocks this thread until Timer_Tick clears delay_flag, so the window switch happens
            // only after the wait.
            delay_ms(200);//等待数据发送完毕		

            // A new delegate for the same instance and method compares equal, so this removes the
            // handler attached on the first read click; without it, later replies on the shared
            // port would still reach this window.
            com1.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(comm_DataReceived);

            // The same port object and version string are passed on to the next window.
            ChoiceWindow choiceWindow = new ChoiceWindow(com1, my_version);
            this.Hide();
            choiceWindow.Show();
        }
        
        private void delay_ms(int tim)
        {
            // Elapsed is raised on a thread-pool thread, which lets Timer_Tick clear the flag
            // while this thread spins.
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
