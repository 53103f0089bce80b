/*
 * Reads and sets a connected device's CAN, RS232 and RS485 rates over a serial port that the
 * caller passes in, by exchanging fixed 10-byte frames. The first read or write button clicked
 * attaches a DataReceived handler, guarded so it is attached once. Each send fills the shared
 * transmit buffer with 'U', a channel letter ('h', 'i' or 'j'), a 32-bit big-endian rate in bytes
 * 2 to 5 and four zero bytes, then writes it. Replies are moved to the UI thread, gathered ten
 * bytes at a time and decoded back into a checked radio button. Reset and Unloaded both send a
 * 'U','U' frame padded with 0xFF; reset then passes the port to a ChoiceWindow, and Unloaded ends
 * the process.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO.Ports;
using System.Timers;

namespace SyvoRio
{
    /// <summary>
    /// BaudRateSetWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BaudRateSetWindow : Window
    {
        /// <summary>
        /// Set to 1 by whichever read or write button is clicked first, so com1.DataReceived gets
        /// the handler once. Nothing in this class sets it back to 0, even after
        /// Button_Read_Reset_Click detaches the handler.
        /// </summary>
        int first_read_click = 0;
        /// <summary>
        /// Length of every outgoing frame and the count passed to each com1.Write call. The receive
        /// path uses a literal 10 for its frame length instead of this constant, so the two must be
        /// changed together.
        /// </summary>
        const int BUFLEN = 10;
        /// <summary>
        /// Parameterless delegate type that wraps process_comm_receive for Dispatcher.BeginInvoke,
        /// which takes a Delegate rather than a bare method group.
        /// </summary>
        public delegate void delegate1();
        /// <summary>
        /// One outgoing frame shared by every sender. Each handler overwrites the bytes it needs
        /// before Write; the write handlers fill bytes 2 to 5 only inside the branch that matches
        /// the checked rate.
        /// </summary>
        byte[] buf_tx = new byte[BUFLEN];
        /// <summary>
        /// Reply bytes build up here across several receive calls. Each read is capped at 10 minus
        /// rx_cnt, so only indexes 0 to 9 are ever written.
        /// </summary>
        byte[] buf_rx = new byte[100];
        /// <summary>
        /// Number of bytes of the current reply collected so far. Between calls it stays in the
        /// range 0 to 9; it is set back to 0 as soon as it reaches 10, before the frame is decoded.
        /// </summary>
        int rx_cnt = 0;
        /// <summary>
        /// Set to 1 by delay_ms and cleared to 0 by Timer_Tick on a timer thread. volatile makes
        /// the spinning loop re-read the field on every pass instead of working from a stale copy.
        /// </summary>
        volatile int delay_flag = 0;
        /// <summary>
        /// Serial port handed in by the constructor. This window never opens it, and on reset
        /// passes the same object to ChoiceWindow.
        /// </summary>
        SerialPort com1 = null;
        /// <summary>
        /// Driver version string, kept so that Button_Read_Reset_Click can pass it on to
        /// ChoiceWindow.
        /// </summary>
        string my_version;

        /// <summary>
        /// Takes the shared port and the driver version string. No frame is sent and no receive
        /// handler is attached here, so the window does no traffic until one of the read or write
        /// buttons is clicked.
        /// </summary>
        public BaudRateSetWindow(SerialPort comx,string driver_version)
        {
            // The group boxes and radio buttons used below exist only after this call, so the
            // visibility changes must stay after it.
            InitializeComponent();
            my_version = driver_version;
            com1 = comx;
            // DiscardInBuffer throws when the port is not open. That exception is shown in a
            // message box and construction goes on.
            try
            {
                com1.DiscardInBuffer();      //清空接收缓冲区
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // This call sits outside the try, so an exception it raises leaves the constructor. On
            // an open port it reads and drops any bytes that arrived after the discard above.
            com1.ReadExisting();      //清空接收缓冲区
            // RtsEnable turns on the RTS control line. The setting belongs to the shared port
            // object, so it also stays in force for ChoiceWindow after a reset.
            com1.RtsEnable = true;//这一行必需
            // No method in this class calls ReadLine or WriteLine, the SerialPort members that use
            // NewLine. Every frame goes through the byte-array Read and Write instead.
            com1.NewLine = "/r/n";//这个应该设置不设置都可以

            // Each of these six version strings hides the RS485 group. Visibility.Hidden still
            // reserves the group's layout space, unlike Collapsed, so the other groups keep their
            // positions.
            if (driver_version == "RMDS-102" || driver_version == "RMDS-107" || driver_version == "RMDS-201" || driver_version == "RMDS-104" || driver_version == "RMDS-105" || driver_version == "RMDS-301")
            {
                GroupBox_RS485.Visibility = Visibility.Hidden;
            }

            // This version string is also in the list above, so for it both the RS485 and CAN
            // groups are hidden.
            if (driver_version == "RMDS-105")
            {
                GroupBox_CAN.Visibility = Visibility.Hidden;
            }

            
        }

        //****************************************************************************
        //接收函数
        public void comm_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            //串口数据接收事件响应
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new delegate1(process_comm_receive));
        }

        //****************************************************************************
        //接收处理函数
        public void process_comm_receive()
        {
            // This runs on the UI thread after the Dispatcher hand-off, so the count is read here
            // rather than in the port's event thread. Only the bytes that complete this 10-byte
            // frame are read; the rest stay in the port for the next call.
            int r = Math.Min(com1.BytesToRead, 10 - rx_cnt);   //接收缓冲区中的字节数
            // Bytes land at offset rx_cnt, so a reply split over several DataReceived events is
            // joined in buf_rx. Example: the first event brings 4 bytes and rx_cnt becomes 4. If 8
            // bytes wait at the next call, only Min(8, 6) = 6 are read, rx_cnt reaches 10 and the
            // frame is decoded. The other 2 bytes stay in the port.
            try
            {
                // Read can return fewer bytes than asked for. r takes the actual count, so rx_cnt
                // counts only bytes that were stored. When BytesToRead is 0 the requested count is
                // 0 and nothing changes.
                r = com1.Read(buf_rx, rx_cnt, r);     //读取串口数据
            }
            catch
            {
                // A failed read counts as zero bytes. rx_cnt and the partial frame already in
                // buf_rx stay as they were.
                r = 0;
                // After this message the method goes on with r set to 0. Nothing here closes the
                // port or detaches the handler, so later events keep calling this method.
                MessageBox.Show("致命错误，软件崩溃T.T", "提示");
            }
            // The count grows by the number of bytes actually read, and by none if the Read call
            // above threw.
            rx_cnt += r;      //接收计数增加
            // Frames are aligned by count alone. Whatever byte arrives while rx_cnt is 0 is
            // treated as the header, and buf_rx is never searched for a 'U' to line up again.
            if (rx_cnt >= 10)    //表示读完一个命令的返回值
            {
                // rx_cnt is cleared before any check, so every error message and early return
                // below still starts the next frame at offset 0.
                rx_cnt = 0;
                // With any other first byte the whole ten-byte frame is dropped after one message
                // box. Its bytes stay in buf_rx until the next frame overwrites them.
                if (buf_rx[0] == 'U')    //判断 帧头
                {
                    // A reply counts as a CAN rate only if byte 1 is 'h' and bytes 6 to 9 are
                    // zero. That is the same layout Button_Write_CAN_BaudRate_Click sends.
                    if ((buf_rx[1] == 'h') && (buf_rx[6] == 0) && (buf_rx[7] == 0) && (buf_rx[8] == 0) && (buf_rx[9] == 0))     //CAN
                    {
                        Int32 data_buf = 0;
                        // Bytes 2 to 5 are joined most significant first, and each byte is
                        // promoted to int before the shift. Example: 0x00, 0x0F, 0x42, 0x40 gives
                        // 15 << 16 | 66 << 8 | 64 = 983040 + 16896 + 64 = 1000000. A byte 2 of
                        // 0x80 or more sets the sign bit, so the value is negative and matches no
                        // case.
                        data_buf = buf_rx[2] << 24 | buf_rx[3] << 16 | buf_rx[4] << 8 | buf_rx[5];

                        // Only the ten listed rates select a button. Any other value shows an
                        // error and returns before the label reset below.
                        switch (data_buf)
                        {
                            case 1000000:
                                // Setting IsChecked to true raises the button's Checked event if
                                // it was not checked already. Any handler attached to that event
                                // runs before the break, and the reset after the switch then
                                // clears whatever marking that handler applied.
                                RadioButton_CAN_1000kbps.IsChecked = true;
                                break;
                            case 800000:
                                RadioButton_CAN_800kbps.IsChecked = true;
                                break;
                            case 500000:
                                RadioButton_CAN_500kbps.IsChecked = true;
                                break;
                            case 250000:
                                RadioButton_CAN_250kbps.IsChecked = true;
                                break;
                            case 125000:
                                RadioButton_CAN_125kbps.IsChecked = true;
                                break;
                            case 100000:
                                RadioButton_CAN_100kbps.IsChecked = true;
                                break;
                            case 50000:
                                RadioButton_CAN_50kbps.IsChecked = true;
                                break;
                            case 20000:
                                RadioButton_CAN_20kbps.IsChecked = true;
                                break;
                            case 10000:
                                RadioButton_CAN_10kbps.IsChecked = true;
                                break;
                            case 5000:
                                RadioButton_CAN_5kbps.IsChecked = true;
                                break;
                            default:
                                MessageBox.Show("错误的数据接收", "提示");
                                // This return leaves the CAN labels and the checked button as they
                                // were before the reply arrived.
                                return;
                        }


                        // Every CAN label goes back to black plain text, so after a good read no
                        // rate carries the red asterisk. A rate chosen by hand afterwards gets the
                        // mark again through its Checked handler.
                        RadioButton_CAN_1000kbps.Foreground = Brushes.Black;
                        RadioButton_CAN_1000kbps.Content = "1000kbps";
                        RadioButton_CAN_800kbps.Foreground = Brushes.Black;
                        RadioButton_CAN_800kbps.Content = "800kbps";
                        RadioButton_CAN_500kbps.Foreground = Brushes.Black;
                        RadioButton_CAN_500kbps.Content = "500kbps";
                        RadioButton_CAN_250kbps.Foreground = Brushes.Black;
                        RadioButton_CAN_250kbps.Content = "250kbps";
                        RadioButton_CAN_125kbps.Foreground = Brushes.Black;
                        RadioButton_CAN_125kbps.Content = "125kbps";
                        RadioButton_CAN_100kbps.Foreground = Brushes.Black;
                        RadioButton_CAN_100kbps.Content = "100kbps";
                        RadioButton_CAN_50kbps.Foreground = Brushes.Black;
                        RadioButton_CAN_50kbps.Content = "50kbps";
                        RadioButton_CAN_20kbps.Foreground = Brushes.Black;
                        RadioButton_CAN_20kbps.Content = "20kbps";
                        RadioButton_CAN_10kbps.Foreground = Brushes.Black;
                        RadioButton_CAN_10kbps.Content = "10kbps";
                        RadioButton_CAN_5kbps.Foreground = Brushes.Black;
                        RadioButton_CAN_5kbps.Content = "5kbps";
                    }
                    else if ((buf_rx[1] == 'i') && (buf_rx[6] == 0) && (buf_rx[7] == 0) && (buf_rx[8] == 0) && (buf_rx[9] == 0))     //RS232
                    {
                        Int32 data_buf = 0;
                        // Assembled the same big-endian way as the CAN branch. Example: 0x00,
                        // 0x01, 0xC2, 0x00 gives 65536 + 194 * 256 = 65536 + 49664 = 115200, which
                        // checks the RS232 115200 button.
                        data_buf = buf_rx[2] << 24 | buf_rx[3] << 16 | buf_rx[4] << 8 | buf_rx[5];

                        // The RS232 and RS485 lists hold the same ten rates, and none of them is
                        // in the CAN list. A value valid for one bus family therefore falls to the
                        // default case of the other family's switch.
                        switch (data_buf)
                        {
                            case 921600:
                                // As in the CAN branch, this assignment can raise Checked, and
                                // that handler enables the RS232 write button. The enabled state
                                // is not undone by the label reset below.
                                RadioButton_RS232_921600bps.IsChecked = true;
                                break;
                            case 460800:
                                RadioButton_RS232_460800bps.IsChecked = true;
                                break;
                            case 230400:
                                RadioButton_RS232_230400bps.IsChecked = true;
                                break;
                            case 115200:
                                RadioButton_RS232_115200bps.IsChecked = true;
                                break;
                            case 57600:
                                RadioButton_RS232_57600bps.IsChecked = true;
                                break;
                            case 38400:
                                RadioButton_RS232_38400bps.IsChecked = true;
                                break;
                            case 19200:
                                RadioButton_RS232_19200bps.IsChecked = true;
                                break;
                            case 14400:
                                RadioButton_RS232_14400bps.IsChecked = true;
                                break;
                            case 9600:
                                RadioButton_RS232_9600bps.IsChecked = true;
                                break;
                            case 4800:
                                RadioButton_RS232_4800bps.IsChecked = true;
                                break;
                            default:
                                MessageBox.Show("错误的数据接收", "提示");
                                // As in the CAN branch, this return skips the label reset and
                                // leaves the current RS232 selection unchanged.
                                return;
                        }

                        // Resets only the RS232 labels. The CAN and RS485 groups keep whatever
                        // marks they carry, so a pending hand-made choice in another group stays
                        // visible.
                        RadioButton_RS232_921600bps.Foreground = Brushes.Black;
                        RadioButton_RS232_921600bps.Content = "921600bps";
                        RadioButton_RS232_460800bps.Foreground = Brushes.Black;
                        RadioButton_RS232_460800bps.Content = "460800bps";
                        RadioButton_RS232_230400bps.Foreground = Brushes.Black;
                        RadioButton_RS232_230400bps.Content = "230400bps";
                        RadioButton_RS232_115200bps.Foreground = Brushes.Black;
                        RadioButton_RS232_115200bps.Content = "115200bps";
                        RadioButton_RS232_57600bps.Foreground = Brushes.Black;
                        RadioButton_RS232_57600bps.Content = "57600bps";
                        RadioButton_RS232_38400bps.Foreground = Brushes.Black;
                        RadioButton_RS232_38400bps.Content = "38400bps";
                        RadioButton_RS232_19200bps.Foreground = Brushes.Black;
                        RadioButton_RS232_19200bps.Content = "19200bps";
                        RadioButton_RS232_14400bps.Foreground = Brushes.Black;
                        RadioButton_RS232_14400bps.Content = "14400bps";
                        RadioButton_RS232_9600bps.Foreground = Brushes.Black;
                        RadioButton_RS232_9600bps.Content = "9600bps";
                        RadioButton_RS232_4800bps.Foreground = Brushes.Black;
                        RadioButton_RS232_4800bps.Content = "4800bps";
                    }
                    else if ((buf_rx[1] == 'j') && (buf_rx[6] == 0) && (buf_rx[7] == 0) && (buf_rx[8] == 0) && (buf_rx[9] == 0))     //RS485使用的波特率
                    {
                        Int32 data_buf = 0;
                        // Decoded the same way as the other two branches. A 'j' reply is processed
                        // whether or not the RS485 group is visible for the current version
                        // string, because this method never checks visibility.
                        data_buf = buf_rx[2] << 24 | buf_rx[3] << 16 | buf_rx[4] << 8 | buf_rx[5];

                        // Same ten values as the RS232 switch. If a rate is added to one serial
                        // family, it has to be added to both switches, both write handlers and
                        // both groups of Checked handlers.
                        switch (data_buf)
                        {
                            case 921600:
                                RadioButton_RS485_921600bps.IsChecked = true;
                                break;
                            case 460800:
                                RadioButton_RS485_460800bps.IsChecked = true;
                                break;
                            case 230400:
                                RadioButton_RS485_230400bps.IsChecked = true;
                                break;
                            case 115200:
                                RadioButton_RS485_115200bps.IsChecked = true;
                                break;
                            case 57600:
                                RadioButton_RS485_57600bps.IsChecked = true;
                                break;
                            case 38400:
                                RadioButton_RS485_38400bps.IsChecked = true;
                                break;
                            case 19200:
                                RadioButton_RS485_19200bps.IsChecked = true;
                                break;
                            case 14400:
                                RadioButton_RS485_14400bps.IsChecked = true;
                                break;
                            case 9600:
                                RadioButton_RS485_9600bps.IsChecked = true;
                                break;
                            case 4800:
                                RadioButton_RS485_4800bps.IsChecked = true;
                                break;
                            default:
                                MessageBox.Show("错误的数据接收", "提示");
                                // Unknown RS485 value: the error is shown and the RS485 labels
                                // below are not touched.
                                return;
                        }

                        // Same label reset as the other branches, limited to the RS485 group.
                        RadioButton_RS485_921600bps.Foreground = Brushes.Black;
                        RadioButton_RS485_921600bps.Content = "921600bps";
                        RadioButton_RS485_460800bps.Foreground = Brushes.Black;
                        RadioButton_RS485_460800bps.Content = "460800bps";
                        RadioButton_RS485_230400bps.Foreground = Brushes.Black;
                        RadioButton_RS485_230400bps.Content = "230400bps";
                        RadioButton_RS485_115200bps.Foreground = Brushes.Black;
                        RadioButton_RS485_115200bps.Content = "115200bps";
                        RadioButton_RS485_57600bps.Foreground = Brushes.Black;
                        RadioButton_RS485_57600bps.Content = "57600bps";
                        RadioButton_RS485_38400bps.Foreground = Brushes.Black;
                        RadioButton_RS485_38400bps.Content = "38400bps";
                        RadioButton_RS485_19200bps.Foreground = Brushes.Black;
                        RadioButton_RS485_19200bps.Content = "19200bps";
                        RadioButton_RS485_14400bps.Foreground = Brushes.Black;
                        RadioButton_RS485_14400bps.Content = "14400bps";
                        RadioButton_RS485_9600bps.Foreground = Brushes.Black;
                        RadioButton_RS485_9600bps.Content = "9600bps";
                        RadioButton_RS485_4800bps.Foreground = Brushes.Black;
                        RadioButton_RS485_4800bps.Content = "4800bps";
                    }
                    else
                    {
                        // Reached when the header is 'U' but byte 1 is not 'h', 'i' or 'j', or
                        // when any of bytes 6 to 9 is non-zero. For example, a frame of 'U','U'
                        // followed by 0xFF bytes, as built for reset, would land here.
                        MessageBox.Show("错误的数据接收", "提示");
                    }
                }
                else
                {
                    // Wrong header: the frame is dropped. rx_cnt was already cleared, so the next
                    // byte read is taken as a new header.
                    MessageBox.Show("错误的数据接收", "提示");
                }               
            }
        }

        /// <summary>
        /// Runs when the window unloads. It sends the same 'U','U' frame as the reset button,
        /// without the 200 ms wait and without detaching the handler, then ends the whole process.
        /// </summary>
        private void BaudRateSetWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Header 'U', then 'U' again in the command slot, then 0xFF in bytes 2 to 9. Unlike
            // the request frames, bytes 6 to 9 are not zero here.
            buf_tx[0] = (byte)'U';
            buf_tx[1] = (byte)'U';
            buf_tx[2] = 0xFF;
            buf_tx[3] = 0xFF;
            buf_tx[4] = 0xFF;
            buf_tx[5] = 0xFF;
            buf_tx[6] = 0xFF;
            buf_tx[7] = 0xFF;
            buf_tx[8] = 0xFF;
            buf_tx[9] = 0xFF;
            // Write returns before Exit runs, so the frame has already been handed to the port
            // when the process ends. An exception from Write, for example on a closed port, would
            // stop the method before Exit.
            com1.Write(buf_tx, 0, BUFLEN);
            // Environment.Exit ends every window and thread of the process, not just this window,
            // and reuses the exit code already set.
            Environment.Exit(Environment.ExitCode);       
        }

        /// <summary>
        /// Asks for the CAN rate. The answer arrives later through comm_DataReceived and
        /// process_comm_receive, so this handler returns without waiting for it.
        /// </summary>
        private void Button_Read_CAN_BaudRate_Click(object sender, RoutedEventArgs e)
        {
            // The first click on any of the six read or write buttons attaches the receive
            // handler, and later clicks skip it. Without this guard, each click would add another
            // copy and one DataReceived event would queue process_comm_receive several times.
            if (first_read_click == 0)
            {
                // SerialPort raises DataReceived on a secondary thread. That is why
                // comm_DataReceived only queues process_comm_receive on the dispatcher instead of
                // touching controls itself.
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }

            // Read request: 'U', 'h', then eight zero bytes. It differs from a CAN write only by
            // the zero value in bytes 2 to 5.
            buf_tx[0] = (byte)'U';
            buf_tx[1] = (byte)'h';
            buf_tx[2] = 0;
            buf_tx[3] = 0;
            buf_tx[4] = 0;
            buf_tx[5] = 0;
            buf_tx[6] = 0;
            buf_tx[7] = 0;
            buf_tx[8] = 0;
            buf_tx[9] = 0;
            // Sends all ten bytes of buf_tx in one call. rx_cnt is not reset here, so a reply is
            // appended to any partial frame already collected.
            com1.Write(buf_tx, 0, BUFLEN);
        }

        /// <summary>
        /// Sends the checked CAN rate as a 32-bit big-endian value in bytes 2 to 5, the same
        /// encoding process_comm_receive decodes from replies.
        /// </summary>
        private void Button_Write_CAN_BaudRate_Click(object sender, RoutedEventArgs e)
        {
            // Writes attach the receive handler too, so a reply to a write goes through
            // process_comm_receive. If it carries a known CAN rate, it updates the CAN selection.
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }
            // Only the header, the command byte and the trailing zeros are set here. Bytes 2 to 5
            // keep the previous frame's contents until a branch below overwrites them.
            buf_tx[0] = (byte)'U';
            buf_tx[1] = (byte)'h';
            buf_tx[6] = 0;
            buf_tx[7] = 0;
            buf_tx[8] = 0;
            buf_tx[9] = 0;

            // IsChecked is a nullable bool, so the comparison with true treats both false and null
            // as not chosen. If no CAN button is checked, no frame is sent.
            if (RadioButton_CAN_1000kbps.IsChecked == true)
            {
                // 1000000 is 0x000F4240, sent as 0x00, 0x0F, 0x42, 0x40, that is 0, 15, 66 and 64.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(15);
                buf_tx[4] = Convert.ToByte(66);
                buf_tx[5] = Convert.ToByte(64);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_CAN_800kbps.IsChecked == true)
            {
                // 800000 is 0x000C3500: 12 * 65536 + 53 * 256 = 786432 + 13568, giving bytes 0,
                // 12, 53 and 0.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(12);
                buf_tx[4] = Convert.ToByte(53);
                buf_tx[5] = Convert.ToByte(0);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_CAN_500kbps.IsChecked == true)
            {
                // 500000 is 0x0007A120: 7 * 65536 + 161 * 256 + 32 = 458752 + 41216 + 32.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(7);
                buf_tx[4] = Convert.ToByte(161);
                buf_tx[5] = Convert.ToByte(32);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_CAN_250kbps.IsChecked == true)
            {
                // 250000 is 0x0003D090: 3 * 65536 + 208 * 256 + 144 = 196608 + 53248 + 144.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(3);
                buf_tx[4] = Convert.ToByte(208);
                buf_tx[5] = Convert.ToByte(144);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_CAN_125kbps.IsChecked == true)
            {
                // 125000 is 0x0001E848: 65536 + 232 * 256 + 72 = 65536 + 59392 + 72.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(1);
                buf_tx[4] = Convert.ToByte(232);
                buf_tx[5] = Convert.ToByte(72);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_CAN_100kbps.IsChecked == true)
            {
                // 100000 is 0x000186A0: 65536 + 134 * 256 + 160 = 65536 + 34304 + 160.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(1);
                buf_tx[4] = Convert.ToByte(134);
                buf_tx[5] = Convert.ToByte(160);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_CAN_50kbps.IsChecked == true)
            {
                // 50000 fits in two bytes, 0xC350, so bytes 2 and 3 are zero: 195 * 256 + 80 =
                // 49920 + 80.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(0);
                buf_tx[4] = Convert.ToByte(195);
                buf_tx[5] = Convert.ToByte(80);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_CAN_20kbps.IsChecked == true)
            {
                // 20000 is 0x4E20: 78 * 256 + 32 = 19968 + 32.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(0);
                buf_tx[4] = Convert.ToByte(78);
                buf_tx[5] = Convert.ToByte(32);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_CAN_10kbps.IsChecked == true)
            {
                // 10000 is 0x2710: 39 * 256 + 16 = 9984 + 16.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(0);
                buf_tx[4] = Convert.ToByte(39);
                buf_tx[5] = Convert.ToByte(16);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_CAN_5kbps.IsChecked == true)
            {
                // 5000 is 0x1388: 19 * 256 + 136 = 4864 + 136, the smallest value the CAN switch
                // accepts.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(0);
                buf_tx[4] = Convert.ToByte(19);
                buf_tx[5] = Convert.ToByte(136);
                com1.Write(buf_tx, 0, BUFLEN);
            }

        }

        /// <summary>
        /// Same pattern as the CAN read, with command byte 'i'. The reply is decoded by the RS232
        /// branch of process_comm_receive.
        /// </summary>
        private void Button_Read_RS232_BaudRate_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }

            // Eight zero bytes follow 'U' and 'i', so bytes 6 to 9 match the all-zero tail the
            // decoder requires of replies.
            buf_tx[0] = (byte)'U';
            buf_tx[1] = (byte)'i';
            buf_tx[2] = 0;
            buf_tx[3] = 0;
            buf_tx[4] = 0;
            buf_tx[5] = 0;
            buf_tx[6] = 0;
            buf_tx[7] = 0;
            buf_tx[8] = 0;
            buf_tx[9] = 0;
            // Nothing is disabled while a reply is pending. Two quick clicks send two requests,
            // and any replies are decoded in arrival order, ten bytes each.
            com1.Write(buf_tx, 0, BUFLEN);
        }

        /// <summary>
        /// RS232 write: the same frame layout with 'i', with bytes 2 to 5 carrying the checked rate
        /// big-endian.
        /// </summary>
        private void Button_Write_RS232_BaudRate_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }
            // As with CAN, bytes 2 to 5 keep the last frame's values until a branch assigns them.
            // If nothing is checked, the partly updated buffer is not sent.
            buf_tx[0] = (byte)'U';
            buf_tx[1] = (byte)'i';
            buf_tx[6] = 0;
            buf_tx[7] = 0;
            buf_tx[8] = 0;
            buf_tx[9] = 0;

            // The branches run from the highest rate down, and the first checked button wins. If
            // several buttons ever reported true, the fastest of them would be sent.
            if (RadioButton_RS232_921600bps.IsChecked == true)
            {
                // 921600 is 0x000E1000: 14 * 65536 + 16 * 256 = 917504 + 4096, so bytes 0, 14, 16
                // and 0.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(14);
                buf_tx[4] = Convert.ToByte(16);
                buf_tx[5] = Convert.ToByte(0);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_RS232_460800bps.IsChecked == true)
            {
                // 460800 is 0x00070800: 7 * 65536 + 8 * 256 = 458752 + 2048.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(7);
                buf_tx[4] = Convert.ToByte(8);
                buf_tx[5] = Convert.ToByte(0);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_RS232_230400bps.IsChecked == true)
            {
                // 230400 is 0x00038400: 3 * 65536 + 132 * 256 = 196608 + 33792.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(3);
                buf_tx[4] = Convert.ToByte(132);
                buf_tx[5] = Convert.ToByte(0);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_RS232_115200bps.IsChecked == true)
            {
                // 115200 is 0x0001C200: 65536 + 194 * 256 = 65536 + 49664.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(1);
                buf_tx[4] = Convert.ToByte(194);
                buf_tx[5] = Convert.ToByte(0);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_RS232_57600bps.IsChecked == true)
            {
                // 57600 is 0xE100, exactly 225 * 256, so bytes 2, 3 and 5 are zero.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(0);
                buf_tx[4] = Convert.ToByte(225);
                buf_tx[5] = Convert.ToByte(0);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_RS232_38400bps.IsChecked == true)
            {
                // 38400 is 0x9600, exactly 150 * 256.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(0);
                buf_tx[4] = Convert.ToByte(150);
                buf_tx[5] = Convert.ToByte(0);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_RS232_19200bps.IsChecked == true)
            {
                // 19200 is 0x4B00, exactly 75 * 256.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(0);
                buf_tx[4] = Convert.ToByte(75);
                buf_tx[5] = Convert.ToByte(0);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_RS232_14400bps.IsChecked == true)
            {
                // 14400 is 0x3840: 56 * 256 + 64 = 14336 + 64.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(0);
                buf_tx[4] = Convert.ToByte(56);
                buf_tx[5] = Convert.ToByte(64);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_RS232_9600bps.IsChecked == true)
            {
                // 9600 is 0x2580: 37 * 256 + 128 = 9472 + 128.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(0);
                buf_tx[4] = Convert.ToByte(37);
                buf_tx[5] = Convert.ToByte(128);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_RS232_4800bps.IsChecked == true)
            {
                // 4800 is 0x12C0: 18 * 256 + 192 = 4608 + 192, the lowest RS232 rate offered.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(0);
                buf_tx[4] = Convert.ToByte(18);
                buf_tx[5] = Convert.ToByte(192);
                com1.Write(buf_tx, 0, BUFLEN);
            }


        }

        /// <summary>
        /// RS485 read request: 'U', 'j' and eight zero bytes. The reply is decoded by the third
        /// branch of process_comm_receive.
        /// </summary>
        private void Button_Read_RS485_BaudRate_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }

            buf_tx[0] = (byte)'U';
            buf_tx[1] = (byte)'j';
            buf_tx[2] = 0;
            buf_tx[3] = 0;
            buf_tx[4] = 0;
            buf_tx[5] = 0;
            buf_tx[6] = 0;
            buf_tx[7] = 0;
            buf_tx[8] = 0;
            buf_tx[9] = 0;
            // Like the other reads, this returns at once. The RS485 selection changes only when a
            // ten-byte reply with 'j' and a known rate is decoded.
            com1.Write(buf_tx, 0, BUFLEN);
        }

        /// <summary>
        /// RS485 write. The byte values match the RS232 write exactly; only the command byte
        /// differs ('j' instead of 'i'). The two handlers and their two decoding branches must be
        /// kept in step.
        /// </summary>
        private void Button_Write_RS485_BaudRate_Click(object sender, RoutedEventArgs e)
        {
            if (first_read_click == 0)
            {
                com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                first_read_click = 1;
            }
            // The command byte 'j' is all that tells the device and process_comm_receive that this
            // frame is for RS485 rather than RS232.
            buf_tx[0] = (byte)'U';
            buf_tx[1] = (byte)'j';
            buf_tx[6] = 0;
            buf_tx[7] = 0;
            buf_tx[8] = 0;
            buf_tx[9] = 0;

            if (RadioButton_RS485_921600bps.IsChecked == true)
            {
                // 921600 again as 0, 14, 16, 0, identical to the RS232 frame apart from byte 1.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(14);
                buf_tx[4] = Convert.ToByte(16);
                buf_tx[5] = Convert.ToByte(0);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_RS485_460800bps.IsChecked == true)
            {
                // 460800 as 0, 7, 8, 0; 7 * 65536 + 2048 = 460800.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(7);
                buf_tx[4] = Convert.ToByte(8);
                buf_tx[5] = Convert.ToByte(0);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_RS485_230400bps.IsChecked == true)
            {
                // 230400 as 0, 3, 132, 0; 196608 + 33792 = 230400.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(3);
                buf_tx[4] = Convert.ToByte(132);
                buf_tx[5] = Convert.ToByte(0);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_RS485_115200bps.IsChecked == true)
            {
                // 115200 as 0, 1, 194, 0; 65536 + 49664 = 115200.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(1);
                buf_tx[4] = Convert.ToByte(194);
                buf_tx[5] = Convert.ToByte(0);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_RS485_57600bps.IsChecked == true)
            {
                // 57600 as 0, 0, 225, 0; 225 * 256 = 57600.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(0);
                buf_tx[4] = Convert.ToByte(225);
                buf_tx[5] = Convert.ToByte(0);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_RS485_38400bps.IsChecked == true)
            {
                // 38400 as 0, 0, 150, 0; 150 * 256 = 38400.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(0);
                buf_tx[4] = Convert.ToByte(150);
                buf_tx[5] = Convert.ToByte(0);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_RS485_19200bps.IsChecked == true)
            {
                // 19200 as 0, 0, 75, 0; 75 * 256 = 19200.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(0);
                buf_tx[4] = Convert.ToByte(75);
                buf_tx[5] = Convert.ToByte(0);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_RS485_14400bps.IsChecked == true)
            {
                // 14400 as 0, 0, 56, 64; 14336 + 64 = 14400.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(0);
                buf_tx[4] = Convert.ToByte(56);
                buf_tx[5] = Convert.ToByte(64);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_RS485_9600bps.IsChecked == true)
            {
                // 9600 as 0, 0, 37, 128; 9472 + 128 = 9600.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(0);
                buf_tx[4] = Convert.ToByte(37);
                buf_tx[5] = Convert.ToByte(128);
                com1.Write(buf_tx, 0, BUFLEN);
            }
            else if (RadioButton_RS485_4800bps.IsChecked == true)
            {
                // 4800 as 0, 0, 18, 192; 4608 + 192 = 4800.
                buf_tx[2] = Convert.ToByte(0);
                buf_tx[3] = Convert.ToByte(0);
                buf_tx[4] = Convert.ToByte(18);
                buf_tx[5] = Convert.ToByte(192);
                com1.Write(buf_tx, 0, BUFLEN);
            }

        }


        //***********CAN***************************
        private void RadioButton_CAN_1000kbps_Checked(object sender, RoutedEventArgs e)
        {
            // Marks 1000kbps as a pending choice: red text with a trailing asterisk, every other
            // CAN label back to black plain text, and the CAN write button enabled. Each CAN
            // handler repeats all ten label assignments, so adding a rate means a new line in
            // every one of them and in the reset inside process_comm_receive.
            RadioButton_CAN_1000kbps.Foreground = Brushes.Red;
            RadioButton_CAN_1000kbps.Content = "1000kbps *";
            RadioButton_CAN_800kbps.Foreground = Brushes.Black;
            RadioButton_CAN_800kbps.Content = "800kbps";
            RadioButton_CAN_500kbps.Foreground = Brushes.Black;
            RadioButton_CAN_500kbps.Content = "500kbps";
            RadioButton_CAN_250kbps.Foreground = Brushes.Black;
            RadioButton_CAN_250kbps.Content = "250kbps";
            RadioButton_CAN_125kbps.Foreground = Brushes.Black;
            RadioButton_CAN_125kbps.Content = "125kbps";
            RadioButton_CAN_100kbps.Foreground = Brushes.Black;
            RadioButton_CAN_100kbps.Content = "100kbps";
            RadioButton_CAN_50kbps.Foreground = Brushes.Black;
            RadioButton_CAN_50kbps.Content = "50kbps";
            RadioButton_CAN_20kbps.Foreground = Brushes.Black;
            RadioButton_CAN_20kbps.Content = "20kbps";
            RadioButton_CAN_10kbps.Foreground = Brushes.Black;
            RadioButton_CAN_10kbps.Content = "10kbps";
            RadioButton_CAN_5kbps.Foreground = Brushes.Black;
            RadioButton_CAN_5kbps.Content = "5kbps";

            // Enabling goes one way only: no code in this class sets a write button's IsEnabled
            // back to false, so once any CAN rate is chosen the write stays available.
            Button_Write_CAN_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// Nothing is sent on selection. A later CAN write with this button checked sends bytes 0,
        /// 12, 53 and 0.
        /// </summary>
        private void RadioButton_CAN_800kbps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_CAN_1000kbps.Foreground = Brushes.Black;
            RadioButton_CAN_1000kbps.Content = "1000kbps";
            RadioButton_CAN_800kbps.Foreground = Brushes.Red;
            RadioButton_CAN_800kbps.Content = "800kbps *";
            RadioButton_CAN_500kbps.Foreground = Brushes.Black;
            RadioButton_CAN_500kbps.Content = "500kbps";
            RadioButton_CAN_250kbps.Foreground = Brushes.Black;
            RadioButton_CAN_250kbps.Content = "250kbps";
            RadioButton_CAN_125kbps.Foreground = Brushes.Black;
            RadioButton_CAN_125kbps.Content = "125kbps";
            RadioButton_CAN_100kbps.Foreground = Brushes.Black;
            RadioButton_CAN_100kbps.Content = "100kbps";
            RadioButton_CAN_50kbps.Foreground = Brushes.Black;
            RadioButton_CAN_50kbps.Content = "50kbps";
            RadioButton_CAN_20kbps.Foreground = Brushes.Black;
            RadioButton_CAN_20kbps.Content = "20kbps";
            RadioButton_CAN_10kbps.Foreground = Brushes.Black;
            RadioButton_CAN_10kbps.Content = "10kbps";
            RadioButton_CAN_5kbps.Foreground = Brushes.Black;
            RadioButton_CAN_5kbps.Content = "5kbps";

            Button_Write_CAN_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// If the 500000 case in process_comm_receive raises this handler, the red mark it sets is
        /// cleared a few statements later by that method's label reset.
        /// </summary>
        private void RadioButton_CAN_500kbps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_CAN_1000kbps.Foreground = Brushes.Black;
            RadioButton_CAN_1000kbps.Content = "1000kbps";
            RadioButton_CAN_800kbps.Foreground = Brushes.Black;
            RadioButton_CAN_800kbps.Content = "800kbps";
            RadioButton_CAN_500kbps.Foreground = Brushes.Red;
            RadioButton_CAN_500kbps.Content = "500kbps *";
            RadioButton_CAN_250kbps.Foreground = Brushes.Black;
            RadioButton_CAN_250kbps.Content = "250kbps";
            RadioButton_CAN_125kbps.Foreground = Brushes.Black;
            RadioButton_CAN_125kbps.Content = "125kbps";
            RadioButton_CAN_100kbps.Foreground = Brushes.Black;
            RadioButton_CAN_100kbps.Content = "100kbps";
            RadioButton_CAN_50kbps.Foreground = Brushes.Black;
            RadioButton_CAN_50kbps.Content = "50kbps";
            RadioButton_CAN_20kbps.Foreground = Brushes.Black;
            RadioButton_CAN_20kbps.Content = "20kbps";
            RadioButton_CAN_10kbps.Foreground = Brushes.Black;
            RadioButton_CAN_10kbps.Content = "10kbps";
            RadioButton_CAN_5kbps.Foreground = Brushes.Black;
            RadioButton_CAN_5kbps.Content = "5kbps";

            Button_Write_CAN_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// The plain texts assigned here must match the ones the reply reset writes, for example
        /// "250kbps". Otherwise the labels would differ depending on which path set them last.
        /// </summary>
        private void RadioButton_CAN_250kbps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_CAN_1000kbps.Foreground = Brushes.Black;
            RadioButton_CAN_1000kbps.Content = "1000kbps";
            RadioButton_CAN_800kbps.Foreground = Brushes.Black;
            RadioButton_CAN_800kbps.Content = "800kbps";
            RadioButton_CAN_500kbps.Foreground = Brushes.Black;
            RadioButton_CAN_500kbps.Content = "500kbps";
            RadioButton_CAN_250kbps.Foreground = Brushes.Red;
            RadioButton_CAN_250kbps.Content = "250kbps *";
            RadioButton_CAN_125kbps.Foreground = Brushes.Black;
            RadioButton_CAN_125kbps.Content = "125kbps";
            RadioButton_CAN_100kbps.Foreground = Brushes.Black;
            RadioButton_CAN_100kbps.Content = "100kbps";
            RadioButton_CAN_50kbps.Foreground = Brushes.Black;
            RadioButton_CAN_50kbps.Content = "50kbps";
            RadioButton_CAN_20kbps.Foreground = Brushes.Black;
            RadioButton_CAN_20kbps.Content = "20kbps";
            RadioButton_CAN_10kbps.Foreground = Brushes.Black;
            RadioButton_CAN_10kbps.Content = "10kbps";
            RadioButton_CAN_5kbps.Foreground = Brushes.Black;
            RadioButton_CAN_5kbps.Content = "5kbps";

            Button_Write_CAN_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// Checked fires only when a button changes to checked. Clicking 125kbps again after a
        /// reply has cleared its mark does not raise it, so the mark is not shown again.
        /// </summary>
        private void RadioButton_CAN_125kbps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_CAN_1000kbps.Foreground = Brushes.Black;
            RadioButton_CAN_1000kbps.Content = "1000kbps";
            RadioButton_CAN_800kbps.Foreground = Brushes.Black;
            RadioButton_CAN_800kbps.Content = "800kbps";
            RadioButton_CAN_500kbps.Foreground = Brushes.Black;
            RadioButton_CAN_500kbps.Content = "500kbps";
            RadioButton_CAN_250kbps.Foreground = Brushes.Black;
            RadioButton_CAN_250kbps.Content = "250kbps";
            RadioButton_CAN_125kbps.Foreground = Brushes.Red;
            RadioButton_CAN_125kbps.Content = "125kbps *";
            RadioButton_CAN_100kbps.Foreground = Brushes.Black;
            RadioButton_CAN_100kbps.Content = "100kbps";
            RadioButton_CAN_50kbps.Foreground = Brushes.Black;
            RadioButton_CAN_50kbps.Content = "50kbps";
            RadioButton_CAN_20kbps.Foreground = Brushes.Black;
            RadioButton_CAN_20kbps.Content = "20kbps";
            RadioButton_CAN_10kbps.Foreground = Brushes.Black;
            RadioButton_CAN_10kbps.Content = "10kbps";
            RadioButton_CAN_5kbps.Foreground = Brushes.Black;
            RadioButton_CAN_5kbps.Content = "5kbps";

            Button_Write_CAN_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// Brushes.Red and Brushes.Black are shared frozen instances, so each click reuses them
        /// instead of creating new brushes.
        /// </summary>
        private void RadioButton_CAN_100kbps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_CAN_1000kbps.Foreground = Brushes.Black;
            RadioButton_CAN_1000kbps.Content = "1000kbps";
            RadioButton_CAN_800kbps.Foreground = Brushes.Black;
            RadioButton_CAN_800kbps.Content = "800kbps";
            RadioButton_CAN_500kbps.Foreground = Brushes.Black;
            RadioButton_CAN_500kbps.Content = "500kbps";
            RadioButton_CAN_250kbps.Foreground = Brushes.Black;
            RadioButton_CAN_250kbps.Content = "250kbps";
            RadioButton_CAN_125kbps.Foreground = Brushes.Black;
            RadioButton_CAN_125kbps.Content = "125kbps";
            RadioButton_CAN_100kbps.Foreground = Brushes.Red;
            RadioButton_CAN_100kbps.Content = "100kbps *";
            RadioButton_CAN_50kbps.Foreground = Brushes.Black;
            RadioButton_CAN_50kbps.Content = "50kbps";
            RadioButton_CAN_20kbps.Foreground = Brushes.Black;
            RadioButton_CAN_20kbps.Content = "20kbps";
            RadioButton_CAN_10kbps.Foreground = Brushes.Black;
            RadioButton_CAN_10kbps.Content = "10kbps";
            RadioButton_CAN_5kbps.Foreground = Brushes.Black;
            RadioButton_CAN_5kbps.Content = "5kbps";

            Button_Write_CAN_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// Chosen by hand, this leads a CAN write to send 0, 0, 195 and 80, which
        /// process_comm_receive decodes back to 50000.
        /// </summary>
        private void RadioButton_CAN_50kbps_Checked(object sender, RoutedEventArgs e)
        {

            RadioButton_CAN_1000kbps.Foreground = Brushes.Black;
            RadioButton_CAN_1000kbps.Content = "1000kbps";
            RadioButton_CAN_800kbps.Foreground = Brushes.Black;
            RadioButton_CAN_800kbps.Content = "800kbps";
            RadioButton_CAN_500kbps.Foreground = Brushes.Black;
            RadioButton_CAN_500kbps.Content = "500kbps";
            RadioButton_CAN_250kbps.Foreground = Brushes.Black;
            RadioButton_CAN_250kbps.Content = "250kbps";
            RadioButton_CAN_125kbps.Foreground = Brushes.Black;
            RadioButton_CAN_125kbps.Content = "125kbps";
            RadioButton_CAN_100kbps.Foreground = Brushes.Black;
            RadioButton_CAN_100kbps.Content = "100kbps";
            RadioButton_CAN_50kbps.Foreground = Brushes.Red;
            RadioButton_CAN_50kbps.Content = "50kbps *";
            RadioButton_CAN_20kbps.Foreground = Brushes.Black;
            RadioButton_CAN_20kbps.Content = "20kbps";
            RadioButton_CAN_10kbps.Foreground = Brushes.Black;
            RadioButton_CAN_10kbps.Content = "10kbps";
            RadioButton_CAN_5kbps.Foreground = Brushes.Black;
            RadioButton_CAN_5kbps.Content = "5kbps";

            Button_Write_CAN_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// Same pattern with 20kbps marked. Only label text and colour change here; which button is
        /// checked is left to the radio buttons themselves.
        /// </summary>
        private void RadioButton_CAN_20kbps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_CAN_1000kbps.Foreground = Brushes.Black;
            RadioButton_CAN_1000kbps.Content = "1000kbps";
            RadioButton_CAN_800kbps.Foreground = Brushes.Black;
            RadioButton_CAN_800kbps.Content = "800kbps";
            RadioButton_CAN_500kbps.Foreground = Brushes.Black;
            RadioButton_CAN_500kbps.Content = "500kbps";
            RadioButton_CAN_250kbps.Foreground = Brushes.Black;
            RadioButton_CAN_250kbps.Content = "250kbps";
            RadioButton_CAN_125kbps.Foreground = Brushes.Black;
            RadioButton_CAN_125kbps.Content = "125kbps";
            RadioButton_CAN_100kbps.Foreground = Brushes.Black;
            RadioButton_CAN_100kbps.Content = "100kbps";
            RadioButton_CAN_50kbps.Foreground = Brushes.Black;
            RadioButton_CAN_50kbps.Content = "50kbps";
            RadioButton_CAN_20kbps.Foreground = Brushes.Red;
            RadioButton_CAN_20kbps.Content = "20kbps *";
            RadioButton_CAN_10kbps.Foreground = Brushes.Black;
            RadioButton_CAN_10kbps.Content = "10kbps";
            RadioButton_CAN_5kbps.Foreground = Brushes.Black;
            RadioButton_CAN_5kbps.Content = "5kbps";

            Button_Write_CAN_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// The CAN write sends 0, 0, 39 and 16 for this choice, that is 9984 + 16 = 10000.
        /// </summary>
        private void RadioButton_CAN_10kbps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_CAN_1000kbps.Foreground = Brushes.Black;
            RadioButton_CAN_1000kbps.Content = "1000kbps";
            RadioButton_CAN_800kbps.Foreground = Brushes.Black;
            RadioButton_CAN_800kbps.Content = "800kbps";
            RadioButton_CAN_500kbps.Foreground = Brushes.Black;
            RadioButton_CAN_500kbps.Content = "500kbps";
            RadioButton_CAN_250kbps.Foreground = Brushes.Black;
            RadioButton_CAN_250kbps.Content = "250kbps";
            RadioButton_CAN_125kbps.Foreground = Brushes.Black;
            RadioButton_CAN_125kbps.Content = "125kbps";
            RadioButton_CAN_100kbps.Foreground = Brushes.Black;
            RadioButton_CAN_100kbps.Content = "100kbps";
            RadioButton_CAN_50kbps.Foreground = Brushes.Black;
            RadioButton_CAN_50kbps.Content = "50kbps";
            RadioButton_CAN_20kbps.Foreground = Brushes.Black;
            RadioButton_CAN_20kbps.Content = "20kbps";
            RadioButton_CAN_10kbps.Foreground = Brushes.Red;
            RadioButton_CAN_10kbps.Content = "10kbps *";
            RadioButton_CAN_5kbps.Foreground = Brushes.Black;
            RadioButton_CAN_5kbps.Content = "5kbps";

            Button_Write_CAN_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// The last of the ten CAN handlers. A write after it sends 0, 0, 19 and 136, the smallest
        /// CAN value in the switch.
        /// </summary>
        private void RadioButton_CAN_5kbps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_CAN_1000kbps.Foreground = Brushes.Black;
            RadioButton_CAN_1000kbps.Content = "1000kbps";
            RadioButton_CAN_800kbps.Foreground = Brushes.Black;
            RadioButton_CAN_800kbps.Content = "800kbps";
            RadioButton_CAN_500kbps.Foreground = Brushes.Black;
            RadioButton_CAN_500kbps.Content = "500kbps";
            RadioButton_CAN_250kbps.Foreground = Brushes.Black;
            RadioButton_CAN_250kbps.Content = "250kbps";
            RadioButton_CAN_125kbps.Foreground = Brushes.Black;
            RadioButton_CAN_125kbps.Content = "125kbps";
            RadioButton_CAN_100kbps.Foreground = Brushes.Black;
            RadioButton_CAN_100kbps.Content = "100kbps";
            RadioButton_CAN_50kbps.Foreground = Brushes.Black;
            RadioButton_CAN_50kbps.Content = "50kbps";
            RadioButton_CAN_20kbps.Foreground = Brushes.Black;
            RadioButton_CAN_20kbps.Content = "20kbps";
            RadioButton_CAN_10kbps.Foreground = Brushes.Black;
            RadioButton_CAN_10kbps.Content = "10kbps";
            RadioButton_CAN_5kbps.Foreground = Brushes.Red;
            RadioButton_CAN_5kbps.Content = "5kbps *";

            Button_Write_CAN_BaudRate.IsEnabled = true;
        }

        //***********RS232*******************
        private void RadioButton_RS232_921600bps_Checked(object sender, RoutedEventArgs e)
        {
            // Same marking scheme for the RS232 group. Red text and an asterisk on 921600bps, the
            // other nine labels reset, and the RS232 write button enabled, which a CAN or RS485
            // choice never does.
            RadioButton_RS232_921600bps.Foreground = Brushes.Red;
            RadioButton_RS232_921600bps.Content = "921600bps *";
            RadioButton_RS232_460800bps.Foreground = Brushes.Black;
            RadioButton_RS232_460800bps.Content = "460800bps";
            RadioButton_RS232_230400bps.Foreground = Brushes.Black;
            RadioButton_RS232_230400bps.Content = "230400bps";
            RadioButton_RS232_115200bps.Foreground = Brushes.Black;
            RadioButton_RS232_115200bps.Content = "115200bps";
            RadioButton_RS232_57600bps.Foreground = Brushes.Black;
            RadioButton_RS232_57600bps.Content = "57600bps";
            RadioButton_RS232_38400bps.Foreground = Brushes.Black;
            RadioButton_RS232_38400bps.Content = "38400bps";
            RadioButton_RS232_19200bps.Foreground = Brushes.Black;
            RadioButton_RS232_19200bps.Content = "19200bps";
            RadioButton_RS232_14400bps.Foreground = Brushes.Black;
            RadioButton_RS232_14400bps.Content = "14400bps";
            RadioButton_RS232_9600bps.Foreground = Brushes.Black;
            RadioButton_RS232_9600bps.Content = "9600bps";
            RadioButton_RS232_4800bps.Foreground = Brushes.Black;
            RadioButton_RS232_4800bps.Content = "4800bps";

            Button_Write_RS232_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// A write with this choice sends 0, 7, 8 and 0 in bytes 2 to 5 under command byte 'i'.
        /// </summary>
        private void RadioButton_RS232_460800bps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_RS232_921600bps.Foreground = Brushes.Black;
            RadioButton_RS232_921600bps.Content = "921600bps";
            RadioButton_RS232_460800bps.Foreground = Brushes.Red;
            RadioButton_RS232_460800bps.Content = "460800bps *";
            RadioButton_RS232_230400bps.Foreground = Brushes.Black;
            RadioButton_RS232_230400bps.Content = "230400bps";
            RadioButton_RS232_115200bps.Foreground = Brushes.Black;
            RadioButton_RS232_115200bps.Content = "115200bps";
            RadioButton_RS232_57600bps.Foreground = Brushes.Black;
            RadioButton_RS232_57600bps.Content = "57600bps";
            RadioButton_RS232_38400bps.Foreground = Brushes.Black;
            RadioButton_RS232_38400bps.Content = "38400bps";
            RadioButton_RS232_19200bps.Foreground = Brushes.Black;
            RadioButton_RS232_19200bps.Content = "19200bps";
            RadioButton_RS232_14400bps.Foreground = Brushes.Black;
            RadioButton_RS232_14400bps.Content = "14400bps";
            RadioButton_RS232_9600bps.Foreground = Brushes.Black;
            RadioButton_RS232_9600bps.Content = "9600bps";
            RadioButton_RS232_4800bps.Foreground = Brushes.Black;
            RadioButton_RS232_4800bps.Content = "4800bps";

            Button_Write_RS232_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// If this runs because process_comm_receive checked 230400 from a reply, the RS232 reset
        /// that follows there removes the asterisk again.
        /// </summary>
        private void RadioButton_RS232_230400bps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_RS232_921600bps.Foreground = Brushes.Black;
            RadioButton_RS232_921600bps.Content = "921600bps";
            RadioButton_RS232_460800bps.Foreground = Brushes.Black;
            RadioButton_RS232_460800bps.Content = "460800bps";
            RadioButton_RS232_230400bps.Foreground = Brushes.Red;
            RadioButton_RS232_230400bps.Content = "230400bps *";
            RadioButton_RS232_115200bps.Foreground = Brushes.Black;
            RadioButton_RS232_115200bps.Content = "115200bps";
            RadioButton_RS232_57600bps.Foreground = Brushes.Black;
            RadioButton_RS232_57600bps.Content = "57600bps";
            RadioButton_RS232_38400bps.Foreground = Brushes.Black;
            RadioButton_RS232_38400bps.Content = "38400bps";
            RadioButton_RS232_19200bps.Foreground = Brushes.Black;
            RadioButton_RS232_19200bps.Content = "19200bps";
            RadioButton_RS232_14400bps.Foreground = Brushes.Black;
            RadioButton_RS232_14400bps.Content = "14400bps";
            RadioButton_RS232_9600bps.Foreground = Brushes.Black;
            RadioButton_RS232_9600bps.Content = "9600bps";
            RadioButton_RS232_4800bps.Foreground = Brushes.Black;
            RadioButton_RS232_4800bps.Content = "4800bps";

            Button_Write_RS232_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// Selecting 115200bps leads to bytes 0, 1, 194 and 0, the example traced in the receive
        /// branch.
        /// </summary>
        private void RadioButton_RS232_115200bps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_RS232_921600bps.Foreground = Brushes.Black;
            RadioButton_RS232_921600bps.Content = "921600bps";
            RadioButton_RS232_460800bps.Foreground = Brushes.Black;
            RadioButton_RS232_460800bps.Content = "460800bps";
            RadioButton_RS232_230400bps.Foreground = Brushes.Black;
            RadioButton_RS232_230400bps.Content = "230400bps";
            RadioButton_RS232_115200bps.Foreground = Brushes.Red;
            RadioButton_RS232_115200bps.Content = "115200bps *";
            RadioButton_RS232_57600bps.Foreground = Brushes.Black;
            RadioButton_RS232_57600bps.Content = "57600bps";
            RadioButton_RS232_38400bps.Foreground = Brushes.Black;
            RadioButton_RS232_38400bps.Content = "38400bps";
            RadioButton_RS232_19200bps.Foreground = Brushes.Black;
            RadioButton_RS232_19200bps.Content = "19200bps";
            RadioButton_RS232_14400bps.Foreground = Brushes.Black;
            RadioButton_RS232_14400bps.Content = "14400bps";
            RadioButton_RS232_9600bps.Foreground = Brushes.Black;
            RadioButton_RS232_9600bps.Content = "9600bps";
            RadioButton_RS232_4800bps.Foreground = Brushes.Black;
            RadioButton_RS232_4800bps.Content = "4800bps";

            Button_Write_RS232_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// Only the RS232 labels are touched, so a pending CAN or RS485 choice keeps its red mark
        /// while this one is added.
        /// </summary>
        private void RadioButton_RS232_57600bps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_RS232_921600bps.Foreground = Brushes.Black;
            RadioButton_RS232_921600bps.Content = "921600bps";
            RadioButton_RS232_460800bps.Foreground = Brushes.Black;
            RadioButton_RS232_460800bps.Content = "460800bps";
            RadioButton_RS232_230400bps.Foreground = Brushes.Black;
            RadioButton_RS232_230400bps.Content = "230400bps";
            RadioButton_RS232_115200bps.Foreground = Brushes.Black;
            RadioButton_RS232_115200bps.Content = "115200bps";
            RadioButton_RS232_57600bps.Foreground = Brushes.Red;
            RadioButton_RS232_57600bps.Content = "57600bps *";
            RadioButton_RS232_38400bps.Foreground = Brushes.Black;
            RadioButton_RS232_38400bps.Content = "38400bps";
            RadioButton_RS232_19200bps.Foreground = Brushes.Black;
            RadioButton_RS232_19200bps.Content = "19200bps";
            RadioButton_RS232_14400bps.Foreground = Brushes.Black;
            RadioButton_RS232_14400bps.Content = "14400bps";
            RadioButton_RS232_9600bps.Foreground = Brushes.Black;
            RadioButton_RS232_9600bps.Content = "9600bps";
            RadioButton_RS232_4800bps.Foreground = Brushes.Black;
            RadioButton_RS232_4800bps.Content = "4800bps";

            Button_Write_RS232_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// The RS232 write for 38400 sends 0, 0, 150 and 0.
        /// </summary>
        private void RadioButton_RS232_38400bps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_RS232_921600bps.Foreground = Brushes.Black;
            RadioButton_RS232_921600bps.Content = "921600bps";
            RadioButton_RS232_460800bps.Foreground = Brushes.Black;
            RadioButton_RS232_460800bps.Content = "460800bps";
            RadioButton_RS232_230400bps.Foreground = Brushes.Black;
            RadioButton_RS232_230400bps.Content = "230400bps";
            RadioButton_RS232_115200bps.Foreground = Brushes.Black;
            RadioButton_RS232_115200bps.Content = "115200bps";
            RadioButton_RS232_57600bps.Foreground = Brushes.Black;
            RadioButton_RS232_57600bps.Content = "57600bps";
            RadioButton_RS232_38400bps.Foreground = Brushes.Red;
            RadioButton_RS232_38400bps.Content = "38400bps *";
            RadioButton_RS232_19200bps.Foreground = Brushes.Black;
            RadioButton_RS232_19200bps.Content = "19200bps";
            RadioButton_RS232_14400bps.Foreground = Brushes.Black;
            RadioButton_RS232_14400bps.Content = "14400bps";
            RadioButton_RS232_9600bps.Foreground = Brushes.Black;
            RadioButton_RS232_9600bps.Content = "9600bps";
            RadioButton_RS232_4800bps.Foreground = Brushes.Black;
            RadioButton_RS232_4800bps.Content = "4800bps";

            Button_Write_RS232_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// Same pattern with 19200bps. Clicking it again while already checked raises no Checked
        /// event, so this code does not run a second time.
        /// </summary>
        private void RadioButton_RS232_19200bps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_RS232_921600bps.Foreground = Brushes.Black;
            RadioButton_RS232_921600bps.Content = "921600bps";
            RadioButton_RS232_460800bps.Foreground = Brushes.Black;
            RadioButton_RS232_460800bps.Content = "460800bps";
            RadioButton_RS232_230400bps.Foreground = Brushes.Black;
            RadioButton_RS232_230400bps.Content = "230400bps";
            RadioButton_RS232_115200bps.Foreground = Brushes.Black;
            RadioButton_RS232_115200bps.Content = "115200bps";
            RadioButton_RS232_57600bps.Foreground = Brushes.Black;
            RadioButton_RS232_57600bps.Content = "57600bps";
            RadioButton_RS232_38400bps.Foreground = Brushes.Black;
            RadioButton_RS232_38400bps.Content = "38400bps";
            RadioButton_RS232_19200bps.Foreground = Brushes.Red;
            RadioButton_RS232_19200bps.Content = "19200bps *";
            RadioButton_RS232_14400bps.Foreground = Brushes.Black;
            RadioButton_RS232_14400bps.Content = "14400bps";
            RadioButton_RS232_9600bps.Foreground = Brushes.Black;
            RadioButton_RS232_9600bps.Content = "9600bps";
            RadioButton_RS232_4800bps.Foreground = Brushes.Black;
            RadioButton_RS232_4800bps.Content = "4800bps";

            Button_Write_RS232_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// For 14400 the write sends 0, 0, 56 and 64, the only RS232 value below 57600 whose low
        /// byte is not zero apart from 9600 and 4800.
        /// </summary>
        private void RadioButton_RS232_14400bps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_RS232_921600bps.Foreground = Brushes.Black;
            RadioButton_RS232_921600bps.Content = "921600bps";
            RadioButton_RS232_460800bps.Foreground = Brushes.Black;
            RadioButton_RS232_460800bps.Content = "460800bps";
            RadioButton_RS232_230400bps.Foreground = Brushes.Black;
            RadioButton_RS232_230400bps.Content = "230400bps";
            RadioButton_RS232_115200bps.Foreground = Brushes.Black;
            RadioButton_RS232_115200bps.Content = "115200bps";
            RadioButton_RS232_57600bps.Foreground = Brushes.Black;
            RadioButton_RS232_57600bps.Content = "57600bps";
            RadioButton_RS232_38400bps.Foreground = Brushes.Black;
            RadioButton_RS232_38400bps.Content = "38400bps";
            RadioButton_RS232_19200bps.Foreground = Brushes.Black;
            RadioButton_RS232_19200bps.Content = "19200bps";
            RadioButton_RS232_14400bps.Foreground = Brushes.Red;
            RadioButton_RS232_14400bps.Content = "14400bps *";
            RadioButton_RS232_9600bps.Foreground = Brushes.Black;
            RadioButton_RS232_9600bps.Content = "9600bps";
            RadioButton_RS232_4800bps.Foreground = Brushes.Black;
            RadioButton_RS232_4800bps.Content = "4800bps";

            Button_Write_RS232_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// For 9600 the write sends 0, 0, 37 and 128.
        /// </summary>
        private void RadioButton_RS232_9600bps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_RS232_921600bps.Foreground = Brushes.Black;
            RadioButton_RS232_921600bps.Content = "921600bps";
            RadioButton_RS232_460800bps.Foreground = Brushes.Black;
            RadioButton_RS232_460800bps.Content = "460800bps";
            RadioButton_RS232_230400bps.Foreground = Brushes.Black;
            RadioButton_RS232_230400bps.Content = "230400bps";
            RadioButton_RS232_115200bps.Foreground = Brushes.Black;
            RadioButton_RS232_115200bps.Content = "115200bps";
            RadioButton_RS232_57600bps.Foreground = Brushes.Black;
            RadioButton_RS232_57600bps.Content = "57600bps";
            RadioButton_RS232_38400bps.Foreground = Brushes.Black;
            RadioButton_RS232_38400bps.Content = "38400bps";
            RadioButton_RS232_19200bps.Foreground = Brushes.Black;
            RadioButton_RS232_19200bps.Content = "19200bps";
            RadioButton_RS232_14400bps.Foreground = Brushes.Black;
            RadioButton_RS232_14400bps.Content = "14400bps";
            RadioButton_RS232_9600bps.Foreground = Brushes.Red;
            RadioButton_RS232_9600bps.Content = "9600bps *";
            RadioButton_RS232_4800bps.Foreground = Brushes.Black;
            RadioButton_RS232_4800bps.Content = "4800bps";

            Button_Write_RS232_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// The last RS232 handler. The write it enables sends 0, 0, 18 and 192 for 4800.
        /// </summary>
        private void RadioButton_RS232_4800bps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_RS232_921600bps.Foreground = Brushes.Black;
            RadioButton_RS232_921600bps.Content = "921600bps";
            RadioButton_RS232_460800bps.Foreground = Brushes.Black;
            RadioButton_RS232_460800bps.Content = "460800bps";
            RadioButton_RS232_230400bps.Foreground = Brushes.Black;
            RadioButton_RS232_230400bps.Content = "230400bps";
            RadioButton_RS232_115200bps.Foreground = Brushes.Black;
            RadioButton_RS232_115200bps.Content = "115200bps";
            RadioButton_RS232_57600bps.Foreground = Brushes.Black;
            RadioButton_RS232_57600bps.Content = "57600bps";
            RadioButton_RS232_38400bps.Foreground = Brushes.Black;
            RadioButton_RS232_38400bps.Content = "38400bps";
            RadioButton_RS232_19200bps.Foreground = Brushes.Black;
            RadioButton_RS232_19200bps.Content = "19200bps";
            RadioButton_RS232_14400bps.Foreground = Brushes.Black;
            RadioButton_RS232_14400bps.Content = "14400bps";
            RadioButton_RS232_9600bps.Foreground = Brushes.Black;
            RadioButton_RS232_9600bps.Content = "9600bps";
            RadioButton_RS232_4800bps.Foreground = Brushes.Red;
            RadioButton_RS232_4800bps.Content = "4800bps *";

            Button_Write_RS232_BaudRate.IsEnabled = true;
        }

        //**************RS485*******************************
        private void RadioButton_RS485_921600bps_Checked(object sender, RoutedEventArgs e)
        {
            // RS485 copy of the marking scheme: 921600bps shown in red with an asterisk, the other
            // nine RS485 labels reset, and the RS485 write button enabled.
            RadioButton_RS485_921600bps.Foreground = Brushes.Red;
            RadioButton_RS485_921600bps.Content = "921600bps *";
            RadioButton_RS485_460800bps.Foreground = Brushes.Black;
            RadioButton_RS485_460800bps.Content = "460800bps";
            RadioButton_RS485_230400bps.Foreground = Brushes.Black;
            RadioButton_RS485_230400bps.Content = "230400bps";
            RadioButton_RS485_115200bps.Foreground = Brushes.Black;
            RadioButton_RS485_115200bps.Content = "115200bps";
            RadioButton_RS485_57600bps.Foreground = Brushes.Black;
            RadioButton_RS485_57600bps.Content = "57600bps";
            RadioButton_RS485_38400bps.Foreground = Brushes.Black;
            RadioButton_RS485_38400bps.Content = "38400bps";
            RadioButton_RS485_19200bps.Foreground = Brushes.Black;
            RadioButton_RS485_19200bps.Content = "19200bps";
            RadioButton_RS485_14400bps.Foreground = Brushes.Black;
            RadioButton_RS485_14400bps.Content = "14400bps";
            RadioButton_RS485_9600bps.Foreground = Brushes.Black;
            RadioButton_RS485_9600bps.Content = "9600bps";
            RadioButton_RS485_4800bps.Foreground = Brushes.Black;
            RadioButton_RS485_4800bps.Content = "4800bps";

            Button_Write_RS485_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// A write after this sends the same bytes as the RS232 460800 case, 0, 7, 8 and 0, but
        /// with command byte 'j'.
        /// </summary>
        private void RadioButton_RS485_460800bps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_RS485_921600bps.Foreground = Brushes.Black;
            RadioButton_RS485_921600bps.Content = "921600bps";
            RadioButton_RS485_460800bps.Foreground = Brushes.Red;
            RadioButton_RS485_460800bps.Content = "460800bps *";
            RadioButton_RS485_230400bps.Foreground = Brushes.Black;
            RadioButton_RS485_230400bps.Content = "230400bps";
            RadioButton_RS485_115200bps.Foreground = Brushes.Black;
            RadioButton_RS485_115200bps.Content = "115200bps";
            RadioButton_RS485_57600bps.Foreground = Brushes.Black;
            RadioButton_RS485_57600bps.Content = "57600bps";
            RadioButton_RS485_38400bps.Foreground = Brushes.Black;
            RadioButton_RS485_38400bps.Content = "38400bps";
            RadioButton_RS485_19200bps.Foreground = Brushes.Black;
            RadioButton_RS485_19200bps.Content = "19200bps";
            RadioButton_RS485_14400bps.Foreground = Brushes.Black;
            RadioButton_RS485_14400bps.Content = "14400bps";
            RadioButton_RS485_9600bps.Foreground = Brushes.Black;
            RadioButton_RS485_9600bps.Content = "9600bps";
            RadioButton_RS485_4800bps.Foreground = Brushes.Black;
            RadioButton_RS485_4800bps.Content = "4800bps";

            Button_Write_RS485_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// If the reply branch for 'j' checks 230400, it runs this and then clears the mark with
        /// its own RS485 reset.
        /// </summary>
        private void RadioButton_RS485_230400bps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_RS485_921600bps.Foreground = Brushes.Black;
            RadioButton_RS485_921600bps.Content = "921600bps";
            RadioButton_RS485_460800bps.Foreground = Brushes.Black;
            RadioButton_RS485_460800bps.Content = "460800bps";
            RadioButton_RS485_230400bps.Foreground = Brushes.Red;
            RadioButton_RS485_230400bps.Content = "230400bps *";
            RadioButton_RS485_115200bps.Foreground = Brushes.Black;
            RadioButton_RS485_115200bps.Content = "115200bps";
            RadioButton_RS485_57600bps.Foreground = Brushes.Black;
            RadioButton_RS485_57600bps.Content = "57600bps";
            RadioButton_RS485_38400bps.Foreground = Brushes.Black;
            RadioButton_RS485_38400bps.Content = "38400bps";
            RadioButton_RS485_19200bps.Foreground = Brushes.Black;
            RadioButton_RS485_19200bps.Content = "19200bps";
            RadioButton_RS485_14400bps.Foreground = Brushes.Black;
            RadioButton_RS485_14400bps.Content = "14400bps";
            RadioButton_RS485_9600bps.Foreground = Brushes.Black;
            RadioButton_RS485_9600bps.Content = "9600bps";
            RadioButton_RS485_4800bps.Foreground = Brushes.Black;
            RadioButton_RS485_4800bps.Content = "4800bps";

            Button_Write_RS485_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// For 115200 the RS485 write sends 0, 1, 194 and 0.
        /// </summary>
        private void RadioButton_RS485_115200bps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_RS485_921600bps.Foreground = Brushes.Black;
            RadioButton_RS485_921600bps.Content = "921600bps";
            RadioButton_RS485_460800bps.Foreground = Brushes.Black;
            RadioButton_RS485_460800bps.Content = "460800bps";
            RadioButton_RS485_230400bps.Foreground = Brushes.Black;
            RadioButton_RS485_230400bps.Content = "230400bps";
            RadioButton_RS485_115200bps.Foreground = Brushes.Red;
            RadioButton_RS485_115200bps.Content = "115200bps *";
            RadioButton_RS485_57600bps.Foreground = Brushes.Black;
            RadioButton_RS485_57600bps.Content = "57600bps";
            RadioButton_RS485_38400bps.Foreground = Brushes.Black;
            RadioButton_RS485_38400bps.Content = "38400bps";
            RadioButton_RS485_19200bps.Foreground = Brushes.Black;
            RadioButton_RS485_19200bps.Content = "19200bps";
            RadioButton_RS485_14400bps.Foreground = Brushes.Black;
            RadioButton_RS485_14400bps.Content = "14400bps";
            RadioButton_RS485_9600bps.Foreground = Brushes.Black;
            RadioButton_RS485_9600bps.Content = "9600bps";
            RadioButton_RS485_4800bps.Foreground = Brushes.Black;
            RadioButton_RS485_4800bps.Content = "4800bps";

            Button_Write_RS485_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// Only RS485 labels change here. Marks in the CAN and RS232 groups are left as they are.
        /// </summary>
        private void RadioButton_RS485_57600bps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_RS485_921600bps.Foreground = Brushes.Black;
            RadioButton_RS485_921600bps.Content = "921600bps";
            RadioButton_RS485_460800bps.Foreground = Brushes.Black;
            RadioButton_RS485_460800bps.Content = "460800bps";
            RadioButton_RS485_230400bps.Foreground = Brushes.Black;
            RadioButton_RS485_230400bps.Content = "230400bps";
            RadioButton_RS485_115200bps.Foreground = Brushes.Black;
            RadioButton_RS485_115200bps.Content = "115200bps";
            RadioButton_RS485_57600bps.Foreground = Brushes.Red;
            RadioButton_RS485_57600bps.Content = "57600bps *";
            RadioButton_RS485_38400bps.Foreground = Brushes.Black;
            RadioButton_RS485_38400bps.Content = "38400bps";
            RadioButton_RS485_19200bps.Foreground = Brushes.Black;
            RadioButton_RS485_19200bps.Content = "19200bps";
            RadioButton_RS485_14400bps.Foreground = Brushes.Black;
            RadioButton_RS485_14400bps.Content = "14400bps";
            RadioButton_RS485_9600bps.Foreground = Brushes.Black;
            RadioButton_RS485_9600bps.Content = "9600bps";
            RadioButton_RS485_4800bps.Foreground = Brushes.Black;
            RadioButton_RS485_4800bps.Content = "4800bps";

            Button_Write_RS485_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// For 38400 the RS485 write sends 0, 0, 150 and 0.
        /// </summary>
        private void RadioButton_RS485_38400bps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_RS485_921600bps.Foreground = Brushes.Black;
            RadioButton_RS485_921600bps.Content = "921600bps";
            RadioButton_RS485_460800bps.Foreground = Brushes.Black;
            RadioButton_RS485_460800bps.Content = "460800bps";
            RadioButton_RS485_230400bps.Foreground = Brushes.Black;
            RadioButton_RS485_230400bps.Content = "230400bps";
            RadioButton_RS485_115200bps.Foreground = Brushes.Black;
            RadioButton_RS485_115200bps.Content = "115200bps";
            RadioButton_RS485_57600bps.Foreground = Brushes.Black;
            RadioButton_RS485_57600bps.Content = "57600bps";
            RadioButton_RS485_38400bps.Foreground = Brushes.Red; 
            RadioButton_RS485_38400bps.Content = "38400bps *";
            RadioButton_RS485_19200bps.Foreground = Brushes.Black;
            RadioButton_RS485_19200bps.Content = "19200bps";
            RadioButton_RS485_14400bps.Foreground = Brushes.Black;
            RadioButton_RS485_14400bps.Content = "14400bps";
            RadioButton_RS485_9600bps.Foreground = Brushes.Black;
            RadioButton_RS485_9600bps.Content = "9600bps";
            RadioButton_RS485_4800bps.Foreground = Brushes.Black;
            RadioButton_RS485_4800bps.Content = "4800bps";

            Button_Write_RS485_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// Label texts match the plain strings written by the RS485 reset in process_comm_receive,
        /// so either path leaves the same wording.
        /// </summary>
        private void RadioButton_RS485_19200bps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_RS485_921600bps.Foreground = Brushes.Black;
            RadioButton_RS485_921600bps.Content = "921600bps";
            RadioButton_RS485_460800bps.Foreground = Brushes.Black;
            RadioButton_RS485_460800bps.Content = "460800bps";
            RadioButton_RS485_230400bps.Foreground = Brushes.Black;
            RadioButton_RS485_230400bps.Content = "230400bps";
            RadioButton_RS485_115200bps.Foreground = Brushes.Black;
            RadioButton_RS485_115200bps.Content = "115200bps";
            RadioButton_RS485_57600bps.Foreground = Brushes.Black;
            RadioButton_RS485_57600bps.Content = "57600bps";
            RadioButton_RS485_38400bps.Foreground = Brushes.Black;
            RadioButton_RS485_38400bps.Content = "38400bps";
            RadioButton_RS485_19200bps.Foreground = Brushes.Red; 
            RadioButton_RS485_19200bps.Content = "19200bps *";
            RadioButton_RS485_14400bps.Foreground = Brushes.Black;
            RadioButton_RS485_14400bps.Content = "14400bps";
            RadioButton_RS485_9600bps.Foreground = Brushes.Black;
            RadioButton_RS485_9600bps.Content = "9600bps";
            RadioButton_RS485_4800bps.Foreground = Brushes.Black;
            RadioButton_RS485_4800bps.Content = "4800bps";

            Button_Write_RS485_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// For 14400 the RS485 write sends 0, 0, 56 and 64.
        /// </summary>
        private void RadioButton_RS485_14400bps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_RS485_921600bps.Foreground = Brushes.Black;
            RadioButton_RS485_921600bps.Content = "921600bps";
            RadioButton_RS485_460800bps.Foreground = Brushes.Black;
            RadioButton_RS485_460800bps.Content = "460800bps";
            RadioButton_RS485_230400bps.Foreground = Brushes.Black;
            RadioButton_RS485_230400bps.Content = "230400bps";
            RadioButton_RS485_115200bps.Foreground = Brushes.Black;
            RadioButton_RS485_115200bps.Content = "115200bps";
            RadioButton_RS485_57600bps.Foreground = Brushes.Black;
            RadioButton_RS485_57600bps.Content = "57600bps";
            RadioButton_RS485_38400bps.Foreground = Brushes.Black;
            RadioButton_RS485_38400bps.Content = "38400bps";
            RadioButton_RS485_19200bps.Foreground = Brushes.Black;
            RadioButton_RS485_19200bps.Content = "19200bps";
            RadioButton_RS485_14400bps.Foreground = Brushes.Red; 
            RadioButton_RS485_14400bps.Content = "14400bps *";
            RadioButton_RS485_9600bps.Foreground = Brushes.Black;
            RadioButton_RS485_9600bps.Content = "9600bps";
            RadioButton_RS485_4800bps.Foreground = Brushes.Black;
            RadioButton_RS485_4800bps.Content = "4800bps";

            Button_Write_RS485_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// For 9600 the RS485 write sends 0, 0, 37 and 128.
        /// </summary>
        private void RadioButton_RS485_9600bps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_RS485_921600bps.Foreground = Brushes.Black;
            RadioButton_RS485_921600bps.Content = "921600bps";
            RadioButton_RS485_460800bps.Foreground = Brushes.Black;
            RadioButton_RS485_460800bps.Content = "460800bps";
            RadioButton_RS485_230400bps.Foreground = Brushes.Black;
            RadioButton_RS485_230400bps.Content = "230400bps";
            RadioButton_RS485_115200bps.Foreground = Brushes.Black;
            RadioButton_RS485_115200bps.Content = "115200bps";
            RadioButton_RS485_57600bps.Foreground = Brushes.Black;
            RadioButton_RS485_57600bps.Content = "57600bps";
            RadioButton_RS485_38400bps.Foreground = Brushes.Black;
            RadioButton_RS485_38400bps.Content = "38400bps";
            RadioButton_RS485_19200bps.Foreground = Brushes.Black;
            RadioButton_RS485_19200bps.Content = "19200bps";
            RadioButton_RS485_14400bps.Foreground = Brushes.Black;
            RadioButton_RS485_14400bps.Content = "14400bps";
            RadioButton_RS485_9600bps.Foreground = Brushes.Red;
            RadioButton_RS485_9600bps.Content = "9600bps *";
            RadioButton_RS485_4800bps.Foreground = Brushes.Black;
            RadioButton_RS485_4800bps.Content = "4800bps";

            Button_Write_RS485_BaudRate.IsEnabled = true;
        }
        /// <summary>
        /// The last RS485 handler. The write it enables sends 0, 0, 18 and 192 for 4800.
        /// </summary>
        private void RadioButton_RS485_4800bps_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_RS485_921600bps.Foreground = Brushes.Black;
            RadioButton_RS485_921600bps.Content = "921600bps";
            RadioButton_RS485_460800bps.Foreground = Brushes.Black;
            RadioButton_RS485_460800bps.Content = "460800bps";
            RadioButton_RS485_230400bps.Foreground = Brushes.Black;
            RadioButton_RS485_230400bps.Content = "230400bps";
            RadioButton_RS485_115200bps.Foreground = Brushes.Black;
            RadioButton_RS485_115200bps.Content = "115200bps";
            RadioButton_RS485_57600bps.Foreground = Brushes.Black;
            RadioButton_RS485_57600bps.Content = "57600bps";
            RadioButton_RS485_38400bps.Foreground = Brushes.Black;
            RadioButton_RS485_38400bps.Content = "38400bps";
            RadioButton_RS485_19200bps.Foreground = Brushes.Black;
            RadioButton_RS485_19200bps.Content = "19200bps";
            RadioButton_RS485_14400bps.Foreground = Brushes.Black;
            RadioButton_RS485_14400bps.Content = "14400bps";
            RadioButton_RS485_9600bps.Foreground = Brushes.Black;
            RadioButton_RS485_9600bps.Content = "9600bps";
            RadioButton_RS485_4800bps.Foreground = Brushes.Red;
            RadioButton_RS485_4800bps.Content = "4800bps *";

            Button_Write_RS485_BaudRate.IsEnabled = true;
        }

        /// <summary>
        /// Sends the 'U','U' frame, waits about 200 ms, detaches the receive handler and moves to a
        /// new ChoiceWindow that gets the same port and version string.
        /// </summary>
        private void Button_Read_Reset_Click(object sender, RoutedEventArgs e)
        {
            // Same bytes as the Unloaded handler: 'U' twice, then 0xFF in the remaining eight
            // positions.
            buf_tx[0] = (byte)'U';
            buf_tx[1] = (byte)'U';
            buf_tx[2] = 0xFF;
            buf_tx[3] = 0xFF;
            buf_tx[4] = 0xFF;
            buf_tx[5] = 0xFF;
            buf_tx[6] = 0xFF;
            buf_tx[7] = 0xFF;
            buf_tx[8] = 0xFF;
            buf_tx[9] = 0xFF;
            com1.Write(buf_tx, 0, BUFLEN);
            // The wait spins on the UI thread, so queued process_comm_receive calls cannot run
            // during it. Calls queued during the wait still run after this handler returns,
            // because detaching stops only new events.
            delay_ms(200);
            // Delegate removal matches on target and method, so this new instance detaches the one
            // added earlier. If no read or write was ever clicked, nothing is removed.
            // first_read_click stays 1 either way.
            com1.DataReceived -= new SerialDataReceivedEventHandler(comm_DataReceived);
            // ChoiceWindow gets com1 in whatever state it is in, still open if it was open,
            // together with my_version.
            ChoiceWindow choiceWindow = new ChoiceWindow(com1,my_version);
            // Hide is used instead of Close, so this window object stays alive in the background
            // while ChoiceWindow is shown.
            this.Hide();
            choiceWindow.Show();
        }


        
        //*****************************************************
        //延迟函数
        void delay_ms(int tim)      // 延迟  ms
        {
            // A System.Timers.Timer raises Elapsed on a thread-pool thread, not on the dispatcher.
            // That is what lets the flag be cleared while this thread spins. Each call creates a
            // new timer.
            System.Timers.Timer t = new System.Timers.Timer();
            // The interval is in milliseconds, and Button_Read_Reset_Click passes 200. Timer
            // rejects an interval of zero or less with an ArgumentException.
            t.Interval = tim;
            t.Elapsed += new ElapsedEventHandler(Timer_Tick);
            t.Start();
            // While the flag is 1, the loop below runs with no sleep or yield, so one CPU core
            // stays busy for the whole interval.
            delay_flag = 1;
            while (delay_flag == 1) ;
        }

        /// <summary>
        /// Fits ElapsedEventHandler through parameter contravariance, because ElapsedEventArgs
        /// derives from EventArgs. sender is the timer that fired.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)      //溢出事件
        {
            // Clearing the flag ends the spin in delay_ms. The Stop that follows keeps the timer,
            // which repeats by default, from firing again.
            delay_flag = 0;
            ((System.Timers.Timer)sender).Stop();  //停止
        }


    }
}
