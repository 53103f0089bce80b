/*
 * Drives a motor controller over a serial port in a current-and-velocity mode and shows what the
 * controller sends back. Every command goes through Serial_Port_Send_Current_Velocity_Value, which
 * packs a current limit and a signed velocity into the shared 10-byte buffer buf_tx. Preset
 * buttons, the Send buttons and the Enter key all feed it, with the limit kept in
 * Init_Current_Value. Received bytes arrive on the port's event thread and are handed to the UI
 * thread, which appends them to a text box as ASCII or discards them while stop_receive_flag is 1.
 * The received text can be plotted, saved or cleared, and leaving the window writes a stop frame
 * to the port.
 */
using System;
using System.IO;
using System.IO.Ports;    // 必须有，因为要包括串口驱动
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using Microsoft.Win32;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;


namespace SyvoRio
{
  public partial class A7_Current_Velocity_Mode_Window : Window
  {
    /*-----------------------------------------------------------------------------------------------------*/
    //询问窗口设置开始
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private extern static IntPtr FindWindow(string lpClassName, string lpWindowName);
    /// <summary>
    /// KillMessageBox posts WM_CLOSE to the window that FindWindow returns, which closes an open
    /// message box without a click.
    /// </summary>
    public const int WM_CLOSE = 0x0010; //WM_CLOSE为windows窗口关闭消息。
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    //询问窗口设置结束     
    /*-----------------------------------------------------------------------------------------------------*/

    private int rx_cnt = 0, tx_cnt = 0;
    /// <summary>
    /// Shared by the receive path, the pause button, the plot toggle and the save button, and only
    /// 0 and 1 are used. Save is refused while it is 0, so the text box cannot change during the
    /// write.
    /// </summary>
    private int stop_receive_flag = 0;  // 1:收到了中止接收命令 0：没有收到中止命令
    private SerialPort com1;            // 串口变量设置
    /// <summary>
    /// Current limit sent with every command. The preset speed buttons use it as it stands, while
    /// Send and Enter re-read it from the text box first. It stays 0 if the stored value fails to
    /// parse.
    /// </summary>
    private int Init_Current_Value = 0; // 界面初始化电流限值，由写文件的函数来存储
    /// <summary>
    /// One buffer is reused by every outgoing frame, and each sender overwrites all 10 bytes before
    /// writing, so no bytes carry over between frames.
    /// </summary>
    private byte[] buf_tx = new byte[10];
    private StringBuilder builder = new StringBuilder();//避免在事件处理方法中反复的创建，定义到外面。  
    /// <summary>
    /// Holds the line graph added by the latest Plot_All_Point, so the return-to-text branch can
    /// remove it.
    /// </summary>
    private LineGraph datax = new LineGraph();
    private string this_driver_version;	  // 驱动版本
    /// <summary>
    /// delay_ms sets this to 1 and its timer clears it to 0 on another thread. volatile makes the
    /// spin loop read it again on every pass.
    /// </summary>
    private volatile int delay_flag = 0;	    	    // 延时函数用到的一个变量
    /// <summary>
    /// Signature used to queue process_comm_receive onto the UI dispatcher.
    /// </summary>
    public delegate void delegate1();

