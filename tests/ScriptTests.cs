using System.IO;
using System.Linq;
using Xunit;

namespace EasyRootScript.Tests
{
    /// <summary>One script a job of the script language, run from the window.</summary>
    public class ScriptTests
    {
        [Fact]
        public void DeviceCommandsReachTheDeviceAndTheirOutputIsResult()
        {
            using (var w = new Window().Write("a.txt", "data").Write("app.apk", "apk").Write("s.adb",
                "SHELL,echo a",
                "ECHO,%RESULT%",
                "SHELL2,echo b;ls /nonexistent",
                "ECHO,%RESULT%",
                "PUSH,a.txt,dev.txt",
                "PULL,dev.txt,back.txt",
                "INSTALL,app.apk",
                "ECHO,%RESULT%",
                "ADB,echo",
                "ROOT",
                "ECHO,%RESULT%"))
            {
                var log = w.Run("s").Skip(1).ToList();
                // %RESULT% keeps the output's trailing newline, so each ECHO of it ends in an
                // empty row. SHELL and EXEC log nothing themselves.
                Assert.Equal(new[] { "a", "", "b" }, log.Take(3));
                // SHELL2 output also holds the error text of the failing ls.
                Assert.Contains("/nonexistent", log[3]);
                Assert.Equal(new[] { "", "install app.apk: done", "", "root", "" }, log.Skip(4));
                // back.txt holding data shows PUSH sent the file and PULL brought it back.
                Assert.Equal("data", File.ReadAllText(Path.Combine(w.Dir, "back.txt")));
            }
        }

        [Fact]
        public void BgwaitWaitsForTheBackgroundCommandOrACancel()
        {
            using (var w = new Window()
                .Write("bg.adb", "BGSHELL,sleep 1; echo a; sleep 1; touch done", "SHELL2,echo b", "BGWAIT", "EXISTS,done", "ECHO,waited", "END")
                .Write("cancel.adb", "BGSHELL,sleep 20", "BGWAIT", "ECHO,not reached"))
            {
                // BGWAIT must hold until the background command has touched done, about two
                // seconds after SHELL2 has already run.
                Assert.Equal("waited", w.Run("bg").Last());
                // The answer presses the cancel dialog's button. The last row must be the cancel
                // notice, not the ECHO after BGWAIT.
                Assert.Equal("■キャンセルされました", w.Run("cancel", "キャンセル").Last());
            }
        }

        [Fact]
        public void ExecRunsALocalProgramWithArguments()
        {
            using (var w = new Window().Write("s.adb", "EXEC,expr,2 + 3", "ECHO,%RESULT%"))
            {
                Assert.Equal(new[] { "5", "" }, w.Run("s").Skip(1));
            }
        }

        [Fact]
        public void EchoClsAndDebugFillTheLog()
        {
            using (var w = new Window().Write("bs.txt", @"C:\Users").Write("s.adb",
                "ECHO,cleared",
                "CLS",
                "EXEC,echo,out",
                "ECHO,line %LINE%\\n%RESULT%",
                "DEBUG,1",
                "ECHO,traced",
                "DEBUG,0",
                "ECHO,plain",
                "EXEC,cat,bs.txt",
                "ECHO,%RESULT%"))
            {
                // No Skip(1): CLS cleared the device row with the rest. %LINE% gives (4) because
                // ECHO is the fourth line. The script's \n becomes a row break, while the
                // backslash read from bs.txt stays as it is. DEBUG,1 logs each line with LINE:
                // before running it, DEBUG,0 included.
                Assert.Equal(new[] { "line (4)", "out", "", "LINE:ECHO,traced", "traced", "LINE:DEBUG,0", "plain", @"C:\Users", "" }, w.Run("s"));
            }
        }

        [Fact]
        public void ProgressSetsTheBarAndExitOrReturnFillsIt()
        {
            using (var w = new Window()
                .Write("p.adb", "PROGRESS,40")
                .Write("x.adb", "PROGRESS,40", "EXIT,0")
                .Write("r.adb", "PROGRESS,40", "RETURN"))
            {
                w.Run("p");
                Assert.Equal(40, w.Progress);
                w.Run("x");
                // The bar keeps 40 from the last run until EXIT sets it to 100.
                Assert.Equal(100, w.Progress);
                w.Run("r");
                Assert.Equal(100, w.Progress);
            }
        }

