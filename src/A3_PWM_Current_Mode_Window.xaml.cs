/*
 * Drives a serial-connected device from a WPF window by sending 10-byte frames that carry a PWM
 * limit and a signed current set-point, and shows the bytes the device sends back. Preset buttons,
 * the two Send buttons and the Enter key all end in Serial_Port_Send_PWM_Current_Value, which
 * fills the shared buf_tx and writes it. The PWM part comes from Init_PWM_Value, which follows the
 * PWM text box and is saved to an INI file. Received bytes arrive on the port's event thread and
 * are passed to the UI thread, where stop_receive_flag decides whether they are shown or dropped.
 * Plotting pauses receiving, saving to a file needs it paused, and the Return button sends a zero
 * frame and a 0x55 0x55 frame before handing the port to ChoiceWindow.
 */
namespace SyvoRio {
    using Microsoft.Research.DynamicDataDisplay;
    using Microsoft.Research.DynamicDataDisplay.DataSources;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Ports;
    using System.Text;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Interaction logic for A3_PWM_Current_Mode_Window.xaml
    /// </summary>
    public partial class A3_PWM_Current_Mode_Window : Window {
        
        /// <summary>
        /// Port handed in by the caller and handed on to ChoiceWindow on return; this window never
        /// opens or closes it.
        /// </summary>
        private System.IO.Ports.SerialPort com1;
        
        /// <summary>
        /// Not used here except to pass on to ChoiceWindow, so the next window gets the same value.
        /// </summary>
        private string this_driver_version;
        
        public const int WM_CLOSE = 16;
        
        /// <summary>
        /// Running total of bytes shown in the receive box, reset only by the receive Clear button.
        /// </summary>
        private int rx_cnt = 0;
        
        private int tx_cnt = 0;
        
        /// <summary>
        /// 0 means received bytes are shown; 1 means they are still read from the port but thrown
        /// away, so the driver's input buffer does not fill up while paused.
        /// </summary>
        private int stop_receive_flag = 0;
        
        /// <summary>
        /// PWM value put into every frame the preset buttons send; the PWM text-change handler
        /// keeps it in 0..5000 and the Send paths reload it from the text box.
        /// </summary>
        private int Init_PWM_Value = 0;
        
        /// <summary>
        /// One frame buffer reused by every send; all writers run on the UI thread, so one frame is
        /// fully built before it is written.
        /// </summary>
        private byte[] buf_tx = new byte[10];
        
        /// <summary>
        /// Cleared before each use, so it only ever holds the chunk from the latest read.
        /// </summary>
        private System.Text.StringBuilder builder = new System.Text.StringBuilder();
        
        /// <summary>
        /// The line graph most recently added by Plot_All_Point, kept so that returning to text
        /// view can remove it from the plotter.
        /// </summary>
        private LineGraph datax = new LineGraph();
        
        /// <summary>
        /// Set to 1 by delay_ms and cleared from a timer thread; volatile so the spinning loop sees
        /// the timer's write.
        /// </summary>
        private volatile int delay_flag = 0;
        