    //设置电机当前速度模式界面
    public A7_Current_Velocity_Mode_Window(SerialPort comx, string driver_version)
    {
      //初始化      
      InitializeComponent();
      com1 = comx;
      /* 清空串口1数据区 */
      try
      {
        // Drops bytes that arrived before this window took over the port.
        com1.DiscardInBuffer();
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }
      // Kept only to pass on to the ChoiceWindow when returning.
      this_driver_version = driver_version;
      TextBox_Velocity.Focus();                                           // 获得速度TextBox输入光标焦点
      TextBox_Velocity.Select(TextBox_Velocity.Text.Length, 0);           // 将光标移动到TextBox末尾
      TextBox_Current.Text = INI.ReadIni("Current_Velocity_Mode", "Current");
      try
      {
        // If the stored text is not a whole number, Init_Current_Value keeps 0 and the warning
        // below is shown.
        Init_Current_Value = int.Parse(TextBox_Current.Text);             // 用来保存程序关闭前设置的当前限制值。	
      }
      catch
      {
        MessageBox.Show("初始化的“电流限制值”非法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
      }
      //初始化时，实现 串口 的监听
      com1.NewLine = "/r/n";//设置接收的信息结束.  
      com1.RtsEnable = true;//激活RTS信号.  2021年4月30日添加
      // Reads and discards anything that arrived after DiscardInBuffer and before the handler is
      // attached, so old data never reaches the receive box.
      com1.ReadExisting();
      // From here on, bytes from the port reach TextBox_RxWindow through comm_DataReceived.
      // Button_Return_Click detaches this same handler.
      com1.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
    }

    //当窗口关闭时，自动保存当前电流。
    private void A7_Current_Velocity_Mode_Window_Unloaded(object sender, RoutedEventArgs e)
    {
      // The limit text is saved before the stop frame is sent, so the next opening of this window
      // can read it back.
      INI.WriteIni("Current_Velocity_Mode", "Current", TextBox_Current.Text);
      // 发送速度0和电流0指令，使电机停机  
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
      // The stop frame is 0x55 0x55 followed by eight 0xff bytes, which differs from the command
      // frame built in Serial_Port_Send_Current_Velocity_Value.
      com1.Write(buf_tx, 0, 10);
      // Ends the whole process, not just this window, right after the stop frame is written.
      Environment.Exit(Environment.ExitCode);
    }

    //串口接收数据
    public void comm_DataReceived(object sender, SerialDataReceivedEventArgs e)
    {
      try
      {
        // SerialPort raises DataReceived on a worker thread, which cannot touch WPF controls.
        // BeginInvoke queues the read onto the UI thread and returns at once, so several calls can
        // be queued before any of them runs.
        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new delegate1(process_comm_receive));
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }
    }

    public void process_comm_receive()
    {
      // The count is taken when the queued call runs, not when the event fired. One call may
      // therefore take the bytes of several events, and a later call may find 0 bytes and append
      // nothing.
      int cnt = com1.BytesToRead;
      byte[] receive_buf = new byte[cnt];
      if (stop_receive_flag == 0)   // 字节接收中
      {
        try
        {
          com1.Read(receive_buf, 0, cnt);
          // Each call shows only its own chunk, so the builder is emptied before the new bytes go
          // in, while the text box keeps the running history.
          builder.Clear();//清除字符串构造器的内容//因为每次都会显示全部数据，所以每次需要清除，避免重复显示  
          // Bytes are decoded as ASCII, so any byte above 0x7F shows as '?'.
          builder.Append(Encoding.ASCII.GetString(receive_buf));
          TextBox_RxWindow.AppendText(builder.ToString());
          TextBox_RxWindow.ScrollToEnd();                           // 自动滚轴
          // rx_cnt counts raw bytes, so a 3-byte chunk adds 3 whatever its text.
          rx_cnt = rx_cnt + cnt;
          TextBox_Receive_Cnt.Text = "RX:" + rx_cnt.ToString();
        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.Message);
        }
      }
      else if (stop_receive_flag == 1)
      {
        // While paused, the bytes are still read and thrown away. They do not pile up in the input
        // buffer and then flood the text box on resume.
        com1.Read(receive_buf, 0, cnt);
      }
    }
    //发送电流速度指令
    private void Serial_Port_Send_Current_Velocity_Value(int current_value, int velocity_value)
    {
      // Current goes big-endian into bytes 2–3 and velocity into bytes 4–5, each as the low 16
      // bits of the int. For velocity -1000, the 32-bit value 0xFFFFFC18 gives 0xFC in byte 4 and
      // 0x18 in byte 5. The masks keep each value in 0..255, so Convert.ToByte cannot throw here.
      buf_tx[0] = 0x55; buf_tx[1] = 0x52; buf_tx[2] = Convert.ToByte((current_value >> 8) & 0xff); buf_tx[3] = Convert.ToByte(current_value & 0xff);
      buf_tx[4] = Convert.ToByte((velocity_value >> 8) & 0xff); buf_tx[5] = Convert.ToByte(velocity_value & 0xff);
      // Bytes 6–9 are always zero in this frame.
      buf_tx[6] = 0x00; buf_tx[7] = 0x00; buf_tx[8] = 0x00; buf_tx[9] = 0x00;
      com1.Write(buf_tx, 0, 10);
      // Counts bytes written, 10 per frame.
      tx_cnt = tx_cnt + 10;
      TextBox_Send_Cnt.Text = "TX:" + tx_cnt.ToString();
      // Writing the velocity back fires TextBox_Velocity_TextChanged, which applies its range
      // check. This is also how the preset buttons show their speed in the box.
      TextBox_Velocity.Text = velocity_value.ToString();
    }



