using System;
using System.Text;
using Bluetooth;
using Localization;

namespace Buffers
{
    public class LineBuffer : ITextChannel
    {
        private readonly StringBuilder buffer = new StringBuilder();

        /// <summary>
        /// Text is accumulated until a full line terminator has arrived.
        /// </summary>
        public void Send(string text)
        {
            buffer.Append(text);
        }

        public bool TryReceive(out string line)
        {
            line = null;
            string content = buffer.ToString();
            int index = content.IndexOf(StringTable.fli(), StringComparison.Ordinal);
            if (index < 0)
            {
                return false;
            }
            line = content.Substring(0, index);
            // Removing index + 2 drops the line and its terminator, which assumes a two-character
            // terminator.
            buffer.Remove(0, index + 2);
            return true;
        }

        public void Flush()
        {
            buffer.Clear();
        }
    }
}
