// Stand-in for the CAD host's API: the command line (Autodesk.AutoCAD.EditorInput). Prompts are answered from a queue a caller
// fills with QueueInput (an empty queue answers Cancel); prompts and messages are kept in Messages.
using System.Collections.Generic;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { Cancel, OK }

    public sealed class Editor
    {
        readonly Queue<string> input = new Queue<string>();

        public List<string> Messages { get; } = new List<string>();

        public void QueueInput(string answer) => input.Enqueue(answer);

        public void WriteMessage(string message, params object[] parameter) => Messages.Add(parameter.Length == 0 ? message : string.Format(message, parameter));

        public PromptResult GetString(PromptStringOptions options)
        {
            Messages.Add(options.Message);
            return input.Count == 0 ? new PromptResult(PromptStatus.Cancel, null) : new PromptResult(PromptStatus.OK, input.Dequeue());
        }
    }

    public sealed class PromptStringOptions
    {
        public PromptStringOptions(string message) { Message = message; }

        public string Message { get; }
    }

    public sealed class PromptResult
    {
        internal PromptResult(PromptStatus status, string result)
        {
            Status = status;
            StringResult = result;
        }

        public PromptStatus Status { get; }
        public string StringResult { get; }
    }
}
