using System;
using System.Data.Odbc;
using System.Threading;

namespace ConexoesDBODBC
{
    /// <summary>
    /// ODBC connection to a data source, with optional automatic reconnection. Every change of
    /// state is raised through alterouEstadoConexao.
    /// </summary>
    public class ConexaoBanco
    {
        public const int ESTADO_CONECTADA = 1;
        public const int ESTADO_DESCONECTADA = 2;
        public const int ESTADO_PERDIDA = 3;
        public const int ESTADO_RECUPERADA = 4;

        /// <summary>
        /// Seconds between two checks of an open connection when ibReconexaoAutomatica is set.
        /// </summary>
        public const int SEGUNDOS_VERIFICACAO = 5;

        private readonly OdbcConnection iConexao;
        private readonly object iTrava = new object();
        private Timer iVerificacao;
        private volatile bool ibConectada;

        public bool ibReconexaoAutomatica { get; set; }
        public bool ibAbortarReconexao { get; set; }

        public event Action<int> alterouEstadoConexao;

        public ConexaoBanco(String asConexao, String asUsuario, String asSenha)
        {
            OdbcConnectionStringBuilder loParametros = new OdbcConnectionStringBuilder();
            loParametros.Dsn = asConexao;
            loParametros["UID"] = asUsuario;
            loParametros["PWD"] = asSenha;
            iConexao = new OdbcConnection(loParametros.ConnectionString);
        }

        /// <summary>
        /// Opens the connection. With ibReconexaoAutomatica set, a failed open is tried again every
        /// second until it succeeds or ibAbortarReconexao is set, and then the error is thrown.
        /// </summary>
        public void conectar()
        {
            while (true)
            {
                try
                {
                    iConexao.Open();
                    break;
                }
                catch (Exception)
                {
                    if (!ibReconexaoAutomatica || ibAbortarReconexao)
                    {
                        throw;
                    }

                    Thread.Sleep(1000);
                }
            }

            ibConectada = true;
            notificar(ESTADO_CONECTADA);

            if (ibReconexaoAutomatica)
            {
                iVerificacao = new Timer(verificarConexao, null, SEGUNDOS_VERIFICACAO * 1000, SEGUNDOS_VERIFICACAO * 1000);
            }
        }

        public void desconectar()
        {
            ibConectada = false;

            if (iVerificacao != null)
            {
                iVerificacao.Dispose();
            }

            lock (iTrava)
            {
                iConexao.Close();
            }

            notificar(ESTADO_DESCONECTADA);
        }

        /// <summary>
        /// Runs SELECT 1. When it fails, the loss is raised and the connection is reopened every
        /// second until it opens, ibAbortarReconexao is set or desconectar is called.
        /// </summary>
        private void verificarConexao(object aoEstado)
        {
            if (!Monitor.TryEnter(iTrava))
            {
                return;
            }

            try
            {
                if (!ibConectada)
                {
                    return;
                }

                try
                {
                    using (OdbcCommand loComando = new OdbcCommand("SELECT 1", iConexao))
                    {
                        loComando.ExecuteScalar();
                    }

                    return;
                }
                catch (Exception)
                {
                    notificar(ESTADO_PERDIDA);
                }

                while (ibConectada && !ibAbortarReconexao)
                {
                    Thread.Sleep(1000);

                    try
                    {
                        iConexao.Close();
                        iConexao.Open();
                        notificar(ESTADO_RECUPERADA);
                        return;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            finally
            {
                Monitor.Exit(iTrava);
            }
        }

        private void notificar(int aiEstado)
        {
            Action<int> loEvento = alterouEstadoConexao;

            if (loEvento != null)
            {
                loEvento(aiEstado);
            }
        }
    }
}
