/*
 * Carries the outcome of an operation: a success flag, a message, an extra numeric code, an abort
 * flag and an optional FocoTela target. Members a constructor does not set keep their defaults, so
 * iiCodigoAdicional stays 0 and ibOperacaoAbortada false unless a caller sets them.
 */
using System;

namespace Uteis.Comum
{
    public class Retorno
    {
        public bool ibSucesso { get; set; }
        public String isMensagemRetorno { get; set; }
        public int iiCodigoAdicional { get; set; }
        public bool ibOperacaoAbortada { get; set; }
        public FocoTela iFocoTela { get; set; }

        public Retorno()
        {
            ibSucesso = false;
        }

        public Retorno(bool abSucesso)
        {
            ibSucesso = abSucesso;
        }

        public Retorno(bool abSucesso, String asMensagem)
        {
            ibSucesso = abSucesso;
            isMensagemRetorno = asMensagem;
        }

        public Retorno(bool abSucesso, string asMensagem, Exception aException)
        {
            String lsMensagemAux = "";
            ibSucesso = abSucesso;
            // The stored message is whatever Utils.detalharMensagemFormal writes into
            // lsMensagemAux from the exception and asMensagem; asMensagem itself is not assigned
            // directly.
            Utils.detalharMensagemFormal(aException, ref asMensagem, ref lsMensagemAux, false);
            isMensagemRetorno = lsMensagemAux;
        }

        public Retorno(bool abSucesso, String asMensagem, FocoTela aFocoTela)
        {
            ibSucesso = abSucesso;
            isMensagemRetorno = asMensagem;
            iFocoTela = aFocoTela;
        }
    }
}
