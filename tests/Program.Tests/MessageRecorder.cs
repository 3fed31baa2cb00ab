using System.Collections.Generic;
using PELTELOR.ElreVia.Core;

namespace Program.Tests
{
    /// <summary>
    /// A message service for tests that run in the test process: it keeps the errors and
    /// informations instead of showing message boxes, and answers prompts with their default.
    /// </summary>
    public class MessageRecorder : IMessageService
    {
        public readonly List<string> Errors = new List<string>();
        public readonly List<string> Informations = new List<string>();

        public void Error(string stMessage) { Errors.Add(stMessage); }
        public void Warning(string stMessage) { }
        public void Information(string stMessage) { Informations.Add(stMessage); }
        public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult) { return defaultResult; }

        public PromptResult Prompt(string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection)
        {
            selection = new bool[items.Length];
            return defaultResult;
        }
    }
}
