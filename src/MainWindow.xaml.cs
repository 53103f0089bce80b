/*
 * Starts the tool by letting the user pick a serial port, baud rate and driver, then opening the
 * port and handing it to a ChoiceWindow. On load, Check_INI first seeds the INI store with
 * defaults if no driver choice is saved. The three combo boxes are then filled and preselected
 * from the saved values. The three SelectionChanged handlers enable Enter only while every box has
 * a selection. Enter saves the choices, configures and opens the shared SerialPort, and hides this
 * window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.IO.Ports;
using System.Timers;
using System.Diagnostics;
using System.Windows.Input;

namespace SyvoRio
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created once and given, already open, to ChoiceWindow; this window sets its name and
        /// baud rate but never closes it.
        /// </summary>
        public SerialPort comm = new SerialPort();
        public MainWindow()
        {
            // Must run first so the named controls such as TextBlock_Version_Date exist before
            // their properties are set.
            InitializeComponent();
            // 显示软件日期
            //获取要读取信息的文件 
            string exepath = "RMDS_Debuger.exe";
            string dllpath = "DynamicDataDisplay.dll";
            // Relative paths resolve against the current directory, not necessarily the
            // executable's folder; for a missing file LastWriteTime gives a fixed default date
            // instead of throwing.
            FileInfo fileInfo = new FileInfo(exepath);
            // Date drops the time of day, so only the calendar day of the last write is shown.
            TextBlock_Version_Date.Text = fileInfo.LastWriteTime.Date.ToLongDateString();
            fileInfo = new FileInfo(dllpath);
            if (!fileInfo.Exists)
            {
                MessageBox.Show("请将“DynamicDataDisplay.dll”与“RMDS_Debuger.exe”放在同一文件夹下再运行exe", "警告");
                // Ends the process here: a window closed in its constructor cannot be shown by
                // the application afterwards.
                Environment.Exit(Environment.ExitCode);
            }
        }

        private void Button_Enter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // int.Parse throws on non-numeric text; this and any failure in Open below go to
                // the catch, which closes this window.
                comm.BaudRate = int.Parse(ComboBox_BaudRate.Text);
                comm.PortName = ComboBox_PortName.Text;
                // 写入INI文件
                INI.WriteIni("Main_Window", "COMx", ComboBox_PortName.Text);
                // The choices are saved before Open, so they are kept for the next start even when
                // opening the port fails.
                INI.WriteIni("Main_Window", "BaudRate", ComboBox_BaudRate.Text);
                INI.WriteIni("Main_Window", "Choice", ComboBox_Driver.Text);

                comm.Open();
                ChoiceWindow choiceWindow = new ChoiceWindow(comm, ComboBox_Driver.Text);
                // Hide rather than Close keeps this window and its port object alive while
                // ChoiceWindow uses the port.
                Hide();
                choiceWindow.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Close();
            }
        }

        /// <summary>
        /// An empty saved driver choice is taken as a missing or reset settings store: the listed
        /// sections are deleted and rewritten with defaults. Any non-empty choice, even one not in
        /// the driver list, skips the reset.
        /// </summary>
        private void Check_INI()
        {
            if (INI.ReadIni("Main_Window", "Choice") == "")
            {
                INI.DeleteSection("Soft_Version");
                INI.DeleteSection("Main_Window");
                INI.DeleteSection("PWM_Current_Mode");
                INI.DeleteSection("PWM_Velocity_Mode");
                INI.DeleteSection("PWM_Position_Mode");
                INI.DeleteSection("PWM_Velocity_Position_Mode");
                INI.DeleteSection("Current_Velocity_Mode");
                INI.DeleteSection("Current_Position_Mode");
                INI.DeleteSection("Current_Velocity_Position_Mode");

                INI.WriteIni("Main_Window", "COMx", "COM3");
                INI.WriteIni("Main_Window", "BaudRate", "115200");
                INI.WriteIni("Main_Window", "Choice", "RMDS-40x");
                INI.WriteIni("Choice_Window", "Mode", "PWM_Mode_1");

                INI.WriteIni("PWM_Current_Mode", "PWM", "2500");
                INI.WriteIni("PWM_Velocity_Mode", "PWM", "5000");
                INI.WriteIni("PWM_Position_Mode", "PWM", "2500");
                // Each RIGHT value is the negation of its LEFT counterpart, and the same four
                // values repeat in every position mode section.
                INI.WriteIni("PWM_Position_Mode", "LEFT_TOP", "-32000");
                INI.WriteIni("PWM_Position_Mode", "LEFT_BOTTOM", "-38400");
                INI.WriteIni("PWM_Position_Mode", "RIGHT_TOP", "32000");
                INI.WriteIni("PWM_Position_Mode", "RIGHT_BOTTOM", "38400");
                INI.WriteIni("PWM_Velocity_Position_Mode", "PWM", "5000");
                INI.WriteIni("PWM_Velocity_Position_Mode", "Velocity", "1000");
                INI.WriteIni("PWM_Velocity_Position_Mode", "LEFT_TOP", "-32000");
                INI.WriteIni("PWM_Velocity_Position_Mode", "LEFT_BOTTOM", "-38400");
                INI.WriteIni("PWM_Velocity_Position_Mode", "RIGHT_TOP", "32000");
                INI.WriteIni("PWM_Velocity_Position_Mode", "RIGHT_BOTTOM", "38400");
                INI.WriteIni("Current_Velocity_Mode", "Current", "1000");
                INI.WriteIni("Current_Position_Mode", "Current", "1000");
                INI.WriteIni("Current_Position_Mode", "LEFT_TOP", "-32000");
                INI.WriteIni("Current_Position_Mode", "LEFT_BOTTOM", "-38400");
                INI.WriteIni("Current_Position_Mode", "RIGHT_TOP", "32000");
                INI.WriteIni("Current_Position_Mode", "RIGHT_BOTTOM", "38400");
                INI.WriteIni("Current_Velocity_Position_Mode", "Current", "1000");
                INI.WriteIni("Current_Velocity_Position_Mode", "Velocity", "1000");
                INI.WriteIni("Current_Velocity_Position_Mode", "LEFT_TOP", "-32000");
                INI.WriteIni("Current_Velocity_Position_Mode", "LEFT_BOTTOM", "-38400");
                INI.WriteIni("Current_Velocity_Position_Mode", "RIGHT_TOP", "32000");
                INI.WriteIni("Current_Velocity_Position_Mode", "RIGHT_BOTTOM", "38400");
            }
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs before the ReadIni calls below so that on a first start they find the freshly
            // written defaults.
            Check_INI();
            List<string> BaudRate_List = new List<string>();
            BaudRate_List.Add("4800");
            BaudRate_List.Add("9600");
            BaudRate_List.Add("14400");
            BaudRate_List.Add("19200");
            BaudRate_List.Add("38400");
            BaudRate_List.Add("57600");
            BaudRate_List.Add("115200");
            BaudRate_List.Add("230400");
            BaudRate_List.Add("460800");
            BaudRate_List.Add("921600");
            ComboBox_BaudRate.ItemsSource = BaudRate_List;
            // IndexOf gives -1 when the saved text is not in the list, leaving nothing selected,
            // so Enter stays disabled; a saved "115200" gives index 6.
            ComboBox_BaudRate.SelectedIndex = BaudRate_List.IndexOf(INI.ReadIni("Main_Window", "BaudRate"));

            List<string> Choice_List = new List<string>();
            Choice_List.Add("RMDS-101");
            Choice_List.Add("RMDS-102");
            Choice_List.Add("RMDS-103");
            Choice_List.Add("RMDS-104");
            Choice_List.Add("RMDS-105");
            Choice_List.Add("RMDS-106");
            Choice_List.Add("RMDS-107");
            Choice_List.Add("RMDS-108");
            Choice_List.Add("RMDS-201");
            Choice_List.Add("RMDS-301");
            Choice_List.Add("RMDS-302");
            Choice_List.Add("RMDS-303");
            Choice_List.Add("RMDS-305");
            Choice_List.Add("RMDS-40x");
            ComboBox_Driver.ItemsSource = Choice_List;
            // The default choice written by Check_INI is the last entry, index 13.
            ComboBox_Driver.SelectedIndex = Choice_List.IndexOf(INI.ReadIni("Main_Window", "Choice"));

            string[] portNames = SerialPort.GetPortNames();
            // The default string sort puts "COM10" before "COM3", so ports are ordered by text,
            // not by number.
            Array.Sort(portNames);
            ComboBox_PortName.ItemsSource = portNames;
            // With no ports present, or with the saved port absent, the index is -1 and Enter
            // stays disabled.
            ComboBox_PortName.SelectedIndex = ComboBox_PortName.Items.IndexOf(INI.ReadIni("Main_Window", "COMx"));
        }

        private void ComboBox_PortName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // All three handlers apply the same rule, so a change to it must be made in each;
            // Enter is enabled only once the last of the three boxes gets a selection.
            if (ComboBox_PortName.SelectedIndex != -1 &&
                ComboBox_BaudRate.SelectedIndex != -1 &&
                ComboBox_Driver.SelectedIndex != -1)
            {
                Button_Enter.IsEnabled = true;
            }else
            {
                Button_Enter.IsEnabled = false;
            }
        }

        private void ComboBox_BaudRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboBox_PortName.SelectedIndex != -1 &&
                ComboBox_BaudRate.SelectedIndex != -1 &&
                ComboBox_Driver.SelectedIndex != -1)
            {
                Button_Enter.IsEnabled = true;
            }
            else
            {
                Button_Enter.IsEnabled = false;
            }
        }

        private void ComboBox_Driver_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboBox_PortName.SelectedIndex != -1 &&
                ComboBox_BaudRate.SelectedIndex != -1 &&
                ComboBox_Driver.SelectedIndex != -1)
            {
                Button_Enter.IsEnabled = true;
            }
            else
            {
                Button_Enter.IsEnabled = false;
            }
        }

        private void TextBlock_SyvoRio_Net_MouseEnter(object sender, MouseEventArgs e)
        {
            // Sets the cursor for the whole window, not just the text block, so MouseLeave has to
            // restore the arrow.
            this.Cursor = Cursors.Hand;
        }

        private void TextBlock_SyvoRio_Net_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hands the address to the shell so that its default handler opens it.
            Process.Start("http://www.vendor.example/");
        }

        private void TextBlock_SyvoRio_Net_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }
    }
}