    //设置电机速度为0
    private void Button_Zero_Click(object sender, RoutedEventArgs e)
    {
      // The preset speed buttons all reuse Init_Current_Value as it stands and do not read
      // TextBox_Current again.
      Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, 0);
    }

    //按钮：设置电机速度为-1000
    private void Button_Send_L1_Click(object sender, RoutedEventArgs e)
    {
      Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, -1000);
    }

    //按钮：设置电机速度为-2000
    private void Button_Send_L2_Click(object sender, RoutedEventArgs e)
    {
      Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, -2000);
    }

    //按钮：设置电机速度为-3000
    private void Button_Send_L3_Click(object sender, RoutedEventArgs e)
    {
      Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, -3000);
    }
    //按钮：设置电机速度为-4000
    private void Button_Send_L4_Click(object sender, RoutedEventArgs e)
    {
      Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, -4000);
    }
    //按钮：设置电机速度为-5000
    private void Button_Send_L5_Click(object sender, RoutedEventArgs e)
    {
      Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, -5000);
    }
    //按钮：设置电机速度为-6000
    private void Button_Send_L6_Click(object sender, RoutedEventArgs e)
    {
      Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, -6000);
    }
    //按钮：设置电机速度为-7000
    private void Button_Send_L7_Click(object sender, RoutedEventArgs e)
    {
      Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, -7000);
    }
    //按钮：设置电机速度为-8000
    private void Button_Send_L8_Click(object sender, RoutedEventArgs e)
    {
      Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, -8000);
    }
    //按钮：设置电机速度为-9000
    private void Button_Send_L9_Click(object sender, RoutedEventArgs e)
    {
      Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, -9000);
    }

    //按钮：设置电机速度为+1000
    private void Button_Send_R1_Click(object sender, RoutedEventArgs e)
    {
      Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, 1000);
    }

    //按钮：设置电机速度为+2000
    private void Button_Send_R2_Click(object sender, RoutedEventArgs e)
    {
      Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, 2000);
    }

    //按钮：设置电机速度为+3000
    private void Button_Send_R3_Click(object sender, RoutedEventArgs e)
    {
      Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, 3000);
    }
    //按钮：设置电机速度为+4000
    private void Button_Send_R4_Click(object sender, RoutedEventArgs e)
    {
      Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, 4000);
    }
    //按钮：设置电机速度为+5000
    private void Button_Send_R5_Click(object sender, RoutedEventArgs e)
    {
      Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, 5000);

    }
    //按钮：设置电机速度为+6000
    private void Button_Send_R6_Click(object sender, RoutedEventArgs e)
    {
      Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, 6000);
    }
    //按钮：设置电机速度为+7000
    private void Button_Send_R7_Click(object sender, RoutedEventArgs e)
    {
      Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, 7000);
    }
    //按钮：设置电机速度为+8000
    private void Button_Send_R8_Click(object sender, RoutedEventArgs e)
    {
      Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, 8000);
    }
    //按钮：设置电机速度为+9000
    private void Button_Send_R9_Click(object sender, RoutedEventArgs e)
    {
      Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, 9000);
    }
    //设置电机速度前面的按钮
    private void Button_Send_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Velocity is parsed before current, so a bad velocity leaves Init_Current_Value
        // unchanged. Any parse failure sends nothing.
        int velocity_value = int.Parse(TextBox_Velocity.Text);
        Init_Current_Value = int.Parse(TextBox_Current.Text);
        Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, velocity_value);
      }
      catch
      {
        // The timer is started before Show because Show blocks until the box closes. About one
        // second later, Timer_Tick closes the box titled 提示.
        StartKiller(1000);
        MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
      }
    }

    //用于反向电机速度的转换按钮
    private void Button_TSend_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        int velocity_value = Int32.Parse(TextBox_Velocity.Text);
        // Sends the opposite sign of what the box holds, so 1500 goes out as -1500, and the box
        // then shows -1500.
        velocity_value = (velocity_value) * (-1);
        Init_Current_Value = Int32.Parse(TextBox_Current.Text);
        Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, velocity_value);
      }
      catch
      {
        StartKiller(1000);
        MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
      }
    }

    //电流限制值变化确认函数
    private void TextBox_Current_TextChanged(object sender, TextChangedEventArgs e)
    {
      int data_int32 = 0;
      try
      {
        data_int32 = int.Parse(TextBox_Current.Text);
        // The limit is clamped to 0..32767, so typing 40000 resets the box to 32767. Setting Text
        // here raises this handler again, and the second pass finds an in-range value and changes
        // nothing.
        if (data_int32 >= 32767)
        {
          data_int32 = 32767;
          TextBox_Current.Text = data_int32.ToString();
          TextBox_Current.Select(TextBox_Current.Text.Length, 0);           // 将光标移动到TextBox末尾	  		
        }
        else if (data_int32 < 0)
        {
          data_int32 = 0;
          TextBox_Current.Text = data_int32.ToString();
          TextBox_Current.Select(TextBox_Current.Text.Length, 0);           // 将光标移动到TextBox末尾	  	
        }
        // Every accepted edit updates the limit at once, so the preset buttons use the latest
        // valid value without pressing Send.
        Init_Current_Value = data_int32;
      }
      catch
      {
        // An empty box or a lone "+" fails int.Parse but is left alone so the user can keep
        // typing. Any other failure, including a number too large for int such as 99999999999,
        // resets the box to 0.
        if ((TextBox_Current.Text != "") && (TextBox_Current.Text != "+"))	// if its a either an empty string OR it is +,then ignore
        {
          TextBox_Current.Text = "0";
          TextBox_Current.Select(TextBox_Current.Text.Length, 0);           // 将光标移动到TextBox末尾
          StartKiller(1000);
          MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
      }
    }

    //速度变化值确认函数
    private void TextBox_Velocity_TextChanged(object sender, TextChangedEventArgs e)
    {
      int data_int32 = 0;

      try
      {
        data_int32 = int.Parse(TextBox_Velocity.Text);
        // Velocity is kept in -32768..32767, so 50000 becomes 32767 and -40000 becomes -32768.
        // Unlike a current edit, a velocity edit neither sends nor stores anything.
        if (data_int32 >= 32767)
        {
          data_int32 = 32767;
          TextBox_Velocity.Text = 32767.ToString();
          TextBox_Velocity.Select(TextBox_Velocity.Text.Length, 0);				// 将光标移动到TextBox末尾
        }
        else if (data_int32 < -32768)
        {
          data_int32 = -32768;
          TextBox_Velocity.Text = (-32768).ToString();
          TextBox_Velocity.Select(TextBox_Velocity.Text.Length, 0);				// 将光标移动到TextBox末尾
        }
      }
      catch
      {

        if ((TextBox_Velocity.Text != "-") && (TextBox_Velocity.Text != "") && (TextBox_Velocity.Text != "+")) //这三种例外，主要目的是为了负数可以输入

        {
          //如果输入框的内容不符合预期,进行以下处理
          TextBox_Velocity.Text = "0";
          TextBox_Velocity.Select(TextBox_Velocity.Text.Length, 0);				// 将光标移动到TextBox末尾
          StartKiller(1000);
          MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
      }
    }

    //绘制所有点的电机数据 
    private void Plot_All_Point()
    {
      // Each call creates a new data source and line graph, and datax keeps only this newest
      // graph.
      var source = new ObservableDataSource<Point>();
      datax = ChartPlotter_Data.AddLineGraph(source, Colors.Blue, 2, "速度 ");

      ChartPlotter_Data.Viewport.FitToView();

      string text = TextBox_RxWindow.ToString();
      // Split() with no arguments splits on any whitespace, line breaks included, and yields empty
      // tokens where separators repeat.
      string[] result = text.Split();        //默认分割符是“空格” <D2 55 20 A0 7D>
      int position_index = -1;
      int velocity_value = 0;
      int appear_cnt = 0;
      foreach (string element in result)
      {
        // The first token is the type name that TextBox.ToString puts before the text, and is
        // skipped. position_index starts at -1 and grows for every token, empty ones included, so
        // x values follow token positions. A token that fails to parse gets no point.
        if (appear_cnt == 0)   //第一行是标题
        {
          appear_cnt = 1;
        }
        else if ((element != "") && (element != "-"))
        {
          try
          {
            // Convert.ToInt32 reads the token as decimal, so "20" becomes 20. Tokens that are not
            // decimal integers throw and are skipped.
            velocity_value = Convert.ToInt32(element);
            Point p = new Point(position_index, velocity_value);
            source.AppendAsync(this.Dispatcher, p);
          }
          catch
          {
          }
        }
        position_index = position_index + 1;
      }
    }

    //绘制点, 然后显示
    private void Button_Display_Click(object sender, RoutedEventArgs e)
    {
      // The button's caption is the toggle's only state: 绘制曲线 shows the chart, and 返回文本 goes back
      // to the text.
      if (Button_Display.Content.ToString() == "绘制曲线")
      {
        // Receiving is paused before the text is read, so it cannot grow during plotting. If the
        // box is empty, the pause stays in effect.
        stop_receive_flag = 1;       // 中止接收
        Button_Receive_Stop_Start.Content = "继续接收";
        if (TextBox_RxWindow.Text == string.Empty)
        {
          StartKiller(1000);
          MessageBox.Show("文本内容为空!", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        else
        {
          Button_Display.Content = "返回文本";
          // Pause, clear and save are disabled while the chart is shown, so they cannot act on the
          // hidden text box.
          Button_Receive_Stop_Start.IsEnabled = false;
          Button_Receive_Clear.IsEnabled = false;
          Button_SaveFile.IsEnabled = false;
          TextBox_RxWindow.Visibility = Visibility.Hidden;            // 隐藏消息接收文本框
          ChartPlotter_Data.Visibility = Visibility.Visible;          // 显示速度数据区
          try
          {
            Plot_All_Point();
          }
          catch
          {
            // Any exception from plotting lands here whatever its cause, and the text box stays
            // hidden.
            MessageBox.Show("请先安装最新的.NET框架，再使用本功能", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
          }
        }
      }
      else if (Button_Display.Content.ToString() == "返回文本")
      {
        // Returning always resumes receiving, even if receiving was paused before plotting.
        stop_receive_flag = 0;       // 串口继续接收
        Button_Receive_Stop_Start.Content = "暂停接收";
        Button_Display.Content = "绘制曲线";
        Button_Receive_Stop_Start.IsEnabled = true;
        Button_Receive_Clear.IsEnabled = true;
        Button_SaveFile.IsEnabled = true;
        TextBox_RxWindow.Visibility = Visibility.Visible;           // 消息接收文本框刷新 将文本框在WPF窗口显示出来
        ChartPlotter_Data.Visibility = Visibility.Hidden;           // 隐藏速度数据区
        // Removes only the graph held in datax.
        ChartPlotter_Data.Children.Remove(datax);
      }
    }

    //清除发送计数
    private void Button_Send_Clear_Click(object sender, RoutedEventArgs e)
    {
      tx_cnt = 0;
      TextBox_Send_Cnt.Text = "TX:" + tx_cnt.ToString();
    }
    //清除接收计数和接收区
    private void Button_Receive_Clear_Click(object sender, RoutedEventArgs e)
    {
      rx_cnt = 0;
      TextBox_Receive_Cnt.Text = "RX:" + rx_cnt.ToString();
      // Clears both the byte count and the shown text. The port itself is not touched.
      TextBox_RxWindow.Text = "";
    }
    //暂停或继续接收
    private void Button_Receive_Stop_Start_Click(object sender, RoutedEventArgs e)
    {
      if (stop_receive_flag == 0)
      {
        stop_receive_flag = 1;       // 串口不接收 
        Button_Receive_Stop_Start.Content = "继续接收";
      }
      else if (stop_receive_flag == 1)
      {
        stop_receive_flag = 0;       // 串口继续接收
        Button_Receive_Stop_Start.Content = "暂停接收";
      }
    }

    //保存接收区到TXT文件窗口
    private void Button_SaveFile_Click(object sender, RoutedEventArgs e)
    {
      if (stop_receive_flag == 0)
      {
        StartKiller(1000);
        MessageBox.Show("请先点击暂停接收，再执行保存文本操作!", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
      }
      else
      {
        var savefile_dialog = new SaveFileDialog();
        savefile_dialog.Filter = "文本文档(.txt)|*.txt";
        if (TextBox_RxWindow.Text == string.Empty)
        {
          StartKiller(1000);
          MessageBox.Show("要写入的文件内容不能为空！", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        else
        {
          if (savefile_dialog.ShowDialog() == true)
          {
            // The second argument false replaces an existing file, as the save dialog has asked
            // the user to confirm.
            try
            {
              using (StreamWriter myWriter = new StreamWriter(savefile_dialog.FileName, false))
              {
                // WriteLine adds a line break after the received text.
                myWriter.WriteLine(TextBox_RxWindow.Text);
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
    }

    //询问窗口设置开始
    private void StartKiller(int tim)
    {
      // The timer fires after tim milliseconds on a thread-pool thread. With the default AutoReset
      // it would repeat, so Timer_Tick stops it after its first run.
      System.Timers.Timer t = new System.Timers.Timer();
      t.Interval = tim;        //  500，为0.5秒
      t.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Tick);
      t.Start();
    }

    private void Timer_Tick(object sender, EventArgs e)
    {
      KillMessageBox();
      ((System.Timers.Timer)sender).Stop();
    }


    private void KillMessageBox()
    {
      // FindWindow matches any top-level window with exactly this title, in any process. If none
      // is open, nothing happens.
      IntPtr ptr = FindWindow(null, "提示");
      if (ptr != IntPtr.Zero)
      {
        // PostMessage queues the close and returns without waiting for it.
        PostMessage(ptr, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
      }
    }


    private void TextBox_Velocity_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {

      // Enter acts like Send: velocity and then current are parsed and sent.
      if (e.Key == System.Windows.Input.Key.Return)
      {
        try
        {
          int velocity_value = int.Parse(TextBox_Velocity.Text);
          Init_Current_Value = int.Parse(TextBox_Current.Text);
          Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, velocity_value);
        }
        catch
        {
          StartKiller(1000);
          MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
      }

    }

    private void TextBox_Current_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {

      // Enter in the current box also sends the velocity box's value.
      if (e.Key == System.Windows.Input.Key.Return)
      {
        try
        {
          int velocity_value = int.Parse(TextBox_Velocity.Text);
          Init_Current_Value = int.Parse(TextBox_Current.Text);
          Serial_Port_Send_Current_Velocity_Value(Init_Current_Value, velocity_value);
        }
        catch
        {
          StartKiller(1000);
          MessageBox.Show("输入的数值不合法！请重新输入。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
      }

    }
    /// <summary>
    /// Blocks the calling thread by spinning until the timer clears delay_flag about tim
    /// milliseconds later. The thread does no other work during the wait.
    /// </summary>
    private void delay_ms(int tim)
    {
      System.Timers.Timer t = new System.Timers.Timer();
      t.Interval = tim;        //  500，为0.5秒
      t.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Tick_For_delay_ms);
      t.Start();
      delay_flag = 1;
      while (delay_flag == 1) { }
    }

    private void Timer_Tick_For_delay_ms(object sender, EventArgs e)
    {
      // Releases the spin loop in delay_ms.
      delay_flag = 0;	//这个是delay_ms函数专用
      ((System.Timers.Timer)sender).Stop();
    }

    private void Button_Return_Click(object sender, RoutedEventArgs e)
    {
      INI.WriteIni("Current_Velocity_Mode", "Current", TextBox_Current.Text);

      // Created before this window hides, and passed the same port.
      ChoiceWindow choiceWindow = new ChoiceWindow(com1, this_driver_version);
      this.Hide();
      // Detached first so further bytes are not queued to this hidden window's text box. Removing
      // a new delegate instance works because delegates compare by target and method.
      com1.DataReceived -= new SerialDataReceivedEventHandler(comm_DataReceived);
      // Command frame with current 0 and velocity 0, which also sets the velocity box to 0.
      Serial_Port_Send_Current_Velocity_Value(0, 0);
      // 发送速度0和电流0指令，使电机停机  
      delay_ms(100);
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
      // Waits after the stop frame before the choice window is shown.
      delay_ms(200);
      choiceWindow.Show();
    }

  }
}
