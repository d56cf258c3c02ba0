using ConexoesDBODBC;
using System;

namespace Uteis.Comum.Exemplo
{
    /// <summary>
    /// Prints the current user's SID and the SQL Anywhere data sources, then runs one cycle of a
    /// job connected to the data source given on the command line: Exemplo.exe FONTE USUARIO SENHA.
    /// </summary>
    internal class Program
    {
        private class ThreadExemplo : ThreadBaseConexao
        {
            public ThreadExemplo(String asConexao, String asUsuario, String asSenha) : base("Exemplo")
            {
                isConexao = asConexao;
                isUsuario = asUsuario;
                isSenha = asSenha;
                ibExecucaoUnica = true;
            }

            protected override ConexaoBanco criaClasseConexao()
            {
                return new ConexaoBanco(isConexao, isUsuario, isSenha);
            }

            protected override void processoThread()
            {
                Console.WriteLine("Ciclo executado.");
            }

            protected override void inserirLogThread(String asMensagem)
            {
                Console.WriteLine(asMensagem);
            }

            protected override void inserirLogThread(String asMensagem, Exception aException)
            {
                Console.WriteLine(asMensagem + ": " + aException.Message);
            }
        }

        private static void Main(String[] aaArgumentos)
        {
            Console.WriteLine("SID: " + ControlSID.GetSid());
            Console.WriteLine("Fontes de dados SQL Anywhere: " + String.Join(", ", ControleRegistro.getTodasConexoesODBC()));

            ThreadExemplo loThread = new ThreadExemplo(aaArgumentos[0], aaArgumentos[1], aaArgumentos[2]);
            loThread.iniciarThread();
            loThread.aguardarThreadFinalizada();
        }
    }
}
