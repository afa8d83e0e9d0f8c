/*
 * Tests three CyteVik helpers through their public calls. LogHelper must write the day's log file
 * and delete files older than its keep period. RegexHelper must pull the first integer from text
 * and check IPv4 text. CommonUtil must copy properties by reflection and replace words from a
 * dictionary. The log test uses real files in LogHelper.LogDirectory; the other two tests use
 * plain values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CyteVik.LogUtil;
using CyteVik.Utils;
using Xunit;

namespace CyteVik.Tests
{
    public class HelperTests
    {
        [Fact]
        public void LogWritesTodaysFileAndCleanUpDropsOldOnes()
        {
            LogHelper.LogInfo("info line");
            LogHelper.LogError("error line", new InvalidOperationException("boom"));
            // The path is built the way Write builds it, from the local date in yyyy-MM-dd form.
            var today = Path.Combine(LogHelper.LogDirectory, DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            var text = File.ReadAllText(today);
            Assert.Contains("[INFO] info line", text);
            Assert.Contains("[ERROR] error line", text);
            // "boom" comes from the exception text that LogError appends after a new line.
            Assert.Contains("boom", text);

            var old = Path.Combine(LogHelper.LogDirectory, "2000-01-01.log");
            File.WriteAllText(old, "old");
            // Deletion goes by the last-write time, not by the date in the name. With KeepDays 30
            // the file is 31 days old, which is past the DateTime.Now.AddDays(-30) cut-off.
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-LogHelper.KeepDays - 1));
            LogHelper.CleanUPLogFiles();
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(today));
        }

        [Fact]
        public void RegexHelperReadsIntegersAndIpAddresses()
        {
            // GetInteger takes the first run of digits anywhere in the text, so "飞行器12" gives 12
            // and text with no digits gives 0.
            Assert.Equal(12, RegexHelper.GetInteger("飞行器12"));
            Assert.Equal(45, RegexHelper.GetInteger("file transferred 45%"));
            Assert.Equal(0, RegexHelper.GetInteger("飞行器"));
            Assert.True(RegexHelper.IsIpAddress("192.168.1.255"));
            // 256 fits no octet alternative, because 25[0-5] stops at 255. The anchors reject a
            // missing fourth part or a trailing space.
            Assert.False(RegexHelper.IsIpAddress("192.168.1.256"));
            Assert.False(RegexHelper.IsIpAddress("192.168.1"));
            Assert.False(RegexHelper.IsIpAddress("192.168.1.1 "));
        }

        /// <summary>
        /// ReadOnly has no setter, so DeepCopyByReflect skips it because CanWrite is false.
        /// </summary>
        public class Source
        {
            public string Name { get; set; }
            public List<int> Items { get; set; } = new List<int>();
            public int ReadOnly => 3;
        }

        [Fact]
        public void CommonUtilCopiesPropertiesAndReplaces()
        {
            var source = new Source { Name = "a" };
            source.Items.Add(1);
            var dest = new Source();
            CommonUtil.DeepCopyByReflect(source, ref dest);
            Assert.Equal("a", dest.Name);
            // Assert.Same shows the copy works one property at a time by assignment: the list
            // reference is shared, not cloned.
            Assert.Same(source.Items, dest.Items);
            var point = new System.Drawing.Point();
            // Point is a struct. DeepCopyByReflect boxes dest once, so setting X and Y lands in
            // the same copy that is written back through ref.
            CommonUtil.DeepCopyByReflect(new System.Drawing.Point(3, 4), ref point);
            Assert.Equal(new System.Drawing.Point(3, 4), point);

            var dic = new Dictionary<string, string> { { "red", "红色" }, { "blue", "蓝色" } };
            // Each key is replaced in turn over the whole string.
            Assert.Equal("红色,蓝色", CommonUtil.ReplaceMultiple("red,blue", dic));
        }
    }
}
