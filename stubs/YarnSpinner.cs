// Stand-in for Yarn Spinner for Unity: runs a story in a small part of the Yarn language (nodes,
// lines with a speaker, commands, jump and options) and shows it in the scene's texts.
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;

namespace Yarn.Unity
{
    public enum RegistrationType { Runtime }

    public interface IActionRegistration
    {
        void AddCommandHandler(string commandName, Delegate handler);
    }

    public static class Actions
    {
        internal static readonly List<Action<IActionRegistration, RegistrationType>> RegistrationMethods = new();

        public static void AddRegistrationMethod(Action<IActionRegistration, RegistrationType> registerActions) =>
            RegistrationMethods.Add(registerActions);
    }

    public class DialogueRunner : MonoBehaviour, IActionRegistration
    {
        public string yarnScript;
        public TMP_Text nameText, lineText;
        public Transform optionsContainer;
        public bool IsDialogueRunning { get; private set; }

        private readonly Dictionary<string, Delegate> _commands = new();
        private readonly List<GameObject> _optionItems = new();
        private readonly List<int> _optionLines = new();
        // The blocks of chosen options being run: their indent, and the line after their option group.
        private readonly Stack<(int indent, int end)> _blocks = new();
        private List<(int indent, string text)> _lines;
        private int _next, _optionsEnd;

        private void Awake()
        {
            foreach (var registerActions in Actions.RegistrationMethods) registerActions(this, RegistrationType.Runtime);
        }

        public void AddCommandHandler(string commandName, Delegate handler) => _commands[commandName] = handler;
        public void AddCommandHandler(string commandName, Action handler) => AddCommandHandler(commandName, (Delegate)handler);
        public void AddCommandHandler<T1>(string commandName, Action<T1> handler) => AddCommandHandler(commandName, (Delegate)handler);
        public void AddCommandHandler<T1, T2>(string commandName, Action<T1, T2> handler) => AddCommandHandler(commandName, (Delegate)handler);

        public void StartDialogue(string startNode)
        {
            IsDialogueRunning = true;
            Jump(startNode);
            Run();
        }

        public void Continue()
        {
            if (!IsDialogueRunning || _optionItems.Count > 0) return;
            _next++;
            Run();
        }

        public void SelectOption(int index)
        {
            var line = _optionLines[index];
            foreach (var item in _optionItems) Destroy(item);
            _optionItems.Clear();
            _blocks.Push((_lines[line].indent, _optionsEnd));
            _next = line + 1;
            Run();
        }

        private void Jump(string node)
        {
            List<(int, string)> body = null;
            string title = null;
            _lines = null;
            _blocks.Clear();
            _next = 0;
            foreach (var raw in yarnScript.Split('\n'))
            {
                var text = raw.Trim();
                if (body == null)
                {
                    if (text.StartsWith("title:")) title = text[6..].Trim();
                    else if (text == "---") body = new();
                }
                else if (text == "===")
                {
                    if (title == node) _lines = body;
                    body = null;
                }
                else if (text != "") body.Add((raw.Length - raw.TrimStart().Length, text));
            }
            if (_lines == null) throw new ArgumentException("No node named " + node);
        }

        // Runs the story from the next line until it waits for the player or ends.
        private void Run()
        {
            while (_next < _lines.Count)
            {
                var (indent, text) = _lines[_next];
                if (_blocks.Count > 0 && indent <= _blocks.Peek().indent)
                {
                    _next = _blocks.Pop().end;
                    continue;
                }

                if (text.StartsWith("->"))
                {
                    ShowOptions(indent);
                    return;
                }

                if (text.StartsWith("<<"))
                {
                    var words = text[2..^2].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    // Only jump is built in here. Other Yarn statements such as <<if>> and <<set>>
                    // go to RunCommand and are logged as unknown commands unless a handler of that
                    // name is registered, whereas Yarn Spinner runs them.
                    if (words[0] == "jump")
                    {
                        Jump(words[1]);
                        continue;
                    }
                    RunCommand(words);
                    _next++;
                    continue;
                }

                var colon = text.IndexOf(':');
                nameText.text = colon < 0 ? "" : text[..colon].Trim();
                // The rest of the line is shown as written, so #tags and trailing comments stay in
                // the text here, whereas Yarn Spinner strips them.
                lineText.text = text[(colon + 1)..].Trim();
                return;
            }
            IsDialogueRunning = false;
        }

        // Shows the options that start at this indent from the next line, and where their group ends.
        private void ShowOptions(int indent)
        {
            _optionLines.Clear();
            var line = _next;
            for (; line < _lines.Count && _lines[line].indent >= indent; line++)
            {
                var (lineIndent, text) = _lines[line];
                if (lineIndent > indent) continue;
                if (!text.StartsWith("->")) break;
                _optionLines.Add(line);
                var item = new GameObject("Option Item(Clone)");
                item.transform.SetParent(optionsContainer);
                item.AddComponent<TMP_Text>().text = text[2..].Trim();
                _optionItems.Add(item);
            }
            _optionsEnd = line;
        }

        private void RunCommand(string[] words)
        {
            if (!_commands.TryGetValue(words[0], out var handler))
            {
                Debug.LogError("Unknown command: " + words[0]);
                return;
            }

            var parameters = handler.Method.GetParameters();
            var arguments = new object[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
            {
                if (i + 1 < words.Length)
                {
                    try
                    {
                        arguments[i] = Convert.ChangeType(words[i + 1], parameters[i].ParameterType, CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        Debug.LogError($"<<{words[0]}>>: '{words[i + 1]}' is not a {parameters[i].ParameterType.Name}");
                        return;
                    }
                }
                else if (parameters[i].HasDefaultValue) arguments[i] = parameters[i].DefaultValue;
                else
                {
                    Debug.LogError($"<<{words[0]}>>: {parameters[i].Name} is missing");
                    return;
                }
            }
            handler.DynamicInvoke(arguments);
        }
    }
}
