using Enterprise.DB;
using GalraRo.Core;

namespace Enterprise.UseCases.NotasFiscaisEntrada
{
    public partial class ConfirmarEstoque
    {
        // Confirma a entrada da nota: atualiza o estoque dos itens pendentes, libera as contas a pagar e seus fatos financeiros,
        // grava a data de chegada, os acumuladores de compra, a nova situação da nota e o log da operação.
        private Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            var dataHora = new ObterDataHoraBD().Executar(dbContext);

            _AtualizarDataChegada(input.NumeroOrdem, dataHora, dbContext);

            _AtualizarAcumuladoreEstoqueParaCompras(input.NumeroOrdem, dbContext);

            _AtualizarItens(input.NumeroOrdem, dbContext);

            _AtualizarContasAPagar(input.NumeroOrdem, dbContext);

            _AtualizarSituacaoNotaFiscal(input.NumeroOrdem, input.UsuarioOid, dataHora, SituacaoConferencia.ConferidoEConfirmado.GetEnumValueStringValue(), dbContext);

            _GravarLogOperacao(input.NumeroOrdem, input.UsuarioOid, dataHora, dbContext);

            dbContext.SaveChanges();

            return new Output { Sucesso = true };
        }
    }
}
