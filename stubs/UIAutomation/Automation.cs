// Stand-in for Windows UI Automation, which does not run here. The window with handle N is the file N.xml
// in the current folder: nested <Element> nodes with the attributes AutomationId, ClassName, Patterns
// (space-separated: Invoke, Value) and Value. Each change is saved to that file at once.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace System.Windows.Automation
{
    public enum TreeScope
    {
        /// <summary>
        /// Only Descendants is defined in this stub, while the real TreeScope also has Element,
        /// Children, Parent, Ancestors and Subtree.
        /// </summary>
        Descendants = 4
    }

    public class AutomationProperty
    {
        internal string Name;
    }

    public class AutomationPattern
    {
        internal string Name;
        internal Func<AutomationElement, BasePattern> Create;
    }

    public class Condition
    {
        public static readonly Condition TrueCondition = new Condition();

        internal virtual bool Matches(XElement node)
        {
            return true;
        }
    }

    public class PropertyCondition : Condition
    {
        readonly AutomationProperty property;
        readonly object value;

        public PropertyCondition(AutomationProperty property, object value)
        {
            this.property = property;
            this.value = value;
        }

        internal override bool Matches(XElement node)
        {
            return Equals((string)node.Attribute(property.Name), value);
        }
    }

    public class AndCondition : Condition
    {
        readonly Condition[] conditions;

        public AndCondition(params Condition[] conditions)
        {
            this.conditions = conditions;
        }

        internal override bool Matches(XElement node)
        {
            return conditions.All(c => c.Matches(node));
        }
    }

    public class AutomationElementCollection : List<AutomationElement>
    {
    }

    public class AutomationElement
    {
        public static readonly AutomationProperty AutomationIdProperty = new AutomationProperty { Name = "AutomationId" };
        public static readonly AutomationProperty ClassNameProperty = new AutomationProperty { Name = "ClassName" };

        internal readonly XElement Node;
        readonly string path;

        AutomationElement(XElement node, string path)
        {
            Node = node;
            this.path = path;
        }

        // A missing file throws, as a bad handle does.
        public static AutomationElement FromHandle(IntPtr handle)
        {
            var path = IO.Path.GetFullPath(handle + ".xml");
            return new AutomationElement(XDocument.Load(path).Root, path);
        }

        // Searches the descendants, the one scope the program asks for, in document order.
        public AutomationElementCollection FindAll(TreeScope scope, Condition condition)
        {
            var found = new AutomationElementCollection();
            // The scope argument is ignored here and every descendant Element is searched, while
            // real UI Automation honours the TreeScope it is given.
            found.AddRange(Node.Descendants("Element").Where(condition.Matches).Select(n => new AutomationElement(n, path)));
            return found;
        }

        public AutomationElement FindFirst(TreeScope scope, Condition condition)
        {
            return FindAll(scope, condition).FirstOrDefault();
        }

        public object GetCurrentPattern(AutomationPattern pattern)
        {
            object result;
            if (!TryGetCurrentPattern(pattern, out result))
            {
                throw new InvalidOperationException("Unsupported pattern: " + pattern.Name);
            }
            return result;
        }

        public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject)
        {
            var patterns = ((string)Node.Attribute("Patterns") ?? "").Split(' ');
            patternObject = patterns.Contains(pattern.Name) ? pattern.Create(this) : null;
            return patternObject != null;
        }

        public void SetFocus()
        {
            foreach (var node in Node.Document.Descendants("Element"))
            {
                node.SetAttributeValue("HasKeyboardFocus", null);
            }
            Set("HasKeyboardFocus", "True");
        }

        internal void Set(string name, object value)
        {
            Node.SetAttributeValue(name, value);
            Node.Document.Save(path);
        }
    }

    public class BasePattern
    {
        internal AutomationElement Element;
    }

    public class InvokePattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern { Name = "Invoke", Create = e => new InvokePattern { Element = e } };

        // Counts the invokes in the element's Invoked attribute.
        public void Invoke()
        {
            Element.Set("Invoked", ((int?)Element.Node.Attribute("Invoked") ?? 0) + 1);
        }
    }

    public class ValuePattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern { Name = "Value", Create = e => new ValuePattern { Element = e } };

        public ValuePatternInformation Current
        {
            get
            {
                return new ValuePatternInformation { Value = (string)Element.Node.Attribute("Value") ?? "" };
            }
        }

        public void SetValue(string value)
        {
            Element.Set("Value", value);
        }

        public struct ValuePatternInformation
        {
            public string Value;
        }
    }
}
