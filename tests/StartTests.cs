using System.Linq;
using Xunit;

namespace EasyRootScript.Tests
{
    public class StartTests
    {
        [Fact]
        public void ListsTheScriptsOfTheFolderAsButtons()
        {
            using (var w = new Window().Write("one.adb", "ECHO,1").Write("two.adb", "ECHO,2").Write("notes.txt", "x"))
            {
                // Sorted because button order is not part of the rule; notes.txt is not a script.
                Assert.Equal(new[] { "one", "two" }, w.Buttons.Select(b => b.Text).OrderBy(t => t));
                Assert.Equal("■2個のスクリプトを認識しました", w.Log.Last());
            }
        }

        [Fact]
        public void ListsAtMostEightScripts()
        {
            using (var w = new Window())
            {
                for (int i = 1; i <= 9; i++) { w.Write(i + ".adb", "ECHO," + i); }
                // Nine scripts are written but only eight get a button, and the count row says
                // eight.
                Assert.Equal(8, w.Buttons.Count);
                Assert.Equal("■8個のスクリプトを認識しました", w.Log.Last());
            }
        }

        [Fact]
        public void LogsWhenTheFolderHasNoScript()
        {
            using (var w = new Window())
            {
                // No .adb file in the folder means no buttons.
                Assert.Empty(w.Buttons);
                Assert.Equal("×スクリプトが見つかりません", w.Log.Last());
            }
        }
    }
}
