/*
 * Base for background workers that repeat processoThread on a dedicated thread, pausing
 * iiSegundosAguardar seconds between cycles. iniciarThread starts executar, which calls the
 * overridable hooks in a fixed order: antesExecutar once, then isProcessar, antesProcessoThread
 * and processoThread each cycle, and depoisExecutar once after the loop. Other threads stop the
 * worker by setting ibPararThread. They follow its state by polling the ibThreadExecutando and
 * ibThreadAguardando flags every 500 ms.
 */
using System;

namespace Uteis.Comum
{
    public abstract class ThreadBase
    {
        /// <summary>
        /// Durations in seconds, the unit that iiSegundosAguardar uses.
        /// </summary>
        public const int UM_MINUTO                          = 60;
        public const int UMA_HORA                           = 3600;
        public const int UM_DIA                             = 86400;

        public bool ibPararThread                           { get; set; }
        public bool ibExecucaoUnica                         { get; set; }

        protected int iiSegundosAguardar                    { get; set; }
        protected String isNomeThread                       { get; set; }

        protected bool ibThreadAguardando                   { get; set; }
        protected bool ibThreadExecutando                   { get; set; }

        public ThreadBase()
        {
            inicializa();
        }

        public ThreadBase(String asNomeThread)
        {
            isNomeThread = asNomeThread;
            inicializa();       
        }

        /// <summary>
        /// Overrides must call the base so the flags start cleared. This runs from the base
        /// constructor, before any derived constructor body.
        /// </summary>
        protected virtual void inicializa()
        {
            iiSegundosAguardar = 0;
            ibThreadAguardando = false;
            ibThreadExecutando = false;
            ibPararThread = false;
            ibExecucaoUnica = false;
        }

        protected virtual void antesExecutar()
        {
        }

        protected virtual void acoesExcecao(Exception ex)
        {
        }

        protected virtual Boolean isProcessar()
        {
            return true;
        }

        protected virtual void antesProcessoThread()
        {
        }

        protected abstract void processoThread();

        protected virtual void depoisExecutar()
        {
        }

        public void iniciarThread()
        {
            ibPararThread = false;

            System.Threading.Thread laThread = new System.Threading.Thread(executar);
            laThread.Name = isNomeThread;

            // Set before Start, so a thread that ends at once does not leave it true.
            ibThreadExecutando = true;
            laThread.Start();
        }

        protected virtual void executar()
        {
            try
            {
                antesExecutar();

                // ibPararThread is checked only between cycles, so a processoThread already
                // running finishes its work before the loop ends.
                while (!ibPararThread)
                {
                    if (isProcessar())
                    {
                        antesProcessoThread();
                        processoThread();
                    }

                    // With ibExecucaoUnica set, the loop makes one cycle, skips the wait and goes
                    // straight to depoisExecutar.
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
                // An exception from any hook ends the loop, so depoisExecutar is skipped and
                // acoesExcecao receives the exception instead.
                acoesExcecao(ex);
            }
            finally
            {
                ibThreadExecutando = false;
            }
            
        }

        /// <summary>
        /// Sleeps in one-second steps so a stop request is noticed within about a second. With
        /// iiSegundosAguardar at UM_MINUTO it makes up to 60 sleeps; with 0 it returns at once and
        /// cycles run back to back.
        /// </summary>
        protected void aguardar()
        {
            try
            {
                int liSegundos = 0;
                ibThreadAguardando = true;

                while (liSegundos < iiSegundosAguardar)
                {
                    System.Threading.Thread.Sleep(1000);
                    liSegundos++;

                    if (ibPararThread)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                acoesExcecao(ex);
            }
            finally
            {
                ibThreadAguardando = false;
            }
        }

        /// <summary>
        /// Blocks with no timeout until executar clears ibThreadExecutando in its finally block.
        /// </summary>
        public void aguardarThreadFinalizada()
        {
            while (ibThreadExecutando)
            {
                System.Threading.Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Returns at once when the thread is not running. Otherwise it blocks, with no timeout,
        /// until the thread is between cycles inside aguardar or has ended.
        /// </summary>
        public void aguardarThreadPausada()
        {
            if (ibThreadExecutando)
            {
                while (ibThreadExecutando && !ibThreadAguardando)
                {
                    System.Threading.Thread.Sleep(500);
                }
            }
        }

        public virtual void pararThreadAguardarFinalizacao()
        {
            ibPararThread = true;
            aguardarThreadFinalizada();
        }
    }
}
