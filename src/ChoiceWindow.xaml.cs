/*
 * Presents a picker for the connected device's modes and functions, then hands the same SerialPort
 * and driver-version string to whichever follow-up window the user picks. The constructor prepares
 * the port, hides the radio buttons not offered for the given driver version, and re-checks the
 * button saved in the INI file when the saved version matches. On load it writes a ten-byte frame
 * starting 0x55 0x55. The choice button saves the pick to the INI file, hides this window, shows
 * the chosen window and writes a frame whose second byte identifies the pick. Each Checked handler
 * recolours the buttons so only the picked one is red, and unloading the window writes the 0x55
 * 0x55 frame again and ends the whole process.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO.Ports;
using System.Windows.Threading;

namespace SyvoRio
{
    /// <summary>
    /// ChoiceWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ChoiceWindow : Window
    {
        #region 变量
        /// <summary>
        /// Ten-byte outgoing frame shared by every send in this class. Byte 0 is always 0x55, byte
        /// 1 varies per send, and bytes 2 to 9 are always 0xFF. Each send rewrites all ten bytes
        /// before calling Write, so no value from an earlier send leaks into a later one. The array
        /// is reused, never reallocated.
        /// </summary>
        byte[] buf = new byte[10];
        /// <summary>
        /// Serial port received from the caller and passed unchanged to the window opened next, so
        /// all windows share one connection. This class never opens or closes it. It only drains
        /// input, sets RTS and NewLine, and writes frames.
        /// </summary>
        private SerialPort com1;//串口

        /// <summary>
        /// Driver version string from the caller. It decides which radio buttons are hidden and is
        /// compared with the INI-saved version to decide whether to restore the last mode. It is
        /// also saved to the INI on every choice and forwarded to the next window.
        /// </summary>
        private string this_driver_version;
        #endregion
        #region 初始化
        /// <summary>
        /// Order matters here. InitializeComponent must run before anything touches the named radio
        /// buttons, and both fields must be set before the visibility and restore steps read them.
        /// All of this runs before the window is shown, so the Loaded frame goes out only after the
        /// port input has been drained.
        /// </summary>
        public ChoiceWindow(SerialPort comx, string driver_version)
        {
            InitializeComponent();

            this_driver_version = driver_version;
            com1 = comx;

            // DiscardInBuffer throws if the port is not open. Here the exception is only shown in
            // a message box, and construction then continues with the next statement.
            try
            {
                com1.DiscardInBuffer();//清空SerialPort数据缓冲区，prevents doubling all the data
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // ReadExisting sits outside the try block, so an exception it raises, for example on a
            // closed port, leaves the constructor and reaches whoever creates this window. Its
            // returned text is discarded; the call only drains whatever bytes are still buffered
            // after DiscardInBuffer.
            com1.ReadExisting();//清空点击SerialPort获取缓冲区数据
            // RTS is asserted here and again in the Loaded handler. Setting it a second time to
            // the same value has no further effect.
            com1.RtsEnable = true;
            // NewLine is set to the four-character string shown. It only affects
            // SerialPort.ReadLine and WriteLine. Every send in this class uses Write with a byte
            // array, so the frames written here are not affected by it.
            com1.NewLine = "/r/n";

            // 設置控件版本

            if (this_driver_version == "RMDS-101" || this_driver_version == "RMDS-103" || this_driver_version == "RMDS-106")
            {
                // Versions RMDS-101, RMDS-103 and RMDS-106 get neither the CTL port option nor the
                // AIN port option. Visibility.Hidden keeps each button's layout space, so the
                // remaining buttons stay where they are.
                RadioButton_CTL_Port.Visibility = System.Windows.Visibility.Hidden;
                RadioButton_AIN_Port.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (this_driver_version == "RMDS-102" || this_driver_version == "RMDS-107" || this_driver_version == "RMDS-201" || this_driver_version == "RMDS-301")
            {
                // Versions RMDS-102, RMDS-107, RMDS-201 and RMDS-301 lose only the AIN port
                // option.
                RadioButton_AIN_Port.Visibility = System.Windows.Visibility.Hidden;
            }
            else if(this_driver_version == "RMDS-105")
            {
                // Version RMDS-105 loses the AIN port option and the Number option, but keeps the
                // CTL port option.
                RadioButton_AIN_Port.Visibility = System.Windows.Visibility.Hidden;
                RadioButton_Number.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (this_driver_version == "RMDS-104")
            {
                // Version RMDS-104 keeps the AIN port option but loses the CTL port option, the
                // reverse of the RMDS-102 group.
                RadioButton_CTL_Port.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (this_driver_version == "RMDS-108" || this_driver_version == "RMDS-302" || this_driver_version == "RMDS-303" || this_driver_version == "RMDS-40x")
            {

            }

            // The RMDS-108/302/303/40x branch above hides nothing, which is the same outcome as
            // any version string not listed: every button stays visible. The last mode is restored
            // only when the INI's saved Version equals this version exactly. For example, saved
            // RMDS-104 with current RMDS-104 restores the mode, while saved RMDS-104 with current
            // RMDS-102 preselects nothing.
            if (INI.ReadIni("Choice_Window", "Version") == this_driver_version)
            {
                // Mode holds one of the literals Button_Choice_Click writes, and each maps back to
                // exactly one button. Setting IsChecked to true raises that button's Checked
                // event, so its highlight handler below can colour it red before the window first
                // appears.
                string mode = INI.ReadIni("Choice_Window", "Mode");
                // Any Mode not matched here, including an empty one, reaches the final else. Its
                // return leaves no button checked, and since that is the constructor's last
                // statement, returning skips nothing.
                if (mode == "PWM_Mode_1")
                    RadioButton_PWM_Mode_1.IsChecked = true;
                else if (mode == "PWM_Mode_2")
                    RadioButton_PWM_Mode_2.IsChecked = true;
                else if (mode == "PWM_Mode_3")
                    RadioButton_PWM_Mode_3.IsChecked = true;
                else if (mode == "PWM_Current_Mode")
                    RadioButton_PWM_Current_Mode.IsChecked = true;
                else if (mode == "PWM_Velocity_Mode")
                    RadioButton_PWM_Velocity_Mode.IsChecked = true;
                else if (mode == "PWM_Position_Mode")
                    RadioButton_PWM_Position_Mode.IsChecked = true;
                else if (mode == "PWM_Velocity_Position_Mode")
                    RadioButton_PWM_Velocity_Position_Mode.IsChecked = true;
                else if (mode == "Current_Velocity_Mode")
                    RadioButton_Current_Velocity_Mode.IsChecked = true;
                else if (mode == "Current_Position_Mode")
                    RadioButton_Current_Position_Mode.IsChecked = true;
                else if (mode == "Current_Velocity_Position_Mode")
                    RadioButton_Current_Velocity_Position_Mode.IsChecked = true;
                else if (mode == "Download_Mode")
                    RadioButton_Download.IsChecked = true;
                else if (mode == "Version_Info_Mode")
                    RadioButton_Version_Info.IsChecked = true;
                else if (mode == "Factory_Reset_Mode")
                    RadioButton_Factory_Reset.IsChecked = true;
                else if (mode == "FeedBack_Mode")
                    RadioButton_FeedBack_Set.IsChecked = true;
                else if (mode == "PID_Mode")
                    RadioButton_PID.IsChecked = true;
                else if (mode == "Number_Mode")
                    RadioButton_Number.IsChecked = true;
                else if (mode == "BaudRate_Mode")
                    RadioButton_BaudRate.IsChecked = true;
                else if (mode == "Stall_Protection_Mode")
                    RadioButton_Stall_Protection.IsChecked = true;
                else if (mode == "CTL_Mode")
                    RadioButton_CTL_Port.IsChecked = true;
                else if (mode == "AIN_Mode")
                    RadioButton_AIN_Port.IsChecked = true;
                else
                    return;
            }
        }
        #endregion
        #region 事件

        /// <summary>
        /// Runs after the constructor, once the window is loaded. It repeats the NewLine and RTS
        /// setup from the constructor and then writes the 0x55 0x55 frame. The Unloaded handler
        /// sends this same frame just before the process exits.
        /// </summary>
        private void ChoiceWindow_Loaded(object sender, RoutedEventArgs e)
        {
            com1.NewLine = "/r/n";
            com1.RtsEnable = true;

            // Index 0 is 0x55 in every frame this class sends. Index 1 is 0x55 here and in the
            // Unloaded frame, and is a per-choice value in Button_Choice_Click.
            buf[0] = 0x55;
            buf[1] = 0x55;

            // The eight trailing bytes are 0xFF in this frame and in every other frame in this
            // class.
            buf[2] = 0xff;
            buf[3] = 0xff;
            buf[4] = 0xff;
            buf[5] = 0xff;
            buf[6] = 0xff;
            buf[7] = 0xff;
            buf[8] = 0xff;
            buf[9] = 0xff;

            // Write sends exactly ten bytes starting at offset 0 of buf. Nothing here catches an
            // exception from it, such as one raised when the port is closed.
            com1.Write(buf, 0, 10);
        }

        /// <summary>
        /// Tests the radio buttons in a fixed order and acts only on the first checked one. If none
        /// is checked, the click does nothing. Each branch takes the same steps: save Mode then
        /// Version to the INI, build the next window with the shared port and version, hide this
        /// window, show the next, then write that branch's frame. IsChecked is a nullable bool, so
        /// the == true test treats both false and null as not chosen.
        /// </summary>
        private void Button_Choice_Click(object sender, RoutedEventArgs e)
        {
            if(RadioButton_PWM_Mode_1.IsChecked==true)
            {
                // This Mode literal must match the one the constructor compares against. If one is
                // renamed without the other, this mode is no longer restored on the next run.
                INI.WriteIni("Choice_Window", "Mode", "PWM_Mode_1");
                // Version is stored next to Mode, because the constructor restores Mode only when
                // the saved Version matches the version of the next run.
                INI.WriteIni("Choice_Window", "Version", this_driver_version);

                // The new window receives the same SerialPort object rather than a new connection,
                // so it continues with the port state prepared here.
                A0_PWM_Mode_1_Window pWM_Mode_1_Window = new A0_PWM_Mode_1_Window(com1, this_driver_version);
                // Hide, not Close: this window stays alive and is not unloaded, so its Unloaded
                // handler, which exits the process, does not run at this point.
                Hide();
                // Show is modeless and returns at once. The frame below is therefore written after
                // the new window has been constructed and shown, not after it closes.
                pWM_Mode_1_Window.Show();

                buf[0] = 0x55;
                // Second byte 0x57 belongs to the PWM mode 1 choice. The branches differ only in
                // this byte, the INI Mode literal and the window type.
                buf[1] = 0x57;

                buf[2] = 0xff;
                buf[3] = 0xff;
                buf[4] = 0xff;
                buf[5] = 0xff;
                buf[6] = 0xff;
                buf[7] = 0xff;
                buf[8] = 0xff;
                buf[9] = 0xff;

                // Because this write comes after the new window's constructor has run, any port
                // handling in that constructor happens before this frame goes out.
                com1.Write(buf, 0, 10);
            }
            else if(RadioButton_PWM_Mode_2.IsChecked==true)
            {
                // PWM mode 2 branch. It follows the same save, open, hide and send steps with Mode
                // literal PWM_Mode_2.
                INI.WriteIni("Choice_Window", "Mode", "PWM_Mode_2");
                INI.WriteIni("Choice_Window", "Version", this_driver_version);

                A1_PWM_Mode_2_Window pWM_Mode_2_Window = new A1_PWM_Mode_2_Window(com1, this_driver_version);
                Hide();
                pWM_Mode_2_Window.Show();

                buf[0] = 0x55;
                // 0x56 for PWM mode 2, one below mode 1's 0x57. The second bytes do not follow
                // menu order: mode 3 below uses 0x4F.
                buf[1] = 0x56;

                buf[2] = 0xff;
                buf[3] = 0xff;
                buf[4] = 0xff;
                buf[5] = 0xff;
                buf[6] = 0xff;
                buf[7] = 0xff;
                buf[8] = 0xff;
                buf[9] = 0xff;

                com1.Write(buf, 0, 10);
            }
            else if(RadioButton_PWM_Mode_3.IsChecked==true)
            {
                // PWM mode 3 branch, saved as PWM_Mode_3 and opening A2_PWM_Mode_3_Window with the
                // shared port.
                INI.WriteIni("Choice_Window", "Mode", "PWM_Mode_3");
                INI.WriteIni("Choice_Window", "Version", this_driver_version);

                A2_PWM_Mode_3_Window pWM_Mode_3_Window = new A2_PWM_Mode_3_Window(com1, this_driver_version);
                Hide();
                pWM_Mode_3_Window.Show();

                buf[0] = 0x55;
                // 0x4F is the second byte sent for the PWM mode 3 choice.
                buf[1] = 0x4F;

                buf[2] = 0xff;
                buf[3] = 0xff;
                buf[4] = 0xff;
                buf[5] = 0xff;
                buf[6] = 0xff;
                buf[7] = 0xff;
                buf[8] = 0xff;
                buf[9] = 0xff;

                com1.Write(buf, 0, 10);
            }
            else if(RadioButton_PWM_Current_Mode.IsChecked==true)
            {
                // PWM current mode branch, saved as PWM_Current_Mode.
                INI.WriteIni("Choice_Window", "Mode", "PWM_Current_Mode");
                INI.WriteIni("Choice_Window", "Version", this_driver_version);

                A3_PWM_Current_Mode_Window pWM_Current_Mode_Window = new A3_PWM_Current_Mode_Window(com1, this_driver_version);
                Hide();
                pWM_Current_Mode_Window.Show();

                buf[0] = 0x55;
                // 0x54 is the second byte for the PWM current choice.
                buf[1] = 0x54;

                buf[2] = 0xff;
                buf[3] = 0xff;
                buf[4] = 0xff;
                buf[5] = 0xff;
                buf[6] = 0xff;
                buf[7] = 0xff;
                buf[8] = 0xff;
                buf[9] = 0xff;

                com1.Write(buf, 0, 10);
            }
            else if(RadioButton_PWM_Velocity_Mode.IsChecked==true)
            {
                // PWM velocity mode branch, saved as PWM_Velocity_Mode.
                INI.WriteIni("Choice_Window", "Mode", "PWM_Velocity_Mode");
                INI.WriteIni("Choice_Window", "Version", this_driver_version);

                A4_PWM_Velocity_Mode_Window pWM_Velocity_Mode_Window = new A4_PWM_Velocity_Mode_Window(com1, this_driver_version);
                Hide();
                pWM_Velocity_Mode_Window.Show();

                buf[0] = 0x55;
                // 0x58 is the second byte for the PWM velocity choice.
                buf[1] = 0x58;

                buf[2] = 0xff;
                buf[3] = 0xff;
                buf[4] = 0xff;
                buf[5] = 0xff;
                buf[6] = 0xff;
                buf[7] = 0xff;
                buf[8] = 0xff;
                buf[9] = 0xff;

                com1.Write(buf, 0, 10);
            }
            else if(RadioButton_PWM_Position_Mode.IsChecked==true)
            {
                // PWM position mode branch, saved as PWM_Position_Mode.
                INI.WriteIni("Choice_Window", "Mode", "PWM_Position_Mode");
                INI.WriteIni("Choice_Window", "Version", this_driver_version);

                A5_PWM_Position_Mode_Window pWM_Position_Mode_Window = new A5_PWM_Position_Mode_Window(com1, this_driver_version);
                Hide();
                pWM_Position_Mode_Window.Show();

                buf[0] = 0x55;
                // 0x53 is the second byte for the PWM position choice.
                buf[1] = 0x53;

                buf[2] = 0xff;
                buf[3] = 0xff;
                buf[4] = 0xff;
                buf[5] = 0xff;
                buf[6] = 0xff;
                buf[7] = 0xff;
                buf[8] = 0xff;
                buf[9] = 0xff;

                com1.Write(buf, 0, 10);
            }
            else if(RadioButton_PWM_Velocity_Position_Mode.IsChecked==true)
            {
                // PWM velocity-position mode branch, saved as PWM_Velocity_Position_Mode.
                INI.WriteIni("Choice_Window", "Mode", "PWM_Velocity_Position_Mode");
                INI.WriteIni("Choice_Window", "Version", this_driver_version);

                A6_PWM_Velocity_Position_Mode_Window pWM_Velocity_Position_Mode_Window = new A6_PWM_Velocity_Position_Mode_Window(com1, this_driver_version);
                Hide();
                pWM_Velocity_Position_Mode_Window.Show();

                buf[0] = 0x55;
                // 0x59 is the second byte for the PWM velocity-position choice, the highest of the
                // PWM-group bytes, which run from 0x4F to 0x59.
                buf[1] = 0x59;

                buf[2] = 0xff;
                buf[3] = 0xff;
                buf[4] = 0xff;
                buf[5] = 0xff;
                buf[6] = 0xff;
                buf[7] = 0xff;
                buf[8] = 0xff;
                buf[9] = 0xff;

                com1.Write(buf, 0, 10);
            }
            else if(RadioButton_Current_Velocity_Mode.IsChecked==true)
            {
                // Current velocity mode branch, saved as Current_Velocity_Mode.
                INI.WriteIni("Choice_Window", "Mode", "Current_Velocity_Mode");
                INI.WriteIni("Choice_Window", "Version", this_driver_version);

                A7_Current_Velocity_Mode_Window current_Velocity_Mode_Window = new A7_Current_Velocity_Mode_Window(com1, this_driver_version);
                Hide();
                current_Velocity_Mode_Window.Show();

                buf[0] = 0x55;
                // 0x52 for current velocity. The three current-group choices use 0x52, 0x51 and
                // 0x50 in menu order.
                buf[1] = 0x52;

                buf[2] = 0xff;
                buf[3] = 0xff;
                buf[4] = 0xff;
                buf[5] = 0xff;
                buf[6] = 0xff;
                buf[7] = 0xff;
                buf[8] = 0xff;
                buf[9] = 0xff;

                com1.Write(buf, 0, 10);
            }
            else if(RadioButton_Current_Position_Mode.IsChecked==true)
            {
                // Current position mode branch, saved as Current_Position_Mode.
                INI.WriteIni("Choice_Window", "Mode", "Current_Position_Mode");
                INI.WriteIni("Choice_Window", "Version", this_driver_version);

                A8_Current_Position_Mode_Window current_Position_Mode_Window = new A8_Current_Position_Mode_Window(com1, this_driver_version);
                Hide();
                current_Position_Mode_Window.Show();

                buf[0] = 0x55;
                // 0x51 is the second byte for the current position choice.
                buf[1] = 0x51;

                buf[2] = 0xff;
                buf[3] = 0xff;
                buf[4] = 0xff;
                buf[5] = 0xff;
                buf[6] = 0xff;
                buf[7] = 0xff;
                buf[8] = 0xff;
                buf[9] = 0xff;

                com1.Write(buf, 0, 10);
            }
            else if(RadioButton_Current_Velocity_Position_Mode.IsChecked==true)
            {
                // Current velocity-position mode branch, saved as Current_Velocity_Position_Mode.
                INI.WriteIni("Choice_Window", "Mode", "Current_Velocity_Position_Mode");
                INI.WriteIni("Choice_Window", "Version", this_driver_version);

                A9_Current_Velocity_Position_Mode_Window current_Velocity_Position_Mode_Window = new A9_Current_Velocity_Position_Mode_Window(com1, this_driver_version);
                Hide();
                current_Velocity_Position_Mode_Window.Show();

                buf[0] = 0x55;
                // 0x50 is the second byte for the current velocity-position choice.
                buf[1] = 0x50;

                buf[2] = 0xff;
                buf[3] = 0xff;
                buf[4] = 0xff;
                buf[5] = 0xff;
                buf[6] = 0xff;
                buf[7] = 0xff;
                buf[8] = 0xff;
                buf[9] = 0xff;

                com1.Write(buf, 0, 10);
            }
            else if(RadioButton_FeedBack_Set.IsChecked==true)
            {
                // Feedback settings branch, saved as FeedBack_Mode and opening FeedBackWindow.
                INI.WriteIni("Choice_Window", "Mode", "FeedBack_Mode");
                INI.WriteIni("Choice_Window", "Version", this_driver_version);

                FeedBackWindow feedbackwindow = new FeedBackWindow(com1, this_driver_version);
                Hide();
                feedbackwindow.Show();

                buf[0] = 0x55;
                // 0x5A is shared by the feedback, PID and factory-reset choices. The frame alone
                // does not tell these three apart; only the window opened differs.
                buf[1] = 0x5A;

                buf[2] = 0xff;
                buf[3] = 0xff;
                buf[4] = 0xff;
                buf[5] = 0xff;
                buf[6] = 0xff;
                buf[7] = 0xff;
                buf[8] = 0xff;
                buf[9] = 0xff;

                com1.Write(buf, 0, 10);
            }
            else if (RadioButton_PID.IsChecked == true)
            {
                // PID branch. The local variable has the same name as its type; C# allows this,
                // and the Show call below binds to the variable because Show is an instance
                // method.
                INI.WriteIni("Choice_Window", "Mode", "PID_Mode");
                INI.WriteIni("Choice_Window", "Version", this_driver_version);

                PIDWindow PIDWindow = new PIDWindow(com1, this_driver_version);
                Hide();
                PIDWindow.Show();

                buf[0] = 0x55;
                // Same 0x5A second byte as the feedback and factory-reset branches.
                buf[1] = 0x5A;

                buf[2] = 0xff;
                buf[3] = 0xff;
                buf[4] = 0xff;
                buf[5] = 0xff;
                buf[6] = 0xff;
                buf[7] = 0xff;
                buf[8] = 0xff;
                buf[9] = 0xff;

                com1.Write(buf, 0, 10);
            }
            else if(RadioButton_Factory_Reset.IsChecked==true)
            {
                // Factory reset branch, saved as Factory_Reset_Mode. It only opens
                // FactoryResetWindow and sends the frame; nothing in this handler asks for
                // confirmation.
                INI.WriteIni("Choice_Window", "Mode", "Factory_Reset_Mode");
                INI.WriteIni("Choice_Window", "Version", this_driver_version);

                FactoryResetWindow factoryresetwindow = new FactoryResetWindow(com1, this_driver_version);
                Hide();
                factoryresetwindow.Show();

                buf[0] = 0x55;
                // Same 0x5A second byte as the feedback and PID branches.
                buf[1] = 0x5A;

                buf[2] = 0xff;
                buf[3] = 0xff;
                buf[4] = 0xff;
                buf[5] = 0xff;
                buf[6] = 0xff;
                buf[7] = 0xff;
                buf[8] = 0xff;
                buf[9] = 0xff;

                com1.Write(buf, 0, 10);
            }
           else if(RadioButton_Stall_Protection.IsChecked==true)
            {
                // Stall protection branch, saved as Stall_Protection_Mode.
                INI.WriteIni("Choice_Window", "Mode", "Stall_Protection_Mode");
                INI.WriteIni("Choice_Window", "Version", this_driver_version);

                StallProtectionWindow stallprotectionwindow = new StallProtectionWindow(com1, this_driver_version);
                Hide();
                stallprotectionwindow.Show();

                buf[0] = 0x55;
                // 0x4A is the lowest second byte used by any choice in this handler.
                buf[1] = 0x4A;

                buf[2] = 0xff;
                buf[3] = 0xff;
                buf[4] = 0xff;
                buf[5] = 0xff;
                buf[6] = 0xff;
                buf[7] = 0xff;
                buf[8] = 0xff;
                buf[9] = 0xff;

                com1.Write(buf, 0, 10);
            }
            else if(RadioButton_BaudRate.IsChecked==true)
            {
                // Baud rate branch, saved as BaudRate_Mode. The BaudRate property of com1 is not
                // changed here; the new window receives the port as it is.
                INI.WriteIni("Choice_Window", "Mode", "BaudRate_Mode");
                INI.WriteIni("Choice_Window", "Version", this_driver_version);

                BaudRateSetWindow baudrateSetwindow = new BaudRateSetWindow(com1, this_driver_version);
                Hide();
                baudrateSetwindow.Show();

                buf[0] = 0x55;
                // 0x5E is the second byte for the baud rate choice.
                buf[1] = 0x5E;

                buf[2] = 0xff;
                buf[3] = 0xff;
                buf[4] = 0xff;
                buf[5] = 0xff;
                buf[6] = 0xff;
                buf[7] = 0xff;
                buf[8] = 0xff;
                buf[9] = 0xff;

                com1.Write(buf, 0, 10);
            }
            else if(RadioButton_CTL_Port.IsChecked==true)
            {
                // CTL port branch. The button is hidden for versions RMDS-101, 103, 104 and 106,
                // so a click reaches this branch only for other versions.
                INI.WriteIni("Choice_Window", "Mode", "CTL_Mode");
                INI.WriteIni("Choice_Window", "Version", this_driver_version);

                CtlPortSetWindow ctlportSetwindow = new CtlPortSetWindow(com1, this_driver_version);
                Hide();
                ctlportSetwindow.Show();

                buf[0] = 0x55;
                // 0x4E is the second byte for the CTL port choice.
                buf[1] = 0x4E;

                buf[2] = 0xff;
                buf[3] = 0xff;
                buf[4] = 0xff;
                buf[5] = 0xff;
                buf[6] = 0xff;
                buf[7] = 0xff;
                buf[8] = 0xff;
                buf[9] = 0xff;

                com1.Write(buf, 0, 10);
            }
            else if(RadioButton_AIN_Port.IsChecked==true)
            {
                // AIN port branch. The button is hidden for versions RMDS-101, 102, 103, 105, 106,
                // 107, 201 and 301, so among the listed versions only RMDS-104, 108, 302, 303 and
                // 40x, or an unlisted version, can pick it.
                INI.WriteIni("Choice_Window", "Mode", "AIN_Mode");
                INI.WriteIni("Choice_Window", "Version", this_driver_version);

                AinPortSetWindow ainportsetwindow = new AinPortSetWindow(com1, this_driver_version);
                Hide();
                ainportsetwindow.Show();

                buf[0] = 0x55;
                // 0x4D is the second byte for the AIN port choice.
                buf[1] = 0x4D;

                buf[2] = 0xff;
                buf[3] = 0xff;
                buf[4] = 0xff;
                buf[5] = 0xff;
                buf[6] = 0xff;
                buf[7] = 0xff;
                buf[8] = 0xff;
                buf[9] = 0xff;

                com1.Write(buf, 0, 10);
            }
            else if(RadioButton_Version_Info.IsChecked==true)
            {
                // Version info branch, saved as Version_Info_Mode.
                INI.WriteIni("Choice_Window", "Mode", "Version_Info_Mode");
                INI.WriteIni("Choice_Window", "Version", this_driver_version);

                VersionInfoWindow versioninfowindow = new VersionInfoWindow(com1, this_driver_version);
                Hide();
                versioninfowindow.Show();

                buf[0] = 0x55;
                // 0x70 is the only second byte in this class outside the range 0x4A to 0x5F.
                buf[1] = 0x70;

                buf[2] = 0xff;
                buf[3] = 0xff;
                buf[4] = 0xff;
                buf[5] = 0xff;
                buf[6] = 0xff;
                buf[7] = 0xff;
                buf[8] = 0xff;
                buf[9] = 0xff;

                com1.Write(buf, 0, 10);
            }
            else if(RadioButton_Number.IsChecked==true)
            {
                // Number branch, saved as Number_Mode. The button is hidden only for version
                // RMDS-105.
                INI.WriteIni("Choice_Window", "Mode", "Number_Mode");
                INI.WriteIni("Choice_Window", "Version", this_driver_version);

                NumberWindow numberwindow = new NumberWindow(com1, this_driver_version);
                Hide();
                numberwindow.Show();

                buf[0] = 0x55;
                // 0x5B is the second byte for the Number choice.
                buf[1] = 0x5B;

                buf[2] = 0xff;
                buf[3] = 0xff;
                buf[4] = 0xff;
                buf[5] = 0xff;
                buf[6] = 0xff;
                buf[7] = 0xff;
                buf[8] = 0xff;
                buf[9] = 0xff;

                com1.Write(buf, 0, 10);
            }
            else if (RadioButton_Download.IsChecked == true)
            {
                // Download branch, saved as Download_Mode. It is tested last, so it acts only when
                // no earlier button is checked.
                INI.WriteIni("Choice_Window", "Mode", "Download_Mode");
                INI.WriteIni("Choice_Window", "Version", this_driver_version);

                DownloadWindow downloadwindow = new DownloadWindow(com1, this_driver_version);
                Hide();
                downloadwindow.Show();

                buf[0] = 0x55;
                // 0x5F is the second byte for the Download choice.
                buf[1] = 0x5F;

                buf[2] = 0xff;
                buf[3] = 0xff;
                buf[4] = 0xff;
                buf[5] = 0xff;
                buf[6] = 0xff;
                buf[7] = 0xff;
                buf[8] = 0xff;
                buf[9] = 0xff;

                // Last write of this handler. After it, this window stays hidden and the new
                // window drives the port.
                com1.Write(buf, 0, 10);
            }
        }

        /// <summary>
        /// Runs when this window is unloaded, for example when it is closed; hiding it in
        /// Button_Choice_Click does not unload it. It writes the same 0x55 0x55 frame as Loaded and
        /// then ends the whole process, so any window opened from here ends with it.
        /// </summary>
        private void ChoiceWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // buf may still hold a choice frame from Button_Choice_Click, so bytes 0 and 1 are
            // rewritten before sending.
            buf[0] = 0x55;
            buf[1] = 0x55;

            buf[2] = 0xff;
            buf[3] = 0xff;
            buf[4] = 0xff;
            buf[5] = 0xff;
            buf[6] = 0xff;
            buf[7] = 0xff;
            buf[8] = 0xff;
            buf[9] = 0xff;

            // The write comes before Exit so the frame is handed to the port first. If Write
            // throws, this handler never reaches Exit.
            com1.Write(buf, 0, 10);

            // Environment.Exit ends the process with the current exit code directly, rather than
            // letting the other open windows close one by one through WPF.
            Environment.Exit(Environment.ExitCode);
        }
        #region RadioButton_Set

        /// <summary>
        /// Each of the twenty option handlers sets the Foreground of all twenty option buttons: red
        /// for its own button and black for the rest, so exactly one button is highlighted after
        /// any check. A new option button must be added to every handler, or it keeps whatever
        /// colour it last had.
        /// </summary>
        private void RadioButton_PWM_Mode_1_Checked(object sender, RoutedEventArgs e)
        {
            // Brushes.Red and Brushes.Black are shared, frozen WPF brushes, so these assignments
            // create no new brush objects.
            RadioButton_PWM_Mode_1.Foreground = Brushes.Red;
            RadioButton_PWM_Mode_2.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_3.Foreground = Brushes.Black;
            RadioButton_PWM_Current_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Position_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Download.Foreground = Brushes.Black;
            RadioButton_Version_Info.Foreground = Brushes.Black;
            RadioButton_Factory_Reset.Foreground = Brushes.Black;
            RadioButton_FeedBack_Set.Foreground = Brushes.Black;
            RadioButton_PID.Foreground = Brushes.Black;
            RadioButton_Number.Foreground = Brushes.Black;
            RadioButton_BaudRate.Foreground = Brushes.Black;
            RadioButton_Stall_Protection.Foreground = Brushes.Black;
            RadioButton_CTL_Port.Foreground = Brushes.Black;
            RadioButton_AIN_Port.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Highlights only the PWM mode 2 button. Choosing it then sends second byte 0x56.
        /// </summary>
        private void RadioButton_PWM_Mode_2_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Mode_1.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_2.Foreground = Brushes.Red;
            RadioButton_PWM_Mode_3.Foreground = Brushes.Black;
            RadioButton_PWM_Current_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Position_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Download.Foreground = Brushes.Black;
            RadioButton_Version_Info.Foreground = Brushes.Black;
            RadioButton_Factory_Reset.Foreground = Brushes.Black;
            RadioButton_FeedBack_Set.Foreground = Brushes.Black;
            RadioButton_PID.Foreground = Brushes.Black;
            RadioButton_Number.Foreground = Brushes.Black;
            RadioButton_BaudRate.Foreground = Brushes.Black;
            RadioButton_Stall_Protection.Foreground = Brushes.Black;
            RadioButton_CTL_Port.Foreground = Brushes.Black;
            RadioButton_AIN_Port.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Highlights only the PWM mode 3 button. Choosing it then sends second byte 0x4F.
        /// </summary>
        private void RadioButton_PWM_Mode_3_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Mode_1.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_2.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_3.Foreground = Brushes.Red;
            RadioButton_PWM_Current_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Position_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Download.Foreground = Brushes.Black;
            RadioButton_Version_Info.Foreground = Brushes.Black;
            RadioButton_Factory_Reset.Foreground = Brushes.Black;
            RadioButton_FeedBack_Set.Foreground = Brushes.Black;
            RadioButton_PID.Foreground = Brushes.Black;
            RadioButton_Number.Foreground = Brushes.Black;
            RadioButton_BaudRate.Foreground = Brushes.Black;
            RadioButton_Stall_Protection.Foreground = Brushes.Black;
            RadioButton_CTL_Port.Foreground = Brushes.Black;
            RadioButton_AIN_Port.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Highlights only the PWM current button. Choosing it then sends second byte 0x54.
        /// </summary>
        private void RadioButton_PWM_Current_Mode_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Mode_1.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_2.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_3.Foreground = Brushes.Black;
            RadioButton_PWM_Current_Mode.Foreground = Brushes.Red;
            RadioButton_PWM_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Position_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Download.Foreground = Brushes.Black;
            RadioButton_Version_Info.Foreground = Brushes.Black;
            RadioButton_Factory_Reset.Foreground = Brushes.Black;
            RadioButton_FeedBack_Set.Foreground = Brushes.Black;
            RadioButton_PID.Foreground = Brushes.Black;
            RadioButton_Number.Foreground = Brushes.Black;
            RadioButton_BaudRate.Foreground = Brushes.Black;
            RadioButton_Stall_Protection.Foreground = Brushes.Black;
            RadioButton_CTL_Port.Foreground = Brushes.Black;
            RadioButton_AIN_Port.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Highlights only the PWM velocity button. Choosing it then sends second byte 0x58.
        /// </summary>
        private void RadioButton_PWM_Velocity_Mode_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Mode_1.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_2.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_3.Foreground = Brushes.Black;
            RadioButton_PWM_Current_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Mode.Foreground = Brushes.Red;
            RadioButton_PWM_Position_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Download.Foreground = Brushes.Black;
            RadioButton_Version_Info.Foreground = Brushes.Black;
            RadioButton_Factory_Reset.Foreground = Brushes.Black;
            RadioButton_FeedBack_Set.Foreground = Brushes.Black;
            RadioButton_PID.Foreground = Brushes.Black;
            RadioButton_Number.Foreground = Brushes.Black;
            RadioButton_BaudRate.Foreground = Brushes.Black;
            RadioButton_Stall_Protection.Foreground = Brushes.Black;
            RadioButton_CTL_Port.Foreground = Brushes.Black;
            RadioButton_AIN_Port.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Highlights only the PWM position button. Choosing it then sends second byte 0x53.
        /// </summary>
        private void RadioButton_PWM_Position_Mode_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Mode_1.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_2.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_3.Foreground = Brushes.Black;
            RadioButton_PWM_Current_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Position_Mode.Foreground = Brushes.Red;
            RadioButton_PWM_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Download.Foreground = Brushes.Black;
            RadioButton_Version_Info.Foreground = Brushes.Black;
            RadioButton_Factory_Reset.Foreground = Brushes.Black;
            RadioButton_FeedBack_Set.Foreground = Brushes.Black;
            RadioButton_PID.Foreground = Brushes.Black;
            RadioButton_Number.Foreground = Brushes.Black;
            RadioButton_BaudRate.Foreground = Brushes.Black;
            RadioButton_Stall_Protection.Foreground = Brushes.Black;
            RadioButton_CTL_Port.Foreground = Brushes.Black;
            RadioButton_AIN_Port.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Highlights only the PWM velocity-position button. Choosing it then sends second byte
        /// 0x59.
        /// </summary>
        private void RadioButton_PWM_Velocity_Position_Mode_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Mode_1.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_2.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_3.Foreground = Brushes.Black;
            RadioButton_PWM_Current_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Position_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Position_Mode.Foreground = Brushes.Red;
            RadioButton_Current_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Download.Foreground = Brushes.Black;
            RadioButton_Version_Info.Foreground = Brushes.Black;
            RadioButton_Factory_Reset.Foreground = Brushes.Black;
            RadioButton_FeedBack_Set.Foreground = Brushes.Black;
            RadioButton_PID.Foreground = Brushes.Black;
            RadioButton_Number.Foreground = Brushes.Black;
            RadioButton_BaudRate.Foreground = Brushes.Black;
            RadioButton_Stall_Protection.Foreground = Brushes.Black;
            RadioButton_CTL_Port.Foreground = Brushes.Black;
            RadioButton_AIN_Port.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Highlights only the current velocity button. Choosing it then sends second byte 0x52.
        /// </summary>
        private void RadioButton_Current_Velocity_Mode_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Mode_1.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_2.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_3.Foreground = Brushes.Black;
            RadioButton_PWM_Current_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Position_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Mode.Foreground = Brushes.Red;
            RadioButton_Current_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Download.Foreground = Brushes.Black;
            RadioButton_Version_Info.Foreground = Brushes.Black;
            RadioButton_Factory_Reset.Foreground = Brushes.Black;
            RadioButton_FeedBack_Set.Foreground = Brushes.Black;
            RadioButton_PID.Foreground = Brushes.Black;
            RadioButton_Number.Foreground = Brushes.Black;
            RadioButton_BaudRate.Foreground = Brushes.Black;
            RadioButton_Stall_Protection.Foreground = Brushes.Black;
            RadioButton_CTL_Port.Foreground = Brushes.Black;
            RadioButton_AIN_Port.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Highlights only the current position button. Choosing it then sends second byte 0x51.
        /// </summary>
        private void RadioButton_Current_Position_Mode_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Mode_1.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_2.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_3.Foreground = Brushes.Black;
            RadioButton_PWM_Current_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Position_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Position_Mode.Foreground = Brushes.Red;
            RadioButton_Current_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Download.Foreground = Brushes.Black;
            RadioButton_Version_Info.Foreground = Brushes.Black;
            RadioButton_Factory_Reset.Foreground = Brushes.Black;
            RadioButton_FeedBack_Set.Foreground = Brushes.Black;
            RadioButton_PID.Foreground = Brushes.Black;
            RadioButton_Number.Foreground = Brushes.Black;
            RadioButton_BaudRate.Foreground = Brushes.Black;
            RadioButton_Stall_Protection.Foreground = Brushes.Black;
            RadioButton_CTL_Port.Foreground = Brushes.Black;
            RadioButton_AIN_Port.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Highlights only the current velocity-position button. Choosing it then sends second byte
        /// 0x50.
        /// </summary>
        private void RadioButton_Current_Velocity_Position_Mode_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Mode_1.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_2.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_3.Foreground = Brushes.Black;
            RadioButton_PWM_Current_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Position_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Position_Mode.Foreground = Brushes.Red;
            RadioButton_Download.Foreground = Brushes.Black;
            RadioButton_Version_Info.Foreground = Brushes.Black;
            RadioButton_Factory_Reset.Foreground = Brushes.Black;
            RadioButton_FeedBack_Set.Foreground = Brushes.Black;
            RadioButton_PID.Foreground = Brushes.Black;
            RadioButton_Number.Foreground = Brushes.Black;
            RadioButton_BaudRate.Foreground = Brushes.Black;
            RadioButton_Stall_Protection.Foreground = Brushes.Black;
            RadioButton_CTL_Port.Foreground = Brushes.Black;
            RadioButton_AIN_Port.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Highlights only the Download button. Choosing it then sends second byte 0x5F.
        /// </summary>
        private void RadioButton_Download_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Mode_1.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_2.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_3.Foreground = Brushes.Black;
            RadioButton_PWM_Current_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Position_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Download.Foreground = Brushes.Red;
            RadioButton_Version_Info.Foreground = Brushes.Black;
            RadioButton_Factory_Reset.Foreground = Brushes.Black;
            RadioButton_FeedBack_Set.Foreground = Brushes.Black;
            RadioButton_PID.Foreground = Brushes.Black;
            RadioButton_Number.Foreground = Brushes.Black;
            RadioButton_BaudRate.Foreground = Brushes.Black;
            RadioButton_Stall_Protection.Foreground = Brushes.Black;
            RadioButton_CTL_Port.Foreground = Brushes.Black;
            RadioButton_AIN_Port.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Highlights only the version info button. Choosing it then sends second byte 0x70.
        /// </summary>
        private void RadioButton_Version_Info_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Mode_1.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_2.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_3.Foreground = Brushes.Black;
            RadioButton_PWM_Current_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Position_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Download.Foreground = Brushes.Black;
            RadioButton_Version_Info.Foreground = Brushes.Red;
            RadioButton_Factory_Reset.Foreground = Brushes.Black;
            RadioButton_FeedBack_Set.Foreground = Brushes.Black;
            RadioButton_PID.Foreground = Brushes.Black;
            RadioButton_Number.Foreground = Brushes.Black;
            RadioButton_BaudRate.Foreground = Brushes.Black;
            RadioButton_Stall_Protection.Foreground = Brushes.Black;
            RadioButton_CTL_Port.Foreground = Brushes.Black;
            RadioButton_AIN_Port.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Highlights only the factory reset button. Choosing it then sends second byte 0x5A.
        /// </summary>
        private void RadioButton_Factory_Reset_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Mode_1.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_2.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_3.Foreground = Brushes.Black;
            RadioButton_PWM_Current_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Position_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Download.Foreground = Brushes.Black;
            RadioButton_Version_Info.Foreground = Brushes.Black;
            RadioButton_Factory_Reset.Foreground = Brushes.Red;
            RadioButton_FeedBack_Set.Foreground = Brushes.Black;
            RadioButton_PID.Foreground = Brushes.Black;
            RadioButton_Number.Foreground = Brushes.Black;
            RadioButton_BaudRate.Foreground = Brushes.Black;
            RadioButton_Stall_Protection.Foreground = Brushes.Black;
            RadioButton_CTL_Port.Foreground = Brushes.Black;
            RadioButton_AIN_Port.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Highlights only the feedback button. Choosing it then sends second byte 0x5A.
        /// </summary>
        private void RadioButton_FeedBack_Set_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Mode_1.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_2.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_3.Foreground = Brushes.Black;
            RadioButton_PWM_Current_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Position_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Download.Foreground = Brushes.Black;
            RadioButton_Version_Info.Foreground = Brushes.Black;
            RadioButton_Factory_Reset.Foreground = Brushes.Black;
            RadioButton_FeedBack_Set.Foreground = Brushes.Red;
            RadioButton_PID.Foreground = Brushes.Black;
            RadioButton_Number.Foreground = Brushes.Black;
            RadioButton_BaudRate.Foreground = Brushes.Black;
            RadioButton_Stall_Protection.Foreground = Brushes.Black;
            RadioButton_CTL_Port.Foreground = Brushes.Black;
            RadioButton_AIN_Port.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Highlights only the PID button. Choosing it then sends second byte 0x5A.
        /// </summary>
        private void RadioButton_PID_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Mode_1.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_2.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_3.Foreground = Brushes.Black;
            RadioButton_PWM_Current_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Position_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Download.Foreground = Brushes.Black;
            RadioButton_Version_Info.Foreground = Brushes.Black;
            RadioButton_Factory_Reset.Foreground = Brushes.Black;
            RadioButton_FeedBack_Set.Foreground = Brushes.Black;
            RadioButton_PID.Foreground = Brushes.Red;
            RadioButton_Number.Foreground = Brushes.Black;
            RadioButton_BaudRate.Foreground = Brushes.Black;
            RadioButton_Stall_Protection.Foreground = Brushes.Black;
            RadioButton_CTL_Port.Foreground = Brushes.Black;
            RadioButton_AIN_Port.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Highlights only the Number button, which is hidden for RMDS-105. Choosing it then sends
        /// second byte 0x5B.
        /// </summary>
        private void RadioButton_Number_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Mode_1.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_2.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_3.Foreground = Brushes.Black;
            RadioButton_PWM_Current_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Position_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Download.Foreground = Brushes.Black;
            RadioButton_Version_Info.Foreground = Brushes.Black;
            RadioButton_Factory_Reset.Foreground = Brushes.Black;
            RadioButton_FeedBack_Set.Foreground = Brushes.Black;
            RadioButton_PID.Foreground = Brushes.Black;
            RadioButton_Number.Foreground = Brushes.Red;
            RadioButton_BaudRate.Foreground = Brushes.Black;
            RadioButton_Stall_Protection.Foreground = Brushes.Black;
            RadioButton_CTL_Port.Foreground = Brushes.Black;
            RadioButton_AIN_Port.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Highlights only the baud rate button. Choosing it then sends second byte 0x5E.
        /// </summary>
        private void RadioButton_BaudRate_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Mode_1.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_2.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_3.Foreground = Brushes.Black;
            RadioButton_PWM_Current_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Position_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Download.Foreground = Brushes.Black;
            RadioButton_Version_Info.Foreground = Brushes.Black;
            RadioButton_Factory_Reset.Foreground = Brushes.Black;
            RadioButton_FeedBack_Set.Foreground = Brushes.Black;
            RadioButton_PID.Foreground = Brushes.Black;
            RadioButton_Number.Foreground = Brushes.Black;
            RadioButton_BaudRate.Foreground = Brushes.Red;
            RadioButton_Stall_Protection.Foreground = Brushes.Black;
            RadioButton_CTL_Port.Foreground = Brushes.Black;
            RadioButton_AIN_Port.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Highlights only the stall protection button. Choosing it then sends second byte 0x4A.
        /// </summary>
        private void RadioButton_Stall_Protection_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Mode_1.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_2.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_3.Foreground = Brushes.Black;
            RadioButton_PWM_Current_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Position_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Download.Foreground = Brushes.Black;
            RadioButton_Version_Info.Foreground = Brushes.Black;
            RadioButton_Factory_Reset.Foreground = Brushes.Black;
            RadioButton_FeedBack_Set.Foreground = Brushes.Black;
            RadioButton_PID.Foreground = Brushes.Black;
            RadioButton_Number.Foreground = Brushes.Black;
            RadioButton_BaudRate.Foreground = Brushes.Black;
            RadioButton_Stall_Protection.Foreground = Brushes.Red;
            RadioButton_CTL_Port.Foreground = Brushes.Black;
            RadioButton_AIN_Port.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Highlights only the CTL port button. Choosing it then sends second byte 0x4E.
        /// </summary>
        private void RadioButton_CTL_Port_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Mode_1.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_2.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_3.Foreground = Brushes.Black;
            RadioButton_PWM_Current_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Position_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Download.Foreground = Brushes.Black;
            RadioButton_Version_Info.Foreground = Brushes.Black;
            RadioButton_Factory_Reset.Foreground = Brushes.Black;
            RadioButton_FeedBack_Set.Foreground = Brushes.Black;
            RadioButton_PID.Foreground = Brushes.Black;
            RadioButton_Number.Foreground = Brushes.Black;
            RadioButton_BaudRate.Foreground = Brushes.Black;
            RadioButton_Stall_Protection.Foreground = Brushes.Black;
            RadioButton_CTL_Port.Foreground = Brushes.Red;
            RadioButton_AIN_Port.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Highlights only the AIN port button. Choosing it then sends second byte 0x4D.
        /// </summary>
        private void RadioButton_AIN_Port_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Mode_1.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_2.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_3.Foreground = Brushes.Black;
            RadioButton_PWM_Current_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Position_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Download.Foreground = Brushes.Black;
            RadioButton_Version_Info.Foreground = Brushes.Black;
            RadioButton_Factory_Reset.Foreground = Brushes.Black;
            RadioButton_FeedBack_Set.Foreground = Brushes.Black;
            RadioButton_PID.Foreground = Brushes.Black;
            RadioButton_Number.Foreground = Brushes.Black;
            RadioButton_BaudRate.Foreground = Brushes.Black;
            RadioButton_Stall_Protection.Foreground = Brushes.Black;
            RadioButton_CTL_Port.Foreground = Brushes.Black;
            RadioButton_AIN_Port.Foreground = Brushes.Red;
        }

        /// <summary>
        /// Sets all twenty buttons to black and none to red, so when this runs the highlight is
        /// cleared entirely. No RadioButton_Hall_Sensor is among the buttons this class colours,
        /// checks, hides or tests in Button_Choice_Click.
        /// </summary>
        private void RadioButton_Hall_Sensor_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton_PWM_Mode_1.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_2.Foreground = Brushes.Black;
            RadioButton_PWM_Mode_3.Foreground = Brushes.Black;
            RadioButton_PWM_Current_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Position_Mode.Foreground = Brushes.Black;
            RadioButton_PWM_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Current_Velocity_Position_Mode.Foreground = Brushes.Black;
            RadioButton_Download.Foreground = Brushes.Black;
            RadioButton_Version_Info.Foreground = Brushes.Black;
            RadioButton_Factory_Reset.Foreground = Brushes.Black;
            RadioButton_FeedBack_Set.Foreground = Brushes.Black;
            RadioButton_PID.Foreground = Brushes.Black;
            RadioButton_Number.Foreground = Brushes.Black;
            RadioButton_BaudRate.Foreground = Brushes.Black;
            RadioButton_Stall_Protection.Foreground = Brushes.Black;
            RadioButton_CTL_Port.Foreground = Brushes.Black;
            RadioButton_AIN_Port.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Restarts the program: it closes this window and then launches the executable that
        /// contains this code as a new process.
        /// </summary>
        private void Button_Restart_Click(object sender, RoutedEventArgs e)
        {
            // Closing this window unloads it, and its Unloaded handler sends the 0x55 0x55 frame
            // and ends this process with Environment.Exit.
            this.Close();
            // Location is the file path of the assembly holding this class, so the same program is
            // started, with no command-line arguments. When the new instance builds this window,
            // its constructor reads the INI again and preselects the last saved mode if the
            // version matches.
            System.Diagnostics.Process.Start(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }
        #endregion


        #endregion


    }
}
