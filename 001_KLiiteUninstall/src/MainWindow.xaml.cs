/*
 * Removes a codec pack installed under Program Files\KLite while a WPF window shows a row of dots
 * that grows and shrinks. The constructor starts a 500 ms DispatcherTimer, which redraws the dot
 * text on the UI thread, and a separate worker thread that runs ThreadFunction. The worker writes
 * a .reg file chosen by IsXP and an unregister batch file into the KLite folder and runs each
 * through ExecuteProcess, which blocks until the child exits. On Windows version 6.1 it also takes
 * ownership of the DirectShow Preferred keys, rewrites their values and hands ownership back. It
 * then deletes the helper files and the folder and marshals Close back to the UI thread.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Threading;
using System.Management;

namespace KLiiteUninstall
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Number of dots the next tick draws. It starts at 1, each tick adds one after drawing,
        /// and the tick resets it before it can draw more than maxDotCount.
        /// </summary>
        uint dotCount=1;
        /// <summary>
        /// Upper bound on the dot count. The tick compares with greater-than, so the value itself
        /// is still drawn.
        /// </summary>
        uint maxDotCount = 6;
        /// <summary>
        /// Created on the UI thread in the constructor, so its Tick handler runs on that thread and
        /// may set showText.Text directly without marshalling.
        /// </summary>
        DispatcherTimer _showTextTimer;

        /// <summary>
        /// Builds the window, then starts the dot animation and the uninstall worker. No work
        /// happens on the UI thread beyond these steps.
        /// </summary>
        public MainWindow()
        {
            // Must run before the timer starts, because the tick handler writes to the showText
            // element that this call creates.
            InitializeComponent();
            
            // DispatcherTimer is used rather than a thread timer so that ticks arrive on the UI
            // thread that owns showText.
            _showTextTimer = new DispatcherTimer();
            // 500 ms per step. With six dot lengths, one full cycle of the animation takes 3
            // seconds.
            _showTextTimer.Interval = TimeSpan.FromMilliseconds(500);
            _showTextTimer.Tick += _showTextTimer_Tick; 

            // The thread is left as a foreground thread, so the process keeps running until
            // ThreadFunction returns, even after the window closes.
            Thread th = new Thread(new ThreadStart(ThreadFunction));

            // The timer starts before the worker so the dots already move during the worker's
            // initial 2 second pause.
            _showTextTimer.Start();

            // From here on, all uninstall work and its message boxes run on this worker thread.
            // Any call that touches the window goes through Dispatcher.
            th.Start();
        }
        /// <summary>
        /// Cycles the text through 1 to 6 dots, one step every 500 ms. For example, dotCount = 1
        /// gives ".", dotCount = 6 gives "......", and then dotCount = 7 wraps back to 1. A full
        /// cycle therefore takes 3 seconds.
        /// </summary>
        private void _showTextTimer_Tick(Object sender, EventArgs e)
        {
            // Seeds the first dot. The loop below then appends dotCount - 1 more, so dotCount = 4
            // gives "....".
            String text = ".";
            // The reset happens before building the text, so dotCount never shows more than
            // maxDotCount dots even though it briefly reaches maxDotCount + 1.
            if (dotCount > maxDotCount)
            {
                // A reset only happens on the tick after six dots were shown, when dotCount has
                // reached 7.
                dotCount = 1;
            }
            // The loop runs dotCount - 1 times. For dotCount = 1 it does not run at all and the
            // text stays a single dot.
            for (int j = 1; j < dotCount; j++)
            {
                text += ".";
            }
            // The counter is advanced after building the text, so the value drawn is the one
            // checked above.
            dotCount++;
            // Safe to set here because DispatcherTimer raises Tick on the UI thread.
            showText.Text = text;
        }
        /// <summary>
        /// Runs on the worker thread. It checks for the KLite folder, then runs the whole uninstall
        /// inside one try, so the first exception skips every later step, including file and folder
        /// deletion. Each branch ends by closing the window through the dispatcher.
        /// </summary>
        public void ThreadFunction()
        {
            // A fixed 2000 ms pause before any check or change, during which only the dot
            // animation runs.
            Thread.Sleep(2000);
            // The Program Files path depends on the process bitness: a 32-bit process on 64-bit
            // Windows gets the x86 Program Files folder. The same path is used for the batch
            // placeholder below.
            string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            //unInstall KLIte
            string targetPath = Path.Combine(programFiles, "KLite");
            // IsKLiteExist builds the same Program Files\KLite path, so this branch runs only when
            // targetPath exists as a directory.
            if (IsKLiteExist() == true)
            {
                // Steps run in a fixed order: write and run the unregister batch, import the .reg
                // file, optionally repair the DirectShow keys, delete helper files, then delete
                // the folder.
                try
                {
                    //删除注册表
                    #region Registry
                    string PreparationAppPath = "<PreparationAppPath>";

                    // Registry script in regedit import format. The header line is required for
                    // import. A bracketed path starting with "-" deletes that whole key, and a
                    // quoted "name"=- line deletes one value under the preceding key.
                    string UnInstallKliteWinXpReg =
@"Windows Registry Editor Version 5.00
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.rmvb]
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.flv]
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.mp4]
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.wmv]
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.mpg]
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.3gp]
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.mkv]
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.mov]
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.avi]
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.mp3]
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.wav]
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.wma]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.m2v\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.m2v\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{0180E49C-13BF-46DB-9AFD-9F52292E1C22}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{083863F1-70DE-11d0-BD40-00A0C911CE86}\Instance\{171252A0-8820-4AFE-9DF8-5C92B2D66B04}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{083863F1-70DE-11d0-BD40-00A0C911CE86}\Instance\{93A22E7A-5091-45EF-BA61-6DA26156A5D0}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{083863F1-70DE-11d0-BD40-00A0C911CE86}\Instance\{9852A670-F845-491B-9BE6-EBD841B8A613}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{083863F1-70DE-11d0-BD40-00A0C911CE86}\Instance\{B98D13E7-55DB-4385-A33D-09FD1BA26338}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{083863F1-70DE-11d0-BD40-00A0C911CE86}\Instance\{E8E73B6B-4CB3-44A4-BE99-4F7BCB96E491}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{083863F1-70DE-11d0-BD40-00A0C911CE86}\Instance\{EE30215D-164F-4A92-A4EB-9D4C13390F9F}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{171252A0-8820-4AFE-9DF8-5C92B2D66B04}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{20ED4A03-6AFD-4FD9-980B-2F6143AA0892}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{278407C2-558C-4BED-83A0-B6FA454200BD}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{2D4D6F88-8B41-40A2-B297-3D722816648B}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{2D8F1801-A70D-48F4-B76B-7F5AE022AB54}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{485CACED-6741-457A-84A2-41FD70C28E3E}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{525F116F-04AD-40A2-AE2F-A0C4E1AFEF98}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{56904B22-091C-4459-A2E6-B1F4F946B55F}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{60765CF5-01C2-4EE7-A44B-C791CF25FEA0}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{93A22E7A-5091-45EF-BA61-6DA26156A5D0}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{9852A670-F845-491B-9BE6-EBD841B8A613}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{A19DE2F2-2F74-4927-8436-61129D26C141}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{A8B25C0E-0894-4531-B668-AB1599FAF7F6}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{ACE4747B-35BD-4E97-9DD7-1D4245B0695C}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{B98D13E7-55DB-4385-A33D-09FD1BA26338}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{BD72668E-6BFF-4CD1-8480-D465708B336B}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{C2D6D98F-09CA-4524-AF64-1049B5665C9C}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{c5aec3ec-e812-4677-a9a7-4fee1f9aa000}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{C89FC33C-E60A-4C97-BEF4-ACC5762B6404}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{CE77C59C-CFD2-429F-868C-8B04D23F94CA}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{E8E73B6B-4CB3-44A4-BE99-4F7BCB96E491}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{EE30215D-164F-4A92-A4EB-9D4C13390F9F}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{F544E0F5-CA3C-47EA-A64D-35FCF1602396}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\KLCodecPack]
[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\SharedDLLs]
""C:\\WINDOWS\\system32\\unrar.dll""=-
[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Shell Extensions\Approved]
""{c5aec3ec-e812-4677-a9a7-4fee1f9aa000}""=-
";

                    // Same format as the other script, with more per-extension ShellEx keys plus
                    // matching deletions under the Wow6432Node branches and their Approved and
                    // SharedDLLs values.
                    string UnInstallKliteWin7Reg =
@"Windows Registry Editor Version 5.00
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.rmvb]
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.flv]
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.mp4]
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.wmv]
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.mpg]
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.3gp]
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.mkv]
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.mov]
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.avi]
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.mp3]
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.wav]
[-HKEY_CURRENT_USER\Software\Microsoft\MediaPlayer\Player\Extensions\.wma]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.3g2\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.3g2\ShellEx\{e357fccd-a995-4576-b01f-234630154e96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.3gp\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.3gp\ShellEx\{e357fccd-a995-4576-b01f-234630154e96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.3gp2\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.3gp2\ShellEx\{e357fccd-a995-4576-b01f-234630154e96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.3gpp\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.3gpp\ShellEx\{e357fccd-a995-4576-b01f-234630154e96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.amv\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.amv\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.ape\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.ape\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.divx\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.divx\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.dv\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.dv\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.evo\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.evo\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.f4v\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.f4v\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.flac\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.flac\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.flv\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.flv\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.hdmov\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.hdmov\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.M2T\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.M2T\ShellEx\{e357fccd-a995-4576-b01f-234630154e96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.M2TS\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.M2TS\ShellEx\{e357fccd-a995-4576-b01f-234630154e96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.M2V\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.M2V\ShellEx\{e357fccd-a995-4576-b01f-234630154e96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.m4v\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.m4v\ShellEx\{e357fccd-a995-4576-b01f-234630154e96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.mka\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.mka\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.mkv\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.mkv\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.mp4\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.mp4\ShellEx\{e357fccd-a995-4576-b01f-234630154e96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.mp4v\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.mp4v\ShellEx\{e357fccd-a995-4576-b01f-234630154e96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.mpc\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.mpc\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.mpv4\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.mpv4\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.MTS\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.MTS\ShellEx\{e357fccd-a995-4576-b01f-234630154e96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.mxf\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.mxf\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.ogm\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.ogm\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.ogv\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.ogv\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.opus\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.opus\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.rm\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.rm\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.rmvb\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.rmvb\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.tak\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.tak\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.tp\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.tp\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.TS\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.TS\ShellEx\{e357fccd-a995-4576-b01f-234630154e96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.vob\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.vob\ShellEx\{e357fccd-a995-4576-b01f-234630154e96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.webm\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.webm\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.wv\ShellEx\{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\.wv\ShellEx\{E357FCCD-A995-4576-B01F-234630154E96}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{0180E49C-13BF-46DB-9AFD-9F52292E1C22}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{083863F1-70DE-11D0-BD40-00A0C911CE86}\Instance\{171252A0-8820-4AFE-9DF8-5C92B2D66B04}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{083863F1-70DE-11D0-BD40-00A0C911CE86}\Instance\{93A22E7A-5091-45EF-BA61-6DA26156A5D0}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{083863F1-70DE-11D0-BD40-00A0C911CE86}\Instance\{9852A670-F845-491B-9BE6-EBD841B8A613}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{083863F1-70DE-11D0-BD40-00A0C911CE86}\Instance\{B98D13E7-55DB-4385-A33D-09FD1BA26338}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{083863F1-70DE-11D0-BD40-00A0C911CE86}\Instance\{E8E73B6B-4CB3-44A4-BE99-4F7BCB96E491}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{083863F1-70DE-11D0-BD40-00A0C911CE86}\Instance\{EE30215D-164F-4A92-A4EB-9D4C13390F9F}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{0C08E3BB-D10B-4CC9-B1B3-701F5BE9D6EC}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{171252A0-8820-4AFE-9DF8-5C92B2D66B04}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{20ED4A03-6AFD-4FD9-980B-2F6143AA0892}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{278407C2-558C-4BED-83A0-B6FA454200BD}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{2D4D6F88-8B41-40A2-B297-3D722816648B}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{2D8F1801-A70D-48F4-B76B-7F5AE022AB54}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{485CACED-6741-457A-84A2-41FD70C28E3E}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{525F116F-04AD-40A2-AE2F-A0C4E1AFEF98}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{56904B22-091C-4459-A2E6-B1F4F946B55F}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{60765CF5-01C2-4EE7-A44B-C791CF25FEA0}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{93A22E7A-5091-45EF-BA61-6DA26156A5D0}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{9852A670-F845-491B-9BE6-EBD841B8A613}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{A19DE2F2-2F74-4927-8436-61129D26C141}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{A8B25C0E-0894-4531-B668-AB1599FAF7F6}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{ACE4747B-35BD-4E97-9DD7-1D4245B0695C}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{B98D13E7-55DB-4385-A33D-09FD1BA26338}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{BD72668E-6BFF-4CD1-8480-D465708B336B}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{C2D6D98F-09CA-4524-AF64-1049B5665C9C}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{c5aec3ec-e812-4677-a9a7-4fee1f9aa000}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{C89FC33C-E60A-4C97-BEF4-ACC5762B6404}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{CE77C59C-CFD2-429F-868C-8B04D23F94CA}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{E8E73B6B-4CB3-44A4-BE99-4F7BCB96E491}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{EE30215D-164F-4A92-A4EB-9D4C13390F9F}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{F544E0F5-CA3C-47EA-A64D-35FCF1602396}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{0180E49C-13BF-46DB-9AFD-9F52292E1C22}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{083863F1-70DE-11D0-BD40-00A0C911CE86}\Instance\{171252A0-8820-4AFE-9DF8-5C92B2D66B04}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{083863F1-70DE-11D0-BD40-00A0C911CE86}\Instance\{93A22E7A-5091-45EF-BA61-6DA26156A5D0}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{083863F1-70DE-11D0-BD40-00A0C911CE86}\Instance\{9852A670-F845-491B-9BE6-EBD841B8A613}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{083863F1-70DE-11D0-BD40-00A0C911CE86}\Instance\{B98D13E7-55DB-4385-A33D-09FD1BA26338}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{083863F1-70DE-11D0-BD40-00A0C911CE86}\Instance\{E8E73B6B-4CB3-44A4-BE99-4F7BCB96E491}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{083863F1-70DE-11D0-BD40-00A0C911CE86}\Instance\{EE30215D-164F-4A92-A4EB-9D4C13390F9F}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{0C08E3BB-D10B-4CC9-B1B3-701F5BE9D6EC}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{171252A0-8820-4AFE-9DF8-5C92B2D66B04}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{20ED4A03-6AFD-4FD9-980B-2F6143AA0892}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{278407C2-558C-4BED-83A0-B6FA454200BD}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{2D4D6F88-8B41-40A2-B297-3D722816648B}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{2D8F1801-A70D-48F4-B76B-7F5AE022AB54}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{485CACED-6741-457A-84A2-41FD70C28E3E}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{525F116F-04AD-40A2-AE2F-A0C4E1AFEF98}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{56904B22-091C-4459-A2E6-B1F4F946B55F}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{60765CF5-01C2-4EE7-A44B-C791CF25FEA0}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{93A22E7A-5091-45EF-BA61-6DA26156A5D0}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{9852A670-F845-491B-9BE6-EBD841B8A613}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{A19DE2F2-2F74-4927-8436-61129D26C141}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{A8B25C0E-0894-4531-B668-AB1599FAF7F6}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{ACE4747B-35BD-4E97-9DD7-1D4245B0695C}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{B98D13E7-55DB-4385-A33D-09FD1BA26338}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{BD72668E-6BFF-4CD1-8480-D465708B336B}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{C2D6D98F-09CA-4524-AF64-1049B5665C9C}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{c5aec3ec-e812-4677-a9a7-4fee1f9aa000}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{C89FC33C-E60A-4C97-BEF4-ACC5762B6404}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{CE77C59C-CFD2-429F-868C-8B04D23F94CA}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{E8E73B6B-4CB3-44A4-BE99-4F7BCB96E491}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{EE30215D-164F-4A92-A4EB-9D4C13390F9F}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Wow6432Node\CLSID\{F544E0F5-CA3C-47EA-A64D-35FCF1602396}]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Icaros\PropBackup]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\KLCodecPack]
[-HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\LAV\Splitter]
[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Shell Extensions\Approved]
""{0C08E3BB-D10B-4CC9-B1B3-701F5BE9D6EC}""=-
""{c5aec3ec-e812-4677-a9a7-4fee1f9aa000}""=-
[HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Shell Extensions\Approved]
""{0C08E3BB-D10B-4CC9-B1B3-701F5BE9D6EC}""=-
""{c5aec3ec-e812-4677-a9a7-4fee1f9aa000}""=-
[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\SharedDLLs]
""C:\\Windows\\system32\\unrar64.dll""=-
[HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\SharedDLLs]
""C:\\Windows\\system32\\unrar.dll""=-";
                    // Holds whichever script matches the running Windows version.
                    string reg = "";
                    // Only version 5.1 on the NT platform selects the first script. Every other
                    // version, including older and newer ones, gets the second.
                    if (IsXP())
                    {
                        // Chosen when IsXP reports version 5.1.
                        reg = UnInstallKliteWinXpReg;
                    }
                    else
                    {
                        // Chosen for every version other than 5.1.
                        reg = UnInstallKliteWin7Reg;
                    }
                    // Written inside the KLite folder itself, which exists because of the check
                    // above. The file is removed again before the folder is deleted.
                    File.WriteAllText(Path.Combine(targetPath, "KLiteUnInstall.reg"), reg);

                    //生成注销LAV滤镜的bat文件   使dll符合当前系统路径
                    string UpdateReg =
                    @"regsvr32 /s /u ""<PreparationAppPath>\KLite\Filters\LAV\LAVAudio.ax""
regsvr32 /s /u ""<PreparationAppPath>\KLite\Filters\LAV\LAVSplitter.ax""
regsvr32 /s /u ""<PreparationAppPath>\KLite\Filters\LAV\LAVVideo.ax""";
                    // The placeholder text in the template matches PreparationAppPath exactly, so
                    // Replace swaps in the real folder. For example, with programFiles =
                    // C:\Program Files, the first line targets "C:\Program
                    // Files\KLite\Filters\LAV\LAVAudio.ax". ASCII encoding keeps the batch file
                    // free of a byte order mark that cmd would read as part of the first command.
                    File.WriteAllText(Path.Combine(targetPath, "UpdateKLiteRegUnInstall.bat"), UpdateReg.Replace(PreparationAppPath, programFiles), Encoding.ASCII);

                    // Runs before the .reg import and before Directory.Delete, because regsvr32 /u
                    // needs the .ax files still present to unregister them. /s suppresses its
                    // dialogs. No output handler is passed, so the output is read and discarded.
                    ExecuteProcess(Path.Combine(targetPath, "UpdateKLiteRegUnInstall.bat"), "", null);
                    // /s imports silently. The path is wrapped in quotes because Program Files
                    // contains a space.
                    ExecuteProcess("regedit.exe", @"/s """+Path.Combine(targetPath, "KLiteUnInstall.reg")+@"""", null);
                    #endregion

                    // Only Windows version 6.1 on the NT platform gets the DirectShow Preferred
                    // repair. On other versions this block is skipped entirely.
                    if (IsWin7())
                    {
                        #region 恢复DirectShow首选解码器
                        // Returns the WMI AddressWidth as text, normally "32" or "64", or an empty
                        // string if the query fails.
                        string architecture = Distinguish64or32System();
                        // Maps "32" to "86" so the tool name becomes SetACL_x86.exe. "64" gives
                        // SetACL_x64.exe, and an empty result gives SetACL_x.exe.
                        if (architecture == "32") { architecture = "86"; }
                        // Four commands: the first two give administrators ownership and then full
                        // control of the native Preferred key, and the last two do the same for
                        // the Wow6432Node copy.
                        string ChangeACE =
                        @"SetACL_x{0}.exe -on ""HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\DirectShow\Preferred"" -ot reg -actn setowner -ownr ""n:administrators""
SetACL_x{1}.exe -on ""HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\DirectShow\Preferred"" -ot reg -actn ace -ace ""n:administrators;p:full""
SetACL_x{2}.exe -on ""HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\DirectShow\Preferred"" -ot reg -actn setowner -ownr ""n:administrators""
SetACL_x{3}.exe -on ""HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\DirectShow\Preferred"" -ot reg -actn ace -ace ""n:administrators;p:full""";
                        // All four placeholders receive the same value, so every line calls the
                        // same tool.
                        string changeAceScript = string.Format(ChangeACE, architecture, architecture,architecture, architecture);
                        // Written to the application folder rather than the KLite folder.
                        // ExecuteProcess runs it with that folder as working directory, so the
                        // tool name is resolved there.
                        File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ChangeACE.bat"), changeAceScript, Encoding.ASCII);
                        // Must finish before the keys are opened below, because opening them with
                        // the SetValue right depends on the full-control entry this script adds.
                        ExecuteProcess(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ChangeACE.bat"), "", null);

                        // Opens the native key for writing. The returned handles must be closed
                        // before RecoverACE runs, which is why the Close calls come first.
                        RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\DirectShow\\Preferred", RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.SetValue);
                        // Opens the Wow6432Node copy of the same key with the same rights. It is
                        // the only one of the two accessed with null-conditional calls below.
                        RegistryKey rk64 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\DirectShow\\Preferred", RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.SetValue);
                        // A value that is already absent is skipped, so the ACL restore and
                        // folder deletion still run.
                        rk.DeleteValue("{31435648-0000-0010-8000-00AA00389B71}", false);
                        // A string argument is written as REG_SZ, replacing any existing value of
                        // that name. Each entry maps a value name to the string stored under it,
                        // as listed.
                        rk.SetValue("{34363248-0000-0010-8000-00AA00389B71}", "{212690FB-83E5-4526-8FD7-74478B7939CD}");
                        rk.SetValue("{7634706D-0000-0010-8000-00AA00389B71}", "{2A11BAE2-FE6E-4249-864B-9E9ED6E8DBC2}");
                        rk.SetValue("{7334706D-0000-0010-8000-00AA00389B71}", "{2A11BAE2-FE6E-4249-864B-9E9ED6E8DBC2}");
                        rk.SetValue("{5634504D-0000-0010-8000-00AA00389B71}", "{2A11BAE2-FE6E-4249-864B-9E9ED6E8DBC2}");
                        rk.SetValue("{5334504D-0000-0010-8000-00AA00389B71}", "{2A11BAE2-FE6E-4249-864B-9E9ED6E8DBC2}");
                        rk.SetValue("{58564944-0000-0010-8000-00AA00389B71}", "{2A11BAE2-FE6E-4249-864B-9E9ED6E8DBC2}");
                        rk.SetValue("{31435641-0000-0010-8000-00AA00389B71}", "{212690FB-83E5-4526-8FD7-74478B7939CD}");
                        rk.SetValue("{000000FF-0000-0010-8000-00aa00389b71}", "{E1F1A0B8-BEEE-490D-BA7C-066C40B5E2B9}");
                        rk.SetValue("{44495658-0000-0010-8000-00AA00389B71}", "{2A11BAE2-FE6E-4249-864B-9E9ED6E8DBC2}");
                        rk.SetValue("{64697678-0000-0010-8000-00AA00389B71}", "{2A11BAE2-FE6E-4249-864B-9E9ED6E8DBC2}");
                        rk.SetValue("{78766964-0000-0010-8000-00AA00389B71}", "{2A11BAE2-FE6E-4249-864B-9E9ED6E8DBC2}");
                        rk.SetValue("{34363268-0000-0010-8000-00AA00389B71}", "{212690FB-83E5-4526-8FD7-74478B7939CD}");
                        rk.SetValue("{31435657-0000-0010-8000-00AA00389B71}", "{82d353df-90bd-4382-8bc2-3f6192b76e34}");



                        // This mirrors the native-key edits exactly. Keep the two lists identical
                        // when adding or removing entries. 32-bit Windows has no Wow6432Node key,
                        // so rk64 is null there and these edits are skipped.
                        rk64?.DeleteValue("{31435648-0000-0010-8000-00AA00389B71}", false);
                        rk64?.SetValue("{34363248-0000-0010-8000-00AA00389B71}", "{212690FB-83E5-4526-8FD7-74478B7939CD}");
                        rk64?.SetValue("{7634706D-0000-0010-8000-00AA00389B71}", "{2A11BAE2-FE6E-4249-864B-9E9ED6E8DBC2}");
                        rk64?.SetValue("{7334706D-0000-0010-8000-00AA00389B71}", "{2A11BAE2-FE6E-4249-864B-9E9ED6E8DBC2}");
                        rk64?.SetValue("{5634504D-0000-0010-8000-00AA00389B71}", "{2A11BAE2-FE6E-4249-864B-9E9ED6E8DBC2}");
                        rk64?.SetValue("{5334504D-0000-0010-8000-00AA00389B71}", "{2A11BAE2-FE6E-4249-864B-9E9ED6E8DBC2}");
                        rk64?.SetValue("{58564944-0000-0010-8000-00AA00389B71}", "{2A11BAE2-FE6E-4249-864B-9E9ED6E8DBC2}");
                        rk64?.SetValue("{31435641-0000-0010-8000-00AA00389B71}", "{212690FB-83E5-4526-8FD7-74478B7939CD}");
                        rk64?.SetValue("{000000FF-0000-0010-8000-00aa00389b71}", "{E1F1A0B8-BEEE-490D-BA7C-066C40B5E2B9}");
                        rk64?.SetValue("{44495658-0000-0010-8000-00AA00389B71}", "{2A11BAE2-FE6E-4249-864B-9E9ED6E8DBC2}");
                        rk64?.SetValue("{64697678-0000-0010-8000-00AA00389B71}", "{2A11BAE2-FE6E-4249-864B-9E9ED6E8DBC2}");
                        rk64?.SetValue("{78766964-0000-0010-8000-00AA00389B71}", "{2A11BAE2-FE6E-4249-864B-9E9ED6E8DBC2}");
                        rk64?.SetValue("{34363268-0000-0010-8000-00AA00389B71}", "{212690FB-83E5-4526-8FD7-74478B7939CD}");
                        rk64?.SetValue("{31435657-0000-0010-8000-00AA00389B71}", "{82d353df-90bd-4382-8bc2-3f6192b76e34}");

                        // Releases the native handle, which is required before the ACL is
                        // tightened and ownership changes below.
                        rk.Close();
                        // Null-conditional because this handle can be null where the Wow6432Node
                        // key does not exist.
                        rk64?.Close();


                        // Reverses ChangeACE: administrators are first reduced to read access
                        // while they still own each key, and only then does ownership pass to
                        // TrustedInstaller. Doing it in the other order would leave administrators
                        // unable to edit the ACL.
                        string RecoverACE =
                        @"SetACL_x{0}.exe -on ""HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\DirectShow\Preferred"" -ot reg -actn ace -ace ""n:administrators;p:read""
SetACL_x{2}.exe -on ""HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\DirectShow\Preferred"" -ot reg -actn ace -ace ""n:administrators;p:read""
SetACL_x{1}.exe -on ""HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\DirectShow\Preferred"" -ot reg -actn setowner -ownr n:""NT SERVICE\TrustedInstaller""
SetACL_x{3}.exe -on ""HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\DirectShow\Preferred"" -ot reg -actn setowner -ownr n:""NT SERVICE\TrustedInstaller""";

                        // Placeholder order in the template differs ({0}, {2}, {1}, {3}), but all
                        // four arguments are equal, so the result is the same.
                        string recoverAceScript = string.Format(RecoverACE, architecture, architecture,architecture, architecture);
                        // Same encoding and folder as ChangeACE.bat, so it finds the same SetACL
                        // tool.
                        File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RecoverACE.bat"), recoverAceScript, Encoding.ASCII);
                        // Blocks until the script exits. Its exit code is not inspected, so a
                        // failing command does not stop the remaining steps.
                        ExecuteProcess(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RecoverACE.bat"), "", null);

                        // These are deleted only after both batch runs finish, because
                        // ExecuteProcess waits for each process to exit.
                        File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ChangeACE.bat"));
                        // Removes the second helper script, as described above.
                        File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RecoverACE.bat"));

                        #endregion
                    }

                    //删除本程序带的reg文件
                    File.Delete(Path.Combine(targetPath, "KLiteUnInstall.reg"));
                    // Both helpers are deleted explicitly. Directory.Delete below is recursive
                    // anyway and would remove any remaining contents of the folder.
                    File.Delete(Path.Combine(targetPath, "UpdateKLiteRegUnInstall.bat"));
                    
                    //删除KLite文件夹
                    Directory.Delete(targetPath, true);
                    // Stops the dot animation only on the success path, just before the
                    // confirmation is shown.
                    _showTextTimer.Stop();
                    // Called on the worker thread, so it blocks that thread until the user
                    // dismisses it. The window is closed only afterwards.
                    MessageBox.Show("成功卸载KLite！！");
                    // Close must run on the UI thread that owns the window, so it is queued
                    // through the dispatcher rather than called here.
                    this.Dispatcher.BeginInvoke(new Action(() => { Close(); }));
                }
                catch (Exception ex)
                {
                    // Shows the exception message. Whatever step threw, every later deletion is
                    // skipped, so helper files and the folder can remain on disk.
                    MessageBox.Show("卸载过程中出错:" + ex.Message);
                    // Closes the window through the dispatcher, the same way as the success path.
                    this.Dispatcher.BeginInvoke(new Action(() => { Close(); }));
                }
                
                
                
            }
            else
            {
                // When the folder is absent, nothing is changed on disk. Both the message and
                // Close run on the UI thread through this queued action.
                this.Dispatcher.BeginInvoke(new Action(() => 
                {
                    // The message is modal, so Close runs only after the user dismisses it.
                    MessageBox.Show("KLite已经卸载，程序将关闭！");
                    Close();
                }));
                
            }
        }
        /// <summary>
        /// True only when Program Files\KLite exists as a directory. A file with that name does not
        /// count.
        /// </summary>
        public Boolean IsKLiteExist()
        {
            // Uses the same bitness-dependent Program Files path as ThreadFunction, so both
            // methods look at the same folder.
            string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // Must stay identical to targetPath in ThreadFunction, which deletes this same folder.
            string targetPath = Path.Combine(programFiles, "KLite");
            // Directory.Exists also returns false for an unreadable path, which this method
            // reports the same way as a missing folder.
            if (!Directory.Exists(targetPath))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// True only for NT platform version 5.1. Any other major/minor pair, including 5.2,
        /// returns false.
        /// </summary>
        public bool IsXP()
        {
            // Reads the version the runtime reports for the running system.
            OperatingSystem OS = Environment.OSVersion;
            if (OS.Platform == PlatformID.Win32NT)
            {
                // Both parts must match. For example, version 5.2 fails the Minor test.
                if (OS.Version.Major == 5 && OS.Version.Minor == 1)
                {
                  return true;
                }
            }
            return false;
        }
        /// <summary>
        /// True only for NT platform version 6.1. The comment below notes that the server edition
        /// with that number also matches.
        /// </summary>
        public bool IsWin7()
        {
            // Reads the same reported version as IsXP.
            OperatingSystem OS = Environment.OSVersion;
            if (OS.Platform == PlatformID.Win32NT)
            {
               //Win 7 | Windows Server 2008 R2
               if(OS.Version.Major == 6 && OS.Version.Minor == 1)
               {
                  // Version 6.1 matches here. For example, version 6.0 or 6.2 returns false.
                  return true;
               }
            }
            return false;
        }
        /// <summary>
        /// 获得是32位系统还是64位系统
        /// </summary>
        /// <returns></returns>
        public static string Distinguish64or32System()
        {
            try
            {
                // Stays empty if the query yields no processor objects.
                string addressWidth = string.Empty;
                ConnectionOptions co = new ConnectionOptions();
                // Connects to the default namespace on the local machine with default connection
                // options.
                var scope = new ManagementScope("\\\\localhost", co);
                // Selects only the AddressWidth property from Win32_Processor.
                var query = new ObjectQuery("select AddressWidth from Win32_Processor");
                ManagementObjectSearcher moSearcher = new ManagementObjectSearcher(scope,query);
                // Runs the query. Failures here or while enumerating fall into the catch below.
                ManagementObjectCollection moCollection = moSearcher.Get();
                // With several processors, each pass overwrites the previous value, so the last
                // row wins.
                foreach (ManagementObject mo in moCollection)
                {
                    // ToString turns the numeric property into text such as "32" or "64", which
                    // ThreadFunction compares as a string.
                    addressWidth = mo["AddressWidth"].ToString();
                }
                return addressWidth;
            }
            catch (Exception)
            {
                // Callers get an empty string rather than an exception, which ThreadFunction
                // passes through unchanged into the SetACL file name.
                return string.Empty;
            }
        }
        /// <summary>
        /// 复制文件夹
        /// </summary>
        /// <param name="sourceDirectory"></param>
        /// <param name="destDirectory"></param>
        private void CopyDirectory(string sourceDirectory, string destDirectory)
        {
            // A missing source is created empty, so the copy then finds nothing to copy instead of
            // throwing.
            if (!Directory.Exists(sourceDirectory))
            {
                Directory.CreateDirectory(sourceDirectory);
            }
            if (!Directory.Exists(destDirectory))
            {
                // Creates the destination, including any missing parents, before files are copied
                // into it.
                Directory.CreateDirectory(destDirectory);
            }

            //初始化方法，复制指定路径的文件
            copyFile(sourceDirectory, destDirectory);

            //复制代码段（指定路径的所有文件夹）
            string[] subDirectory = Directory.GetDirectories(sourceDirectory);
            // Each subfolder is copied depth-first by the recursive call below.
            foreach (string subDirPath in subDirectory)
            {

                // The +1 skips the separator after the source prefix, which assumes
                // sourceDirectory has no trailing separator.
                string subDirDestPath = destDirectory + "\\" + subDirPath.Substring(sourceDirectory.Length + 1);
                // Recursion ends at folders without subfolders.
                CopyDirectory(subDirPath, subDirDestPath);
            }
        }
        /// <summary>
        ///  复制文件
        /// </summary>
        /// <param name="sourceDirectory"></param>
        /// <param name="destDirectory"></param>
        private void copyFile(string sourceDirectory, string destDirectory)
        {

            //复制代码段（文件：不包含任何文件夹的文件）
            string[] fileNames = Directory.GetFiles(sourceDirectory);
            // Each file name is made relative by the same prefix cut used for folders.
            foreach (string sourceFilePath in fileNames)
            {

                // Example: C:\a\f.txt with source C:\a gives "f.txt", so the copy goes to
                // destDirectory\f.txt.
                string destFilePath = destDirectory + "\\" + sourceFilePath.Substring(sourceDirectory.Length + 1);

                // An existing file is overwritten. Otherwise a plain copy is made, which throws if
                // the file appears between this check and the copy.
                if (File.Exists(destFilePath))
                {
                    //true代表覆盖，false代表不覆盖
                    File.Copy(sourceFilePath, destFilePath, true);
                }
                else
                {
                    // Plain copy without overwrite. It is reached only when the file did not exist
                    // at the check.
                    File.Copy(sourceFilePath, destFilePath);
                }
            }
        }
        /// <summary>
        /// 运行程序并实时获取输出
        /// </summary>
        /// <param name="exe"></param>
        /// <param name="arg"></param>
        /// <param name="output"></param>
        private void ExecuteProcess(string exe, string arg, DataReceivedEventHandler output)
        {
            // The using block disposes the Process once WaitForExit returns.
            using (Process pc = new Process())
            {
                // Can be a full path to a batch file or a bare program name such as regedit.exe.
                pc.StartInfo.FileName = exe;
                // An empty string passes no arguments, as in every call in ThreadFunction.
                pc.StartInfo.Arguments = arg;
                // A batch file runs in its own folder, where ChangeACE.bat and RecoverACE.bat find
                // the SetACL tools.
                pc.StartInfo.WorkingDirectory = Path.GetDirectoryName(exe);
                // Shell execution must be off for stream redirection to be allowed.
                pc.StartInfo.UseShellExecute = false;
                // Keeps console windows from the scripts hidden behind the progress window.
                pc.StartInfo.CreateNoWindow = true;
                pc.StartInfo.RedirectStandardError = true;
                // Both streams are redirected and read asynchronously below even when no handler
                // is given, so the child never stalls on a full output pipe.
                pc.StartInfo.RedirectStandardOutput = true;

                // With a null handler nothing subscribes, and output lines are read and discarded.
                if (output != null)
                {
                    // The same handler receives stdout lines.
                    pc.OutputDataReceived += output;
                    // The same handler also receives stderr lines, so callers cannot tell the two
                    // streams apart.
                    pc.ErrorDataReceived += output;
                }
                // Throws if the file cannot be started. That exception surfaces in
                // ThreadFunction's catch.
                pc.Start();
                // Asynchronous reads must start after Start and before waiting, so the pipes drain
                // while the child runs.
                pc.BeginOutputReadLine();
                pc.BeginErrorReadLine();
                // Blocks the calling worker thread until the child exits, which is why
                // ThreadFunction can delete the scripts afterwards.
                pc.WaitForExit();
            }
        }
    }
}
