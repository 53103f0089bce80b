/*
 * Sends a chosen .bin file over a serial port handed in by another window, as the data phase of a
 * firmware update. Choosing a file shows its size, name, time and a hex dump, and stores the
 * packet count in the second header byte. The write button sends a 10-byte start command, waits 3
 * s, and then hands off to a BackgroundWorker. The worker rereads the file and sends 1026-byte
 * frames with a progress report after each. Restart and window unload both send the same reset
 * frame. Restart then returns to ChoiceWindow, while unload ends the process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Timers;
using System.Windows;



namespace SyvoRio
{

	/// <summary>
	/// DownloadWindow.xaml 的交互逻辑
	/// </summary>
	public partial class DownloadWindow : Window
	{
        /// <summary>
        /// Set to 1 by delay_ms and cleared by Timer_Tick on a timer thread. It is volatile so the
        /// spin loop rereads it on every pass.
        /// </summary>
        private volatile int delay_flag = 0;
        // 串口工具
        private SerialPort com1;
        // 使用标准的打开文件会话框
        private Microsoft.Win32.OpenFileDialog file1 = new Microsoft.Win32.OpenFileDialog();
        /// <summary>
        /// One 10-byte command frame, reused by the write, restart and unload handlers.
        /// </summary>
        private byte[] buf_tx = new byte[10];
        /// <summary>
        /// Frame header: start byte 0x55, then the total packet count. Every frame carries the same
        /// count.
        /// </summary>
        private byte[] buf_header = new byte[] { 0x55, 0 };
        private string my_version;
        private int left_len;
        /// <summary>
        /// Total length, used as the divisor for progress. It is nonzero whenever the send loop
        /// runs.
        /// </summary>
        private int file_len;
        /// <summary>
        /// Ceiling of length/1024, at most 255.
        /// </summary>
        private byte packet_num = 0;
        // 创建后台工作者
        private BackgroundWorker bkworker = new BackgroundWorker();


        /// <summary>
        /// 下载窗口的构造函数
        /// </summary>
        /// <param name="comx">由主窗口传来的串口</param>
        public DownloadWindow(SerialPort comx, string driver_version)
		{
			InitializeComponent();
            my_version = driver_version;
            com1 = comx;
            try
            {
                com1.DiscardInBuffer();//清空串口接收缓冲区
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);//发生错误并显示错误信息
            }
            // Reads and drops any text still left in the port after the discard.
            com1.ReadExisting();
            com1.RtsEnable = true;
            com1.NewLine = "/r/n"; 

            //使能报告进度功能
            bkworker.WorkerReportsProgress = true;
            //使能线程被意外终止功能
            bkworker.WorkerSupportsCancellation = true;

            //绑定开始任务调度函数
            bkworker.DoWork += DoWork;
            //绑定进度报告函数
            bkworker.ProgressChanged += ProgressChanged;
            //绑定任务完成函数
            bkworker.RunWorkerCompleted += CompleteWork;

        }


        /// <summary>
        /// 后台任务启动函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread. An exception thrown here, such as a failed serial write,
            // reaches CompleteWork as e.Error.
            e.Result = ProcessProgress(bkworker, e);
        }


        /// <summary>
        /// 进度报告函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // BackgroundWorker raises this on the thread that called RunWorkerAsync, which is the
            // UI thread here, so the text box can be set directly.
            TextBox_BinPace.Text = e.ProgressPercentage.ToString()+" %";
        }

        /// <summary>
        /// 任务完成函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CompleteWork(object sender, RunWorkerCompletedEventArgs e)
        {
            // A send that threw shows its error instead of the completion text.
            TextBox_BinPace.Text = e.Error == null ? "发送完成" : e.Error.Message;
            // Only Restart comes back. The read and write buttons stay disabled after a send.
            Button_Restart.IsEnabled = true;
        }





        /// <summary>
        /// 数据发送函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private int ProcessProgress(object sender, DoWorkEventArgs e)
        {
            int read_len; // 记录所需要读取的长度
            byte[] buf_valid = new byte[0]; // 用来存放一帧数据的数组
            byte[] buf_pad = new byte[1024];
            // Opens the file again by the path picked in the dialog.
            FileStream fs = new FileStream(file1.FileName, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fs);
            left_len = (int)fs.Length;
            file_len = left_len;

            while (left_len > 0)
            {
                // True when at least 1024 bytes remain. A file whose length is a multiple of 1024
                // never takes the padding branch.
                if (left_len / 1024 > 0) // 如果文件长度大于1024
                {
                    read_len = 1024;
                    buf_valid = br.ReadBytes(read_len);
                    com1.Write(buf_header, 0, 2);
                    com1.Write(buf_valid, 0, read_len);
                    // Waits 300 ms between frames. delay_ms spins this worker thread, not the UI.
                    delay_ms(300);
                }
                else    //末尾不足一个包
                {
                    // Here left_len is below 1024, so the modulo yields left_len itself.
                    read_len = left_len % 1024; // 取最后所需长度
                    buf_valid = br.ReadBytes(read_len);
                    com1.Write(buf_header, 0, 2);
                    com1.Write(buf_valid, 0, read_len);
                    // Pads so the last frame is also 2+1024 bytes. For 452 remaining bytes, 572
                    // bytes of 0xFF are sent.
                    for (int i = 0; i < (1024 - read_len); i++) // 用0xff补齐
                    { buf_pad[i] = 0xff; }
                    com1.Write(buf_pad, 0, 1024 - read_len);
                    delay_ms(300);
                }

                // For a 2500-byte file, progress runs 100−147600/2500=41, then 100−45200/2500=82,
                // then 100.
                left_len = left_len - read_len;
                // 计算进度条的数值
                bkworker.ReportProgress(100 - (left_len * 100 / file_len));

                System.Threading.Thread.Sleep(1);
            }

            br.Close();
            fs.Close();
            return -1;
        }


        /// <summary>
        /// 弹出文件对话框，读取bin文件长度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_ReadBinFile_Click(object sender, RoutedEventArgs e)
        {
            int bin_len = 0;
            int read_len = 0;
            byte[] buf_rx = new byte[1024];
            string bin_hex = "";           
            file1.Filter = "Bin文件|*.bin";
            // ShowDialog returns bool?, so a cancel (false) or null skips the whole block.
            if (file1.ShowDialog() == true)
            {
                FileStream fs = new FileStream(file1.FileName, FileMode.Open, FileAccess.Read);
                FileInfo finfo = new FileInfo(file1.FileName);
                BinaryReader br = new BinaryReader(fs);
                bin_len = (int)fs.Length;
                // The packet count is the second header byte, so a file of more than 255 packets,
                // that is over 261120 bytes, cannot be sent.
                if (bin_len > 255 * 1024)
                {
                    fs.Close();
                    Button_WriteBinFile.IsEnabled = false;
                    MessageBox.Show("bin文件不能大于261120字节（255包）", "警告");
                    return;
                }
                // For 2500 bytes, 2500/1024=2 with a remainder, so 3 packets. For 2048 bytes,
                // exactly 2.
                if (bin_len % 1024 > 0)
                {
                    packet_num = Convert.ToByte(bin_len / 1024 + 1);
                }
                else
                {
                    packet_num = Convert.ToByte(bin_len / 1024);
                }
                
                // Shared with the worker, which sends this header before every 1024-byte frame.
                buf_header[1] = packet_num;
                TextBox_BinLen.Text = bin_len.ToString() + " Byte";
                TextBox_BinName.Text = finfo.Name;
                TextBox_BinTime.Text = finfo.LastWriteTime.ToString();
                TextBox_BinTime.Text = TextBox_BinTime.Text.Remove(TextBox_BinTime.Text.Length - 3);// 去掉末尾的:XX
                // Builds the dump in chunks of up to 1024 bytes, as "XX " (three characters) per
                // byte.
                while (bin_len > 0)
                {
                    if (bin_len / 1024 > 0) // 如果文件长度大于1024
                    {
                        read_len = 1024;
                    }
                    else
                    {
                        read_len = bin_len % 1024; // 取最后所需长度
                    }
                    buf_rx = br.ReadBytes(read_len);
                    foreach (byte x in buf_rx)
                    {
                        bin_hex += x.ToString("X2");// 换为16进制
                        bin_hex += " ";
                    }
                    bin_len = bin_len - read_len;

                }
                TextBox_BinWindow.Text = bin_hex;
                fs.Close();
                br.Close();
                // Sending is only possible after a file within the size limit has been loaded.
                Button_WriteBinFile.IsEnabled = true;
            }

        }

        /// <summary>
        /// 发送升级指令
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_WriteBinFile_Click(object sender, RoutedEventArgs e)
        {
            // Locks the buttons so the transfer cannot be restarted while the worker runs.
            Button_ReadBinFile.IsEnabled = false;
            Button_WriteBinFile.IsEnabled = false;
            Button_Restart.IsEnabled = false;
            // Start command: 0x55 0x5F followed by eight zero bytes.
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x5F;
            buf_tx[2] = 0;
            buf_tx[3] = 0;
            buf_tx[4] = 0;
            buf_tx[5] = 0;
            buf_tx[6] = 0;
            buf_tx[7] = 0;
            buf_tx[8] = 0;
            buf_tx[9] = 0;
            com1.Write(buf_tx, 0, 10);
            // Blocks the UI thread for 3 s before data is sent. The timer fires on a pool thread,
            // so the spin still ends.
            delay_ms(3000);
            bkworker.RunWorkerAsync();
        }



        /// <summary>
        /// 软件复位
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Restart_Click(object sender, RoutedEventArgs e)
        {
            // Reset frame: 0x55 0x55 followed by eight 0xFF, the same frame sent on unload.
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
            // The same open port and version string are passed on. This window is only hidden, not
            // closed.
            ChoiceWindow choiceWindow = new ChoiceWindow(com1, my_version);
            this.Hide();
            choiceWindow.Show();
                
        }



        /// <summary>
        /// 关闭窗口，使关闭该窗口的同时关闭所有线程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownloadWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Sends the reset frame and then ends the whole process, including any worker that is
            // still sending.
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
        /// Blocks the calling thread by spinning until the timer clears delay_flag. tim is in
        /// milliseconds.
        /// </summary>
        private void delay_ms(int tim)
        {

            // A new timer is made for each call. Timer_Tick stops it after the first tick.
            System.Timers.Timer timer1 = new System.Timers.Timer();
            timer1.Interval = tim;
            delay_flag = 1;
            timer1.Elapsed += new ElapsedEventHandler(Timer_Tick);
            timer1.Start();
            while (delay_flag == 1)
            {
            }

        }
        /// <summary>
        /// Runs on a thread-pool thread because the timer has no synchronizing object.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            delay_flag = 0;
            ((System.Timers.Timer)sender).Stop();
        }

        private void DownloadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Updating is only allowed at 115200 baud. At any other rate the window closes and a
            // new copy of the program is started.
            if(com1.BaudRate != 115200)
            {
                MessageBox.Show("请将RS232波特率调至115200再进行固件升级", "警告");
                this.Close();
                // 重启
                Process.Start(Assembly.GetExecutingAssembly().Location);
            }
        }
    }
}
