// Stand-in for the ink runtime (Ink.Runtime.Story), which no package registry serves: it runs a plain subset
// of ink script text — text lines, * and + choices with their lines, knots, -> diverts (END, DONE),
// VAR and ~ assignments of true/false (also integers and "strings").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Ink.Runtime
{
    public class Choice { public string text; public int index; internal int line; }

    public class VariablesState : IEnumerable<string>
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly List<string> names = new List<string>();
        internal readonly Dictionary<string, Story.VariableObserver> observers = new Dictionary<string, Story.VariableObserver>();

        public object this[string variableName]
        {
            get { return values.TryGetValue(variableName, out object v) ? v : null; }
            set
            {
                object old = this[variableName];
                if (!values.ContainsKey(variableName)) names.Add(variableName);
                values[variableName] = value;
                if (!Equals(old, value) && observers.TryGetValue(variableName, out Story.VariableObserver observer))
                    observer(variableName, value);
            }
        }

        public IEnumerator<string> GetEnumerator() { return names.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Story
    {
        public delegate void VariableObserver(string variableName, object newValue);

        // kind: 'T' text, 'C' choice, 'K' knot header, 'D' divert, 'A' assignment
        class Line { public char kind; public string text, target; public bool sticky; public object value; }

        readonly List<Line> lines = new List<Line>();
        readonly Dictionary<string, int> knots = new Dictionary<string, int>();
        readonly List<Line> declared = new List<Line>();
        readonly HashSet<int> chosen = new HashSet<int>();
        List<Choice> choices = new List<Choice>();
        int pc;  // index of the next line to run
        string pending;  // output text of a just-chosen choice
        bool ended, ready, inChoice;

        /// <summary>
        /// Reads ink script text directly and throws on a divert to an undefined knot or on a
        /// malformed assignment. The ink runtime's Story is instead built from compiled JSON, and
        /// the ink compiler reports such errors.
        /// </summary>
        public Story(string inkSource)
        {
            variablesState = new VariablesState();
            foreach (string raw in inkSource.Split('\n'))
            {
                string s = raw.Trim();
                if (s.Length == 0 || s.StartsWith("//")) continue;
                Line line = new Line { kind = 'T' };
                if (s.StartsWith("VAR "))
                {
                    declared.Add(line = ParseAssignment(s.Substring(4)));
                    variablesState[line.text] = line.value;
                    continue;
                }
                if (s.StartsWith("=="))
                    knots[(line = new Line { kind = 'K', text = s.Trim('=').Trim() }).text] = lines.Count;
                else if (s.StartsWith("~"))
                    line = ParseAssignment(s.Substring(1));
                else
                {
                    if (s[0] == '*' || s[0] == '+')
                    {
                        line = new Line { kind = 'C', sticky = s[0] == '+' };
                        s = s.Substring(1).Trim();
                    }
                    int arrow = s.IndexOf("->");
                    if (arrow >= 0)
                    {
                        line.target = s.Substring(arrow + 2).Trim();
                        s = s.Substring(0, arrow).Trim();
                        if (line.kind == 'T' && s.Length == 0) line.kind = 'D';
                    }
                    line.text = s;
                }
                lines.Add(line);
            }
            foreach (Line line in lines)
                if (line.target != null && line.target != "END" && line.target != "DONE" && !knots.ContainsKey(line.target))
                    throw new ArgumentException("Unknown divert target: " + line.target);
            ResetState();
        }

        public VariablesState variablesState { get; }
        public bool canContinue { get { return pending != null || ready; } }
        public List<Choice> currentChoices { get { return choices; } }

        public string Continue()
        {
            if (!canContinue) throw new InvalidOperationException("The story cannot continue.");
            string text = pending ?? lines[pc].text;
            if (pending != null) pending = null;
            else if (lines[pc].target != null) Divert(lines[pc].target);
            else pc++;
            Advance();
            return text + "\n";
        }

        public void ChooseChoiceIndex(int choiceIdx)
        {
            if (choiceIdx < 0 || choiceIdx >= choices.Count) throw new ArgumentOutOfRangeException(nameof(choiceIdx));
            int at = choices[choiceIdx].line;
            Line line = lines[at];
            if (!line.sticky) chosen.Add(at);
            string output = Regex.Replace(Regex.Replace(line.text, @"\[[^\]]*\]", ""), @"\s+", " ").Trim();
            pending = output.Length > 0 ? output : null;
            choices = new List<Choice>();
            pc = at + 1;
            inChoice = true;
            if (line.target != null) Divert(line.target);
            if (pending == null) Advance();
        }

        public void ResetState()
        {
            foreach (Line decl in declared) variablesState[decl.text] = decl.value;
            chosen.Clear();
            pending = null;
            ended = inChoice = false;
            pc = 0;
            Advance();
        }

        public void ObserveVariable(string variableName, VariableObserver observer)
        {
            variablesState.observers.TryGetValue(variableName, out VariableObserver existing);
            variablesState.observers[variableName] = existing + observer;
        }

        // Runs assignments and diverts until a text line, a choice block or the end is reached.
        void Advance()
        {
            ready = false;
            choices = new List<Choice>();
            while (!ended)
            {
                Line line = pc < lines.Count ? lines[pc] : null;
                if (line == null || line.kind == 'K' || (line.kind == 'C' && inChoice)) ended = true;
                else if (line.kind == 'D') Divert(line.target);
                else if (line.kind == 'A') { variablesState[line.text] = line.value; pc++; }
                else if (line.kind == 'T') { ready = true; return; }
                else
                {
                    for (int i = pc; i < lines.Count && lines[i].kind != 'K'; i++)
                        if (lines[i].kind == 'C' && (lines[i].sticky || !chosen.Contains(i)))
                            choices.Add(new Choice { text = lines[i].text.Replace("[", "").Replace("]", ""), index = choices.Count, line = i });
                    if (choices.Count == 0) ended = true;
                    return;
                }
            }
        }

        void Divert(string target)
        {
            if (target == "END" || target == "DONE") ended = true;
            else { pc = knots[target] + 1; inChoice = false; }
        }

        static Line ParseAssignment(string s)
        {
            int eq = s.IndexOf('=');
            if (eq < 1) throw new FormatException("Bad assignment: " + s);
            string v = s.Substring(eq + 1).Trim();
            object value = v == "true" ? true : v == "false" ? false
                : int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n
                : v.Length >= 2 && v[0] == '"' && v[v.Length - 1] == '"' ? v.Substring(1, v.Length - 2) : (object)v;
            return new Line { kind = 'A', text = s.Substring(0, eq).Trim(), value = value };
        }
    }
}
