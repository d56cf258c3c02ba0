/*
 * Extends the worker base so each run holds a database connection built by the subclass through
 * criaClasseConexao. With ibConectaNoCiclo false it connects once before the loop and keeps the
 * connection across cycles; with it true it connects and disconnects around every cycle.
 * Connection state changes and exceptions go to the inserirLogThread overloads, which do nothing
 * unless overridden. Stopping also tells a reconnecting connection to give up, so the wait can
 * end.
 */
using ConexoesDBODBC;
using System;

namespace Uteis.Comum
{
    public abstract class ThreadBaseConexao : ThreadBase
    {
        /// <summary>
        /// Set on the first cycle of a run in per-cycle mode so that depoisPrimeiraConexao runs
        /// only once per run, and cleared when the run ends.
        /// </summary>
        private bool ibPrimeiraConexao;

        protected bool ibConectaNoCiclo                 { get; set; }

        protected ConexaoBanco iConexao                 { get; set; }

        protected String isConexao                      { get; set; }
        protected String isUsuario                      { get; set; }
        protected String isSenha                        { get; set; }

        protected int iiOrigemLog                       { get; set; }

        public ThreadBaseConexao() : base()
        {
            
        }

        public ThreadBaseConexao(String asNomeThread) : base(asNomeThread)
        {
            
        }

        public ThreadBaseConexao(String asNomeThread, int aiOrigemLog) : base(asNomeThread)
        {
            iiOrigemLog = aiOrigemLog;
        }

        /// <summary>
        /// A subclass that enables ibConectaNoCiclo must do so after this runs, for instance in its
        /// constructor, or the value is reset to false.
        /// </summary>
        protected override void inicializa()
        {
            base.inicializa();
            ibConectaNoCiclo = false;
        }

        protected abstract ConexaoBanco criaClasseConexao();

        protected virtual void depoisConexao()
        {
        }

        protected virtual void depoisPrimeiraConexao()
        {
        }

        protected override void acoesExcecao(Exception ex)
        {
            inserirLogThread("Exceção na Thread", ex);
        }

        protected override void executar()
        {
            try
            {
                // This override replaces the base loop without calling it, keeping the same hooks
                // in the same order with the connection steps placed between them.
                ibThreadExecutando = true;

                antesExecutar();

                // In single-connection mode both post-connection hooks run once here, before the
                // first cycle.
                if (!ibConectaNoCiclo)
                {
                    conectar();
                    depoisConexao();
                    depoisPrimeiraConexao();
                }

                while (!ibPararThread)
                {
                    if (ibConectaNoCiclo)
                    {
                        conectar();
                        depoisConexao();

                        if (!ibPrimeiraConexao)
                        {
                            ibPrimeiraConexao = true;
                            depoisPrimeiraConexao();
                        }
                    }

                    if (isProcessar())
                    {
                        antesProcessoThread();
                        processoThread();
                    }

                    // In per-cycle mode the connection is closed after processing and before the
                    // wait, so none stays open while the thread sleeps.
                    if (ibConectaNoCiclo)
                    {
                        desconectar();
                    }

                    if (ibExecucaoUnica)
                    {
                        break;
                    }

                    aguardar();
                }

                depoisExecutar();
            }
            catch (Exception ex)
            {
                acoesExcecao(ex);
            }
            finally
            {
                // The connection still open is closed here, in either mode, even after an
                // exception.
                desconectar();

                if (ibConectaNoCiclo)
                {
                    // Clearing the flag lets a later iniciarThread on the same object run
                    // depoisPrimeiraConexao again.
                    ibPrimeiraConexao = false;
                }
                
                ibThreadExecutando = false;
            }

        }

        /// <summary>
        /// Each call builds a fresh connection object, enables automatic reconnection and
        /// subscribes alterouEstadoConexao before connecting. The state change raised while
        /// connecting can therefore already reach the log.
        /// </summary>
        private void conectar()
        {
            iConexao = criaClasseConexao();
            iConexao.ibReconexaoAutomatica = true;
            iConexao.alterouEstadoConexao += alterouEstadoConexao;

            iConexao.conectar();
        }

        /// <summary>
        /// Only ESTADO_CONECTADA, ESTADO_PERDIDA and ESTADO_RECUPERADA are logged. Other values are
        /// ignored.
        /// </summary>
        public void alterouEstadoConexao(int aiEstado)
        {
            switch (aiEstado)
            {
                case ConexaoBanco.ESTADO_CONECTADA:
                    {
                        inserirLogThread("Thread conectada.");
                        break;
                    }
                case ConexaoBanco.ESTADO_PERDIDA:
                    {
                        inserirLogThread("Thread com conexão perdida.");
                        break;
                    }
                case ConexaoBanco.ESTADO_RECUPERADA:
                    {
                        inserirLogThread("Thread com conexão recuperada.");
                        break;
                    }
            }
        }

        /// <summary>
        /// Errors while closing go to acoesExcecao, which passes them to inserirLogThread. iConexao
        /// ends null in every case, so a second call does nothing.
        /// </summary>
        private void desconectar()
        {
            try
            {
                if (iConexao != null)
                {
                    inserirLogThread("Desconectar thread.");
                    iConexao.desconectar();
                    iConexao = null;
                }
            }
            catch (Exception ex)
            {
                acoesExcecao(ex);
            }
            finally
            {
                if (iConexao != null)
                {
                    iConexao = null;
                }
            }
        }

        protected virtual void inserirLogThread(String asMensagem)
        {

        }

        protected virtual void inserirLogThread(String asMensagem, Exception aException)
        {

        }

        public override void pararThreadAguardarFinalizacao()
        {
            // Setting the flag first makes the loop end at its next check, once the current cycle
            // or one-second sleep finishes.
            ibPararThread = true;

            // The connection reconnects automatically, so it is told to abandon reconnection
            // before the wait begins. iConexao is read once, as the thread may set it to null at
            // any moment.
            ConexaoBanco loConexao = iConexao;

            if (loConexao != null)
            {
                loConexao.ibAbortarReconexao = true;
            }

            aguardarThreadFinalizada();
        }

    }
}
