/*
 * Runs small text scripts that drive adb against one attached Android device, showing progress in
 * a list box and a progress bar. On load, script files in the working directory become buttons. A
 * click checks that exactly one device is online, opens a cancel dialog and runs the script on a
 * worker thread through RunScript. RunScript walks the lines, keeps the last command's output in
 * Result for ECHO and GREP, and uses the Goto* scanners to jump across ELSE, END, CASE and
 * WHILE/WEND blocks. Because the worker cannot touch controls, UI updates store their value in a
 * shared field (LBString, percent, PBenum, btn_flg) and then run a parameterless twin on the UI
 * thread through Invoke. Shells started by BGSHELL are drained on their own thread and tracked
 * through loop_flg, thread_loop and proc_loop.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.IO;

namespace EasyRootScript
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// The menu choice read by the MENU command once the menu dialog has closed. ShowMenu sets
        /// it to -2 before opening the dialog. After the dialog, -1 sends MENU to ELSE or END, and
        /// any other value has its decimal text matched against the CASE lines.
        /// </summary>
        public static int f2_result = 0;
        /// <summary>
        /// These values are the native progress bar state codes. SetState passes them unchanged as
        /// the message's wParam, so they must keep these numbers.
        /// </summary>
        public enum ProgressBarStateEnum { Normal = 1, Error = 2, Paused = 3 }
        private const int WM_USER = 0x400;
        /// <summary>
        /// WM_USER + 16 = 0x400 + 0x10 = 0x410, the message that changes the native bar's state
        /// (normal, error or paused) without changing its value.
        /// </summary>
        private const int PBM_SETSTATE = (WM_USER + 16);
        private const int PBM_GETSTATE = (WM_USER + 17);

        /// <summary>
        /// Holds the fields of the MENU line being run. They are handed from the script thread to
        /// ShowMenu, which runs on the UI thread through Invoke and cannot take parameters.
        /// </summary>
        private string[] mCmds;
        /// <summary>
        /// Commands that open a block closed by END. GotoWhile, GotoEnd, GotoWend, GotoElse and
        /// GotoCase all compare a line's upper-cased first field against this list to track
        /// nesting. WHILE is counted separately, and ELSE and CASE open no level. A new conditional
        /// command needs adding here, or its END will be mistaken for the enclosing block's END.
        /// </summary>
        private string[] BranchList = {"MENU", "EXISTS", "YESNO", "GREP", "BINCMP", "SEARCH", "SIZE"};
        /// <summary>
        /// Shared slot for the text of LBAdd and LBChg. The caller writes it, and the parameterless
        /// twin reads it on the UI thread. Invoke waits for that read to finish before the caller
        /// continues.
        /// </summary>
        private string LBString = "";
        /// <summary>
        /// Lines of the script about to run. btnClick fills it before starting the worker. LOAD
        /// overwrites it with the loaded file, which does not disturb the outer script, because
        /// RunScript holds its own reference in Script.
        /// </summary>
        private string[] mScript;
        /// <summary>
        /// Output and input pipes of the latest process started through CmdExec. SHELL2 reads the
        /// output with CmdExec2, and BGSHELL hands the reader to waitLoop. Each later CmdExec
        /// replaces both, so older streams stay reachable only through whoever captured them.
        /// </summary>
        private StreamReader CmdReader;
        private StreamWriter CmdWriter;

        /// <summary>
        /// Program run for every device command. The ADB script command changes it, and it is not
        /// reset between button clicks, so getDeviceCount uses whatever the last run left here.
        /// </summary>
        private string ADB = "adb.exe";
        /// <summary>
        /// Shared slots that carry the progress value and state into PBChg() and SetState() on the
        /// UI thread.
        /// </summary>
        private int percent;
        private ProgressBarStateEnum PBenum;
        /// <summary>
        /// True from the moment a BGSHELL starts until its drain thread finishes. BGWAIT polls this
        /// flag.
        /// </summary>
        private bool loop_flg = false;

        /// <summary>
        /// A single Process object reused by every BGSHELL. Form1_FormClosed kills it.
        /// </summary>
        private Process proc_loop = new Process();

        public bool cancel_flg = false;
        /// <summary>
        /// Cancel dialog shown while a script runs. A new one is made per click. CancelCheck polls
        /// it, ShowMenu hides it while a menu is open, and DlgClose closes it at the end.
        /// </summary>
        private CancelDlg dlg;

        public int dev_cnt = 0;
        /// <summary>
        /// When true, each script line, each command's start and end, each output line and each
        /// branch result are echoed to the list box. btnClick turns it off at the start of every
        /// run.
        /// </summary>
        private bool DEBUG = false;

        /// <summary>
        /// The newest BGSHELL drain thread. waitLoop compares itself with this field so that only
        /// the newest thread clears loop_flg, and CancelCheck aborts it.
        /// </summary>
        private Thread thread_loop;

        /// <summary>
        /// There are ten slots, but load_button fills at most eight, and btn_cnt counts the filled
        /// ones.
        /// </summary>
        private Button[] btns = new Button[10];
        private int btn_cnt = 0;
        private bool btn_flg = false;

        public static object lk = new object();

        /// <summary>
        /// Parameterless delegate used to hand each UI helper's twin to Invoke. The values travel
        /// in the shared fields above.
        /// </summary>
        private delegate void ComponentDelegate();

        /// <summary>
        /// Win32 SendMessage, used here to send PBM_SETSTATE to the progress bar's window handle.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);
        
        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the script buttons once, when the form first loads.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            load_button();
        }

        /// <summary>
        /// Drains and discards the background shell's output until it closes, so the child is not
        /// stalled on a full pipe. It reads the reader it was started with, because a later SHELL2
        /// or BGSHELL replaces CmdReader. Any read error, including the reader being closed by a
        /// cancel, ends the wait the same way. Only the latest background thread clears loop_flg.
        /// </summary>
        private void waitLoop(object reader)
        {
            // The reader arrives as a thread-start argument, so it stays the one BGSHELL created
            // even after CmdReader is replaced.
            StreamReader bg_reader = (StreamReader)reader;
            // メモリリーク回避
            try
            {
                while (!(bg_reader.EndOfStream))
                {
                    bg_reader.ReadLine();
                }
            }
            catch { }
            
            // An older drain thread can finish after a newer BGSHELL has started. Without this
            // check it would clear loop_flg while the newer shell is still running, and BGWAIT
            // would stop waiting too early.
            if (thread_loop == Thread.CurrentThread) { loop_flg = false; }
        }

        /// <summary>
        /// Starts proc, waits by reading its standard output to the end, and returns the non-blank
        /// lines, each followed by "\n". It returns null if the start or the read throws. Example:
        /// the output "a\r\n\r\nb\r\n" returns "a\nb\n". A caller's Split('\n') of that gives "a",
        /// "b" and a final empty string. Standard error is not redirected, so it never reaches the
        /// result.
        /// </summary>
        private string RunProcess(Process proc)
        {
            string line = "";
            string output = "";

            try
            {
                if (DEBUG) { LBAdd("CMD:START " + proc.StartInfo.FileName + " " + proc.StartInfo.Arguments); }

                // Redirecting the streams requires UseShellExecute to be false. CreateNoWindow
                // keeps a console window from flashing up for every adb call.
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardInput = true;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                proc.Start();

                StreamReader reader = proc.StandardOutput;

                // EndOfStream turns true only once the child closes its output, so this loop
                // blocks until the command has finished writing. When getDeviceCount calls it from
                // btnClick, the UI thread blocks too.
                while (!(reader.EndOfStream))
                {
                    line = reader.ReadLine();
                    // ReadLine treats a lone "\r" as a line end. Output ending in "\r\r\n"
                    // therefore yields an extra empty line after each real line, and this test
                    // drops it. Kept lines keep their inner spaces, because only the test trims.
                    if (line.Trim() != "")
                    {
                        if (DEBUG) { LBAdd("　" + line.Trim()); }
                        output += line + "\n";
                    }
                }
                if (DEBUG) { LBAdd("CMD:END"); }
                reader.Close();
            }
            catch (Exception ex)
            {
                // A failed start, such as a missing program, logs the error and the program path,
                // then returns null. Every caller turns null into Result = null.
                LBAdd("***NG***");
                LBAdd(ex.Message);
                LBAdd("実行ファイル=" + proc.StartInfo.FileName);
                return null;
            }

            return output;
        }

        /// <summary>
        /// Starts proc with both pipes and returns right away, without waiting for the child. On
        /// success the pipes are parked in CmdReader and CmdWriter for the caller to use next:
        /// CmdExec2 for SHELL2, waitLoop for BGSHELL. It returns false and logs the error if the
        /// start throws.
        /// </summary>
        private bool CmdExec(Process proc)
        {
            try
            {
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardInput = true;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                proc.Start();
                // This overwrites the previous pipes. A BGSHELL reader survives only because
                // waitLoop captured it before the next CmdExec.
                CmdReader = proc.StandardOutput;
                CmdWriter = proc.StandardInput;
                return true;
            }
            catch (Exception ex)
            {
                LBAdd("***NG***");
                LBAdd(ex.Message);
                LBAdd("実行ファイル=" + proc.StartInfo.FileName);
                return false;
            }
        }

        /// <summary>
        /// Feeds the interactive shell that CmdExec just started through CmdWriter, then collects
        /// its output the same way RunProcess does. Each ';'-separated part goes in as its own
        /// input line. Example: "cd /sdcard;ls" writes "cd /sdcard", "ls" and then "exit". A
        /// literal ';' therefore cannot be part of one command.
        /// </summary>
        private string CmdExec2(Process proc, string prm)
        {
            string output = "";
            string[] cmds;
            string line;
            int i;

            // コマンド入力
            cmds = prm.Split(';');
            for (i = 0; i < cmds.Count(); i++)
            {
                CmdWriter.WriteLine(cmds[i]);
            }
            // The shell closes its output only when it exits. Without this line the read loop
            // below would wait forever.
            CmdWriter.WriteLine("exit");

            // 結果取得
            while (!(CmdReader.EndOfStream))
            {
                line = CmdReader.ReadLine();
                if (line.Trim() != "")
                {
                    if (DEBUG) { LBAdd("　" + line.Trim()); }
                    output += line + "\n";
                }
            }

            return output;
        }

        /// <summary>
        /// Records the requested state and applies it on the UI thread. The script worker calls
        /// this when it finishes, and btnClick calls it directly.
        /// </summary>
        private void BTNEnabled(bool flg)
        {
            btn_flg = flg;
            if (this.InvokeRequired)
            {
                this.Invoke(new ComponentDelegate(BTNEnabled));
            }
            else
            {
                BTNEnabled();
            }
        }
        /// <summary>
        /// Only the first btn_cnt slots hold buttons, so the loop stops there.
        /// </summary>
        private void BTNEnabled()
        {
            int i;

            for (i = 0; i < btn_cnt; i++)
            {
                btns[i].Enabled = btn_flg;
            }
        }

        /// <summary>
        /// Empties the list box on the UI thread. The CLS command calls this from the script
        /// worker.
        /// </summary>
        private void LBClear()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ComponentDelegate(LBClear2));
            }
            else
            {
                LBClear2();
            }
        }
        private void LBClear2()
        {
            listBox1.Items.Clear();
            listBox1.Refresh(); 
        }

        /// <summary>
        /// Appends one row from any thread. The text goes through LBString because the delegate
        /// takes no arguments.
        /// </summary>
        private void LBAdd(string buff)
        {
            LBString = buff;
            if (this.InvokeRequired)
            {
                this.Invoke(new ComponentDelegate(LBAdd));
            }
            else
            {
                LBAdd();
            }
        }

        /// <summary>
        /// Selecting the new last row scrolls the list to show it. Clearing the selection right
        /// after leaves no highlight. Refresh repaints at once, so rows appear even while the UI
        /// thread is blocked inside btnClick.
        /// </summary>
        private void LBAdd()
        {
            listBox1.Items.Add(LBString);
            listBox1.SelectedIndex = listBox1.Items.Count - 1;
            listBox1.ClearSelected();
            listBox1.Refresh(); 
        }

        /// <summary>
        /// Replaces the last row instead of adding one. Used when BGSHELL fails to start, to
        /// overwrite the final row that CmdExec logged.
        /// </summary>
        private void LBChg(string buff)
        {
            LBString = buff;
            if (this.InvokeRequired)
            {
                this.Invoke(new ComponentDelegate(LBChg));
            }
            else
            {
                LBChg();
            }
        }

        private void LBChg()
        {
            // The list must hold at least one row. With an empty list the index would be -1, and
            // the assignment would throw.
            listBox1.Items[listBox1.Items.Count - 1] = LBString;
            listBox1.Refresh(); 
        }

        /// <summary>
        /// Sets the bar's value from any thread. The designer sets no range, so the bar keeps the
        /// default 0 to 100. Any value outside that range makes the Value setter throw.
        /// </summary>
        private void PBChg(int p)
        {
            percent = p;
            if (this.InvokeRequired)
            {
                this.Invoke(new ComponentDelegate(PBChg));
            }
            else
            {
                PBChg();
            }
        }

        private void PBChg()
        {
            progressBar1.Value = percent;
            progressBar1.Refresh();
        }

        /// <summary>
        /// Changes the native bar state from any thread. EXIT, RETURN and btnClick use it: Normal
        /// on success or at start, Error on a nonzero exit code.
        /// </summary>
        public void SetState(ProgressBar pBar, ProgressBarStateEnum state)
        {
            PBenum = state;
            if (this.InvokeRequired)
            {
                this.Invoke(new ComponentDelegate(SetState));
            }
            else
            {
                SetState();
            }
        }

        private void SetState()
        {
            // The state travels in wParam as its enum number. With visual styles the bar shows
            // Error in red and Paused in yellow, and its value stays as it was.
            SendMessage(progressBar1.Handle, PBM_SETSTATE, (IntPtr)(int)PBenum, IntPtr.Zero);
        }

        /// <summary>
        /// The cancel dialog was created on the UI thread, so startScript, which runs on the
        /// worker, must close it through Invoke.
        /// </summary>
        private void DlgClose()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ComponentDelegate(_DlgClose));
            }
            else
            {
                _DlgClose();
            }
        }
        private void _DlgClose()
        {
            dlg.Close();
        }

        /// <summary>
        /// Reads the whole script file as Shift_JIS text. Scripts saved in another encoding will
        /// have their non-ASCII text misread.
        /// </summary>
        private string ReadFile(string filename)
        {
            StreamReader sr = new StreamReader(filename, System.Text.Encoding.GetEncoding("Shift_JIS"));
            string buff = sr.ReadToEnd();
            sr.Close();

            return buff;
        }

        /// <summary>
        /// Interprets a script one line at a time. Each line is split on commas, and the trimmed,
        /// upper-cased first field picks the command. Unknown words fall into the default case and
        /// do nothing, and that is how labels, WHILE and END lines pass. It returns true to stop
        /// everything: a missing parameter, a failed check, EXIT, a cancel, or a nested LOAD that
        /// returned true. It returns false when the lines run out or RETURN runs, so a LOAD caller
        /// goes on. Result carries the last command's output lines to ECHO and GREP.
        /// </summary>
        private bool RunScript(string[] pScript)
        {
            // One Process object is reused by each command this call runs. BGSHELL instead uses
            // the shared proc_loop.
            Process proc = new Process();
            DialogResult ret;

            string[] Script = pScript;
            string[] p;
            // Null until some command captures output. A failed command sets it back to null, and
            // commands without output leave it as it was, so GREP and ECHO may see the output of
            // an earlier command.
            string[] Result = null;
            string[] Disp;
            string cmd = null, line = null, buff, tmp, wk = "", filename, enc;
            byte[] bytes;
            int len, i, j;
            long file_size, expected_size;
            // These two start at the built-in defaults in every call. The ADB and DEBUG commands
            // update them, so a nested LOAD cannot leave its own settings behind.
            string current_adb = "adb.exe";
            bool exec_result = false;
            bool current_debug = false;
            int goto_line;
            // x is the 0-based index of the current line. Messages show x + 1, so the numbers
            // match a text editor's.
            int x = 0;

            if (Script == null) { return false; }

            while (x < Script.Count())
            {
                // Blank lines, including ones holding only "\r", are skipped before any parsing.
                if (Script[x].Trim() == "")
                {
                    x++;
                    continue;
                }

                // Scripts are split on '\n', so a file with CRLF line ends leaves a trailing '\r'
                // on each line. It is stripped here. The Goto* scanners do not strip it, but their
                // Trim has the same effect on the first field.
                line = Script[x].Replace("\r", "");
                // There is no quoting: every comma starts a new field. Only EXEC, SHELL and SHELL2
                // glue the extra fields back together with commas.
                p = line.Split(',');
                if (DEBUG) { LBAdd("LINE:" + Script[x].Replace("\r", "")); }

                cmd = p[0].Trim().ToUpper();
                
                switch (cmd)
                {
                    // Switches the program used for later adb commands. The value persists after
                    // the run unless a LOAD caller restores its own.
                    case "ADB":
                        // ADBの切り替え
                        ADB = p[1].Trim();
                        current_adb = ADB;
                        break;
                    case "DEBUG":
                        // デバッグ表示
                        if (p[1].Trim() == "0")
                        {
                            DEBUG = false;
                        }
                        else
                        {
                            DEBUG = true;
                        }
                        current_debug = DEBUG;
                        break;
                    case "CLS":
                        // リストボックスクリア
                        LBClear();
                        break;
                    case "USE":
                        // ファイル有無チェック
                        if (p.Count() < 2)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            filename = p[1].Trim();
                            if (File.Exists(filename))
                            {
                                LBAdd("FILE:" + filename + " OK");
                            }
                            else
                            {
                                LBAdd("FILE:" + filename + " NG");
                                return true;
                            }
                        }
                        break;
                    case "LOAD":
                        // スクリプトを読み込んで実行する
                        if (p.Count() < 2)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            filename = p[1];
                            if (File.Exists(filename))
                            {
                                try
                                {
                                    StreamReader sr = new StreamReader(filename, System.Text.Encoding.GetEncoding("Shift_JIS"));
                                    buff = sr.ReadToEnd();
                                    sr.Close();
                                    mScript = buff.Split('\n');
                                    // A child ending in EXIT, or stopped by an error, returns
                                    // true, and that stops this script as well. A child ending
                                    // with RETURN, or by running off its end, returns false, and
                                    // this script goes on with the next line.
                                    if (RunScript(mScript))
                                    {
                                        LBAdd("スクリプトがtrueを返したので終了します");
                                        return true;
                                    }
                                    // current_debug and current_adb start as false and "adb.exe"
                                    // in every call. A caller that never used DEBUG or ADB
                                    // therefore gets these defaults back after LOAD.
                                    DEBUG = current_debug;
                                    ADB = current_adb;
                                }
                                catch (Exception ex)
                                {
                                    LBAdd("×エラー(" + (x + 1) + ")" + ex.Message);
                                }
                            }
                            else
                            {
                                LBAdd("×LOADするファイルが見つかりません -" + filename + " (" + (x + 1) + ")");
                                LBAdd(Script[x]);
                            }
                            break;
                        }

                    // Runs any PC program. The second field is the program, and the remaining
                    // fields are rejoined with commas as its arguments. Example:
                    // "EXEC,tool.exe,-a,b" gives the arguments "-a,b". Its output becomes Result.
                    case "EXEC":
                        // コマンド実行
                        if (p.Count() < 2)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            cmd = p[1].Trim();
                            proc.StartInfo.FileName = cmd;
                            if (p.Count() >= 3)
                            {
                                cmd = p[2].Trim();
                                for (i = 3; i < p.Count(); i++)
                                {
                                    cmd = cmd + "," + p[i].Trim();
                                }
                                proc.StartInfo.Arguments = cmd;
                            }
                            else
                            {
                                proc.StartInfo.Arguments = "";
                            }
                            buff = RunProcess(proc);
                            if (buff != null)
                            {
                                // The trailing "\n" that RunProcess adds means the last element is
                                // always an empty string. Example: "a\nb\n" splits into "a", "b"
                                // and "".
                                Result = buff.Split('\n');
                            }
                            else
                            {
                                Result = null;
                            }
                            break;
                        }
                    case "ECHO":
                        // リストボックス表示  % => 変換対象
                        if (p.Count() < 2)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            // %LINE% becomes this line's 1-based number. Unescape then turns "\n"
                            // into real breaks, one list row per line, before %RESULT% becomes the
                            // last command output, so backslashes in that output stay as they are.
                            // Example: "ECHO,a\nb" shows two rows, "a" and "b".
                            tmp = p[1].Replace("%LINE%", "(" + (x + 1) + ")");
                            tmp = System.Text.RegularExpressions.Regex.Unescape(tmp);
                            if (Result != null)
                            {
                                if (Result.Count() > 0)
                                {
                                    // Joining the split output restores the original text,
                                    // trailing "\n" included. When %RESULT% ends the message, the
                                    // split below therefore adds one empty row. Example: Result
                                    // "x","" shows "x" and then a blank row.
                                    buff = string.Join("\n", Result);
                                    tmp = tmp.Replace("%RESULT%", buff);
                                }
                            }

                            Disp = tmp.Split('\n');
                            for (i = 0; i < Disp.Count(); i++)
                            {
                                LBAdd(Disp[i]);
                            }
                            break;
                        }
                    // Blocks the script until adb reports a connected device. The output is
                    // discarded and Result is left as it was.
                    case "WAIT-FOR-DEVICE":
                        // 端末待ち
                        proc.StartInfo.FileName = ADB;
                        proc.StartInfo.Arguments = "wait-for-device";
                        buff = RunProcess(proc);
                        break;
                    // Runs one command on the device. Extra fields are rejoined with commas, the
                    // command is wrapped in double quotes, and " 2>/dev/null" is added inside the
                    // quotes so the device shell drops its error output. Example: "SHELL,ls /data"
                    // gives the arguments shell "ls /data 2>/dev/null".
                    case "SHELL":
                        // ADB SHELLコマンドで実行
                        if (p.Count() < 2)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            proc.StartInfo.FileName = ADB;
                            cmd = p[1].Trim();
                            for (i = 2; i < p.Count(); i++)
                            {
                                cmd = cmd + "," + p[i].Trim();
                            }
                            proc.StartInfo.Arguments = "shell \"" + cmd + " 2>/dev/null\"";
                            buff = RunProcess(proc);
                            if (buff != null)
                            {
                                Result = buff.Split('\n');
                            }
                            else
                            {
                                Result = null;
                            }
                            break;
                        }
                    // Starts an interactive device shell and sends the commands over its input
                    // instead of on the command line. No stderr redirect is added here. Example:
                    // "SHELL2,cd /sdcard;ls" sends "cd /sdcard", "ls" and "exit", and Result gets
                    // everything the shell printed.
                    case "SHELL2":
                        // ADB SHELLコマンドで実行（エラー結果を正常系に含める版）
                        if (p.Count() < 2)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            proc.StartInfo.FileName = ADB;
                            proc.StartInfo.Arguments = "shell";
                            exec_result = CmdExec(proc);
                            if (exec_result == true)
                            {
                                cmd = p[1].Trim();
                                for (i = 2; i < p.Count(); i++)
                                {
                                    cmd = cmd + "," + p[i].Trim();
                                }
                                buff = CmdExec2(proc, cmd);
                                if (buff != null)
                                {
                                    Result = buff.Split('\n');
                                }
                                else
                                {
                                    Result = null;
                                }
                            }
                            else
                            {
                                Result = null;
                            }
                            break;
                        }
                    // Starts a device command and does not wait for it. A separate thread drains
                    // its output so the child is not stalled. BGWAIT later waits for it. Result is
                    // not changed.
                    case "BGSHELL":
                        // ADB SHELLコマンドで実行
                        if (p.Count() < 2)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            // The flag is raised before the start, so a BGWAIT on the very next
                            // line waits even if the drain thread has not begun yet.
                            loop_flg = true;
                            proc_loop.StartInfo.FileName = ADB;
                            proc_loop.StartInfo.Arguments = "shell \"" + p[1].Trim() + "\"";
                            if (CmdExec(proc_loop) == false)
                            {
                                LBChg("×バックグラウンドプロセスの起動に失敗しました");
                                return true;
                            }
                            thread_loop = new Thread(waitLoop);
                            // The current CmdReader is passed as the argument so the thread keeps
                            // this shell's reader even after a later SHELL2 or BGSHELL replaces
                            // the field.
                            thread_loop.Start(CmdReader);
                            break;
                        }
                    // Polls every 100 ms until the latest background shell's output closes. Cancel
                    // is checked on each tick, and a cancel ends the script with true. Without a
                    // preceding BGSHELL, loop_flg is false and the line does nothing.
                    case "BGWAIT":
                        while(loop_flg == true)
                        {
                            Thread.Sleep(100);
                            if (CancelCheck())
                            {
                                return true;
                            }
                        }
                        break;
                    // Copies a PC file to the device. The two paths are used untrimmed and joined
                    // by single spaces, with no quoting. Example: "PUSH,a.txt,/sdcard/" gives
                    // "push a.txt /sdcard/". A path containing spaces is seen by adb as several
                    // arguments.
                    case "PUSH":
                        // ファイルPUSH
                        if (p.Count() < 3)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            proc.StartInfo.FileName = ADB;
                            proc.StartInfo.Arguments = "push " + p[1] + " " + p[2];
                            buff = RunProcess(proc);
                            if (buff != null)
                            {
                                Result = buff.Split('\n');
                            }
                            else
                            {
                                Result = null;
                            }
                            break;
                        }
                    // Copies a device file to the PC, built the same way as PUSH, but with the
                    // device path first.
                    case "PULL":
                        // ファイルPULL
                        if (p.Count() < 3)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            proc.StartInfo.FileName = ADB;
                            proc.StartInfo.Arguments = "pull " + p[1] + " " + p[2];
                            buff = RunProcess(proc);
                            if (buff != null)
                            {
                                Result = buff.Split('\n');
                            }
                            else
                            {
                                Result = null;
                            }
                            break;
                        }
                    // Fields after the second are ignored, so any adb options must sit inside that
                    // field. Example: "INSTALL,-r app.apk" gives "install -r app.apk".
                    case "INSTALL":
                        // ファイルインストール
                        if (p.Count() < 2)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            proc.StartInfo.FileName = ADB;
                            proc.StartInfo.Arguments = "install " + p[1];
                            buff = RunProcess(proc);
                            if (buff != null)
                            {
                                Result = buff.Split('\n');
                            }
                            else
                            {
                                Result = null;
                            }
                            break;
                        }
                    // UNINSTALL, RESTORE and BACKUP follow the same pattern: one field, appended
                    // untrimmed after the adb verb, with its output going to Result.
                    case "UNINSTALL":
                        // アンインストール
                        if (p.Count() < 2)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            proc.StartInfo.FileName = ADB;
                            proc.StartInfo.Arguments = "uninstall " + p[1];
                            buff = RunProcess(proc);
                            if (buff != null)
                            {
                                Result = buff.Split('\n');
                            }
                            else
                            {
                                Result = null;
                            }
                        }
                        break;
                    case "RESTORE":
                        // リストア
                        if (p.Count() < 2)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            proc.StartInfo.FileName = ADB;
                            proc.StartInfo.Arguments = "restore " + p[1];
                            buff = RunProcess(proc);
                            if (buff != null)
                            {
                                Result = buff.Split('\n');
                            }
                            else
                            {
                                Result = null;
                            }
                            break;
                        }
                    case "BACKUP":
                        // バックアップ
                        if (p.Count() < 2)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            proc.StartInfo.FileName = ADB;
                            proc.StartInfo.Arguments = "backup " + p[1];
                            buff = RunProcess(proc);
                            if (buff != null)
                            {
                                Result = buff.Split('\n');
                            }
                            else
                            {
                                Result = null;
                            }
                            break;
                        }
                    // Takes no parameters. Any extra fields are ignored.
                    case "REMOUNT":
                        // remount実行
                        proc.StartInfo.FileName = ADB;
                        proc.StartInfo.Arguments = "remount";
                        buff = RunProcess(proc);
                        if (buff != null)
                        {
                            Result = buff.Split('\n');
                        }
                        else
                        {
                            Result = null;
                        }
                        break;
                    // An optional second field names the reboot target. Example: "REBOOT,recovery"
                    // gives "reboot recovery", and a bare "REBOOT" sends only "reboot".
                    case "REBOOT":
                        // reboot実行
                        proc.StartInfo.FileName = ADB;
                        if (p.Count() > 1)
                        {
                            proc.StartInfo.Arguments = "reboot " + p[1];
                        }
                        else
                        {
                            proc.StartInfo.Arguments = "reboot";
                        }
                        buff = RunProcess(proc);
                        if (buff != null)
                        {
                            Result = buff.Split('\n');
                        }
                        else
                        {
                            Result = null;
                        }
                        break;
                    // Runs adb's root verb. Like the other adb commands, its printed response
                    // becomes Result.
                    case "ROOT":
                        // root実行
                        proc.StartInfo.FileName = ADB;
                        proc.StartInfo.Arguments = "root";
                        buff = RunProcess(proc);
                        if (buff != null)
                        {
                            Result = buff.Split('\n');
                        }
                        else
                        {
                            Result = null;
                        }
                        break;
                    // The value is in seconds, parsed as a short, so it can be at most 32767.
                    // Example: "SLEEP,5" waits 5000 ms. A value that isn't a whole number throws,
                    // and nothing in RunScript catches it. Cancel is not checked during the wait.
                    case "SLEEP":
                        // スリープする
                        if (p.Count() < 2)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            i = short.Parse(p[1].Trim());
                            if (DEBUG) { LBAdd("SLEEP " + i); }
                            Thread.Sleep(i * 1000);
                            break;
                        }
                    // Shows a message box from the script thread and blocks the script until it is
                    // dismissed. The optional third field is the title.
                    case "OK":
                        if (p.Count() < 2)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            buff = p[1];
                            tmp = "メッセージ";
                            if (p.Count() >= 3)
                            {
                                tmp = p[2];
                            }
                            ret = MessageBox.Show(buff, tmp, MessageBoxButtons.OK);
                            break;
                        }
                    // Jumps to the first line whose first field equals the label. The x++ at the
                    // loop's end then runs the line after the label.
                    case "GOTO":
                        if (p.Count() < 2)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            wk = p[1].Trim();
                            goto_line = Goto(Script, wk);
                            if (goto_line == -1)
                            {
                                LBAdd("×ラベルが見つかりません(" + (x + 1) + ")");
                                LBAdd(Script[x]);
                                return true;
                            }
                            x = goto_line;
                            break;
                        }
                    // Takes the branch when the path exists. A path starting with "/" is checked
                    // on the device through ls, and any other path on the PC. When the check
                    // fails, control skips to the matching ELSE or END.
                    case "EXISTS":
                        if (p.Count() < 2)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            if (p[1].Trim().Substring(0, 1) == "/") // slash mean not exist this pc
                            {
                                goto_line = -1;
                                exec_result = false;
                                proc.StartInfo.FileName = ADB;
                                proc.StartInfo.Arguments = "shell \"ls " + p[1] + " 2>/dev/null\"";
                                // Any output from ls counts as found, and stderr goes to
                                // /dev/null, so an empty answer means not found. If adb itself
                                // fails, buff is null and exec_result stays false.
                                buff = RunProcess(proc);
                                if (buff != null)
                                {
                                    if ((buff.Replace("\r", "")).Trim() == "")
                                    {
                                        exec_result = false;
                                    }
                                    else
                                    {
                                        exec_result = true;
                                    }
                                    if (DEBUG) { LBAdd("EXISTS RESULT:" + exec_result); }
                                }
                            }
                            else
                            {
                                filename = p[1].Trim();
                                if (File.Exists(filename))
                                {
                                    exec_result = true;
                                }
                                else
                                {
                                    exec_result = false;
                                }
                                if (DEBUG) { LBAdd("EXISTS RESULT:" + exec_result); }
                            }

                            if (exec_result == false)
                            {
                                goto_line = GotoElse(Script, x);
                                if (goto_line == -1)
                                {
                                    LBAdd("×ELSEまたはENDが見つかりません(" + (x + 1) + ")");
                                    LBAdd(Script[x]);
                                    return true;
                                }
                                x = goto_line;
                            }
                            break;
                        }
                    case "GREP":
                        if (p.Count() < 2)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            // With no captured output, the line does nothing and the block body
                            // runs as if the text had matched.
                            if (Result == null)
                            {
                                break;
                            }

                            exec_result = false;
                            tmp = p[1];
                            // The text is unescaped, so sequences such as \t work. It is then
                            // found by a plain, case-sensitive substring search over all output
                            // lines joined by "\n".
                            tmp = System.Text.RegularExpressions.Regex.Unescape(tmp);

                            buff = string.Join("\n", Result);
                            if (buff.IndexOf(tmp) >= 0)
                            {
                                exec_result = true;
                            }

                            if (DEBUG) { LBAdd("GREP RESULT:" + exec_result); }
                            if (exec_result == false)
                            {
                                goto_line = GotoElse(Script, x);
                                if (goto_line == -1)
                                {
                                    LBAdd("×ELSEまたはENDが見つかりません(" + (x + 1) + ")");
                                    LBAdd(Script[x]);
                                    return true;
                                }
                                x = goto_line;
                            }
                            break;
                        }

                    // The body runs on Yes. On No, control skips to the matching ELSE or END.
                    // Button2 is the default, so pressing Enter chooses No.
                    case "YESNO":
                        if (p.Count() < 2)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            buff = p[1].Trim();
                            tmp = "メッセージ";
                            if (p.Count() >= 3)
                            {
                                tmp = p[2].Trim();
                            }
                            ret = MessageBox.Show(buff, tmp, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                            if (ret == System.Windows.Forms.DialogResult.Yes)
                            {
                                exec_result = true;
                            }
                            else
                            {
                                goto_line = GotoElse(Script, x);
                                if (goto_line == -1)
                                {
                                    LBAdd("×ELSEまたはENDが見つかりません(" + (x + 1) + ")");
                                    LBAdd(Script[x]);
                                    return true;
                                }
                                x = goto_line;
                                exec_result = false;
                            }
                            if (DEBUG) { LBAdd("YESNO RESULT:" + exec_result); }
                            break;
                        }
                    case "PROGRESS":
                        // プログレスバーの表示
                        if (p.Count() < 2)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            // The value is parsed as a short and handed to PBChg, so it must lie
                            // between 0 and 100 or the bar's setter throws.
                            i = short.Parse(p[1].Trim());
                            PBChg(i);
                            break;
                        }
                    // A missing code or code 0 fills the bar and shows Normal. Any other code
                    // leaves the bar where it is and turns it red through the Error state.
                    // Example: "EXIT,1". Returning true also stops every script that LOADed this
                    // one.
                    case "EXIT":
                        // 終了する
                        if (p.Count() > 1)
                        {
                            i = int.Parse(p[1].Trim());
                            if( i == 0){
                                PBChg(100);
                                SetState(progressBar1, ProgressBarStateEnum.Normal);
                            }
                            else
                            {
                                SetState(progressBar1, ProgressBarStateEnum.Error);
                            }
                        }
                        else
                        {
                            PBChg(100);
                            SetState(progressBar1, ProgressBarStateEnum.Normal);
                        }
                        return true;
                    // Shows the same bar states as EXIT, but returns false, so a LOAD caller
                    // continues with its next line. At top level it simply ends the run.
                    case "RETURN":
                        // スクリプトから戻る
                        if (p.Count() > 1)
                        {
                            i = int.Parse(p[1].Trim());
                            if( i == 0){
                                PBChg(100);
                                SetState(progressBar1, ProgressBarStateEnum.Normal);
                            }
                            else
                            {
                                SetState(progressBar1, ProgressBarStateEnum.Error);
                            }
                        }
                        else
                        {
                            PBChg(100);
                            SetState(progressBar1, ProgressBarStateEnum.Normal);
                        }
                        return false;
                    case "SEARCH":
                        // ファイル内の文字列を検索
                        if (p.Count() < 3)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            filename = p[1].Trim();
                            // The search text is used untrimmed and without unescaping, unlike
                            // GREP and REPLACE. Example: "SEARCH,a.txt, x" looks for " x" with the
                            // leading space.
                            cmd = p[2];
                            // Shift_JIS is the default. An optional fourth field names another
                            // encoding; an unknown name is logged as an error and counts as not
                            // found. The search stops at the first line containing the text.
                            enc = "Shift_JIS";
                            exec_result = false;
                            if (p.Count() > 3)
                            {
                                enc = p[3].Trim();
                            }
                            if (File.Exists(filename))
                            {
                                try
                                {
                                    StreamReader sr = new StreamReader(filename, System.Text.Encoding.GetEncoding(enc));
                                    while (!(sr.EndOfStream))
                                    {
                                        wk = sr.ReadLine();
                                        if (wk.IndexOf(cmd) >= 0)
                                        {
                                            exec_result = true;
                                            break;
                                        }
                                    }
                                    sr.Close();
                                }
                                catch (Exception ex)
                                {
                                    LBAdd("×エラー(" + (x + 1) + ")" + ex.Message);
                                }
                            }
                            else
                            {
                                LBAdd("×ファイルが見つかりません。" + filename);
                            }
                            if (exec_result == false)
                            {
                                goto_line = GotoElse(Script, x);
                                if (goto_line == -1)
                                {
                                    LBAdd("×ELSEまたはENDが見つかりません(" + (x + 1) + ")");
                                    LBAdd(Script[x]);
                                    return true;
                                }
                                x = goto_line;
                            }
                            break;
                        }
                    // Replaces every occurrence of the second text with the third in a PC file,
                    // then rewrites the file in the same encoding. Both texts are unescaped and
                    // untrimmed. It is not a branch, so it takes no ELSE. An empty search text
                    // makes string.Replace throw, and that is caught and logged below.
                    case "REPLACE":
                        // ファイル内の文字列を置換
                        if (p.Count() < 4)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            filename = p[1].Trim();
                            wk = p[2];
                            wk = System.Text.RegularExpressions.Regex.Unescape(wk);
                            tmp = p[3];
                            tmp = System.Text.RegularExpressions.Regex.Unescape(tmp);
                            enc = "Shift_JIS";
                            exec_result = false;
                            if (p.Count() > 4)
                            {
                                enc = p[4].Trim();
                            }
                            if (File.Exists(filename))
                            {
                                try
                                {
                                    StreamReader sr = new StreamReader(filename, System.Text.Encoding.GetEncoding(enc));
                                    buff = sr.ReadToEnd();
                                    sr.Close();
                                    buff = buff.Replace(wk, tmp);
                                    StreamWriter sw = new StreamWriter(filename, false, System.Text.Encoding.GetEncoding(enc));
                                    sw.Write(buff);
                                    sw.Close();
                                }
                                catch (Exception ex)
                                {
                                    LBAdd("×エラー(" + (x + 1) + ")" + ex.Message);
                                }
                            }
                            else
                            {
                                LBAdd("×ファイルが見つかりません。" + filename);
                            }
                            break;
                        }
                    case "BINCMP":
                        // バイナリ比較
                        if (p.Count() < 4)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            filename = p[1].Trim();
                            wk = p[2].Trim();
                            buff = p[3].Trim();
                            // The expected bytes are given as hex, two characters per byte.
                            // Example: "7F45" compares 2 bytes starting at the offset. Formatting
                            // uses "X2", which is upper case, so the script's hex is upper-cased
                            // to compare equal in either case.
                            len = buff.Length / 2;
                            // With an odd number of hex digits, len rounds down. Example: "7F4"
                            // reads 1 byte, whose "7F" can never equal "7F4", so the compare
                            // fails.
                            exec_result = false;

                            try
                            {
                                // The offset is a decimal byte position. Example:
                                // "BINCMP,a.bin,16,7F45" reads 2 bytes starting at byte 16.
                                i = int.Parse(wk);
                                FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                                BinaryReader br = new BinaryReader(fs);
                                fs.Seek(i, SeekOrigin.Begin);
                                // ReadBytes may return fewer bytes than asked for near the end of
                                // the file. Only the bytes read are formatted, so the compare fails.
                                bytes = br.ReadBytes(len);
                                br.Close();
                                fs.Close();
                                wk = "";
                                for (j = 0; j < bytes.Length; j++)
                                {
                                    wk = wk + (string.Format("{0:X2}", bytes[j]));
                                }
                                if (DEBUG) { LBAdd("読み込みデータ=" + wk); }
                                if (buff.ToUpper() == wk)
                                {
                                    exec_result = true;
                                }
                            }

                            catch (Exception ex)
                            {
                                // A file that can't be read, or an offset that isn't a number,
                                // counts as a mismatch.
                                LBAdd("×エラー(" + (x + 1) + ")" + ex.Message);
                            }
                            if (exec_result == false)
                            {
                                goto_line = GotoElse(Script, x);
                                if (goto_line == -1)
                                {
                                    LBAdd("×ELSEまたはENDが見つかりません(" + (x + 1) + ")");
                                    LBAdd(Script[x]);
                                    return true;
                                }
                                x = goto_line;
                            }
                            break;
                        }
                    // Overwrites bytes in a PC file at a decimal offset with the given hex. It is
                    // not a branch. Errors are logged, and the script goes on.
                    case "BINCHG":
                        // バイナリ変更
                        if (p.Count() < 4)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            filename = p[1].Trim();
                            wk = p[2].Trim();
                            buff = p[3].Trim();
                            // An odd trailing hex digit is dropped. Example: "7F4" gives len 1 and
                            // writes the single byte 0x7F. A non-hex pair makes Convert.ToByte
                            // throw, which is caught and logged.
                            len = buff.Length / 2;

                            try
                            {
                                i = int.Parse(wk);
                                bytes = new byte[len];
                                for (j = 0; j < len; j++)
                                {
                                    bytes[j] = Convert.ToByte(buff.Substring(j * 2, 2), 16);
                                }
                                // FileMode.Open with write access overwrites bytes in place at the
                                // offset. The file is neither created nor truncated, and writing
                                // past the end extends it. It is opened once the hex is converted.
                                FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Write);
                                BinaryWriter bw = new BinaryWriter(fs);
                                fs.Seek(i, SeekOrigin.Begin);
                                bw.Write(bytes);
                                bw.Close();
                                fs.Close();
                            }
                            catch (Exception ex)
                            {
                                LBAdd("×エラー(" + (x + 1) + ")" + ex.Message);
                                break;
                            }
                            break;
                        }
                    case "SIZE":
                        // ファイルサイズ比較
                        if (p.Count() < 3)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            filename = p[1].Trim();
                            buff = p[2].Trim();
                            // The expected size is parsed as long, like the file length. A
                            // mismatch, a missing file or a size that isn't a number skips to
                            // ELSE/END.
                            exec_result = false;
                            try
                            {
                                expected_size = long.Parse(buff);
                                FileInfo f = new FileInfo(filename);
                                file_size = f.Length;
                                if (expected_size == file_size)
                                {
                                    exec_result = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                LBAdd("×エラー(" + (x + 1) + ")" + ex.Message);
                            }
                            if (exec_result == false)
                            {
                                goto_line = GotoElse(Script, x);
                                if (goto_line == -1)
                                {
                                    LBAdd("×ELSEまたはENDが見つかりません(" + (x + 1) + ")");
                                    LBAdd(Script[x]);
                                    return true;
                                }
                                x = goto_line;
                            }

                            break;
                        }

                    // The second field is the menu title, and each later field becomes a button.
                    // Example: "MENU,Pick,A,B" shows buttons A and B, whose Tag values are 1 and
                    // 2.
                    case "MENU":
                        // メニュー画面を表示する
                        if (p.Count() < 3)
                        {
                            LBAdd("×パラメータがありません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        else
                        {
                            mCmds = p;
                            // ShowMenu creates a form, so it must run on the UI thread. Invoke
                            // waits until its modal dialog closes, so f2_result holds the final
                            // value when the next line reads it.
                            this.Invoke(new ComponentDelegate(ShowMenu));

                            if (f2_result == -1)
                            {
                                goto_line = GotoElse(Script, x);
                            }
                            else
                            {
                                // The number is matched as text against "CASE,n" lines at the same
                                // depth. With no match, control takes ELSE, or END when there is
                                // no ELSE, just as for -1.
                                goto_line = GotoCase(Script, x, f2_result.ToString());
                                if (goto_line == -1)
                                {
                                    goto_line = GotoElse(Script, x);
                                }
                            }
                            if (goto_line == -1)
                            {
                                LBAdd("×ENDが見つかりません(" + (x + 1) + ")");
                                LBAdd(Script[x]);
                                return true;
                            }
                            x = goto_line;
                            break;
                        }
                    // Leaves the innermost WHILE loop. Control jumps to its WEND line, and the
                    // loop's x++ moves past it.
                    case "BREAK":
                        // BREAK処理
                        goto_line = GotoWend(Script, x);
                        if (goto_line == -1)
                        {
                            LBAdd("×ENDが見つかりません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        x = goto_line;
                        break;
                    // Jumps back to the matching WHILE line, and the x++ then resumes at the
                    // loop's first body line. WHILE itself tests nothing, so a loop runs until
                    // BREAK, GOTO or a stop.
                    case "WEND":
                        // 対になるWhileをチェックする
                        goto_line = GotoWhile(Script, x);
                        if (goto_line == -1)
                        {
                            LBAdd("×WHILEが見つかりません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        x = goto_line;
                        break;
                    // Reaching ELSE or CASE in normal flow means the branch just run is finished.
                    // Control jumps to END, so one CASE body never falls through into the next.
                    case "ELSE":
                    case "CASE":
                        // ENDにジャンプする
                        goto_line = GotoEnd(Script, x);
                        if (goto_line == -1)
                        {
                            LBAdd("×ENDが見つかりません(" + (x + 1) + ")");
                            LBAdd(Script[x]);
                            return true;
                        }
                        x = goto_line;
                        break;
                    default:
                        break;
                }
                if (x == -1)
                {
                    return true;
                }
                // After any jump, x points at the target line, and this increment makes execution
                // resume just after it.
                x++;
            }
            return false;
        }

        /// <summary>
        /// Scans backward from the line above WEND for its WHILE. Nested WEND/WHILE pairs cancel
        /// through whileNest. Each END seen raises endNest, and each block opener lowers it. The
        /// first WHILE found with both counters at zero is returned. Example: WHILE(0), EXISTS(1),
        /// END(2), WEND(3) gives END endNest 1, then EXISTS endNest 0, then WHILE, so it returns 0.
        /// </summary>
        private int GotoWhile(string[] script, int line_no)
        {
            string[] buff;
            string cmd;
            int i;
            int endNest = 0;
            int whileNest = 0;
            int j;

            for (i = line_no - 1; i >= 0; i--)
            {
                buff = script[i].Split(',');
                cmd = buff[0].Trim().ToUpper();

                switch (cmd)
                {
                    case "END":
                        endNest++;
                        break;
                    case "WEND":
                        whileNest++;
                        break;
                    case "WHILE":
                        if (whileNest > 0)
                        {
                            whileNest--;
                        }
                        else
                        {
                            if (endNest == 0)
                            {
                                if (DEBUG) { LBAdd(cmd + "ジャンプ(" + (line_no + 1) + " to " + (i + 1) + ")"); }
                                return i;
                            }
                        }
                        break;
                    default:
                        for (j = 0; j < BranchList.Count(); j++)
                        {
                            if (BranchList[j] == cmd)
                            {
                                endNest--;
                                break;
                            }
                        }
                        break;
                }
                
            }
            // On failure, the leftover counts are logged to help locate an unbalanced block.
            LBAdd("通常ネスト数=" + endNest + " WHILEネスト数=" + whileNest);
            return -1;
        }

        /// <summary>
        /// Scans forward for the END that closes the current block. Openers raise normalNest, each
        /// END lowers it, and WHILE/WEND move whileNest. Example: ELSE(4), GREP(5), END(6), END(7).
        /// GREP makes normalNest 1, the END at 6 lowers it to 0, and 7 is returned.
        /// </summary>
        private int GotoEnd(string[] script, int line_no)
        {
            string[] buff;
            string cmd;
            int i;
            int normalNest = 0;
            int whileNest = 0;
            int j;

            for (i = line_no + 1; i < script.Count(); i++)
            {
                buff = script[i].Split(',');
                cmd = buff[0].Trim().ToUpper();

                switch (cmd)
                {
                    case "WHILE":
                        whileNest++;
                        break;
                    case "END":
                        if ((whileNest == 0) && (normalNest == 0))
                        {
                            if (DEBUG) { LBAdd(cmd + "ジャンプ(" + (line_no + 1) + " to " + (i + 1) + ")"); }
                            return i;
                        }
                        normalNest--;
                        break;
                    case "WEND":
                        whileNest--;
                        break;
                    default:
                        for (j = 0; j < BranchList.Count(); j++)
                        {
                            if (BranchList[j] == cmd)
                            {
                                normalNest++;
                                break;
                            }
                        }
                        break;
                }
            }
            LBAdd("通常ネスト数=" + normalNest + " WHILEネスト数=" + whileNest);
            return -1;
        }

        /// <summary>
        /// Scans forward for the WEND of the loop that BREAK sits in. Only whileNest decides the
        /// match, so END lines and block openers passed on the way do not stop the scan. Example:
        /// BREAK(1), WHILE(2), WEND(3), WEND(4). The inner pair cancels out, and 4 is returned.
        /// </summary>
        private int GotoWend(string[] script, int line_no)
        {
            string[] buff;
            string cmd;
            int i;
            int normalNest = 0;
            int whileNest = 0;
            int j;

            for (i = line_no + 1; i < script.Count(); i++)
            {
                buff = script[i].Split(',');
                cmd = buff[0].Trim().ToUpper();

                switch (cmd)
                {
                    case "WHILE":
                        whileNest++;
                        break;
                    case "END":
                        normalNest--;
                        break;
                    case "WEND":
                        if (whileNest == 0)
                        {
                            if (DEBUG) { LBAdd(cmd + "ジャンプ(" + (line_no + 1) + " to " + (i + 1) + ")"); }
                            return i;
                        }
                        whileNest--;
                        break;
                    default:
                        for (j = 0; j < BranchList.Count(); j++)
                        {
                            if (BranchList[j] == cmd)
                            {
                                normalNest++;
                                break;
                            }
                        }
                        break;
                }
            }
            LBAdd("通常ネスト数=" + normalNest + " WHILEネスト数=" + whileNest);
            return -1;
        }

        /// <summary>
        /// Finds where a false condition resumes: the first ELSE or END at the same depth. An ELSE
        /// inside a nested block is passed over. Example: EXISTS(0), YESNO(1), ELSE(2), END(3),
        /// ELSE(4), scanning from 0, gives normalNest 1 at 1. The ELSE at 2 is nested, the END at 3
        /// lowers normalNest back to 0, and 4 is returned.
        /// </summary>
        private int GotoElse(string[] script, int line_no)
        {
            string[] buff;
            string cmd;
            int i;
            int normalNest = 0;
            int whileNest = 0;
            int j;

            for (i = line_no + 1; i < script.Count(); i++)
            {
                buff = script[i].Split(',');
                cmd = buff[0].Trim().ToUpper();

                switch (cmd)
                {
                    case "WHILE":
                        whileNest++;
                        break;
                    case "END":
                        if ((whileNest == 0) && (normalNest == 0))
                        {
                            if (DEBUG) { LBAdd(cmd + "ジャンプ(" + (line_no + 1) + " to " + (i + 1) + ")"); }
                            return i;
                        }
                        normalNest--;
                        break;
                    case "ELSE":
                        if ((whileNest == 0) && (normalNest == 0))
                        {
                            if (DEBUG) { LBAdd(cmd + "ジャンプ(" + (line_no + 1) + " to " + (i + 1) + ")"); }
                            return i;
                        }
                        break;
                    case "WEND":
                        whileNest--;
                        break;
                    default:
                        for (j = 0; j < BranchList.Count(); j++)
                        {
                            if (BranchList[j] == cmd)
                            {
                                normalNest++;
                                break;
                            }
                        }
                        break;
                }
            }
            LBAdd("通常ネスト数=" + normalNest + " WHILEネスト数=" + whileNest);
            return -1;
        }

        /// <summary>
        /// Looks for "CASE,&lt;needle&gt;" at the same depth, comparing the trimmed second field as
        /// text. Example: menu choice 2 matches "CASE,2" but not "CASE, 02". Reaching the block's
        /// END first returns -1, so MENU falls back to ELSE, or to END when there is no ELSE.
        /// </summary>
        private int GotoCase(string[] script, int line_no,string needle)
        {
            string[] buff;
            string cmd;
            int i;
            int normalNest = 0;
            int whileNest = 0;
            int j;

            for (i = line_no + 1; i < script.Count(); i++)
            {
                buff = script[i].Split(',');
                cmd = buff[0].Trim().ToUpper();

                switch (cmd)
                {
                    case "WHILE":
                        whileNest++;
                        break;
                    case "END":
                        if ((whileNest == 0) && (normalNest == 0))
                        {
                            return -1;
                        }
                        normalNest--;
                        break;
                    case "CASE":
                        // Only a CASE at the menu's own depth can match. A CASE inside a nested
                        // block or loop is passed over.
                        if ((whileNest == 0) && (normalNest == 0) && (buff.Count() > 1) && (buff[1].Trim() == needle))
                        {
                            if (DEBUG) { LBAdd(cmd + "ジャンプ(" + (line_no + 1) + " to " + (i + 1) + ")"); }
                            return i;
                        }
                        break;
                    case "WEND":
                        whileNest--;
                        break;
                    default:
                        for (j = 0; j < BranchList.Count(); j++)
                        {
                            if (BranchList[j] == cmd)
                            {
                                normalNest++;
                                break;
                            }
                        }
                        break;
                }
            }
            LBAdd("通常ネスト数=" + normalNest + " WHILEネスト数=" + whileNest);
            return -1;
        }

        /// <summary>
        /// The first field and the label are both upper-cased, so labels are case-insensitive like
        /// the commands. The first matching line from the top wins. The
        /// label line itself does nothing when run, because it falls into the default case.
        /// </summary>
        private int Goto(string[] script,string label)
        {
            int i;
            string[] buff;
            string cmd;

            // Any first field can serve as a label, command names included. Example: "GOTO,END"
            // lands on the script's first END line, wherever it is.
            for (i = 0; i < script.Count(); i++)
            {
                buff = script[i].Split(',');
                cmd = buff[0].Trim().ToUpper();

                if (cmd == label.ToUpper())
                {
                    if (DEBUG) { LBAdd(cmd + "ジャンプ(" + label + " to " + (i + 1) + ")"); }
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Builds and shows the menu for the MENU line in mCmds. It runs on the UI thread through
        /// Invoke. One button is stacked per field from the third on, 35 px apart, and each
        /// button's Tag is its 1-based position. The form's height is fitted to the last button.
        /// Example: two choices put buttons at y 0 and 35, making the client height 70. MENU needs
        /// at least three fields, so btn is never null when the height is set.
        /// </summary>
        private void ShowMenu()
        {
            int i;
            string[] p;
            string t;
            Button btn = null;

            p = mCmds;
            Form2 dlg = new Form2();
            t = p[1];
            dlg.Text = t;

            for (i = 2; i < p.Count(); i++)
            {
                btn = new Button();
                btn.Name = "Button" + (i - 1).ToString();
                btn.Text = p[i];
                btn.Location = new Point(0, ((i - 2) * 35));
                btn.Size = new Size(312, 35);
                btn.Click += new EventHandler(dlg.btnClick);
                btn.Tag = i - 1;
                btn.TextAlign = ContentAlignment.MiddleLeft;
                dlg.Controls.Add(btn);
            }
            dlg.ClientSize = new Size(dlg.ClientSize.Width, btn.Top + btn.Height);

            // The cancel dialog is hidden while the menu is modal and shown again afterwards. The
            // local dlg shadows that field, so this.dlg names the cancel dialog.
            f2_result = -2;
            this.dlg.Hide();
            dlg.ShowDialog(this);
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here
            // once the choice has been read.
            dlg.Dispose();
            this.dlg.Show();
        }

        /// <summary>
        /// Adds a button for each ".adb" file in the working directory, at most 8. Substring(2)
        /// removes the leading "./" that GetFiles returns for this relative path, so the button
        /// shows the bare file name. Example: "./root.adb" shows "root". The full path is kept in
        /// Tag for btnClick.
        /// </summary>
        private void load_button()
        {
            string name,ext;

            string[] fs = System.IO.Directory.GetFiles(@"./");
            foreach (string f in fs)
            {
                ext = System.IO.Path.GetExtension(f);
                if (ext.ToLower() == ".adb")
                {
                    name = Path.ChangeExtension(f, null).Substring(2);
                    // Slots are empty on the first load. An existing Button object in a slot is
                    // reused rather than replaced.
                    if (btns[btn_cnt] == null)
                    {
                        btns[btn_cnt] = new Button();
                    }
                    btns[btn_cnt].Name = "btn" + (btn_cnt + 1).ToString();
                    btns[btn_cnt].Text = name;
                    // Buttons sit to the right of the 500-pixel-wide list, 45 px apart. Example:
                    // the third button (btn_cnt 2) is placed at y 100.
                    btns[btn_cnt].Location = new Point(506, (btn_cnt * 45) + 10);
                    btns[btn_cnt].Size = new Size(155, 40);
                    btns[btn_cnt].Click += new EventHandler(btnClick);
                    btns[btn_cnt].Tag = f;
                    btns[btn_cnt].TextAlign = ContentAlignment.MiddleLeft;
                    panel1.Controls.Add(btns[btn_cnt]);
                    btn_cnt++;
                    if (btn_cnt >= 8)
                    {
                        break;
                    }
                }
            }
            if (btn_cnt > 0)
            {
                LBAdd("■" + btn_cnt.ToString() + "個のスクリプトを認識しました");
                return;
            }
            LBAdd("×スクリプトが見つかりません");
        }

        /// <summary>
        /// Runs on the UI thread when a script button is pressed. It reads the file, resets the
        /// list and bar, and disables the buttons. It then counts devices, which blocks the UI
        /// while adb runs, and requires exactly one online device. Last, it shows the cancel dialog
        /// and hands the script to a worker thread. On a wrong device count the buttons are
        /// re-enabled and nothing runs.
        /// </summary>
        private void btnClick(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            string path = (string)btn.Tag;
            Thread th;

            string buff = ReadFile(path);

            listBox1.Items.Clear();
            progressBar1.Value = 0;
            SetState(progressBar1, ProgressBarStateEnum.Normal);
            // Only DEBUG is reset per run. ADB keeps whatever the last script set.
            DEBUG = false;

            if (buff != null)
            {
                BTNEnabled(false);

                int count = getDeviceCount();
                if (count > 1)
                {
                    LBAdd("■android端末は1台だけ接続してください");
                    BTNEnabled(true);
                    return;
                }
                if (count == 0)
                {
                    LBAdd("■android端末を接続してください");
                    BTNEnabled(true);
                    return;
                }

                // The script is split on '\n' only, and RunScript strips the '\r' left by CRLF
                // files.
                mScript = buff.Split('\n');

                dlg = new CancelDlg();
                dlg.StartPosition = FormStartPosition.CenterScreen;
                dlg.Show();
                
                // From here on the script runs off the UI thread, and every control update goes
                // through the Invoke helpers.
                th = new Thread(startScript);
                th.Start();
            }
        }

        /// <summary>
        /// Worker thread body. RunScript's true/false result is ignored here, and the buttons come
        /// back and the cancel dialog closes whichever way the script ended.
        /// </summary>
        private void startScript()
        {
            RunScript(mScript);
            BTNEnabled(true);
            DlgClose();
        }

        /// <summary>
        /// Counts the devices listed by "adb devices", skipping its first line, the header. Each
        /// listed line is logged. A line containing "offline" is not counted, but other states are.
        /// Example: a header plus "abc123 device" gives 1. If adb fails, buff is null, Split
        /// throws, the empty catch absorbs it, and 0 is returned.
        /// </summary>
        private int getDeviceCount()
        {
            int cnt = 0;

            Process proc = new Process();
            proc.StartInfo.FileName = ADB;
            proc.StartInfo.Arguments = "devices";
            string buff = RunProcess(proc);
            try
            {
                string[] ret = buff.Split('\n');
                for (int i = 1; i < ret.Count(); i++)
                {
                    if (ret[i].Trim() != "")
                    {
                        LBAdd(ret[i]);
                        if (ret[i].IndexOf("offline") < 0)
                        {
                            cnt++;
                        }
                    }
                }
            }
            catch { }

            return cnt;
        }

        /// <summary>
        /// Closing CmdReader makes a pending ReadLine in waitLoop fail while no SHELL2 has replaced
        /// it since the BGSHELL, and Abort stops that thread. Either way the BGWAIT loop can exit.
        /// </summary>
        private bool CancelCheck()
        {
            // Only BGWAIT calls this, so a cancel takes effect only while a script is waiting at
            // BGWAIT.
            if (dlg.canceled == true)
            {
                if (CmdReader != null)
                {
                    CmdReader.Close();
                }
                if (thread_loop != null)
                {
                    thread_loop.Abort();
                }

                LBAdd("■キャンセルされました");
                return true;
            }
            return false;
        }

        /// <summary>
        /// On close, the latest shell's reader is closed and the background shell is killed. The
        /// two steps sit in separate try blocks, so a failure in the first does not skip the
        /// second. Kill throws if no BGSHELL ever started or the process has already exited, and
        /// that is swallowed.
        /// </summary>
        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                if (CmdReader != null)
                {
                    CmdReader.Close();
                }
            }
            catch { }
            try
            {
                if (proc_loop != null)
                {
                    proc_loop.Kill();
                }
            }
            catch { }
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            //ブラウザで開く
            linkLabel1.LinkVisited = true;
            // Passing an address to Process.Start opens it with the shell, which starts the
            // default browser.
            System.Diagnostics.Process.Start("http://blog.example/");
        }
    }
}
