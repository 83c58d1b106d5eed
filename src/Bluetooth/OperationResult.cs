/*
 * Holds an operation's outcome as a success flag and a message, with the message starting empty
 * rather than null.
 */
namespace Bluetooth
{
    public class OperationResult
    {
        public bool Success
        {
            get { return success; }
            set { success = value; }
        }
        private bool success;

        public string Message
        {
            get { return message; }
            set { message = value; }
        }
        private string message = string.Empty;
    }
}
