// Stand-in for the Windows service control manager (System.ServiceProcess.ServiceController), which
// Mono does not implement on Linux. A service is an executable script in /etc/init.d, driven with
// its start, stop and status arguments. Only the members that ControleServico calls are here.
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace System.ServiceProcess
{
    internal enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    internal class ServiceController
    {
        private const String PASTA_SERVICOS = "/etc/init.d";
        private const int PERMISSAO_EXECUCAO = 1;

        public String ServiceName { get; private set; }
        public ServiceControllerStatus Status { get; private set; }

        [DllImport("libc")]
        private static extern int access(String asCaminho, int aiModo);

        public ServiceController(String asNomeServico)
        {
            ServiceName = asNomeServico;
        }

        public static ServiceController[] GetServices()
        {
            return Directory.GetFiles(PASTA_SERVICOS)
                .Where(lsScript => access(lsScript, PERMISSAO_EXECUCAO) == 0)
                .Select(lsScript => new ServiceController(Path.GetFileName(lsScript)))
                .ToArray();
        }

        /// <summary>
        /// Reads the state from the script's status: exit 0 is Running, any other Stopped.
        /// </summary>
        public void Refresh()
        {
            Status = executarScript("status") == 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
        }

        public void Start()
        {
            Refresh();
            comandar("start", Status == ServiceControllerStatus.Running, 1056);
        }

        public void Stop()
        {
            Refresh();
            comandar("stop", Status == ServiceControllerStatus.Stopped, 1062);
        }

        /// <summary>
        /// Throws as the Windows manager does, with the Win32 code in the inner exception: aiCodigoEstado
        /// when the service is already in the state asked for, 5 when the script exits 4
        /// (insufficient privilege), 1066 for any other failed exit.
        /// </summary>
        private void comandar(String asComando, bool abJaNoEstado, int aiCodigoEstado)
        {
            int liSaida = abJaNoEstado ? -1 : executarScript(asComando);

            if (liSaida != 0)
            {
                throw new InvalidOperationException("Não foi possível executar " + asComando + " no serviço " + ServiceName + ".",
                    new Win32Exception(abJaNoEstado ? aiCodigoEstado : liSaida == 4 ? 5 : 1066));
            }
        }

        private int executarScript(String asComando)
        {
            ProcessStartInfo loInicio = new ProcessStartInfo(Path.Combine(PASTA_SERVICOS, ServiceName), asComando);
            loInicio.UseShellExecute = false;

            using (Process loProcesso = Process.Start(loInicio))
            {
                loProcesso.WaitForExit();
                return loProcesso.ExitCode;
            }
        }
    }
}
