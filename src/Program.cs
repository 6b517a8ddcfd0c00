/*
 * Drives a file dialog through UI Automation, given the dialog's window handle and a path on the
 * command line. It runs fixed steps in order against descendants of the root element: it invokes a
 * control, writes the directory into a combo box, optionally invokes another control, then may
 * fill the file name box. Main swallows every exception, so missing arguments, a bad handle or a
 * missing element all end the program silently.
 */
using System;
using System.Linq;
using WinUIa = System.Windows.Automation;

namespace DialogHandler.UIAutomation
{
    class Program
    {
        readonly WinUIa.AutomationElement root;

        public static void Main(string[] args)
        {
            try
            {
                // args[0] is parsed as a 64-bit integer handle, and args[1] is the target path.
                var proc = new Program(new IntPtr(Int64.Parse(args[0])));
                var name = args[1];

                // An existing directory is passed whole with no file name. Any other path is
                // split, e.g. "C:\a\b.txt" becomes "C:\a" and "b.txt".
                if (System.IO.Directory.Exists(name))
                    proc.Run(name, null);
                else
                    proc.Run(System.IO.Path.GetDirectoryName(name), System.IO.Path.GetFileName(name));
            }
            catch { }
        }

        private Program(IntPtr handle)
        {
            root = WinUIa.AutomationElement.FromHandle(handle);
        }

        public void Run(string dir, string name)
        {
            // Find returns null when nothing matches. Only the "Item 100" result below is checked,
            // so a null element here throws, and Main catches it.
            var openElement = Find("Item 202");
            var open = openElement.GetCurrentPatternAs<WinUIa.InvokePattern>();
            open.Invoke();

            var comboBoxElement = Find("41477", "ComboBox");
            var comboBoxValue = comboBoxElement.GetCurrentPatternAs<WinUIa.ValuePattern>();
            comboBoxValue.SetValue(dir);

            var comboBoxButtonElement = Find("Item 100");
            if (comboBoxButtonElement != null)
            {
                var comboBoxButton = comboBoxButtonElement.GetCurrentPatternAs<WinUIa.InvokePattern>();
                comboBoxButton.Invoke();
            }

            var textBoxElement = Find("FileNameControlHost");
            var textBox = textBoxElement.GetCurrentPatternAs<WinUIa.ValuePattern>();

            var buttonElement = Find("1", "Button");
            var button = buttonElement.GetCurrentPatternAs<WinUIa.InvokePattern>();

            textBoxElement.SetFocus();

            var value = textBox.Current.Value;
            // The name is written only when the box's text contains "*" and a name exists. For
            // example, text "*.txt" is replaced by "b.txt". When the path was a directory, name is
            // null and the box is left unchanged.
            if (value.Contains("*") && name != null)
                textBox.SetValue(name);
        }

        WinUIa.AutomationElement Find(string id)
        {
            return root.FindFirst(
                WinUIa.TreeScope.Descendants,
                new WinUIa.PropertyCondition(WinUIa.AutomationElement.AutomationIdProperty, id)
            );
        }

        /// <summary>
        /// Both the automation id and the class name must match.
        /// </summary>
        WinUIa.AutomationElement Find(string id, string className)
        {
            var idCond = new WinUIa.PropertyCondition(WinUIa.AutomationElement.AutomationIdProperty, id);
            var classCond = new WinUIa.PropertyCondition(WinUIa.AutomationElement.ClassNameProperty, className);

            return root.FindFirst(
                WinUIa.TreeScope.Descendants,
                new WinUIa.AndCondition(idCond, classCond)
            );
        }

        /// <summary>
        /// Collects every descendant of the root by walking the whole subtree with a condition that
        /// is always true.
        /// </summary>
        System.Collections.Generic.IEnumerable<WinUIa.AutomationElement> GetElements()
        {
            return root.FindAll(WinUIa.TreeScope.Descendants, WinUIa.Condition.TrueCondition).Cast<WinUIa.AutomationElement>();
        }
    }
}
