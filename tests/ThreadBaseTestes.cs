/*
 * Checks the loop of ThreadBase with a subclass that counts cycles, can skip a cycle, throw or run
 * slowly, and records whether depoisExecutar ran and which exception reached acoesExcecao. The
 * cases cover restarting a single-run thread many times, stopping a repeating thread from outside,
 * skipping work through isProcessar, and a cycle that throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Uteis.Comum.Tests
{
    public class ThreadBaseTestes
    {
        private class ThreadTeste : ThreadBase
        {
            public int iiCiclos;
            public int iiMilissegundosCiclo;
            public bool ibProcessar = true;
            public bool ibLancar;
            public bool ibDepoisExecutar;
            public Exception iExcecao;

            public ThreadTeste(int aiSegundosAguardar, bool abExecucaoUnica)
            {
                iiSegundosAguardar = aiSegundosAguardar;
                ibExecucaoUnica = abExecucaoUnica;
            }

            protected override bool isProcessar()
            {
                return ibProcessar;
            }

            protected override void processoThread()
            {
                iiCiclos++;
                Thread.Sleep(iiMilissegundosCiclo);

                if (ibLancar)
                {
                    throw new InvalidOperationException("falha no ciclo");
                }
            }

            protected override void depoisExecutar()
            {
                ibDepoisExecutar = true;
            }

            protected override void acoesExcecao(Exception ex)
            {
                iExcecao = ex;
            }
        }

        [Fact]
        public void execucaoUnica_roda_um_ciclo_e_aguardarThreadFinalizada_retorna()
        {
            ThreadTeste loThread = new ThreadTeste(0, true);

            // Sixty start-and-wait rounds on the same object, under a shared 60-second limit,
            // catch a hang when aguardarThreadFinalizada misses the end of a fast run; iiCiclos
            // must grow by exactly one per round.
            bool lbTerminou = Task.Run(() =>
            {
                for (int liVez = 1; liVez <= 60; liVez++)
                {
                    loThread.iniciarThread();
                    loThread.aguardarThreadFinalizada();
                    Assert.Equal(liVez, loThread.iiCiclos);
                }
            }).Wait(TimeSpan.FromSeconds(60));

            Assert.True(lbTerminou);
            Assert.True(loThread.ibDepoisExecutar);
        }

        [Fact]
        public void thread_repetida_roda_ciclos_ate_ser_parada()
        {
            ThreadTeste loThread = new ThreadTeste(1, false);
            loThread.iniciarThread();

            Assert.True(SpinWait.SpinUntil(() => loThread.iiCiclos >= 3, 10000));
            // Waiting for the pause first means the stop is asked for between cycles; afterwards
            // the count must stay the same for 1.5 seconds, longer than the one-second wait
            // between cycles.
            loThread.aguardarThreadPausada();
            loThread.pararThreadAguardarFinalizacao();
            int liCiclos = loThread.iiCiclos;
            Thread.Sleep(1500);

            Assert.Equal(liCiclos, loThread.iiCiclos);
            Assert.True(loThread.ibDepoisExecutar);
        }

        [Fact]
        public void isProcessar_falso_pula_o_ciclo()
        {
            ThreadTeste loThread = new ThreadTeste(0, true);
            loThread.ibProcessar = false;

            loThread.iniciarThread();
            loThread.aguardarThreadFinalizada();

            // With isProcessar false, processoThread is skipped but depoisExecutar is still
            // expected to run.
            Assert.Equal(0, loThread.iiCiclos);
            Assert.True(loThread.ibDepoisExecutar);
        }

        [Fact]
        public void excecao_no_ciclo_encerra_o_laco_sem_depoisExecutar()
        {
            ThreadTeste loThread = new ThreadTeste(1, false);
            loThread.ibLancar = true;
            // The slow failing cycle must still let aguardarThreadPausada return within 10
            // seconds; afterwards exactly one cycle has run, the exception has reached
            // acoesExcecao and depoisExecutar has not run.
            loThread.iiMilissegundosCiclo = 1000;

            loThread.iniciarThread();
            Assert.True(Task.Run(() => loThread.aguardarThreadPausada()).Wait(TimeSpan.FromSeconds(10)));
            loThread.aguardarThreadFinalizada();

            Assert.Equal(1, loThread.iiCiclos);
            Assert.Equal("falha no ciclo", loThread.iExcecao.Message);
            Assert.False(loThread.ibDepoisExecutar);
        }
    }
}
