/*
 * Exercises the shared helpers against the real environment: the account SID built from the
 * process's user id, registry reads from HKLM and HKCU, the two ODBC data source lists, the
 * message a failed Retorno builds from an exception chain, and a FocoTela that brings a control on
 * an unselected tab into view. The registry tests write their own keys or values first and remove
 * them in finally, so a failed assertion leaves no test data behind for the next run.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace Uteis.Comum.Tests
{
    public class ComumTestes
    {
        private const String CAMINHO_TESTE = @"Software\UteisComumTeste";
        private const String CAMINHO_ODBC = @"Software\ODBC\ODBC.INI\ODBC Data Sources";

        [DllImport("libc")]
        private static extern uint getuid();

        [Fact]
        public void GetSid_devolve_o_SID_da_conta_atual()
        {
            // getuid gives the real user id of the test process, so the expected text depends on
            // the account running the tests; for uid 1000 it is S-1-22-1-1000.
            Assert.Equal("S-1-22-1-" + getuid(), ControlSID.GetSid());
        }

        [Fact]
        public void getValorRegistro_le_HKLM_e_HKCU_e_devolve_vazio_sem_a_chave()
        {
            // The same value name holds a different text in each hive, so each assertion shows
            // which hive was read; without a hive argument the HKLM text is expected.
            using (RegistryKey loChave = Registry.LocalMachine.CreateSubKey(CAMINHO_TESTE))
            {
                loChave.SetValue("Valor", "maquina");
            }

            using (RegistryKey loChave = Registry.CurrentUser.CreateSubKey(CAMINHO_TESTE))
            {
                loChave.SetValue("Valor", "usuario");
            }

            try
            {
                Assert.Equal("maquina", ControleRegistro.getValorRegistro(CAMINHO_TESTE, "Valor"));
                Assert.Equal("usuario", ControleRegistro.getValorRegistro(CAMINHO_TESTE, "Valor", ControleRegistro.HKCU));
                // A missing key and a missing value name are both expected to give the empty
                // string, not null or an exception.
                Assert.Equal("", ControleRegistro.getValorRegistro(CAMINHO_TESTE + @"\NaoExiste", "Valor"));
                Assert.Equal("", ControleRegistro.getValorRegistro(CAMINHO_TESTE, "NaoExiste"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(CAMINHO_TESTE);
                Registry.CurrentUser.DeleteSubKeyTree(CAMINHO_TESTE);
            }
        }

        [Fact]
        public void conexoesODBC_filtram_os_drivers_e_poem_a_maquina_antes_do_usuario()
        {
            // The keys stay open so the finally block can delete exactly the values added here,
            // leaving any real data sources under ODBC Data Sources in place.
            RegistryKey loMaquina = Registry.LocalMachine.CreateSubKey(CAMINHO_ODBC);
            RegistryKey loUsuario = Registry.CurrentUser.CreateSubKey(CAMINHO_ODBC);
            // The driver texts mix case and products on purpose; TesteC with a PostgreSQL driver
            // must appear in neither list.
            loMaquina.SetValue("TesteA", "sql anywhere 16");
            loMaquina.SetValue("TesteB", "Adaptive Server Anywhere 9.0");
            loMaquina.SetValue("TesteC", "PostgreSQL Unicode");
            // TesteA is defined in both hives, so the full list is expected to hold it twice, once
            // per hive.
            loUsuario.SetValue("TesteA", "SQL Anywhere 16");
            loUsuario.SetValue("TesteD", "Sybase SQL Anywhere 5.0");

            try
            {
                // Real data sources on the machine may also be listed, so only names starting with
                // Teste are compared.
                Func<String[], String[]> loDoTeste = aaLista => aaLista.Where(lsNome => lsNome.StartsWith("Teste")).ToArray();
                String[] laTodas = loDoTeste(ControleRegistro.getTodasConexoesODBC());

                // A single TesteA is expected: the Adaptive Server Anywhere and Sybase drivers are
                // left out, and the name shows once although both hives define it.
                Assert.Equal(new[] { "TesteA" }, loDoTeste(ControleRegistro.getConexoesODBC()));
                // The first two names must be the HKLM sources and the last two the HKCU ones;
                // OrderBy lets the order inside each hive vary.
                Assert.Equal(new[] { "TesteA", "TesteB" }, laTodas.Take(2).OrderBy(lsNome => lsNome));
                Assert.Equal(new[] { "TesteA", "TesteD" }, laTodas.Skip(2).OrderBy(lsNome => lsNome));
            }
            finally
            {
                foreach (String lsNome in new[] { "TesteA", "TesteB", "TesteC" })
                {
                    loMaquina.DeleteValue(lsNome);
                }

                loUsuario.DeleteValue("TesteA");
                loUsuario.DeleteValue("TesteD");
                loMaquina.Dispose();
                loUsuario.Dispose();
            }
        }

        [Fact]
        public void Retorno_de_excecao_guarda_a_mensagem_e_as_das_excecoes()
        {
            // The inner exception shows that the whole chain is walked, one message per line, and
            // the exact comparison shows no stack trace is appended.
            Exception loExcecao = new InvalidOperationException("externa", new Exception("interna"));

            Retorno loRetorno = new Retorno(false, "Erro ao parar o serviço.", loExcecao);

            Assert.Equal("Erro ao parar o serviço." + Environment.NewLine + "externa" + Environment.NewLine + "interna",
                loRetorno.isMensagemRetorno);
        }

        [Fact]
        public void FocoTela_seleciona_a_aba_oculta_e_foca_o_campo()
        {
            using (Form loTela = new Form())
            {
                TabControl loAbas = new TabControl();
                TabPage loGeral = new TabPage("Geral");
                TabPage loEndereco = new TabPage("Endereço");
                TextBox loCampo = new TextBox();
                loEndereco.Controls.Add(loCampo);
                loAbas.TabPages.Add(loGeral);
                loAbas.TabPages.Add(loEndereco);
                loTela.Controls.Add(loAbas);
                // The form is shown and its messages pumped first, since a control that is not
                // visible cannot take focus.
                loTela.Show();
                Application.DoEvents();

                // The text box is on the second, unselected tab, so Focus must switch tabs before
                // focusing it; the second DoEvents lets that change be processed before the
                // checks.
                Retorno loRetorno = new Retorno(false, "Informe o endereço.", new FocoTela(loAbas, loEndereco, loCampo));
                loRetorno.iFocoTela.Focus();
                Application.DoEvents();

                Assert.Same(loEndereco, loAbas.SelectedTab);
                Assert.True(loCampo.Focused);
            }
        }
    }
}
