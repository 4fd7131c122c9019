/*
 * Holds the use cases for a property-destination record: create or update, delete, and build a
 * report from a Word template, as a document or as a PDF. Create/update and delete each open a
 * transaction on the given context and run a validation pipeline. They then either write through
 * the context or build an E000A error that carries the pipeline's message, and they commit in both
 * branches. Any exception rolls the transaction back and is turned into an error result. The two
 * report classes pass the input record as template data to a shared generator and copy the bytes
 * and file path from its result.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Newtonsoft.Json;
using GalraRo.OpenXml;
using Enterprise.UseCases.Relatorios;
namespace Enterprise.UseCases.DestinoImovel;

public class CadastrarAtualizarDestinoImovel
{
    public ResultadoOperacao<CadastrarAtualizarDestinoImovelOutput> Executar(CadastrarAtualizarDestinoImovelInput dados, EnterpriseDBContext dBContext, DB.TransactionContext.ITransactionContext transactionContext)
    {
        try
        {
            // The transaction is opened before validation, so the validation queries and the write
            // run inside the same transaction.
            transactionContext.BeginTransaction(dBContext);
            ResultadoValidacao<CadastrarAtualizarDestinoImovelInput> resultadoValidacao = _ExecutarValidacoes(dados, dBContext);
            // A failed validation still reaches the commit below; that branch only ran read
            // queries, so the commit just closes the transaction.
            ResultadoOperacao<CadastrarAtualizarDestinoImovelOutput> resultado = resultadoValidacao.DadosValidos ? _SalvarNoBanco(dados, dBContext) : new ResultadoOperacao<CadastrarAtualizarDestinoImovelOutput>
            {
                Resultado = null,
                Status = StatusOperacao.ERRO,
                Erro = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { ["%mensagem"] = resultadoValidacao.Mensagem })
                }
            };
            transactionContext.Commit();
            return resultado;
        }
        catch (Exception except)
        {
            transactionContext.Rollback();
            // Exceptions from the validation queries or from the save land here and are converted
            // into an error result instead of being rethrown.
            return ObterResultadoOperacaoParaExcecao<CadastrarAtualizarDestinoImovelOutput>.Obter(except);
        }
    }
    public ResultadoValidacao<CadastrarAtualizarDestinoImovelInput> _ExecutarValidacoes(CadastrarAtualizarDestinoImovelInput dados, EnterpriseDBContext dBContext)
    {
        // A null Id compares as not greater than zero, so null, 0 or a negative Id means create;
        // for example, Id = 7 means update record 7.
        var estaAtualizando = dados.Id > 0;
        return new PipelineValidacoes<CadastrarAtualizarDestinoImovelInput>(dados)
        .Adicionar((_) => !estaAtualizando || dBContext.DestinoImoveis.SingleOrDefault(d => d.Id == Convert.ToInt32(dados.Id)) != null, $"Destino Imóvel de Id [{dados.Id}] não encontrado")
        .Adicionar((_) => !estaAtualizando || dBContext.RelacionamentosObrasDestinoImoveis.Where(x => x.DestinoImovelId == Convert.ToInt32(dados.Id)).Count() == 0, $"Não é possível alterar Destino Imóvel de Id [{dados.Id}], pois ele já está vinculado a uma obra.")
        .Adicionar((_) => dBContext.DestinoImoveis.SingleOrDefault(d => d.Nome == dados.Nome && d.Id != dados.Id) == null, "Já existe um destino de imóvel com o nome " + dados.Nome)
        .Adicionar((_) => !String.IsNullOrWhiteSpace(dados.Nome), "Campo 'Nome' do Destino Imóvel não pode ser vazio.")
        .Adicionar((_) => dados.Nome.Length < 255, "Campo 'Nome' do Destino Imóvel pode ter no máximo 254 caracteres.")
        .Executar();
    }
    public ResultadoOperacao<CadastrarAtualizarDestinoImovelOutput> _SalvarNoBanco(CadastrarAtualizarDestinoImovelInput dados, EnterpriseDBContext dBContext)
    {
        var atualizando = dados.Id > 0;
        // On update the entity is loaded again by Id; validation has already checked that a record
        // with that Id exists and is not linked to any obra.
        var destinoImovelModel = !atualizando ? new Models.DestinoImovel() : dBContext.DestinoImoveis.SingleOrDefault(x => x.Id == dados.Id);
        destinoImovelModel.Nome = dados.Nome;
        destinoImovelModel.Inativo = dados.Inativo;
        // The returned output holds this same entity instance after it has been passed to
        // SaveOrUpdateEntity.
        dBContext.SaveOrUpdateEntity(destinoImovelModel);
        return new ResultadoOperacao<CadastrarAtualizarDestinoImovelOutput>()
        {
            Resultado = new CadastrarAtualizarDestinoImovelOutput()
            {
                DestinoImovel = destinoImovelModel
            },
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }
}

/// <summary>
/// Input for create or update: an Id above zero selects the record to overwrite, and anything else
/// creates a new one.
/// </summary>
public record CadastrarAtualizarDestinoImovelInput
{
    public int? Id { get; set; }
    public string Nome { get; set; }
    public bool Inativo { get; set; }
    public int? UsuarioOid { get; set; }
}
public record CadastrarAtualizarDestinoImovelOutput
{
    public Models.DestinoImovel DestinoImovel { get; set; }
}

public class DeletarDestinoImovel
{
    public ResultadoOperacao<bool> Executar(int idDestinoImovel, EnterpriseDBContext dbContext, DB.TransactionContext.ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);
            // Deletion is allowed only when the record exists and no obra relationship points to
            // it.
            ResultadoValidacao<int> resultadoValidacao = _ExecutarValidacoes(idDestinoImovel, dbContext);
            ResultadoOperacao<bool> resultado = resultadoValidacao.DadosValidos ? _ExcluirNoBanco(idDestinoImovel, dbContext) : new ResultadoOperacao<bool>
            {
                Resultado = false,
                Status = StatusOperacao.ERRO,
                Erro = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { ["%mensagem"] = resultadoValidacao.Mensagem })
                }
            };
            transactionContext.Commit();
            return resultado;
        }
        catch (Exception except)
        {
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<bool>.Obter(except);
        }
    }
    public ResultadoValidacao<int> _ExecutarValidacoes(int idDestinoImovel, EnterpriseDBContext dbContext)
    {
        return new PipelineValidacoes<int>(idDestinoImovel)
        .Adicionar((_) => dbContext.DestinoImoveis.SingleOrDefault(x => x.Id == Convert.ToInt32(idDestinoImovel)) != null, $"Não foi encontrado Destino Imóvel de Id [{idDestinoImovel}].")
        .Adicionar((_) => dbContext.RelacionamentosObrasDestinoImoveis.Where(x => x.DestinoImovelId == Convert.ToInt32(idDestinoImovel)).Count() == 0, $"Não é possível deletar Destino Imóvel de Id [{idDestinoImovel}], pois ele já está vinculado a uma obra.")
        .Executar();
    }
    public ResultadoOperacao<bool> _ExcluirNoBanco(int idDestinoImovel, EnterpriseDBContext dbContext)
    {
        // The entity is fetched again here because validation returns only a pass/fail result, not
        // the entity.
        var destinoImovel = dbContext.DestinoImoveis.SingleOrDefault(x => x.Id == idDestinoImovel);
        dbContext.Remove(destinoImovel);
        // SaveChanges sends the delete inside the open transaction, and the delete becomes final
        // only when Executar commits.
        dbContext.SaveChanges();
        return new ResultadoOperacao<bool>()
        {
            Resultado = true,
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }
}

/// <summary>
/// Builds the document report for one destination from a fixed template file.
/// </summary>
public class GerarRelatorioDestinoImovel
{
    public ResultadoOperacao<GerarRelatorioDestinoImovelOutput> Executar(GerarRelatorioDestinoImovelInput input)
    {
        try
        {
            var resultadoGeracaoRelatorio = new GerarRelatorioBaseadoEmTemplate().Executar(new()
            {
                NomeTemplate = "template_destino_imovel.docx",
                PrefixoArquivoSaida = $"destino_imovel-{input.IdDestinoImovel}",
                Dados = new ReportData() { Data = input },
            });
            // The generator's result is mapped onto this use case's output type by copying its
            // byte array and generated file path.
            return resultadoGeracaoRelatorio.PipeResultado<GerarRelatorioBaseadoEmTemplateOutput, GerarRelatorioDestinoImovelOutput>((resultadoGeracaoRelatorio) =>
                {
                    return new ResultadoOperacao<GerarRelatorioDestinoImovelOutput>()
                    {
                        Erro = null,
                        Status = StatusOperacao.SUCESSO,
                        Resultado = new GerarRelatorioDestinoImovelOutput()
                        {
                            BytesRelatorio = resultadoGeracaoRelatorio.Resultado.BytesRelatorio,
                            EnderecoArquivoDocGerado = resultadoGeracaoRelatorio.Resultado.EnderecoArquivoDocGerado
                        }
                    };
                });
        }
        catch (Exception except)
        {
            return ObterResultadoOperacaoParaExcecao<GerarRelatorioDestinoImovelOutput>.Obter(except);
        }
    }
}

/// <summary>
/// DataAtual and Ativo are strings, so the caller formats the date and the active flag before
/// building this input.
/// </summary>
public record GerarRelatorioDestinoImovelInput
{
    public string NomeUsuario { get; set; }
    public string Empresa { get; set; }
    public string Filial { get; set; }
    public int IdDestinoImovel { get; set; }
    public string DataAtual { get; set; }
    public string Nome { get; set; }
    public string Ativo { get; set; }
}
public record GerarRelatorioDestinoImovelOutput
{
    public string EnderecoArquivoDocGerado { get; set; }
    public byte[] BytesRelatorio { get; set; }
}

/// <summary>
/// Same template, prefix and data as GerarRelatorioDestinoImovel; only the generator differs, here
/// the PDF one.
/// </summary>
public class GerarRelatorioDestinoImovelPDF
{
    public ResultadoOperacao<GerarRelatorioDestinoImovelOutput> Executar(GerarRelatorioDestinoImovelInput input)
    {
        try
        {
            var resultadoGeracaoRelatorio = new GerarRelatorioBaseadoEmTemplatePDF().Executar(new()
            {
                NomeTemplate = "template_destino_imovel.docx",
                PrefixoArquivoSaida = $"destino_imovel-{input.IdDestinoImovel}",
                Dados = new ReportData() { Data = input },
            });
            // The mapping matches the document variant, so callers get the same output shape for
            // both formats.
            return resultadoGeracaoRelatorio.PipeResultado<GerarRelatorioBaseadoEmTemplateOutput, GerarRelatorioDestinoImovelOutput>((resultadoGeracaoRelatorio) =>
                {
                    return new ResultadoOperacao<GerarRelatorioDestinoImovelOutput>()
                    {
                        Erro = null,
                        Status = StatusOperacao.SUCESSO,
                        Resultado = new GerarRelatorioDestinoImovelOutput()
                        {
                            BytesRelatorio = resultadoGeracaoRelatorio.Resultado.BytesRelatorio,
                            EnderecoArquivoDocGerado = resultadoGeracaoRelatorio.Resultado.EnderecoArquivoDocGerado
                        }
                    };
                });
        }
        catch (Exception except)
        {
            return ObterResultadoOperacaoParaExcecao<GerarRelatorioDestinoImovelOutput>.Obter(except);
        }
    }
}
