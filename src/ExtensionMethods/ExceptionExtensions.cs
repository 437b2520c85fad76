/*
 * Lists an exception and its inner exceptions, outermost first, and joins their messages into one
 * line. Carriage returns in each message are removed and line feeds become spaces, and the
 * messages are joined with single spaces.
 */
namespace APIUtils.ExtensionMethods
{
    public static class ExceptionExtensions
    {
        public static IEnumerable<Exception> GetExceptionChain(this Exception ex)
        {
            while (ex != null)
            {
                yield return ex;
                ex = ex.InnerException;
            }
        }

        public static IEnumerable<string> GetExceptionChainMessages(this Exception ex)
        {
            // For example, "a\r\nb" becomes "a b".
            return ex.GetExceptionChain().Select(e => e.Message.Replace("\r", "").Replace("\n", " "));
        }

        public static string GetFormattedExceptionChainMessage(this Exception ex)
        {
            var messages = ex.GetExceptionChainMessages();
            return String.Join(" ", messages);
        }
    }
}
