using System;

namespace Uteis.Comum
{
    /// <summary>
    /// Static helpers shared by the other classes of the library.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Compares two strings ignoring case. Returns 0 when they are equal.
        /// </summary>
        public static int compararString(String asTexto1, String asTexto2)
        {
            return String.Compare(asTexto1, asTexto2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes into asMensagemDetalhada the caller's message followed by the message of the
        /// exception and of each inner exception, one a line, and the stack trace when abPilha is
        /// set.
        /// </summary>
        public static void detalharMensagemFormal(Exception aException, ref String asMensagem, ref String asMensagemDetalhada, bool abPilha)
        {
            String lsMensagem = asMensagem;

            for (Exception loExcecao = aException; loExcecao != null; loExcecao = loExcecao.InnerException)
            {
                lsMensagem += Environment.NewLine + loExcecao.Message;
            }

            if (abPilha && aException != null)
            {
                lsMensagem += Environment.NewLine + aException.StackTrace;
            }

            asMensagemDetalhada = lsMensagem;
        }
    }
}