        [Fact]
        public void FlowFollowsGotoWhileLoadAndUse()
        {
            using (var w = new Window()
                .Write("s.adb",
                    "GOTO,SKIP", "ECHO,skipped", "SKIP",
                    "WHILE", "ECHO,pass", "EXISTS,flag", "BREAK", "END", "EXEC,touch,flag", "WEND",
                    "LOAD,sub.adb", "ECHO,back", "LOAD,end.adb", "ECHO,not reached")
                .Write("sub.adb", "ECHO,in sub", "RETURN", "ECHO,not reached")
                .Write("end.adb", "EXIT")
                .Write("use.adb", "USE,missing.txt", "ECHO,not reached"))
            {
                // GOTO skips the first ECHO and WHILE runs twice. RETURN leaves only sub.adb, but
                // EXIT in a loaded script ends the caller too.
                Assert.Equal(new[] { "pass", "pass", "in sub", "back", "スクリプトがtrueを返したので終了します" }, w.Run("s").Skip(1));
                // A missing USE file is logged as NG, and the script stops there.
                Assert.Equal(new[] { "FILE:missing.txt NG" }, w.Run("use").Skip(1));
            }
        }

        [Fact]
        public void ConditionsTakeTheirBlockOrElse()
        {
            using (var w = new Window().Write("here.txt", "x").Write("sjis.txt", "一行目", "二行目です"))
            {
                // Written before the form first opens, so the bytes are there when the script
                // runs. BINCMP at offset 1 compares 45 4C with bytes 1 and 2, and SIZE 4 matches
                // the four bytes.
                File.WriteAllBytes(Path.Combine(w.Dir, "b.bin"), new byte[] { 0x7F, 0x45, 0x4C, 0x46 });
                w.Write("s.adb",
                    "EXISTS,missing.txt", "ECHO,wrong", "ELSE", "ECHO,no local", "END",
                    "EXISTS," + w.Dir + "/here.txt", "ECHO,on device", "ELSE", "ECHO,wrong", "END",
                    "EXEC,echo,needle in hay",
                    "GREP,needle", "ECHO,grep", "END",
                    "GREP,absent", "ECHO,wrong", "END",
                    "SEARCH,sjis.txt,行目です", "ECHO,search", "END",
                    "BINCMP,b.bin,1,454C", "ECHO,bincmp", "END",
                    "SIZE,b.bin,4", "ECHO,size", "END");
                Assert.Equal(new[] { "no local", "on device", "grep", "search", "bincmp", "size" }, w.Run("s").Skip(1));
            }
        }

        [Fact]
        public void ReplaceAndBinchgEditTheFile()
        {
            using (var w = new Window().Write("t.txt", "hello world").Write("s.adb", "REPLACE,t.txt,world,there", "BINCHG,b.bin,1,4142"))
            {
                File.WriteAllBytes(Path.Combine(w.Dir, "b.bin"), new byte[] { 1, 2, 3 });
                w.Run("s");
                Assert.Equal("hello there", File.ReadAllText(Path.Combine(w.Dir, "t.txt")));
                // BINCHG overwrites in place from offset 1; the length stays 3.
                Assert.Equal(new byte[] { 1, 0x41, 0x42 }, File.ReadAllBytes(Path.Combine(w.Dir, "b.bin")));
            }
        }

        [Fact]
        public void DialogsChooseTheBranch()
        {
            using (var w = new Window().Write("s.adb",
                "YESNO,sure?", "ECHO,yes", "ELSE", "ECHO,no", "END",
                "MENU,pick,alpha,beta", "CASE,1", "ECHO,alpha", "CASE,2", "ECHO,beta", "ELSE", "ECHO,none", "END",
                "MENU,pick,alpha,beta", "CASE,1", "ECHO,alpha", "ELSE", "ECHO,none", "END"))
            {
                // No takes ELSE, beta is option 2, and null closes the second menu unanswered, so
                // ELSE runs.
                Assert.Equal(new[] { "no", "beta", "none" }, w.Run("s", "No", "beta", null).Skip(1));
                // An unanswered close leaves -1 behind.
                Assert.Equal(-1, Form1.f2_result);
            }
        }
    }
}
