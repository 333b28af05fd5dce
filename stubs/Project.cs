// Stand-in for the host program (not the real one): projects, selection, undo, logging, naming,
// options and units, with only the members the add-in calls, as plain state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ABB.Robotics.RobotStudio
{
    public class ProjectObject
    {
        public string Name { get; set; } = "";
        public ProjectObject Parent { get; internal set; }
        internal virtual IEnumerable<ProjectObject> Children => Enumerable.Empty<ProjectObject>();

        public IEnumerable<ProjectObject> Descendants()
        {
            foreach (ProjectObject c in Children)
            {
                yield return c;
                foreach (ProjectObject d in c.Descendants())
                    yield return d;
            }
        }

        public T GetInternalParentOfType<T>(bool includeSelf = false) where T : class
        {
            for (ProjectObject o = includeSelf ? this : Parent; o != null; o = o.Parent)
                if (o is T t)
                    return t;
            return null;
        }

        public override string ToString() => Name;
    }

    public class DocumentInfo
    {
        public string Author { get; set; }
        public string Title { get; set; }
        public string Revision { get; set; }
        public string Comments { get; set; }
    }

    public class Project : ProjectObject
    {
        static Project _active;
        public static event EventHandler ActiveProjectChanged;
        public event EventHandler Closed;
        public static UndoContext UndoContext { get; } = new UndoContext();
        public System.IO.FileInfo FileInfo { get; set; }
        public DocumentInfo DocumentInfo { get; } = new DocumentInfo();

        public static Project ActiveProject
        {
            get { return _active; }
            set { _active = value; ActiveProjectChanged?.Invoke(null, EventArgs.Empty); }
        }

        /// <summary>Host side: closes the project; the active project is cleared before Closed is raised.</summary>
        public void Close()
        {
            if (_active == this)
                ActiveProject = null;
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }

    public enum CancelUndoStepType { Rollback, Keep }

    /// <summary>Undo steps: each holds the reverting actions of the changes made while it was open.</summary>
    public class UndoContext
    {
        readonly List<KeyValuePair<string, List<Action>>> _steps = new List<KeyValuePair<string, List<Action>>>();
        List<Action> _open;
        int _depth;

        public int StepCount => _steps.Count;

        public void BeginUndoStep(string name = "")
        {
            if (_depth++ == 0)
            {
                _open = new List<Action>();
                _steps.Add(new KeyValuePair<string, List<Action>>(name, _open));
            }
        }

        public void AppendToUndoStep(string name = "")
        {
            if (_depth == 0 && _steps.Count > 0)
            {
                _open = _steps[_steps.Count - 1].Value;
                _depth = 1;
            }
            else
                BeginUndoStep(name);
        }

        public void EndUndoStep()
        {
            if (_depth > 0 && --_depth == 0)
                _open = null;
        }

        public void CancelUndoStep(CancelUndoStepType type)
        {
            if (_open == null)
                return;
            if (type == CancelUndoStepType.Rollback)
                Revert(_open);
            _open.Clear();
        }

        /// <summary>Host side: undoes the last step.</summary>
        public void Undo()
        {
            if (_steps.Count == 0)
                return;
            Revert(_steps[_steps.Count - 1].Value);
            _steps.RemoveAt(_steps.Count - 1);
        }

        static void Revert(List<Action> actions)
        {
            for (int i = actions.Count - 1; i >= 0; i--)
                actions[i]();
        }

        internal void Record(Action revert)
        {
            _open?.Add(revert);
        }
    }

    public class ProjectSelection : IEnumerable<object>
    {
        readonly List<object> _items = new List<object>();
        public int Count => _items.Count;
        public object SingleSelectedObject => _items.Count == 1 ? _items[0] : null;
        public void Add(object o) { if (!_items.Contains(o)) _items.Add(o); }
        public void Clear() { _items.Clear(); }
        public IEnumerator<object> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }

    public static class Selection
    {
        public static ProjectSelection SelectedObjects { get; } = new ProjectSelection();
    }

    public enum LogMessageSeverity { Information, Warning, Error }

    public class LogMessage
    {
        public LogMessage(string text, LogMessageSeverity severity = LogMessageSeverity.Information)
        {
            Text = text;
            Severity = severity;
        }
        public string Text { get; }
        public LogMessageSeverity Severity { get; }
    }

    public class ExceptionLogMessage : LogMessage
    {
        public ExceptionLogMessage(string text, Exception ex) : base(text + " " + ex.Message, LogMessageSeverity.Error) { }
    }

    /// <summary>Keeps the output window's messages and writes each one to standard output.</summary>
    public static class Logger
    {
        public static List<LogMessage> Messages { get; } = new List<LogMessage>();

        public static void AddMessage(LogMessage msg)
        {
            Messages.Add(msg);
            Console.WriteLine(msg.Severity == LogMessageSeverity.Information ? msg.Text : msg.Severity + ": " + msg.Text);
        }

        public static void RemoveMessage(LogMessage msg) { Messages.Remove(msg); }
    }

    public static class NamingManager
    {
        public static string GetUniqueNameForType(Type type, ProjectObject scope)
        {
            return GetUniqueNameFromBaseName(type.Name, type, scope);
        }

        public static string GetUniqueNameFromBaseName(string baseName, Type type, ProjectObject scope)
        {
            var names = new HashSet<string>(scope.Descendants().Select(o => o.Name));
            int n = 1;
            while (names.Contains(baseName + "_" + n))
                n++;
            return baseName + "_" + n;
        }
    }

    public class SectionChangedEventArgs : EventArgs
    {
        public SectionChangedEventArgs(string section) { Section = section; }
        public string Section { get; }
    }
    public delegate void SectionChangedEventHandler(object sender, SectionChangedEventArgs e);

    /// <summary>User options by section and key; unset keys read null.</summary>
    public static class Options
    {
        static readonly Dictionary<string, object> _values = new Dictionary<string, object>
        {
            { "RobotStudio/Graphics.MultiSampleCount", 4 },
        };
        public static event SectionChangedEventHandler SectionChanged;

        public static object GetValue(string section, string key)
        {
            object v;
            return _values.TryGetValue(section + "/" + key, out v) ? v : null;
        }

        public static void SetValue(string section, string key, object value)
        {
            _values[section + "/" + key] = value;
            SectionChanged?.Invoke(null, new SectionChangedEventArgs(section));
        }
    }

    public enum BuiltinQuantity { Length, Angle }

    public class Quantity
    {
        public static Quantity Length { get; } = new Quantity(new Services.MeasuringUnit("mm", 1000));
        public static Quantity Angle { get; } = new Quantity(new Services.MeasuringUnit("deg", 180 / System.Math.PI));
        Quantity(Services.MeasuringUnit unit) { ActiveMeasuringUnit = unit; }
        public Services.MeasuringUnit ActiveMeasuringUnit { get; set; }
        public static Quantity GetBuiltinQuantity(BuiltinQuantity q) => q == BuiltinQuantity.Length ? Length : Angle;
    }

    public enum FeatureLevel { Basic, Premium, Extreme }

    /// <summary>The edition this installation runs. The stand-in is not the top edition, and nothing raises it.</summary>
    public static class AppConfiguration
    {
        public static FeatureLevel FeatureLevel => FeatureLevel.Premium;
    }
}

namespace ABB.Robotics.RobotStudio.Services
{
    public class MeasuringUnit
    {
        readonly double _factor;
        public MeasuringUnit(string name, double factorFromSI)
        {
            DisplayName = name;
            _factor = factorFromSI;
        }
        public string DisplayName { get; }
        public string ConvertFromSIToDisplayString(double value) => (value * _factor).ToString("0.00", CultureInfo.InvariantCulture);
    }
}

namespace ABB.Robotics.RobotStudio.Diagnostics
{
    public static class ApplicationLogger
    {
        public static void LogException(Exception ex) { Logger.AddMessage(new ExceptionLogMessage("", ex)); }
    }
}
