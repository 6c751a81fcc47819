using System.IO;
using System.Linq;
using Xunit;

namespace EasyRootScript.Tests
{
    /// <summary>The rules the jobs rest on: block scanning, error rows, and the mended slips.</summary>
    public class RuleTests
    {
        [Fact]
        public void ScannersSkipNestedBlocksInsideWhile()
        {
            // Blocks are matched by nesting, not by the nearest END or WEND.
            using (var w = new Window().Write("here.txt", "x").Write("s.adb",
                "WHILE",
                "ECHO,pass",
                "EXISTS,flag", "BREAK", "END",
                "EXISTS,here.txt",
                "WHILE", "BREAK", "WEND",
                "EXISTS,missing", "ECHO,wrong", "END",
                "ELSE", "ECHO,wrong", "END",
                "EXISTS,missing",
                "WHILE", "EXISTS,missing", "END", "WEND",
                "ELSE", "ECHO,else", "END",
                "EXEC,touch,flag",
                "WEND",
                "ECHO,after"))
            {
                // On the second pass BREAK must jump past the inner WHILE/WEND to the outer WEND.
                // The false EXISTS,missing must skip a nested END and WEND to reach its own ELSE.
                // Skip(1) drops the device row that comes first.
                Assert.Equal(new[] { "pass", "else", "pass", "after" }, w.Run("s").Skip(1));
            }
        }

        [Theory]
        [InlineData("ECHO", "×パラメータがありません(1)")]
        [InlineData("GOTO,nowhere", "×ラベルが見つかりません(1)")]
        [InlineData("EXISTS,missing", "×ELSEまたはENDが見つかりません(1)")]
        public void LogsTheErrorAndTheLineThenStops(string line, string error)
        {
            using (var w = new Window().Write("s.adb", line, "ECHO,not reached"))
            {
                // Rows starting 通常ネスト数 are dropped. The check is the error row, then the failing
                // line, and nothing after it, so ECHO,not reached never ran.
                Assert.Equal(new[] { error, line }, w.Run("s").Skip(1).Where(r => !r.StartsWith("通常ネスト数")));
            }
        }

        /// <summary>Each case failed on the first commit's code.</summary>
        [Theory]
        [InlineData("REPLACE,t.txt,world", null, "×パラメータがありません(1)|REPLACE,t.txt,world")]
        [InlineData("MENU,pick,alpha,beta,gamma|CASE,1|ECHO,1|CASE,2|ECHO,2|ELSE|ECHO,other|END", "gamma", "other")]
        [InlineData("GOTO,lbl|ECHO,skipped|lbl|ECHO,label", null, "label")]
        [InlineData("BINCMP,b.bin,0,7f454c46|ECHO,same|ELSE|ECHO,differ|END", null, "same")]
        [InlineData("BINCMP,b.bin,4,31323334|ECHO,same|ELSE|ECHO,differ|END", null, "differ")]
        [InlineData("SIZE,b.bin,3000000000|ECHO,same|ELSE|ECHO,differ|END", null, "differ")]
        public void MendedSlipsGiveTheRightResult(string script, string answer, string log)
        {
            // REPLACE with no replacement text is a parameter error. Answering gamma picks option
            // 3, which has no CASE, so ELSE runs.
            using (var w = new Window().Write("t.txt", "hello world").Write("s.adb", script.Split('|')))
            {
                // The six bytes are 7F 45 4C 46 31 32. At offset 4 only two remain, so a four-byte
                // pattern differs. A size of 3000000000 is past int range and must still not equal
                // 6.
                File.WriteAllBytes(Path.Combine(w.Dir, "b.bin"), new byte[] { 0x7F, 0x45, 0x4C, 0x46, 0x31, 0x32 });
                Assert.Equal(log.Split('|'), w.Run("s", answer == null ? new string[0] : new[] { answer }).Skip(1));
            }
        }

        /// <summary>Each case ended the program or ran the block as if matched before it was mended.</summary>
        [Theory]
        [InlineData("SEARCH,t.txt,hello,UTF-9|ECHO,found|ELSE|ECHO,not found|END", "not found")]
        [InlineData("BINCMP,missing.bin,0,7F|ECHO,same|ELSE|ECHO,differ|END", "differ")]
        [InlineData("BINCMP,t.txt,0x1,65|ECHO,same|ELSE|ECHO,differ|END", "differ")]
        [InlineData("SIZE,missing.bin,4|ECHO,same|ELSE|ECHO,differ|END", "differ")]
        [InlineData("SIZE,t.txt,11 bytes|ECHO,same|ELSE|ECHO,differ|END", "differ")]
        [InlineData("BINCHG,t.txt,x,41|ECHO,went on", "went on")]
        public void AFileOrValueErrorIsLoggedAndTheScriptGoesOn(string script, string log)
        {
            // Each case gives an unknown encoding, a missing file, or an offset or size that does
            // not parse as a number.
            using (var w = new Window().Write("t.txt", "hello world").Write("s.adb", script.Split('|')))
            {
                var rows = w.Run("s").Skip(1).ToList();
                // The error row comes first; the rows after it show the condition was taken as
                // false or the script went on.
                Assert.StartsWith("×エラー(1)", rows[0]);
                Assert.Equal(new[] { log }, rows.Skip(1));
            }
        }
    }
}
