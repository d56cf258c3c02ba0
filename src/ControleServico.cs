/*
 * Wraps one Windows service, found by service name, for an installation check, start, stop and
 * status queries. inicializarControleServico must succeed before the other members run, because it
 * creates the ServiceController they all use. Start and stop failures come back as Retorno objects
 * rather than exceptions; the status queries return plain booleans.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;

namespace Uteis.Comum
{
    public class ControleServico
    {
        public const int CODIGO_WIN32_EXCEPTION_ACESSO_NEGADO            = 5;
        public const int CODIGO_WIN32_EXCEPTION_FALHA_LOGON              = 1069;

        private ServiceController iServiceController;

        private String isNomeServico { get; set; }

        public ControleServico(String asNomeServico)
        {
            isNomeServico = asNomeServico;
        }

        /// <summary>
        /// Creates the controller only when the installation check succeeds. A missing service
        /// returns the "Serviço não instalado." failure and leaves iServiceController unset.
        /// </summary>
        public Retorno inicializarControleServico()
        {
            Retorno loRetorno = verificaServicoInstalado();

            if (loRetorno.ibSucesso)
            {
                loRetorno = criarControladorServico();
            }

            return loRetorno;
        }

        public Retorno verificaServicoInstalado()
        {
            Retorno loRetorno = new Retorno();

            // Matches on ServiceName, not the display name, and stops at the first service that
            // compares equal.
            foreach (ServiceController laServico in ServiceController.GetServices())
            {
                if (Utils.compararString(laServico.ServiceName, isNomeServico) == 0)
                {
                    loRetorno.ibSucesso = true;
                    break;
                }
            }

            if (!loRetorno.ibSucesso)
            {
                loRetorno = new Retorno(false, "Serviço não instalado.");
            }

            return loRetorno;
        }

        private Retorno criarControladorServico()
        {
            Retorno loRetorno = new Retorno();

            try
            {
                iServiceController = new ServiceController(isNomeServico);
                loRetorno.ibSucesso = true;
            }
            catch (Exception ex)
            {
                loRetorno = new Retorno(false, "Erro ao criar o controlador do serviço.", ex);
            }

            return loRetorno;
        }

        /// <summary>
        /// Start only issues the request and does not wait for the Running state, so callers poll
        /// isServicoIniciado to see the outcome.
        /// </summary>
        public Retorno iniciarServico()
        {
            Retorno loRetorno;

            try
            {
                iServiceController.Start();
                loRetorno = new Retorno(true);
            }
            catch (Exception ex)
            {
                loRetorno = new Retorno(false, "Ocorreu um erro ao iniciar o serviço.", ex);

                // ServiceController reports a Win32 failure as an inner Win32Exception. Its
                // NativeErrorCode goes to iiCodigoAdicional so callers can test it against
                // CODIGO_WIN32_EXCEPTION_ACESSO_NEGADO or CODIGO_WIN32_EXCEPTION_FALHA_LOGON.
                if (ex.InnerException != null && ex.InnerException is Win32Exception)
                {
                    loRetorno.iiCodigoAdicional = ((Win32Exception)ex.InnerException).NativeErrorCode;
                }
            }

            return loRetorno;
        }

        public Retorno pararServico()
        {
            Retorno loRetorno = new Retorno();

            try
            {
                iServiceController.Stop();
                loRetorno = new Retorno(true);
            }
            catch (Exception ex)
            {
                loRetorno = new Retorno(false, "Erro ao parar o serviço.", ex);
            }

            return loRetorno;
        }

        public Boolean isServicoIniciado()
        {
            return getSituacaoServico() == ServiceControllerStatus.Running;
        }

        public Boolean isServicoParado()
        {
            return getSituacaoServico() == ServiceControllerStatus.Stopped;
        }

        /// <summary>
        /// Refresh discards the cached status so each query reads the current state. A pending
        /// state such as StartPending makes both isServicoIniciado and isServicoParado return
        /// false.
        /// </summary>
        private ServiceControllerStatus getSituacaoServico()
        {
            iServiceController.Refresh();
            return iServiceController.Status;
        }
    }
}
