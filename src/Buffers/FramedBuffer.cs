using System;
using System.Text;
using Bluetooth;
using Localization;

namespace Buffers
{
    public class FramedBuffer : ITextChannel
    {
        private readonly StringBuilder buffer = new StringBuilder();

        public string BufferContent
        {
            get { return buffer.ToString(); }
        }

        public int BufferLength
        {
            get { return buffer.Length; }
        }

        /// <summary>
        /// Appends raw text. The escaped copy is not stored.
        /// </summary>
        public void Send(string text)
        {
            buffer.Append(text);
            EscapeControlChars(text);
        }

        /// <summary>
        /// Extracts one frame. Leading bytes before either start marker are skipped, then a
        /// header-to-terminator frame is tried, then a multi-line block that begins with the second
        /// marker.
        /// </summary>
        public bool TryReceive(out string frame)
        {
            frame = null;
            string content = buffer.ToString();

            if (!content.StartsWith(StringTable.gpy()) && !content.StartsWith(StringTable.gpi()))
            {
                int first = content.IndexOf(StringTable.gpy(), StringComparison.Ordinal);
                int second = content.IndexOf(StringTable.gpi(), StringComparison.Ordinal);
                int cut = -1;
                if (first >= 0 && second >= 0)
                {
                    cut = Math.Min(first, second);
                }
                else if (first >= 0)
                {
                    cut = first;
                }
                else if (second >= 0)
                {
                    cut = second;
                }

                // Junk before a marker is dropped and parsing restarts. Recursion stops because
                // after the cut the buffer starts with a marker.
                if (cut > 0)
                {
                    buffer.Remove(0, cut);
                    return TryReceive(out frame);
                }
                // When neither marker is present, the buffer is kept so a marker split across
                // chunks can still complete.
                if (first < 0 && second < 0)
                {
                    return false;
                }
            }

            int headerIndex = content.IndexOf(StringTable.gph(), StringComparison.Ordinal);
            if (headerIndex >= 0)
            {
                int end = content.IndexOf(StringTable.fli(), headerIndex, StringComparison.Ordinal);
                if (end >= 0)
                {
                    // The returned frame leaves out the terminator, but the buffer removal still
                    // consumes it.
                    frame = content.Substring(headerIndex, end - headerIndex);
                    EscapeControlChars(frame);
                    buffer.Remove(0, end + 2);
                    return true;
                }
            }

            if (content.StartsWith(StringTable.gpi()))
            {
                int marker = content.IndexOf(StringTable.gpu(), StringComparison.Ordinal);
                // The block is taken up to the last terminator, so several lines after the marker
                // come back together as one frame.
                int last = content.LastIndexOf(StringTable.fli(), StringComparison.Ordinal);
                if (marker >= 0 && last > marker)
                {
                    frame = content.Substring(0, last + 2);
                    EscapeControlChars(frame);
                    buffer.Remove(0, last + 2);
                    return true;
                }
            }

            return false;
        }

        public void Flush()
        {
            buffer.Clear();
        }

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
