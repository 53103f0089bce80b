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
        
        private System.IO.Ports.SerialPort com1;
        
        private string this_driver_version;
        
        public const int WM_CLOSE = 16;
        
        private int rx_cnt = 0;
        
        private int tx_cnt = 0;
        
        /// <summary>
        /// 0 shows received data. 1 reads and discards it, and is required before saving. Plot mode
        /// forces 1 and restores 0.
        /// </summary>
        private int stop_receive_flag = 0;
        
        /// <summary>
        /// The PWM limit sent with every frame. It is kept in step with the PWM box by its
        /// TextChanged handler and by each send path.
        /// </summary>
        private int Init_PWM_Value = 0;
        
        private byte[] buf_tx = new byte[10];
        
        private System.Text.StringBuilder builder = new System.Text.StringBuilder();
        
        private LineGraph datax = new LineGraph();
        
        /// <summary>
        /// Written by a thread-pool timer and polled by delay_ms, hence volatile.
        /// </summary>
        private volatile int delay_flag = 0;
        
        [System.Runtime.InteropServices.DllImportAttribute("user32.dll", EntryPoint="FindWindow", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        
        [System.Runtime.InteropServices.DllImportAttribute("user32.dll", EntryPoint="PostMessage", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        
        public A3_PWM_Current_Mode_Window(System.IO.Ports.SerialPort comx, string driver_version) {
            this.InitializeComponent();
            
            #line 85 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            com1 = comx;
            
            #line default
            #line hidden
            
            #line 86 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            try
            {
                // Pending input is dropped here and again by ReadExisting before the handler is
                // attached, so bytes from before this window never reach the text box.
                com1.DiscardInBuffer();
            }
            catch (System.Exception exc)
            {
                System.Windows.MessageBox.Show(exc.Message);
            }
            
            #line default
            #line hidden
            
            #line 91 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            this_driver_version = driver_version;
            
            #line default
            #line hidden
            
            #line 92 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // Assigning Text raises TextBox_PWM_TextChanged, which clamps to 0..5000 and already
            // sets Init_PWM_Value. Non-numeric stored text is reset to "0" there with a message.
            // The parse below therefore fails only when the stored text is empty or "+", and
            // Init_PWM_Value then stays 0.
            TextBox_PWM.Text = INI.ReadIni("PWM_Current_Mode", "PWM");
            
            #line default
            #line hidden
            
            #line 93 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // Focus goes to the current box with the caret at its end, so a value can be typed and
            // sent with Enter at once.
            TextBox_Current.Focus();
            
            #line default
            #line hidden
            
            #line 94 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            TextBox_Current.Select(TextBox_Current.Text.Length, 0);
            
            #line default
            #line hidden
            
            #line 95 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            try
            {
                Init_PWM_Value = int.Parse(TextBox_PWM.Text);
            }
            catch
            {
                System.Windows.MessageBox.Show("初始化的“PWM限制值”非法！请重新输入。", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
            
            #line default
            #line hidden
            
            #line 96 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            com1.NewLine = "/r/n";
            
            #line default
            #line hidden
            
            #line 97 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            com1.RtsEnable = true;
            
            #line default
            #line hidden
            
            #line 98 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            com1.ReadExisting();
            
            #line default
            #line hidden
            
            #line 99 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // Attached last, after the port setup and the discards above.
            com1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(comm_DataReceived);
            
            #line default
            #line hidden
        }
        
        private void A3_PWM_Current_Mode_Window_Unloaded(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 106 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // Settings are written first, because Environment.Exit below does not return.
            // Unloading this window therefore ends the whole application, other windows included,
            // right after the 0x55 0x55 frame is written.
            INI.WriteIni("PWM_Current_Mode", "PWM", TextBox_PWM.Text);
            
            #line default
            #line hidden
            
            #line 107 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[0] = 0x55;
            
            #line default
            #line hidden
            
            #line 108 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[1] = 0x55;
            
            #line default
            #line hidden
            
            #line 109 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[2] = 0xff;
            
            #line default
            #line hidden
            
            #line 110 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[3] = 0xff;
            
            #line default
            #line hidden
            
            #line 111 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[4] = 0xff;
            
            #line default
            #line hidden
            
            #line 112 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[5] = 0xff;
            
            #line default
            #line hidden
            
            #line 113 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[6] = 0xff;
            
            #line default
            #line hidden
            
            #line 114 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[7] = 0xff;
            
            #line default
            #line hidden
            
            #line 115 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[8] = 0xff;
            
            #line default
            #line hidden
            
            #line 116 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[9] = 0xff;
            
            #line default
            #line hidden
            
            #line 117 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            com1.Write(buf_tx, 0, 10);
            
            #line default
            #line hidden
            
            #line 118 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            System.Environment.Exit(System.Environment.ExitCode);
            
            #line default
            #line hidden
        }
        
        public delegate void delegate1();
        
        public void comm_DataReceived(object sender, SerialDataReceivedEventArgs e) {
            
            #line 132 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            try
            {
                // DataReceived is raised on a secondary thread. The work is queued onto the UI
                // thread because it touches controls. BeginInvoke returns at once, so exceptions
                // from process_comm_receive are not caught by this catch.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new delegate1(this.process_comm_receive));
            }
            catch (System.Exception exc)
            {
                System.Windows.MessageBox.Show(exc.Message);
            }
            
            #line default
            #line hidden
        }
        
        public void process_comm_receive() {
            
            #line 138 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // The count is taken when the queued call runs on the UI thread. Several queued calls
            // can follow one burst; later ones may find 0 bytes and append nothing. Bytes arriving
            // after this point wait for the next event.
            int n = com1.BytesToRead;
            
            #line default
            #line hidden
            
            #line 139 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            byte[] buf = new byte[n];
            
            #line default
            #line hidden
            
            #line 140 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // 0 means show; 1 means read and discard, so paused data does not pile up and flood
            // the box on resume.
            if ((stop_receive_flag == 0))
            {
                try
                {
                    com1.Read(buf, 0, n);
                    #line 142 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    // The builder holds only the current chunk, not the whole history.
                    builder.Clear();
                    #line default
                    #line hidden
                    #line 143 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    // ASCII decoding turns every byte above 0x7F into "?". rx_cnt counts bytes,
                    // not characters.
                    builder.Append(System.Text.Encoding.ASCII.GetString(buf));
                    #line default
                    #line hidden
                    #line 144 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    TextBox_RxWindow.AppendText(builder.ToString());
                    #line default
                    #line hidden
                    #line 145 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    TextBox_RxWindow.ScrollToEnd();
                    #line default
                    #line hidden
                    #line 146 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    rx_cnt = (rx_cnt + n);

                    #line default
                    #line hidden
                    #line 147 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    TextBox_Receive_Cnt.Text = ("RX:" + rx_cnt.ToString());

                    #line default
                    #line hidden
                }
                catch (System.Exception exc)
                {
                    System.Windows.MessageBox.Show(exc.Message);
                }
            }
            else
            {
                #line 151 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                if ((stop_receive_flag == 1))
                {
                    #line 152 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    com1.Read(buf, 0, n);
                    #line default
                    #line hidden
                }
                #line default
                #line hidden
            }
            #line default
            #line hidden
        }
        
        private void Serial_Port_Send_PWM_Current_Value(int pwm_value, int current_value) {
            
            #line 161 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // buf_tx is shared with the 0x55 0x55 frame. All ten bytes are rewritten here, so
            // nothing carries over from an earlier frame.
            buf_tx[0] = 0x55;
            
            #line default
            #line hidden
            
            #line 162 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[1] = 0x54;
            
            #line default
            #line hidden
            
            #line 163 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // Frame layout is 10 bytes: header 0x55 0x54, the PWM limit as 16-bit big-endian, the
            // current as 16-bit big-endian two's complement, then four zero bytes. Example: PWM
            // 3000 and current -100 go out as 55 54 0B B8 FF 9C 00 00 00 00.
            buf_tx[2] = System.Convert.ToByte(((pwm_value >> 8) 
                        & 255));
            
            #line default
            #line hidden
            
            #line 164 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // Masking with 255 keeps Convert.ToByte within 0..255, so it never throws. Bits above
            // 16 are dropped, e.g. 70000 (0x11170) goes out as 0x1170.
            buf_tx[3] = System.Convert.ToByte((pwm_value
                         & 255));
            
            #line default
            #line hidden
            
            #line 165 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[4] = System.Convert.ToByte(((current_value >> 8) 
                        & 255));
            
            #line default
            #line hidden
            
            #line 166 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[5] = System.Convert.ToByte((current_value
                         & 255));
            
            #line default
            #line hidden
            
            #line 167 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[6] = 0;
            
            #line default
            #line hidden
            
            #line 168 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[7] = 0;
            
            #line default
            #line hidden
            
            #line 169 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[8] = 0;
            
            #line default
            #line hidden
            
            #line 170 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[9] = 0;

            #line default
            #line hidden
            #line 171 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            com1.Write(buf_tx, 0, 10);

            #line default
            #line hidden
            #line 173 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // Counts bytes sent, 10 per frame.
            tx_cnt = (tx_cnt + 10);

            #line default
            #line hidden
            #line 174 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            TextBox_Send_Cnt.Text = ("TX:" + tx_cnt.ToString());

            #line default
            #line hidden
            #line 176 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // Writing either box raises its TextChanged handler. TextBox_PWM_TextChanged then sets
            // Init_PWM_Value from the text again. This shows Init_PWM_Value, not pwm_value, so the
            // (0, 0) frame from the return path leaves the old limit on screen.
            TextBox_PWM.Text = Init_PWM_Value.ToString();

            #line default
            #line hidden
            #line 177 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // After a preset button, the current box holds the sent value, so 发送 or Enter repeats
            // it and 反向发送 sends its negation.
            TextBox_Current.Text = current_value.ToString();
            
            #line default
            #line hidden
        }
        
        /// <summary>
        /// Sends zero current with the current PWM limit, not a zero limit.
        /// </summary>
        private void Button_Zero_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 180 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, 0);
            
            #line default
            #line hidden
        }
        
        private void Button_Send_L1_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 183 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, -100);
            
            #line default
            #line hidden
        }
        
        private void Button_Send_L2_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 186 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, -200);
            
            #line default
            #line hidden
        }
        
        private void Button_Send_L3_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 189 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, -500);
            
            #line default
            #line hidden
        }
        
        private void Button_Send_L4_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 192 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, -1000);
            
            #line default
            #line hidden
        }
        
        private void Button_Send_L5_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 195 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, -1500);
            
            #line default
            #line hidden
        }
        
        private void Button_Send_L6_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 198 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, -2000);
            
            #line default
            #line hidden
        }
        
        private void Button_Send_L7_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 201 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, -2500);
            
            #line default
            #line hidden
        }
        
        private void Button_Send_L8_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 204 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, -3000);
            
            #line default
            #line hidden
        }
        
        private void Button_Send_L9_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 207 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, -3500);
            
            #line default
            #line hidden
        }
        
        private void Button_Send_R1_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 210 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, 100);
            
            #line default
            #line hidden
        }
        
        private void Button_Send_R2_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 213 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, 200);
            
            #line default
            #line hidden
        }
        
        private void Button_Send_R3_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 216 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, 500);
            
            #line default
            #line hidden
        }
        
        private void Button_Send_R4_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 219 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, 1000);
            
            #line default
            #line hidden
        }
        
        private void Button_Send_R5_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 222 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, 1500);
            
            #line default
            #line hidden
        }
        
        private void Button_Send_R6_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 225 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, 2000);
            
            #line default
            #line hidden
        }
        
        private void Button_Send_R7_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 228 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, 2500);
            
            #line default
            #line hidden
        }
        
        private void Button_Send_R8_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 231 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, 3000);
            
            #line default
            #line hidden
        }
        
        private void Button_Send_R9_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 234 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, 3500);
            
            #line default
            #line hidden
        }
        
        private void Button_Send_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 237 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            try
            {
                #line 238 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                // Both boxes are parsed even though their TextChanged handlers already validated
                // them. Any parse failure skips the send and shows the message.
                int current = int.Parse(TextBox_Current.Text);
                
                #line default
                #line hidden
                #line 240 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                Init_PWM_Value = int.Parse(TextBox_PWM.Text);
                
                #line default
                #line hidden
                #line 241 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, current);
                
                #line default
                #line hidden
            }
            catch
            {

                #line 245 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                this.StartKiller(1000);
                
                #line default
                #line hidden
                #line 247 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                System.Windows.MessageBox.Show("输入的数值不合法！请重新输入。", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                
                #line default
                #line hidden
            }
            
            #line default
            #line hidden
        }
        
        private void Button_TSend_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 251 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            try
            {
                #line 252 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                int current = int.Parse(TextBox_Current.Text);
                
                #line default
                #line hidden
                #line 253 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                // 反向发送 sends the typed current with its sign flipped; the box then shows the sent,
                // flipped value.
                current = -current;
                
                #line default
                #line hidden
                #line 255 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                Init_PWM_Value = int.Parse(TextBox_PWM.Text);
                
                #line default
                #line hidden
                #line 256 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, current);
                
                #line default
                #line hidden
            }
            catch
            {

                #line 260 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                this.StartKiller(1000);
                
                #line default
                #line hidden
                #line 262 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                System.Windows.MessageBox.Show("输入的数值不合法！请重新输入。", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                
                #line default
                #line hidden
            }
            
            #line default
            #line hidden
        }
        
        private void Plot_All_Point() {
            
            #line 266 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            ObservableDataSource<System.Windows.Point> source = new ObservableDataSource<System.Windows.Point>();
            
            #line default
            #line hidden
            
            #line 267 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // Every plot adds a new line graph. datax keeps only the latest one so that the "返回文本"
            // branch can remove it again.
            this.datax = ChartPlotter_Data.AddLineGraph(source, System.Windows.Media.Colors.Blue, 2, "电流 ");
            
            #line default
            #line hidden
            
            #line 268 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            ChartPlotter_Data.Viewport.FitToView();
            
            #line default
            #line hidden
            
            #line 269 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // TextBox.ToString returns the type name, a colon and a space, and then the text. The
            // first whitespace token is therefore the type name and not a sample, and flag_tmp
            // skips exactly that one token.
            string txt = TextBox_RxWindow.ToString();
            
            #line default
            #line hidden
            
            #line 270 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // Split with no arguments breaks on any whitespace and gives an empty string between
            // adjacent separators. For example, "12\r\n34" yields "12", "", "34".
            string[] splits = txt.Split();
            
            #line default
            #line hidden
            
            #line 271 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // X is the token position, not the sample count. The skipped type-name token moves
            // point_cnt from -1 to 0, and empty tokens still advance it. With the text "12\r\n34",
            // the samples are plotted at x=0 and x=2.
            int point_cnt = -1;
            
            #line default
            #line hidden
            
            #line 272 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            int data_now = 0;
            
            #line default
            #line hidden
            
            #line 273 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            System.Windows.Point point;
            
            #line default
            #line hidden
            
            #line 274 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            int flag_tmp = 0;
            
            #line default
            #line hidden
            
            #line 275 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            foreach (string str2 in splits) {
                    #line default
                    #line hidden
                    #line 278 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    if ((flag_tmp == 0))
                    {
                        #line 279 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                        flag_tmp = 1;
                        #line default
                        #line hidden
                    }
                    else
                    {
                        #line 281 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                        // A lone "-" is treated like an empty token: it gets no point but still
                        // takes an x position.
                        if ((((str2 != "") 
                                    && (str2 != "-")))) {
                            #line 282 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                            try
                            {
                                #line 283 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                                // A token that does not parse, such as "12a", gets no point, so
                                // it shows as a gap, but it still takes an x position.
                                data_now = System.Convert.ToInt32(str2);
                                #line default
                                #line hidden
                                #line 286 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                                point = new System.Windows.Point(point_cnt, data_now);
                                
                                #line default
                                #line hidden
                                #line 287 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                                source.AppendAsync(base.Dispatcher, point);
                                #line default
                                #line hidden
                            }
                            catch
                            {
                            }
                        }
                    }
                    #line 289 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    point_cnt++;
                    #line default
                    #line hidden
            }
        }
        
        private void Button_Display_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 294 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // The button caption doubles as the mode state. Changing either caption here without
            // the other breaks the toggle.
            if ((Button_Display.Content.ToString() == "绘制曲线"))
            {
                #line 295 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                // Receiving is paused before the empty check, so after the "文本内容为空" message it
                // stays paused and the button reads 继续接收.
                this.stop_receive_flag = 1;
                #line default
                #line hidden
                #line 296 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                Button_Receive_Stop_Start.Content = "继续接收";
                #line default
                #line hidden
                #line 298 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                if ((TextBox_RxWindow.Text == string.Empty))
                {
                    #line 299 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    this.StartKiller(1000);
                    #line default
                    #line hidden
                    #line 300 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    System.Windows.MessageBox.Show("文本内容为空!", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    #line default
                    #line hidden
                }
                else
                {
                    #line 303 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    Button_Display.Content = "返回文本";
                    #line default
                    #line hidden
                    #line 304 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    // These buttons are disabled while the curve is shown so the text cannot be
                    // cleared, grown or saved. Leaving plot mode therefore always resumes
                    // receiving.
                    Button_Receive_Stop_Start.IsEnabled = false;
                    #line default
                    #line hidden
                    #line 305 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    Button_Receive_Clear.IsEnabled = false;
                    #line default
                    #line hidden
                    #line 306 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    Button_SaveFile.IsEnabled = false;
                    #line default
                    #line hidden
                    #line 307 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    TextBox_RxWindow.Visibility = System.Windows.Visibility.Hidden;
                    #line default
                    #line hidden
                    #line 308 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    ChartPlotter_Data.Visibility = System.Windows.Visibility.Visible;
                    #line default
                    #line hidden
                    #line 309 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    try
                    {
                        #line 312 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                        this.Plot_All_Point();
                        #line default
                        #line hidden
                    }
                    catch
                    {
                        #line 314 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                        // Any exception from plotting ends here with this one message.
                        System.Windows.MessageBox.Show("请先安装最新的.NET框架，再使用本功能", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                        #line default
                        #line hidden
                    }
                }
            }
            else
            {
                #line 317 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                if ((Button_Display.Content.ToString() == "返回文本"))
                {
                    #line 318 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    this.stop_receive_flag = 0;
                    #line default
                    #line hidden
                    #line 320 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    Button_Receive_Stop_Start.Content = "暂停接收";
                    #line default
                    #line hidden
                    #line 321 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    Button_Display.Content = "绘制曲线";
                    #line default
                    #line hidden
                    #line 322 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    Button_Receive_Stop_Start.IsEnabled = true;
                    #line default
                    #line hidden
                    #line 323 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    Button_Receive_Clear.IsEnabled = true;
                    #line default
                    #line hidden
                    #line 324 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    Button_SaveFile.IsEnabled = true;
                    #line default
                    #line hidden
                    #line 325 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    TextBox_RxWindow.Visibility = System.Windows.Visibility.Visible;
                    #line default
                    #line hidden
                    #line 326 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    ChartPlotter_Data.Visibility = System.Windows.Visibility.Hidden;
                    #line default
                    #line hidden
                    #line 327 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    // Removes only the graph from the latest plot.
                    ChartPlotter_Data.Children.Remove(this.datax);
                    #line default
                    #line hidden
                }
            }
            #line default
            #line hidden
        }
        
        /// <summary>
        /// Resets only the TX counter; the RX side has its own button.
        /// </summary>
        private void Button_Send_Clear_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 331 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            this.tx_cnt = 0;
            
            #line default
            #line hidden
            
            #line 332 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            TextBox_Send_Cnt.Text = ("TX:" + this.tx_cnt.ToString());
            
            #line default
            #line hidden
        }
        
        /// <summary>
        /// Resets the RX counter and the received text together.
        /// </summary>
        private void Button_Receive_Clear_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 335 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            this.rx_cnt = 0;
            
            #line default
            #line hidden
            
            #line 336 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            TextBox_Receive_Cnt.Text = ("RX:" + this.rx_cnt.ToString());
            
            #line default
            #line hidden
            
            #line 337 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            TextBox_RxWindow.Text = "";
            
            #line default
            #line hidden
        }
        
        private void Button_Receive_Stop_Start_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 340 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // Toggles between 0 and 1 and keeps the caption in step. The button is disabled in
            // plot mode, so it never sees that mode's forced pause.
            if ((this.stop_receive_flag == 0))
            {
                #line 341 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                this.stop_receive_flag = 1;
                #line default
                #line hidden
                #line 342 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                Button_Receive_Stop_Start.Content = "继续接收";
                #line default
                #line hidden
            }
            else
            {
                #line 344 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                if ((this.stop_receive_flag == 1))
                {
                    #line 345 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    this.stop_receive_flag = 0;
                    #line default
                    #line hidden
                    #line 346 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    Button_Receive_Stop_Start.Content = "暂停接收";
                    #line default
                    #line hidden
                }
            }
            #line default
            #line hidden
        }
        
        private void Button_SaveFile_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 351 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // Saving is allowed only while paused, so the text does not change during the write.
            if ((this.stop_receive_flag == 0))
            {
                #line 352 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                this.StartKiller(1000);
                #line default
                #line hidden
                #line 353 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                System.Windows.MessageBox.Show("请先点击暂停接收，再执行保存文本操作!", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                #line default
                #line hidden
            }
            else
            {
                #line 356 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
                
                #line default
                #line hidden
                #line 357 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                dialog.Filter = "文本文档(.txt)|*.txt";
                
                #line default
                #line hidden
                #line 358 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                // Empty text is rejected before the dialog opens.
                if ((this.TextBox_RxWindow.Text == string.Empty))
                {
                    #line 359 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    this.StartKiller(1000);
                    #line default
                    #line hidden
                    #line 360 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    System.Windows.MessageBox.Show("要写入的文件内容不能为空！", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    #line default
                    #line hidden
                }
                else
                {
                    #line 363 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    if ((dialog.ShowDialog() == true))
                    {
                        try
                        {
                            #line 368 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                            // Not opened in append mode, so an existing file, which the save dialog
                            // has asked the user to confirm, is replaced. WriteLine adds a line
                            // break after the text.
                            using (System.IO.StreamWriter stream = new System.IO.StreamWriter(dialog.FileName, false))
                            {
                                #line default
                                #line hidden
                                #line 369 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                                stream.WriteLine(this.TextBox_RxWindow.Text);
                                
                                #line default
                                #line hidden
                            }
                            #line 372 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                            this.StartKiller(1000);
                            
                            #line default
                            #line hidden
                            #line 374 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                            System.Windows.MessageBox.Show("写入成功,请打开文件查看！", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                            #line default
                            #line hidden
                        }
                        catch (System.Exception ex)
                        {
                            System.Windows.MessageBox.Show(ex.Message);
                        }
                    }
                }
            }
            #line default
            #line hidden
        }
        
        /// <summary>
        /// 弹窗自动消失
        /// </summary>
        /// <param name="tim"></param>
        private void StartKiller(int tim) {
            
            #line 385 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // Called just before MessageBox.Show, because Show blocks until the box is closed.
            // After tim milliseconds, the tick closes the box. Only boxes captioned "提示" are
            // found; boxes that show exc.Message have no caption and stay open. Each call creates
            // its own timer.
            System.Timers.Timer myTimer = new System.Timers.Timer();
            
            #line default
            #line hidden
            
            #line 386 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            myTimer.Interval = tim;
            
            #line default
            #line hidden
            #line 387 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            myTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.Timer_Tick);
            
            #line default
            #line hidden
            
            #line 388 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            myTimer.Start();
            
            #line default
            #line hidden
        }
        
        /// <summary>
        /// 弹窗自动消失
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Tick(object sender, EventArgs e) {
            
            #line 398 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // Runs on a thread-pool thread. It uses only Win32 calls, not WPF controls.
            this.KillMessageBox();
            
            #line default
            #line hidden
            
            #line 399 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            ((System.Timers.Timer)(sender)).Stop();
            
            #line default
            #line hidden
        }
        
        /// <summary>
        /// 弹窗自动消失
        /// </summary>
        private void KillMessageBox() {
            
            #line 408 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // The match is by window title only. The first top-level window titled "提示" is closed,
            // even one that is not a message box or belongs to another process.
            System.IntPtr ptr = A3_PWM_Current_Mode_Window.FindWindow(null, "提示");
            
            #line default
            #line hidden
            
            #line 409 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            if ((ptr != System.IntPtr.Zero))
            {
                #line 410 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                // PostMessage queues the close and returns, so the timer thread does not wait on
                // the box's message loop.
                A3_PWM_Current_Mode_Window.PostMessage(ptr, A3_PWM_Current_Mode_Window.WM_CLOSE, System.IntPtr.Zero, System.IntPtr.Zero);
                #line default
                #line hidden
            }
        }
        
        private void TextBox_PWM_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            
            #line 414 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            int output_value = 0;
            
            #line default
            #line hidden
            
            #line 415 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            try
            {
                #line 416 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                output_value = int.Parse(TextBox_PWM.Text);
                
                #line default
                #line hidden
                #line 417 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                // The PWM box is held to 0..5000. Clamping rewrites Text, which raises this
                // handler again, and that pass finds the value in range. The caret is moved back
                // to the end after each rewrite.
                if ((output_value >= 5000))
                {
                    #line 418 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    output_value = 5000;
                    #line default
                    #line hidden
                    #line 419 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    TextBox_PWM.Text = output_value.ToString();
                    #line default
                    #line hidden
                    #line 420 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    TextBox_PWM.Select(TextBox_PWM.Text.Length, 0);
                    #line default
                    #line hidden
                }
                else
                {
                    #line 421 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    if ((output_value < 0))
                    {
                        #line 422 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                        output_value = 0;
                        #line default
                        #line hidden
                        #line 423 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                        TextBox_PWM.Text = output_value.ToString();
                        #line default
                        #line hidden
                        #line 424 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                        TextBox_PWM.Select(TextBox_PWM.Text.Length, 0);
                        #line default
                        #line hidden
                    }
                }
                #line default
                #line hidden
                #line 425 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                Init_PWM_Value = output_value;
                #line default
                #line hidden
            }
            catch
            {

                #line 427 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                // Empty text or a lone "+" is accepted as half-typed input and leaves
                // Init_PWM_Value unchanged. Any other unparseable text, including "-" or a number
                // beyond int range, is reset to "0", which in turn sets Init_PWM_Value to 0.
                if (((TextBox_PWM.Text != "") 
                            && (TextBox_PWM.Text != "+")))
                {
                    #line 428 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    TextBox_PWM.Text = "0";
                    
                    #line default
                    #line hidden
                    #line 429 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    TextBox_PWM.Select(TextBox_PWM.Text.Length, 0);
                    
                    #line default
                    #line hidden
                    #line 430 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    this.StartKiller(1000);
                    
                    #line default
                    #line hidden
                    #line 431 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    System.Windows.MessageBox.Show("输入的数值不合法！请重新输入。", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    
                    #line default
                    #line hidden
                    #line 432 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    return;
                    #line default
                    #line hidden
                }
            }
            #line default
            #line hidden
        }
        
        private void TextBox_Current_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            
            #line 435 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            int output_value = 0;
            
            #line default
            #line hidden
            
            #line 436 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            try
            {
                #line 437 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                output_value = int.Parse(TextBox_Current.Text);
                
                #line default
                #line hidden
                #line 438 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                // Current is held to the signed 16-bit range, -32768..32767, which matches the two
                // bytes sent. Unlike the PWM handler, this one stores nothing; the send paths
                // parse the box again.
                if ((output_value >= 32767))
                {
                    #line 439 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    output_value = 32767;
                    #line default
                    #line hidden
                    #line 440 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    TextBox_Current.Text = output_value.ToString();
                    #line default
                    #line hidden
                    #line 441 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    TextBox_Current.Select(TextBox_Current.Text.Length, 0);
                    #line default
                    #line hidden
                }
                else
                {
                    #line 442 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    if ((output_value < -32768))
                    {
                        #line 443 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                        output_value = -32768;
                        #line default
                        #line hidden
                        #line 444 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                        TextBox_Current.Text = output_value.ToString();
                        #line default
                        #line hidden
                        #line 445 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                        TextBox_Current.Select(TextBox_Current.Text.Length, 0);
                        #line default
                        #line hidden
                    }
                }
            }
            catch
            {

                #line 447 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                // "-", "+" and empty text are tolerated as partial input, so a negative value can
                // be typed character by character.
                if ((((TextBox_Current.Text != "-") 
                            && (TextBox_Current.Text != "") 
                            && (TextBox_Current.Text != "+"))))
                {
                    #line 448 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    TextBox_Current.Text = "0";
                    
                    #line default
                    #line hidden
                    #line 449 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    TextBox_Current.Select(TextBox_Current.Text.Length, 0);
                    
                    #line default
                    #line hidden
                    #line 450 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    this.StartKiller(1000);
                    
                    #line default
                    #line hidden
                    #line 451 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    System.Windows.MessageBox.Show("输入的数值不合法！请重新输入。", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    
                    #line default
                    #line hidden
                    #line 452 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    return;
                    #line default
                    #line hidden
                }
            }
            #line default
            #line hidden
        }
        
        private void TextBox_Current_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            
            #line 455 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // Enter in the current box sends both boxes, the same as 发送.
            if ((e.Key == System.Windows.Input.Key.Return))
            {
                #line 456 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                try
                {
                    #line 457 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    int current = int.Parse(TextBox_Current.Text);
                    
                    #line default
                    #line hidden
                    #line 459 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    Init_PWM_Value = int.Parse(TextBox_PWM.Text);
                    
                    #line default
                    #line hidden
                    #line 460 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, current);
                    
                    #line default
                    #line hidden
                }
                catch
                {

                    #line 464 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    this.StartKiller(1000);
                    
                    #line default
                    #line hidden
                    #line 466 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    System.Windows.MessageBox.Show("输入的数值不合法！请重新输入。", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    
                    #line default
                    #line hidden
                }
            }
            #line default
            #line hidden
        }
        
        private void TextBox_PWM_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            
            #line 470 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // Enter in the PWM box also sends both boxes, using the current box's value.
            if ((e.Key == System.Windows.Input.Key.Return))
            {
                #line 471 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                try
                {
                    #line 472 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    int current = int.Parse(TextBox_Current.Text);
                    
                    #line default
                    #line hidden
                    #line 474 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    Init_PWM_Value = int.Parse(TextBox_PWM.Text);
                    
                    #line default
                    #line hidden
                    #line 475 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    Serial_Port_Send_PWM_Current_Value(Init_PWM_Value, current);
                    
                    #line default
                    #line hidden
                }
                catch
                {

                    #line 479 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    this.StartKiller(1000);
                    
                    #line default
                    #line hidden
                    #line 481 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
                    System.Windows.MessageBox.Show("输入的数值不合法！请重新输入。", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    
                    #line default
                    #line hidden
                }
            }
            #line default
            #line hidden
        }
        
        /// <summary>
        /// 自行封装的延时函数
        /// </summary>
        /// <param name="tim"></param>
        private void delay_ms(int tim) {
            
            #line 493 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // Blocks the caller for about tim milliseconds; used between frames on the return
            // path.
            System.Timers.Timer myTimer = new System.Timers.Timer();
            
            #line default
            #line hidden
            
            #line 494 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            myTimer.Interval = tim;
            
            #line default
            #line hidden
            #line 495 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            myTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.Timer_Tick_For_delay_ms);
            
            #line default
            #line hidden
            
            #line 496 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            myTimer.Start();
            
            #line default
            #line hidden
            
            #line 498 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            this.delay_flag = 1;
            
            #line default
            #line hidden
            
            #line 499 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // Spins on the calling UI thread until the timer clears delay_flag. The timer has no
            // SynchronizingObject, so Elapsed runs on a thread-pool thread and can end the loop
            // while this thread is busy. volatile makes each pass re-read the field. No window
            // input or queued serial handling runs during the wait.
            while ((this.delay_flag == 1)) {

                #line default
                #line hidden
            }
        }
        
        /// <summary>
        /// Ends delay_ms's loop. The timer repeats by default, so the Stop on the sender is what
        /// makes it fire once.
        /// </summary>
        private void Timer_Tick_For_delay_ms(object sender, System.EventArgs e) {
            
            #line 502 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            this.delay_flag = 0;
            
            #line default
            #line hidden
            
            #line 503 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            ((System.Timers.Timer)(sender)).Stop();
            
            #line default
            #line hidden
        }
        
        private void Button_Return_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            #line 513 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // Saved here as well as in Unloaded, since this path leaves the window loaded.
            INI.WriteIni("PWM_Current_Mode", "PWM", TextBox_PWM.Text);
            
            #line default
            #line hidden
            
            #line 514 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // The same port object and version string are handed on to the next window.
            ChoiceWindow choiceWindow = new ChoiceWindow(com1, this_driver_version);
            
            #line default
            #line hidden
            
            #line 515 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // Hidden rather than closed, because the Unloaded handler ends the whole process.
            this.Hide();
            
            #line default
            #line hidden
            
            #line 516 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // Detached before the final frames go out, so replies to them are not appended here.
            // Removing with a new delegate works because delegates compare equal by target and
            // method.
            com1.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(comm_DataReceived);
            
            #line default
            #line hidden
            
            #line 517 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            // Sequence before leaving: a zero PWM limit and zero current frame, 100 ms, the 0x55
            // 0x55 frame with eight 0xFF bytes, 200 ms, then the choice window. The pauses keep
            // the frames apart in time.
            Serial_Port_Send_PWM_Current_Value(0, 0);
            
            #line default
            #line hidden
            
            #line 518 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            this.delay_ms(100);
            
            #line default
            #line hidden
            
            #line 519 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[0] = 0x55;
            
            #line default
            #line hidden
            
            #line 520 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[1] = 0x55;
            
            #line default
            #line hidden
            
            #line 521 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[2] = 0xff;
            
            #line default
            #line hidden
            
            #line 522 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[3] = 0xff;
            
            #line default
            #line hidden
            
            #line 523 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[4] = 0xff;
            
            #line default
            #line hidden
            
            #line 524 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[5] = 0xff;
            
            #line default
            #line hidden
            
            #line 525 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[6] = 0xff;
            
            #line default
            #line hidden
            
            #line 526 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[7] = 0xff;
            
            #line default
            #line hidden
            
            #line 527 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[8] = 0xff;
            
            #line default
            #line hidden
            
            #line 528 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            buf_tx[9] = 0xff;
            
            #line default
            #line hidden
            
            #line 529 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            com1.Write(buf_tx, 0, 10);
            
            #line default
            #line hidden
            
            #line 530 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            this.delay_ms(200);
            
            #line default
            #line hidden
            
            #line 531 "..\..\..\A3_PWM_Current_Mode_Window.xaml"
            choiceWindow.Show();
            
            #line default
            #line hidden
        }
    }
}
