/*
 * An exception that passes only its message on to Exception.
 */
namespace SmartText.Common
{
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(string message) : base(message)
        {
        }
    }
}