        /// <summary>
        /// Used to find the prompt box by its caption so it can be closed from a timer.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("user32.dll", EntryPoint="FindWindow", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        
        [System.Runtime.InteropServices.DllImportAttribute("user32.dll", EntryPoint="PostMessage", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        
        /// <summary>
        /// Takes over a port that is already open: stale input is dropped, the saved PWM limit is
        /// loaded, and only then is the receive handler attached.
        /// </summary>
        public A3_PWM_Current_Mode_Window(System.IO.Ports.SerialPort comx, string driver_version) {
            this.InitializeComponent();
            com1 = comx;
            try
            {
                // Drops bytes left over from the previous window so they are not shown as this
                // window's output.
                com1.DiscardInBuffer();
            }
            catch (System.Exception exc)
            {
                System.Windows.MessageBox.Show(exc.Message);
            }
            this_driver_version = driver_version;
            // Reads the PWM limit saved by the Return button or on unload from the previous
            // session.
            TextBox_PWM.Text = INI.ReadIni("PWM_Current_Mode", "PWM");
            TextBox_Current.Focus();
            TextBox_Current.Select(TextBox_Current.Text.Length, 0);
            try
            {
                // If the saved text is not a whole number, Init_PWM_Value stays 0 and the user is
                // told to enter it again.
                Init_PWM_Value = int.Parse(TextBox_PWM.Text);
            }
            catch
            {
                System.Windows.MessageBox.Show("初始化的“PWM限制值”非法！请重新输入。", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
            com1.NewLine = "/r/n";
            com1.RtsEnable = true;
            com1.ReadExisting();
            // Attached last, so data only reaches this window once the box and counters are ready;
            // Button_Return_Click detaches it again.
            com1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(comm_DataReceived);
        }
        
        /// <summary>
        /// On unload the PWM text is saved, a frame of 0x55 0x55 followed by eight 0xff bytes is
        /// written, and the whole process ends.
        /// </summary>
        private void A3_PWM_Current_Mode_Window_Unloaded(object sender, System.Windows.RoutedEventArgs e) {
            INI.WriteIni("PWM_Current_Mode", "PWM", TextBox_PWM.Text);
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
            // Ends the process here, so nothing after this window runs; the current exit code is
            // kept.
            System.Environment.Exit(System.Environment.ExitCode);
        }
        
        public delegate void delegate1();
        
        /// <summary>
        /// Runs on a serial-port thread, which may not touch WPF controls, so the real work is
        /// queued to the window's Dispatcher.
        /// </summary>
        public void comm_DataReceived(object sender, SerialDataReceivedEventArgs e) {
            try
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new delegate1(this.process_comm_receive));
            }
            catch (System.Exception exc)
            {
                System.Windows.MessageBox.Show(exc.Message);
            }
        }
        
        /// <summary>
        /// Reads whatever is waiting at the time it runs on the UI thread. Since several events can
        /// queue up before it runs, one call may take all the bytes and later calls find n = 0,
        /// which appends an empty string and adds 0 to the count.
        /// </summary>
        public void process_comm_receive() {
            int n = com1.BytesToRead;
            byte[] buf = new byte[n];
            // While paused, the bytes are still read so they are discarded and not shown later
            // when receiving resumes.
            if (stop_receive_flag == 0)
            {
                try
                {
                    com1.Read(buf, 0, n);
                    builder.Clear();
                    // ASCII decoding turns every byte above 0x7F into '?', so the box holds text
                    // and not raw binary.
                    builder.Append(System.Text.Encoding.ASCII.GetString(buf));
                    TextBox_RxWindow.AppendText(builder.ToString());
                    TextBox_RxWindow.ScrollToEnd();
                    rx_cnt = rx_cnt + n;
                    TextBox_Receive_Cnt.Text = "RX:" + rx_cnt.ToString();
                }
                catch (System.Exception exc)
                {
                    System.Windows.MessageBox.Show(exc.Message);
                }
            }
            else
            {
                if (stop_receive_flag == 1)
                {
                    com1.Read(buf, 0, n);
                }
            }
        }
        
        /// <summary>
        /// Frame layout: 0x55 0x54, then the PWM value and then the current value, each as 16 bits
        /// high byte first, and four zero bytes. Only the low 16 bits of each value go out.
        /// Example: PWM 5000 gives 0x13 0x88; current -100 gives (-100 &gt;&gt; 8) &amp; 255 = 0xFF
        /// and -100 &amp; 255 = 0x9C, so negative currents go out in two's complement.
        /// </summary>
        private void Serial_Port_Send_PWM_Current_Value(int pwm_value, int current_value) {
            buf_tx[0] = 0x55;
            buf_tx[1] = 0x54;
            // Masking with 255 keeps each part in 0..255, so Convert.ToByte cannot throw, even for
            // negative input.
            buf_tx[2] = System.Convert.ToByte((pwm_value >> 8) & 255);
            buf_tx[3] = System.Convert.ToByte(pwm_value & 255);
            buf_tx[4] = System.Convert.ToByte((current_value >> 8) & 255);
            buf_tx[5] = System.Convert.ToByte(current_value & 255);
            buf_tx[6] = 0;
            buf_tx[7] = 0;
            buf_tx[8] = 0;
            buf_tx[9] = 0;
            com1.Write(buf_tx, 0, 10);
            // Counts frame bytes, 10 per send, for the TX display.
            tx_cnt = tx_cnt + 10;
            TextBox_Send_Cnt.Text = "TX:" + tx_cnt.ToString();
            // Shows Init_PWM_Value and not pwm_value, so when Button_Return_Click sends PWM 0 the
            // box still shows the stored limit.
            TextBox_PWM.Text = Init_PWM_Value.ToString();
            TextBox_Current.Text = current_value.ToString();
        }
        
        /// <summary>
        /// Sends a current of 0 using the stored PWM limit.
        /// </summary>
        private void Button_Zero_Click(object sender, System.Windows.RoutedEventArgs e) {
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, 0);
        }
        
        /// <summary>
        /// The L buttons send fixed negative currents, L1 to L9 growing from -100 to -3500; the R
        /// buttons below send the same amounts with a positive sign.
        /// </summary>
        private void Button_Send_L1_Click(object sender, System.Windows.RoutedEventArgs e) {
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, -100);
        }
        
