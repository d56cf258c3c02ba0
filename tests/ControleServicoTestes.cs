/*
 * Drives a real service through ControleServico and checks the Retorno of each call: success for
 * stopping and starting, and the code and message when starting a service that is already running.
 */
using System;
using Xunit;

namespace Uteis.Comum.Tests
{
    /// <summary>
    /// Runs on the postgresql service that .ci/run installs, and leaves it running.
    /// </summary>
    public class ControleServicoTestes
    {
        [Fact]
        public void para_e_inicia_o_servico_e_recusa_iniciar_o_que_esta_em_execucao()
        {
            ControleServico loServico = new ControleServico("postgresql");
            Assert.True(loServico.inicializarControleServico().ibSucesso);

            Assert.True(loServico.pararServico().ibSucesso);
            Assert.True(loServico.isServicoParado());
            Assert.True(loServico.iniciarServico().ibSucesso);
            Assert.True(loServico.isServicoIniciado());

            // Starting a running service must fail with 1056, the code ServiceController.Start
            // uses when it finds the service already Running, and a message that opens with the
            // caller's text and a line break.
            Retorno loRetorno = loServico.iniciarServico();
            Assert.False(loRetorno.ibSucesso);
            Assert.Equal(1056, loRetorno.iiCodigoAdicional);
            Assert.StartsWith("Ocorreu um erro ao iniciar o serviço." + Environment.NewLine, loRetorno.isMensagemRetorno);
        }

        [Fact]
        public void servico_nao_instalado()
        {
            Retorno loRetorno = new ControleServico("servico-inexistente").inicializarControleServico();

            Assert.False(loRetorno.ibSucesso);
            Assert.Equal("Serviço não instalado.", loRetorno.isMensagemRetorno);
        }
    }
}
