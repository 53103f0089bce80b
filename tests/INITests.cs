/*
 * Checks INI against the one relative file the program uses: each test writes keys through
 * WriteIni and reads them back through ReadIni or the raw lines. xUnit builds a new class instance
 * for every test, so the constructor's delete runs before each one.
 */
using System.IO;
using SyvoRio;
using Xunit;

namespace SyvoRio.Tests
{
    /// <summary>
    /// The INI rules that MainWindow, ChoiceWindow and the mode windows rest on. The file is the
    /// relative one that the program uses, so each test starts without it.
    /// </summary>
    public class INITests
    {
        public INITests()
        {
            // File.Delete does not throw when the file is absent, so the first run needs no setup.
            File.Delete("RMDS_Debuger.ini");
        }

        [Fact]
        public void Missing_file_section_or_key_reads_empty()
        {
            Assert.Equal("", INI.ReadIni("Main_Window", "Choice"));
            INI.WriteIni("Main_Window", "COMx", "COM3");
            // The key exists only under Main_Window, and Find_Key searches just from a section's
            // header up to the next "[" line.
            Assert.Equal("", INI.ReadIni("Choice_Window", "COMx"));
            Assert.Equal("", INI.ReadIni("Main_Window", "Choice"));
        }

        [Fact]
        public void Written_value_reads_back_after_overwrite_and_from_the_file()
        {
            INI.WriteIni("Main_Window", "BaudRate", "115200");
            INI.WriteIni("Main_Window", "Choice", "RMDS-40x");
            // The existing BaudRate line is replaced in place, so the file keeps a single BaudRate
            // line.
            INI.WriteIni("Main_Window", "BaudRate", "9600");
            Assert.Equal("9600", INI.ReadIni("Main_Window", "BaudRate"));
            Assert.Equal("RMDS-40x", INI.ReadIni("Main_Window", "Choice"));
            Assert.Contains("BaudRate=9600", File.ReadAllLines("RMDS_Debuger.ini"));
        }

        [Fact]
        public void Sections_sharing_a_key_name_keep_their_own_values()
        {
            INI.WriteIni("PWM_Position_Mode", "PWM", "2500");
            INI.WriteIni("PWM_Velocity_Position_Mode", "PWM", "5000");
            // PWM_Position_Mode is no longer last here, so this key is inserted before the next
            // header rather than appended at the end.
            INI.WriteIni("PWM_Position_Mode", "LEFT_TOP", "-32000");
            INI.WriteIni("PWM_Position_Mode", "PWM", "100");
            Assert.Equal("100", INI.ReadIni("PWM_Position_Mode", "PWM"));
            Assert.Equal("-32000", INI.ReadIni("PWM_Position_Mode", "LEFT_TOP"));
            Assert.Equal("5000", INI.ReadIni("PWM_Velocity_Position_Mode", "PWM"));
            Assert.Equal("", INI.ReadIni("PWM_Velocity_Position_Mode", "LEFT_TOP"));
        }

        [Fact]
        public void DeleteSection_removes_only_its_own_section()
        {
            INI.WriteIni("Main_Window", "Choice", "RMDS-101");
            INI.WriteIni("PWM_Position_Mode", "LEFT_TOP", "-32000");
            INI.WriteIni("Choice_Window", "Mode", "PWM_Mode_1");
            // Removal stops at the next "[" line, so Choice_Window's header and key remain.
            INI.DeleteSection("PWM_Position_Mode");
            Assert.Equal("", INI.ReadIni("PWM_Position_Mode", "LEFT_TOP"));
            Assert.Equal("RMDS-101", INI.ReadIni("Main_Window", "Choice"));
            Assert.Equal("PWM_Mode_1", INI.ReadIni("Choice_Window", "Mode"));
        }
    }
}
