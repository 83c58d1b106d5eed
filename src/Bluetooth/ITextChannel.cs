namespace Bluetooth
{
    /// <summary>
    /// A receive buffer for the link: text goes in with Send, whole messages come out with
    /// TryReceive, and Flush drops what is held.
    /// </summary>
    public interface ITextChannel
    {
        void Send(string text);
        bool TryReceive(out string line);
        void Flush();
    }
}
