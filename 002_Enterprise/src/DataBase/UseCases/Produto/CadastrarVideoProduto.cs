/*
 * Registers a video link for a product and returns the saved record. Executar opens a transaction
 * and runs the validation pipeline. Only when every rule passes does it call
 * _ContinuarAposValidacoes, which goes through _IncluirVideoProduto, the audit log and a re-read
 * of the saved row. Every failure comes back as a ResultadoOperacao with error code E000A, and an
 * exception is converted into a result after a rollback. All steps share the same dbContext and
 * transactionContext passed in by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Enterprise.UseCases.Usuario;
using Enterprise.UseCases.Produto.Utils;
using Enterprise.UseCases.Produto.Conversores;

namespace Enterprise.UseCases.Produto
{
    public class CadastrarVideoProduto
    {
        /// <summary>
        /// Returns an error result instead of throwing. Validation messages and inclusion errors
        /// are wrapped in E000A, and exceptions go through ObterResultadoOperacaoParaExcecao.
        /// </summary>
        public ResultadoOperacao<CadastrarVideoProdutoOutput> Executar(CadastrarVideoProdutoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // The transaction begins before validation, so the existence, exclusivity and
                // duplicate-name reads run inside the same transaction as the insert.
                transactionContext.BeginTransaction(dbContext);
                var resultadoValidacao = _ExecutarValidacoes(dados, dbContext);

                ResultadoOperacao<CadastrarVideoProdutoOutput> resultado;

                if (resultadoValidacao.DadosValidos)
                {
                    resultado = _ContinuarAposValidacoes(dados, dbContext, transactionContext);
                }
                else
                {
                    // A validation failure does not throw. The pipeline's message is placed into
                    // the %mensagem slot of the E000A template.
                    resultado = new ResultadoOperacao<CadastrarVideoProdutoOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar(
                            "E000A",
                            new Dictionary<string, string>
                            {
                                {"%mensagem", resultadoValidacao.Mensagem }
                            })
                        }
                    };
                }

                // Commit runs on both the valid and the invalid path. A failed validation still
                // ends the transaction normally and returns the error result.
                transactionContext.Commit();
                return resultado;
            } 
            catch (System.Exception e)
            {
                // Any exception raised inside the try, including one from the database queries or
                // SaveChanges, rolls back the transaction before it is turned into a result.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<CadastrarVideoProdutoOutput>.Obter(e);
            }
        }

        /// <summary>
        /// Função responsavel por executar todas as validações necessarias para o registro do video
        /// </summary>
        public ResultadoValidacao<CadastrarVideoProdutoInput> _ExecutarValidacoes(CadastrarVideoProdutoInput dados, EnterpriseDBContext dbContext)
        {
            // The existence lookup runs eagerly, before the pipeline is built, even when
            // CodigoProduto is empty. Its result is held here and only read by the second rule.
            var resultadoValidarExistenciaProduto = new ValidarExistenciaProduto().Executar(dados.CodigoProduto, dbContext);
            // Rules are added in order: code present, product exists, product not locked, name
            // present, name at most 30 characters, URL present, URL at most 254 characters, and
            // name unique among this product's videos. For example, a 31-character name fails the
            // fifth rule.
            return new PipelineValidacoes<CadastrarVideoProdutoInput>(dados)
                .Adicionar(_ => !string.IsNullOrEmpty(dados.CodigoProduto), "Codigo Produto é obrigatório.")
                .Adicionar(_ => resultadoValidarExistenciaProduto != null && resultadoValidarExistenciaProduto.Status == StatusOperacao.SUCESSO && resultadoValidarExistenciaProduto.Resultado, "Produto não encontrado para o codigo (" + dados.CodigoProduto + ") informado.")
                .Adicionar(_ => new ControleDeExclusividadeProduto().VerificarControleExclusividade(dados.CodigoProduto, dbContext), _ => "Produto [" + dados.CodigoProduto + "] está em uso.")
                .Adicionar(_ => !string.IsNullOrEmpty(dados.Nome), "Nome do vídeo é obrigatório.")
                .Adicionar(_ => dados.Nome.Length <= 30, "Campo 'Nome' deve ter no máximo 30 caracteres.")
                .Adicionar(_ => !string.IsNullOrEmpty(dados.URL), "URL do vídeo é obrigatório.")
                .Adicionar(_ => dados.URL.Length <= 254, "Campo 'URL' deve ter no máximo 254 caracteres.")
                .Adicionar(_ => _ValidarNomeVideo(dados.Nome, dados.CodigoProduto, dbContext), _ => "Nome do vídeo [" + dados.Nome + "] não deve se repetir para o produto em questão.")
                .Executar();

        }

        /// <summary>
        /// Função que responsavel por validar o nome do video não repetido no produto em questão.
        /// </summary>
        private bool _ValidarNomeVideo(string nomeVideo, string CodigoProduto, EnterpriseDBContext dbContext)
        {
            // Returns true when no video row of the product has the same name. A null Video flag
            // counts as not a video, so an image with the same name does not block it.
            // SingleOrDefault throws if several such rows exist, and Executar's catch then handles
            // the exception.
            return dbContext.ImagensProdutos.Where(x => x.NomeDaImagem == nomeVideo && x.CodigoProduto == CodigoProduto && (x.Video ?? false) == true).SingleOrDefault() == null;
        }

        /// <summary>
        /// Função que responsavel por continuar o caminho após as validações
        /// </summary>
        public ResultadoOperacao<CadastrarVideoProdutoOutput> _ContinuarAposValidacoes(CadastrarVideoProdutoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // On error, the inner result's message is re-wrapped into a fresh E000A error instead
            // of being passed through as is.
            var resultadoIncluirVideo = _IncluirVideoProduto(dados, dbContext, transactionContext);
            if (resultadoIncluirVideo.Status == StatusOperacao.ERRO)
            {
                return new ResultadoOperacao<CadastrarVideoProdutoOutput>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {           
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar(
                        "E000A",
                        new Dictionary<string, string>
                        {
                            {"%mensagem", resultadoIncluirVideo.Erro.Mensagem }
                        })
                    }
                };
            }

            // On success, the converted video record is placed inside the output wrapper.
            var retorno = new CadastrarVideoProdutoOutput()
            {
                VideoProduto = resultadoIncluirVideo.Resultado

            };

            return new ResultadoOperacao<CadastrarVideoProdutoOutput>
            {
                Resultado = retorno,
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };

        }

        /// <summary>
        /// Função que inclui o video ao produto em questão
        /// </summary>
        public ResultadoOperacao<Contratos.VideoProdutoOutput> _IncluirVideoProduto(CadastrarVideoProdutoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // Computes the next display order from this product's video rows only. For example,
            // videos with Ordem 1 and 3 give 4. With no videos the maximum has no value, which
            // gives 1, and a maximum of zero or less also gives 1.
            Func<int> obterOrdem = () =>
            {
                var ordem = dbContext.ImagensProdutos.Where(c => c.CodigoProduto == dados.CodigoProduto && (c.Video ?? false) == true).Select(c => c.Ordem).Max();
                return ordem.GetValueOrDefault() <= 0 ? 1 : ordem.Value + 1;
            };

            var exclusividadeProduto = new ControleDeExclusividadeProduto();
            // The exclusivity control is created before the insert and removed after SaveChanges.
            // This marks the product as in use while the row is written, which is the state the
            // pipeline's exclusivity rule checks.
            exclusividadeProduto.GerarControleExclusividade(dados.CodigoProduto, dados.OidUsuario, dbContext, transactionContext);

            // obterOrdem runs here, after the exclusivity control is in place. The URL is stored
            // in the image column, and Video is set to true so the name and order queries treat
            // the row as a video.
            var insert = new ImagemProduto
            {
                CodigoProduto = dados.CodigoProduto,
                NomeDaImagem = dados.Nome,
                ImagemDoProduto = dados.URL,
                Ordem = obterOrdem(),
                Video = true
            };
            dbContext.Add(insert);
            // The row is saved before the lock is removed and before the log is written. An
            // exception here skips both steps and goes to Executar's catch.
            dbContext.SaveChanges();

            exclusividadeProduto.RemoverControleExclusividade(dados.CodigoProduto, dados.OidUsuario, dbContext, transactionContext);

            // Registrando log de entrada do link da imagem do produto
            _IncluirLog("PRODUTOCAD", "Inclusão de vídeo - <" + dados.Nome + ">.", dados, dbContext, "I");

            // The returned record is re-read from the database by product code and name rather
            // than built from the in-memory entity. The duplicate-name rule lets at most one video
            // match this pair.
            return new ResultadoOperacao<Contratos.VideoProdutoOutput>
            {
                Resultado = _ObterVideoProdutoSalvo(insert.CodigoProduto, insert.NomeDaImagem, dbContext),
                Status = StatusOperacao.SUCESSO,
                Erro = null
            };
        }

        /// <summary>
        /// Função que faz a conversão do objeto do model de video produto e retorna no CadastrarVideoProdutoOutput seguindo o output já definido
        /// </summary>
        public Contratos.VideoProdutoOutput _ObterVideoProdutoSalvo(string Codigo_Produto, string nomeImagem, EnterpriseDBContext dbContext)
        {
            // Filters on the same three conditions as the duplicate-name rule, so it finds the row
            // just saved.
            var videoSalvo = dbContext.ImagensProdutos
                                .Where(x => x.CodigoProduto == Codigo_Produto && x.NomeDaImagem == nomeImagem && (x.Video ?? false) == true)
                                .SingleOrDefault();

            // The converter receives the row even when no match was found. Converting that row is
            // left entirely to ConversorVideoProdutoOutput.
            var conversor = new ConversorVideoProdutoOutput();
            return conversor.ConverterObjetoVideoProdutoEmVideoProdutoOutput(videoSalvo, dbContext);
        }

        /// <summary>
        /// Função responsavel por incluir o registro do log do processo
        /// </summary>
        public bool _IncluirLog(string arquivo, string referencia, CadastrarVideoProdutoInput dados, EnterpriseDBContext dbContext, string operacao = "")
        {
            // A new Oid for the log entry is generated through the same dbContext before the entry
            // is built.
            var newOid = new GerarOid().Executar<Models.LogOperacao>(dbContext);
            // The timestamp comes from ObterDataHoraBD on the database rather than from the local
            // clock. The branch code comes from the user data for OidUsuario, read through the
            // memoized _ObterDadosUsuario field and keyed by the (OidUsuario, dbContext) tuple.
            var log = new LogOperacao
            {
                Oid = newOid,
                NumeroOrdem = 0,
                Arquivo = arquivo,
                Data = new ObterDataHoraBD().Executar(dbContext),
                UsuarioOid = dados.OidUsuario,
                CodigoOperacao = "I",
                Opcao = "API Enterprise/ Incluir - alterar - excluir produto via API",
                CodigoFilial = _ObterDadosUsuario((dados.OidUsuario, dbContext)).Resultado.CodigoFilial,
                NumeroDocumento = "",
                Referencia = referencia,
                ClienteOid = 7,
                CodigoProduto = dados.CodigoProduto,
                Sistema = "API",
                HistoricoAlteracao = ""
            };

            // The log entry is saved in its own SaveChanges call, inside the same transaction as
            // the video insert.
            dbContext.Add(log);
            dbContext.SaveChanges();

            return true;
        }

        /// <summary>
        /// Retorna os dados do usuário. Utilizado para a auditoria de banco de dados.
        /// </summary>
        public Func<(int OidUsuario, EnterpriseDBContext dbContext), ResultadoOperacao<ObterDadosUsuarioOutput>> _ObterDadosUsuario =
               new MemoizeOneArgument<(int OidUsuario, EnterpriseDBContext dbContext), ResultadoOperacao<ObterDadosUsuarioOutput>>(
                   input => new ObterDadosUsuario().Executar(input.OidUsuario, input.dbContext)).Memoize();
    }
}
