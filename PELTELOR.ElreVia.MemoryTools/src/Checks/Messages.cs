using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.MemoryTools.Common;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    /// <summary>
    /// Collects the messages of a memory check until Show hands them to the IDE's message storage.
    /// </summary>
    internal static class Messages
    {
        static readonly List<IMessage> _messages = new List<IMessage>();

        public static void Clear()
        {
            _messages.Clear();
        }

        public static void GenericInfo(string text)
        {
            _messages.Add(new GenericMessage(text));
        }

        public static void GenericError(string text)
        {
            _messages.Add(new ErrorMessage(text));
        }

        public static void Warning(CheckMessageIDs id, string text, int area, int offset, int size)
        {
            _messages.Add(new MemoryCheckMessage(Severity.WARNING, text, (uint)id, area, offset, size));
        }

        /// <summary>
        /// Replaces the messages of the previous check in the message storage.
        /// </summary>
        public static void Show()
        {
            APEnvironment.MessageStorage.ClearMessages(MemoryToolsMessageCategory.Instance);
            foreach (var message in _messages)
                APEnvironment.MessageStorage.AddMessage(MemoryToolsMessageCategory.Instance, message);
            _messages.Clear();
        }
    }
}