        private void Button_Send_L2_Click(object sender, System.Windows.RoutedEventArgs e) {
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, -200);
        }
        
        private void Button_Send_L3_Click(object sender, System.Windows.RoutedEventArgs e) {
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, -500);
        }
        
        private void Button_Send_L4_Click(object sender, System.Windows.RoutedEventArgs e) {
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, -1000);
        }
        
        private void Button_Send_L5_Click(object sender, System.Windows.RoutedEventArgs e) {
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, -1500);
        }
        
        private void Button_Send_L6_Click(object sender, System.Windows.RoutedEventArgs e) {
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, -2000);
        }
        
        private void Button_Send_L7_Click(object sender, System.Windows.RoutedEventArgs e) {
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, -2500);
        }
        
        private void Button_Send_L8_Click(object sender, System.Windows.RoutedEventArgs e) {
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, -3000);
        }
        
        private void Button_Send_L9_Click(object sender, System.Windows.RoutedEventArgs e) {
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, -3500);
        }
        
        /// <summary>
        /// Positive mirror of L1.
        /// </summary>
        private void Button_Send_R1_Click(object sender, System.Windows.RoutedEventArgs e) {
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, 100);
        }
        
        private void Button_Send_R2_Click(object sender, System.Windows.RoutedEventArgs e) {
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, 200);
        }
        
        private void Button_Send_R3_Click(object sender, System.Windows.RoutedEventArgs e) {
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, 500);
        }
        
        private void Button_Send_R4_Click(object sender, System.Windows.RoutedEventArgs e) {
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, 1000);
        }
        
        private void Button_Send_R5_Click(object sender, System.Windows.RoutedEventArgs e) {
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, 1500);
        }
        
        private void Button_Send_R6_Click(object sender, System.Windows.RoutedEventArgs e) {
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, 2000);
        }
        
        private void Button_Send_R7_Click(object sender, System.Windows.RoutedEventArgs e) {
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, 2500);
        }
        
        private void Button_Send_R8_Click(object sender, System.Windows.RoutedEventArgs e) {
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, 3000);
        }
        
        private void Button_Send_R9_Click(object sender, System.Windows.RoutedEventArgs e) {
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, 3500);
        }
        
        /// <summary>
        /// Both boxes are parsed again here. On any parse error, overflow included, nothing is sent
        /// and a prompt closed after one second is shown. A good PWM value is stored in
        /// Init_PWM_Value before sending.
        /// </summary>
        private void Button_Send_Click(object sender, System.Windows.RoutedEventArgs e) {
            try
            {
                int current = int.Parse(TextBox_Current.Text);
                Init_PWM_Value = int.Parse(TextBox_PWM.Text);
                Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, current);
            }
            catch
            {
                // Started before Show because Show blocks until the box is closed.
                this.StartKiller(1000);
                System.Windows.MessageBox.Show("输入的数值不合法！请重新输入。", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
        }
        
        /// <summary>
        /// Same as Button_Send_Click but with the sign of the current flipped, so a typed 500 sends
        /// -500.
        /// </summary>
        private void Button_TSend_Click(object sender, System.Windows.RoutedEventArgs e) {
            try
            {
                int current = int.Parse(TextBox_Current.Text);
                // Negating -32768 gives 32768, whose low 16 bits are 0x80 0x00, the same bytes as
                // -32768.
                current = -current;
                Init_PWM_Value = int.Parse(TextBox_PWM.Text);
                Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, current);
            }
            catch
            {
                this.StartKiller(1000);
                System.Windows.MessageBox.Show("输入的数值不合法！请重新输入。", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
        }
        
        /// <summary>
        /// Turns the received text into points: every whitespace-separated token after the first is
        /// a sample whose x is its position in the token list. Each call adds a new graph to the
        /// plotter and keeps it in datax.
        /// </summary>
        private void Plot_All_Point() {
            ObservableDataSource<System.Windows.Point> source = new ObservableDataSource<System.Windows.Point>();
            // Added before any points; the points are appended through the Dispatcher into this
            // same source.
            this.datax = ChartPlotter_Data.AddLineGraph(source, System.Windows.Media.Colors.Blue, 2, "电流 ");
            ChartPlotter_Data.Viewport.FitToView();
            // TextBox.ToString returns the type name, a colon and a space, and then the text. The
            // first whitespace token is therefore the type name and not a sample, and first_flag
            // skips exactly that one token.
            string txt = TextBox_RxWindow.ToString();
            string[] splits = txt.Split();
            // Starts at -1 so that after the skipped first token the first sample sits at x = 0.
            int point_cnt = -1;
            int data_now = 0;
            System.Windows.Point point;
            int first_flag = 0;
            foreach (string token in splits) {
                    if (first_flag == 0)
                    {
                        first_flag = 1;
                    }
                    else
                    {
                        if (token != "" && token != "-") {
                            try
                            {
                                // A token that does not parse, such as "12a", gets no point, so
                                // it shows as a gap, but it still takes an x position.
                                data_now = System.Convert.ToInt32(token);
                                point = new System.Windows.Point(point_cnt, data_now);
                                source.AppendAsync(Dispatcher, point);
                            }
                            catch
                            {
                            }
                        }
                    }
                    // Runs for every token, empty or not, so empty tokens take x positions. For
                    // box text "10\r\n20" the tokens after the skipped one are "10", "" and "20",
                    // so the points are (0,10) and (2,20) with x = 1 left empty.
                    point_cnt++;
            }
        }
        
        /// <summary>
        /// Toggles on the button's own caption text, so the two captions set here must match the
        /// captions checked.
        /// </summary>
        private void Button_Display_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (Button_Display.Content.ToString() == "绘制曲线")
            {
                // Receiving is paused before the empty check, so it stays paused even when no plot
                // is drawn.
                this.stop_receive_flag = 1;
                Button_Receive_Stop_Start.Content = "继续接收";
                // With no text there is nothing to plot, so the view is not switched.
                if (TextBox_RxWindow.Text == string.Empty)
                {
                    this.StartKiller(1000);
                    System.Windows.MessageBox.Show("文本内容为空!", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                }
                else
                {
                    Button_Display.Content = "返回文本";
                    Button_Receive_Stop_Start.IsEnabled = false;
                    Button_Receive_Clear.IsEnabled = false;
                    Button_SaveFile.IsEnabled = false;
                    TextBox_RxWindow.Visibility = System.Windows.Visibility.Hidden;
                    ChartPlotter_Data.Visibility = System.Windows.Visibility.Visible;
                    try
                    {
                        this.Plot_All_Point();
                    }
                    catch
                    {
                        System.Windows.MessageBox.Show("请先安装最新的.NET框架，再使用本功能", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    }
                }
            }
            else
            {
                if (Button_Display.Content.ToString() == "返回文本")
                {
                    this.stop_receive_flag = 0;
                    Button_Receive_Stop_Start.Content = "暂停接收";
                    Button_Display.Content = "绘制曲线";
                    Button_Receive_Stop_Start.IsEnabled = true;
                    Button_Receive_Clear.IsEnabled = true;
                    Button_SaveFile.IsEnabled = true;
                    TextBox_RxWindow.Visibility = System.Windows.Visibility.Visible;
                    ChartPlotter_Data.Visibility = System.Windows.Visibility.Hidden;
                    // Removes only the graph from the last plot; going back to text also resumes
                    // receiving whatever its state was before plotting.
                    ChartPlotter_Data.Children.Remove(this.datax);
                }
            }
        }
        
        private void Button_Send_Clear_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.tx_cnt = 0;
            TextBox_Send_Cnt.Text = "TX:" + this.tx_cnt.ToString();
        }
        
        /// <summary>
        /// Clears both the received text and its byte count; the TX count is left as is.
        /// </summary>
        private void Button_Receive_Clear_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.rx_cnt = 0;
            TextBox_Receive_Cnt.Text = "RX:" + this.rx_cnt.ToString();
            TextBox_RxWindow.Text = "";
        }
        
        /// <summary>
        /// Flips stop_receive_flag between 0 and 1 and shows the action the next click will take.
        /// </summary>
        private void Button_Receive_Stop_Start_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (this.stop_receive_flag == 0)
            {
                this.stop_receive_flag = 1;
                Button_Receive_Stop_Start.Content = "继续接收";
            }
            else
            {
                if (this.stop_receive_flag == 1)
                {
                    this.stop_receive_flag = 0;
                    Button_Receive_Stop_Start.Content = "暂停接收";
                }
            }
        }
        
        private void Button_SaveFile_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Saving is refused while receiving, so the text cannot grow while it is being
            // written.
            if (this.stop_receive_flag == 0)
            {
                this.StartKiller(1000);
                System.Windows.MessageBox.Show("请先点击暂停接收，再执行保存文本操作!", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
            else
            {
                Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
                dialog.Filter = "文本文档(.txt)|*.txt";
                if (this.TextBox_RxWindow.Text == string.Empty)
                {
                    this.StartKiller(1000);
                    System.Windows.MessageBox.Show("要写入的文件内容不能为空！", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                }
                else
                {
                    if (dialog.ShowDialog() == true)
                    {
                        try
                        {
                            // Not opened in append mode, so an existing file, which the save dialog
                            // has asked the user to confirm, is replaced. WriteLine adds a line
                            // break after the text.
                            using (System.IO.StreamWriter stream = new System.IO.StreamWriter(dialog.FileName, false))
                            {
                                stream.WriteLine(this.TextBox_RxWindow.Text);
                            }
                            this.StartKiller(1000);
                            System.Windows.MessageBox.Show("写入成功,请打开文件查看！", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        }
                        catch (System.Exception ex)
                        {
                            System.Windows.MessageBox.Show(ex.Message);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// 弹窗自动消失
        /// </summary>
        /// <param name="tim"></param>
        private void StartKiller(int tim) {
            // A System.Timers timer fires once on a thread-pool thread after tim milliseconds;
            // Timer_Tick stops it after its first tick.
            System.Timers.Timer myTimer = new System.Timers.Timer();
            myTimer.Interval = tim;
            myTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.Timer_Tick);
            myTimer.Start();
        }
        
        /// <summary>
        /// 弹窗自动消失
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Tick(object sender, EventArgs e) {
            // Closes the box, then stops the timer so it does not fire again each interval.
            this.KillMessageBox();
            ((System.Timers.Timer)sender).Stop();
        }
        
        /// <summary>
        /// 弹窗自动消失
        /// </summary>
        private void KillMessageBox() {
            // Finds a top-level window by the caption "提示" only, so message boxes shown without
            // that caption are not closed by the timer.
            System.IntPtr ptr = FindWindow(null, "提示");
            if (ptr != System.IntPtr.Zero)
            {
                // Posts WM_CLOSE without waiting, which is all the pool thread may do to a window
                // it does not own.
                PostMessage(ptr, WM_CLOSE, System.IntPtr.Zero, System.IntPtr.Zero);
            }
        }
        
        /// <summary>
        /// Keeps the PWM box within 0..5000 as the user types and copies the result into
        /// Init_PWM_Value. For example "6000" becomes "5000" and "-3" becomes "0", with the caret
        /// moved to the end.
        /// </summary>
        private void TextBox_PWM_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            int output_value = 0;
            try
            {
                output_value = int.Parse(TextBox_PWM.Text);
                // A number too large for int throws in Parse and ends in the catch branch, where
                // the box is reset to "0".
                if (output_value >= 5000)
                {
                    output_value = 5000;
                    TextBox_PWM.Text = output_value.ToString();
                    TextBox_PWM.Select(TextBox_PWM.Text.Length, 0);
                }
                else
                {
                    if (output_value < 0)
                    {
                        output_value = 0;
                        TextBox_PWM.Text = output_value.ToString();
                        TextBox_PWM.Select(TextBox_PWM.Text.Length, 0);
                    }
                }
                Init_PWM_Value = output_value;
            }
            catch
            {
                // "" and "+" are left alone so a value can still be typed in; "-" is not, so a
                // minus sign at once resets the box to "0".
                if (TextBox_PWM.Text != "" && TextBox_PWM.Text != "+")
                {
                    TextBox_PWM.Text = "0";
                    TextBox_PWM.Select(TextBox_PWM.Text.Length, 0);
                    this.StartKiller(1000);
                    System.Windows.MessageBox.Show("输入的数值不合法！请重新输入。", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    return;
                }
            }
        }
        
        /// <summary>
        /// Keeps the current within the 16-bit range the frame carries, -32768..32767; for example
        /// "40000" becomes "32767". Unlike the PWM handler it does not store the value; the send
        /// paths parse the box again.
        /// </summary>
        private void TextBox_Current_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            int output_value = 0;
            try
            {
                output_value = int.Parse(TextBox_Current.Text);
                if (output_value >= 32767)
                {
                    output_value = 32767;
                    TextBox_Current.Text = output_value.ToString();
                    TextBox_Current.Select(TextBox_Current.Text.Length, 0);
                }
                else
                {
                    if (output_value < -32768)
                    {
                        output_value = -32768;
                        TextBox_Current.Text = output_value.ToString();
                        TextBox_Current.Select(TextBox_Current.Text.Length, 0);
                    }
                }
            }
            catch
            {
                // Partial input "-", "" and "+" is allowed so negative numbers can be typed; any
                // other unparseable text resets the box to "0".
                if (TextBox_Current.Text != "-" && TextBox_Current.Text != "" && TextBox_Current.Text != "+")
                {
                    TextBox_Current.Text = "0";
                    TextBox_Current.Select(TextBox_Current.Text.Length, 0);
                    this.StartKiller(1000);
                    System.Windows.MessageBox.Show("输入的数值不合法！请重新输入。", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    return;
                }
            }
        }
        
        /// <summary>
        /// Enter in the current box sends in the same way as Button_Send_Click.
        /// </summary>
        private void TextBox_Current_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                try
                {
                    int current = int.Parse(TextBox_Current.Text);
                    Init_PWM_Value = int.Parse(TextBox_PWM.Text);
                    Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, current);
                }
                catch
                {
                    this.StartKiller(1000);
                    System.Windows.MessageBox.Show("输入的数值不合法！请重新输入。", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                }
            }
        }
        
        /// <summary>
        /// Enter in the PWM box sends the same frame as Enter in the current box.
        /// </summary>
        private void TextBox_PWM_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                try
                {
                    int current = int.Parse(TextBox_Current.Text);
                    Init_PWM_Value = int.Parse(TextBox_PWM.Text);
                    Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, current);
                }
                catch
                {
                    this.StartKiller(1000);
                    System.Windows.MessageBox.Show("输入的数值不合法！请重新输入。", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                }
            }
        }
        
        /// <summary>
        /// 自行封装的延时函数
        /// </summary>
        /// <param name="tim"></param>
        private void delay_ms(int tim) {
            // Blocks the calling thread, here the UI thread, by spinning until a pool-thread timer
            // clears delay_flag after tim milliseconds. While it spins, nothing queued to the
            // Dispatcher runs.
            System.Timers.Timer myTimer = new System.Timers.Timer();
            myTimer.Interval = tim;
            myTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.Timer_Tick_For_delay_ms);
            myTimer.Start();
            this.delay_flag = 1;
            while (this.delay_flag == 1) {
            }
        }
        
        /// <summary>
        /// Clears the flag that delay_ms is waiting on and stops the timer so it fires only once.
        /// </summary>
        private void Timer_Tick_For_delay_ms(object sender, System.EventArgs e) {
            this.delay_flag = 0;
            ((System.Timers.Timer)sender).Stop();
        }
        
        /// <summary>
        /// The order matters: save the PWM limit, hide this window, detach the receive handler,
        /// send a zero PWM and zero current frame, wait, send the 0x55 0x55 frame, wait again, and
        /// only then show the next window with the same port.
        /// </summary>
        private void Button_Return_Click(object sender, System.Windows.RoutedEventArgs e) {
            INI.WriteIni("PWM_Current_Mode", "PWM", TextBox_PWM.Text);
            ChoiceWindow choiceWindow = new ChoiceWindow(com1, this_driver_version);
            this.Hide();
            // A new delegate for the same method and target removes the one added in the
            // constructor, so later data is no longer routed to this hidden window.
            com1.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(comm_DataReceived);
            // Passes 0 for both values, so the device gets PWM 0 and current 0 whatever the boxes
            // hold.
            Serial_Port_Send_PWM_Current_Value(0, 0);
            // Waits 100 ms between the two frames, so they go out as separate writes.
            this.delay_ms(100);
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
            // Waits 200 ms after the last frame before the next window takes over the port.
            this.delay_ms(200);
            choiceWindow.Show();
        }
    }
}
