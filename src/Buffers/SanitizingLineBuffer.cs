using System;
using System.Text;
using Bluetooth;
using Localization;

namespace Buffers
{
    public class SanitizingLineBuffer : ITextChannel
    {
        private readonly StringBuilder buffer = new StringBuilder();

        /// <summary>
        /// Received text is appended as it is. The escaped result from EscapeControlChars is
        /// discarded.
        /// </summary>
        public void Send(string text)
        {
            buffer.Append(text);
            EscapeControlChars(text);
        }

        /// <summary>
        /// A message is complete once the first start marker is followed by a terminator. Everything
        /// up to that point is returned, including text before the marker.
        /// </summary>
        public bool TryReceive(out string message)
        {
            message = null;
            string content = buffer.ToString();
            int start = content.IndexOf(StringTable.gap(), StringComparison.Ordinal);
            if (start < 0)
            {
                return false;
            }
            int end = content.IndexOf(StringTable.fli(), start, StringComparison.Ordinal);
            if (end < 0)
            {
                return false;
            }
            // end + 2 keeps the two-character terminator in the message.
            message = content.Substring(0, end + 2);
            EscapeControlChars(message);
            // Only the message is removed, so anything received after its terminator stays for the
            // next call.
            buffer.Remove(0, end + 2);
            return true;
        }

        public void Flush()
        {
            buffer.Clear();
        }

        /// <summary>
        /// Returns a copy in which CR, LF, tab and other control characters are shown as printable
        /// escapes. Spaces pass through unchanged.
        /// </summary>
        private string EscapeControlChars(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return StringTable.gab();
            }

            StringBuilder result = new StringBuilder();
            foreach (char ch in text)
            {
                switch (ch)
                {
                    case '\r':
                        result.Append(StringTable.gac());
                        continue;
                    case '\n':
                        result.Append(StringTable.gad());
                        continue;
                    case '\t':
                        result.Append(StringTable.gae());
                        continue;
                    case ' ':
                        result.Append(' ');
                        continue;
                }

                if (char.IsControl(ch))
                {
                    result.Append(StringTable.gaf());
                    result.Append(((int)ch).ToString(StringTable.CachedString170()));
                    result.Append(StringTable.gag());
                }
                else
                {
                    result.Append(ch);
                }
            }
            return result.ToString();
        }
    }
}
