/*
 * These tests run Program.Main against the stub window 1001.xml and then reload the file to check
 * which attributes changed. Each element is located by AutomationId, and by ClassName where two
 * elements share an id. Some tests use Change to edit the window before Main runs, to set up a
 * missing element or a name box with no wildcard. The last test calls the pattern extension
 * methods directly on a button.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Automation;
using System.Xml.Linq;
using DialogHandler.UIAutomation;
using Xunit;

namespace DialogHandler.Tests
{
    // Each test starts in a scratch folder with a fresh copy of the example window 1001.xml. One class,
    // so the tests do not run in parallel.
    public class ProgramTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs every time. CreateDirectory
        /// returns the existing folder if it is already there, so all tests share one scratch
        /// folder.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "scratch")).FullName;

        public ProgramTests()
        {
            Directory.SetCurrentDirectory(dir);
            // Overwriting is required because an earlier test has changed this copy.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "1001.xml"), "1001.xml", true);
        }

        static XElement Find(XDocument window, string id, string className = null)
        {
            // Single throws on zero or several matches. The ClassName filter is what separates the
            // ComboBox and the Edit that both carry id 41477.
            return window.Descendants("Element").Single(e => (string)e.Attribute("AutomationId") == id
                && (className == null || (string)e.Attribute("ClassName") == className));
        }

        static string Read(string id, string attribute, string className = null)
        {
            // The file is loaded again on every read because the stub saves each change to disk at
            // once.
            return (string)Find(XDocument.Load("1001.xml"), id, className).Attribute(attribute);
        }

        static void Change(Action<XDocument> change)
        {
            var window = XDocument.Load("1001.xml");
            change(window);
            window.Save("1001.xml");
        }

        [Fact]
        public void FilePathNavigatesToItsFolderAndTypesTheName()
        {
            Program.Main(new[] { "1001", "/nowhere/report.txt" });

            // "/nowhere/report.txt" is split so that "/nowhere" goes into the folder combo box and
            // "report.txt" goes into the name box. The Edit with the same id must stay untouched.
            Assert.Equal("/nowhere", Read("41477", "Value", "ComboBox"));
            Assert.Null(Read("41477", "Value", "Edit"));
            Assert.Equal("1", Read("Item 202", "Invoked"));
            Assert.Equal("1", Read("Item 100", "Invoked"));
            Assert.Equal("report.txt", Read("FileNameControlHost", "Value"));
            Assert.Equal("True", Read("FileNameControlHost", "HasKeyboardFocus"));
        }

        [Fact]
        public void ExistingFolderIsNavigatedToAndTheWildcardStays()
        {
            Program.Main(new[] { "1001", dir });

            Assert.Equal(dir, Read("41477", "Value", "ComboBox"));
            Assert.Equal("1", Read("Item 100", "Invoked"));
            // When the argument is only a folder, the name box keeps its "*.txt" filter.
            Assert.Equal("*.txt", Read("FileNameControlHost", "Value"));
        }

        [Fact]
        public void NameBoxWithoutWildcardIsLeftAlone()
        {
            Change(w => Find(w, "FileNameControlHost").SetAttributeValue("Value", "old.txt"));

            Program.Main(new[] { "1001", "/nowhere/report.txt" });

            Assert.Equal("old.txt", Read("FileNameControlHost", "Value"));
        }

        [Fact]
        public void WindowWithoutItem100StillGetsFolderAndName()
        {
            Change(w => Find(w, "Item 100").Remove());

            Program.Main(new[] { "1001", "/nowhere/report.txt" });

            Assert.Equal("/nowhere", Read("41477", "Value", "ComboBox"));
            Assert.Equal("report.txt", Read("FileNameControlHost", "Value"));
        }

        [Fact]
        public void BadArgumentsEndQuietlyAndLeaveTheWindow()
        {
            var before = File.ReadAllText("1001.xml");

            // The cases are: no arguments, a missing path, a handle that is not a number, and
            // handle 2002, which has no file, so FromHandle throws. Main must return normally in
            // every case.
            Program.Main(new string[0]);
            Program.Main(new[] { "1001" });
            Program.Main(new[] { "x", "/nowhere" });
            Program.Main(new[] { "2002", "/nowhere" });

            Assert.Equal(before, File.ReadAllText("1001.xml"));
        }

        [Fact]
        public void PatternLookUpsOnAnElementWithoutThePattern()
        {
            var button = AutomationElement.FromHandle(new IntPtr(1001)).FindFirst(TreeScope.Descendants,
                new PropertyCondition(AutomationElement.AutomationIdProperty, "Item 202"));
            ValuePattern value;

            // Item 202 supports Invoke but not Value. The throwing lookup, the bool form and the
            // nullable form must each report the missing pattern in their own way.
            Assert.Throws<InvalidOperationException>(() => button.GetCurrentPatternAs<ValuePattern>());
            Assert.False(button.TryGetCurrentPatternAs<ValuePattern>(out value));
            Assert.Null(value);
            Assert.Null(button.TryGetCurrentPatternAs<ValuePattern>());
            // BasePattern declares no static Pattern field, unlike InvokePattern and ValuePattern.
            // Assert.Throws<Exception> passes only when the exception thrown is exactly of type
            // Exception, not a subclass.
            Assert.Throws<Exception>(() => AutomationElementExt.GetAutomationPatternFromType(typeof(BasePattern)));
        }
    }
}
