/*
 * Checks ThreadBaseConexao against a live data source through a subclass that records log lines,
 * counts the hooks called after each connection, and can be told to throw or to stop after a
 * number of cycles. The cases cover one connection for a single run, one connection per cycle,
 * closing the connection when a cycle throws, recovery after the server ends the session, and
 * silent retries on a data source that does not exist.
 */
using ConexoesDBODBC;
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Threading;
using Xunit;

namespace Uteis.Comum.Tests
{
    /// <summary>
    /// Runs against the ODBC data source UteisTeste (PostgreSQL, user and password uteis) that
    /// .ci/run and the README's setup register.
    /// </summary>
    public class ThreadBaseConexaoTestes
    {
        private const String FONTE_TESTE = "UteisTeste";

        private class ThreadConexaoTeste : ThreadBaseConexao
        {
            /// <summary>
            /// Written from the worker thread and read from the test thread, so every access locks
            /// the list itself.
            /// </summary>
            public readonly List<String> iaLog = new List<String>();
            public int iiCiclosParar;
            public int iiConexoes;
            public int iiPrimeirasConexoes;
            public bool ibLancar;
            public Exception iExcecao;

            public ThreadConexaoTeste(String asConexao, bool abConectaNoCiclo, int aiSegundosAguardar) : base("Teste")
            {
                isConexao = asConexao;
                isUsuario = "uteis";
                isSenha = "uteis";
                ibConectaNoCiclo = abConectaNoCiclo;
                iiSegundosAguardar = aiSegundosAguardar;
            }

            public String[] getLog()
            {
                lock (iaLog)
                {
                    return iaLog.ToArray();
                }
            }

            protected override ConexaoBanco criaClasseConexao()
            {
                return new ConexaoBanco(isConexao, isUsuario, isSenha);
            }

            protected override void depoisConexao()
            {
                iiConexoes++;
            }

            protected override void depoisPrimeiraConexao()
            {
                iiPrimeirasConexoes++;
            }

            protected override void processoThread()
            {
                inserirLogThread("Ciclo");

                if (ibLancar)
                {
                    throw new InvalidOperationException("falha no ciclo");
                }

                // Stops once the count of Ciclo lines equals iiCiclosParar; with the default 0 the
                // count is already at least 1 after the line above, so this never stops the
                // thread.
                ibPararThread = getLog().Count(lsMensagem => lsMensagem == "Ciclo") == iiCiclosParar;
            }

            protected override void inserirLogThread(String asMensagem)
            {
                lock (iaLog)
                {
                    iaLog.Add(asMensagem);
                }
            }

            protected override void inserirLogThread(String asMensagem, Exception aException)
            {
                // Only the latest exception is kept, and it never enters the log, so log
                // assertions see plain messages only.
                iExcecao = aException;
            }
        }

        [Fact]
        public void uma_conexao_para_a_thread_em_execucao_unica()
        {
            ThreadConexaoTeste loThread = new ThreadConexaoTeste(FONTE_TESTE, false, 0);
            loThread.ibExecucaoUnica = true;

            loThread.iniciarThread();
            loThread.aguardarThreadFinalizada();

            // This subclass logs only Ciclo, so the connect and disconnect lines around it are
            // expected from the base class.
            Assert.Equal(new[] { "Thread conectada.", "Ciclo", "Desconectar thread." }, loThread.getLog());
        }

        [Fact]
        public void uma_conexao_por_ciclo_em_dois_ciclos()
        {
            ThreadConexaoTeste loThread = new ThreadConexaoTeste(FONTE_TESTE, true, 0);
            loThread.iiCiclosParar = 2;

            loThread.iniciarThread();
            loThread.aguardarThreadFinalizada();

            String[] laCiclo = { "Thread conectada.", "Ciclo", "Desconectar thread." };
            // With ibConectaNoCiclo each cycle connects and disconnects again, so the three lines
            // repeat, depoisConexao runs twice and depoisPrimeiraConexao once.
            Assert.Equal(laCiclo.Concat(laCiclo), loThread.getLog());
            Assert.Equal(2, loThread.iiConexoes);
            Assert.Equal(1, loThread.iiPrimeirasConexoes);
        }

        [Fact]
        public void excecao_no_ciclo_fecha_a_conexao_do_ciclo()
        {
            ThreadConexaoTeste loThread = new ThreadConexaoTeste(FONTE_TESTE, true, 0);
            loThread.ibLancar = true;

            loThread.iniciarThread();
            loThread.aguardarThreadFinalizada();

            // Even when processoThread throws, the disconnect line must still follow, and the
            // exception must reach the two-argument log hook.
            Assert.Equal(new[] { "Thread conectada.", "Ciclo", "Desconectar thread." }, loThread.getLog());
            Assert.Equal("falha no ciclo", loThread.iExcecao.Message);
        }

        [Fact]
        public void conexao_perdida_e_recuperada_sem_parar_a_thread()
        {
            // The connection is kept across cycles, with one second between them, so the session
            // can be ended while the thread waits between cycles.
            ThreadConexaoTeste loThread = new ThreadConexaoTeste(FONTE_TESTE, false, 1);
            loThread.iniciarThread();
            loThread.aguardarThreadPausada();

            // A separate connection ends every other backend of user uteis, which includes the
            // thread's session; pg_backend_pid keeps this connection out of the list.
            using (OdbcConnection loConexao = new OdbcConnection("DSN=" + FONTE_TESTE + ";UID=uteis;PWD=uteis"))
            using (OdbcCommand loComando = new OdbcCommand(
                "SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE usename = ? AND pid <> pg_backend_pid()", loConexao))
            {
                loComando.Parameters.AddWithValue("usuario", "uteis");
                loConexao.Open();
                loComando.ExecuteNonQuery();
            }

            // Loss detection and reconnection do not follow the cycles, so up to 30 seconds are
            // allowed for the recovered line to appear.
            bool lbRecuperada = SpinWait.SpinUntil(() => loThread.getLog().Contains("Thread com conexão recuperada."), 30000);
            int liCiclos = loThread.getLog().Count(lsMensagem => lsMensagem == "Ciclo");
            // One more Ciclo must follow, showing that cycles go on over the recovered connection
            // instead of the thread ending.
            bool lbSeguiu = SpinWait.SpinUntil(() => loThread.getLog().Count(lsMensagem => lsMensagem == "Ciclo") > liCiclos, 5000);
            loThread.pararThreadAguardarFinalizacao();

            Assert.True(lbRecuperada);
            Assert.True(lbSeguiu);
            // Only lines starting with Thread are compared, so each connection event must occur
            // exactly once and in this order, however many cycles ran.
            Assert.Equal(new[] { "Thread conectada.", "Thread com conexão perdida.", "Thread com conexão recuperada." },
                loThread.getLog().Where(lsMensagem => lsMensagem.StartsWith("Thread")));
        }

        [Fact]
        public void fonte_inexistente_tenta_ate_a_parada_e_registra_o_erro()
        {
            ThreadConexaoTeste loThread = new ThreadConexaoTeste("FonteInexistente", false, 0);
            loThread.ibExecucaoUnica = true;

            loThread.iniciarThread();
            // After 2.5 seconds of failed opens nothing has reached the error hook yet, so the
            // failures are retried without being reported.
            Thread.Sleep(2500);
            Assert.Null(loThread.iExcecao);

            loThread.pararThreadAguardarFinalizacao();

            // Stopping ends the retries and the last OdbcException is then reported; no connected
            // line appears because the source never opened.
            Assert.IsType<OdbcException>(loThread.iExcecao);
            Assert.DoesNotContain("Thread conectada.", loThread.getLog());
        }
    }
}
