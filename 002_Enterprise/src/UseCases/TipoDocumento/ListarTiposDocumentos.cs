/*
 * Lists document types for one of three options: 0 returns both groups, 1 the à vista group and 2
 * the a prazo group. Executar checks the option through a validation pipeline and then hands it to
 * _ContinuarAposValidacoes, which picks one loader and wraps its list in a successful
 * ResultadoOperacao. A failed check becomes an E000A error, and any exception is converted by
 * ObterResultadoOperacaoParaExcecao. Each loader reads the caller's EnterpriseDBContext from two
 * sources, TiposDocumentos joined to Descendencias and Pessoas selected by classification, and
 * maps both into TipoDocumentoOutPut entries sorted by Nome.
 */
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.DB;
using Enterprise.Oids;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.TipoDocumento
{
    public class ListarTiposDocumentos
    {
        /// <summary>
        /// The try wraps both validation and the database queries, so a query failure comes back as
        /// a failed ResultadoOperacao rather than as a thrown exception.
        /// </summary>
        public ResultadoOperacao<ListarTiposDocumentosOutPut> Executar(int opcao, EnterpriseDBContext dbContext)
        {
            try
            {
                var validacoes = _ExecutarValidacoes(opcao, dbContext);

                if(validacoes.DadosValidos)
                {
                    return _ContinuarAposValidacoes(opcao, dbContext);
                }

                // Validation failed: the pipeline's message is placed into the %mensagem
                // placeholder of the E000A text, and Resultado stays null.
                return new ResultadoOperacao<ListarTiposDocumentosOutPut>()
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                        {
                            {"%mensagem", validacoes.Mensagem}
                        })
                    }
                };
            }
            catch(Exception Ex)
            {
                return ObterResultadoOperacaoParaExcecao<ListarTiposDocumentosOutPut>.Obter(Ex);
            }
        }

        public ResultadoValidacao<string> _ExecutarValidacoes(int opcao, EnterpriseDBContext dbContext)
        {
            // The pipeline starts from a null value and has a single rule that accepts only 0, 1
            // and 2, so for example -1 or 3 fails with this message.
            return new PipelineValidacoes<string>(null)
                .Adicionar(_ => { return opcao >= 0 && opcao <= 2; }, "Opção deve ser 0, 1 ou 2.")
                .Executar();
        }
        
        public ResultadoOperacao<ListarTiposDocumentosOutPut> _ContinuarAposValidacoes(int opcao, EnterpriseDBContext dbContext)
        {
            // Stays empty only if none of the branches below matches; after validation exactly one
            // of them replaces it, but a direct call with, say, 5 returns an empty list marked
            // SUCCESO.
            var listaTipoDocumentoOutPut = new List<TipoDocumentoOutPut>();

            if(opcao == 0)
            {
                listaTipoDocumentoOutPut = _ObterTiposDocumentos(dbContext);
            }
            
            if(opcao == 1)
            {
                listaTipoDocumentoOutPut = _ObterTiposDocumentosAVista(dbContext);
            }

            if(opcao == 2)
            {
                listaTipoDocumentoOutPut = _ObterTiposDocumentosAPrazo(dbContext);
            }

            return new ResultadoOperacao<ListarTiposDocumentosOutPut>()
            {
                Resultado = new ListarTiposDocumentosOutPut()
                {
                    TiposDocumentos = listaTipoDocumentoOutPut
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
        
        private List<TipoDocumentoOutPut> _ObterTiposDocumentos(EnterpriseDBContext dbContext)
        {
            // Runs both loaders, so the database is queried four times; the concatenated list is
            // sorted by Nome again before Distinct, which removes only entries that
            // TipoDocumentoOutPut equality treats as identical.
            var TiposDocumentoOutPut = _ObterTiposDocumentosAVista(dbContext);
            var TipoDocumentosAPrazo = _ObterTiposDocumentosAPrazo(dbContext);
                
            TiposDocumentoOutPut.AddRange(TipoDocumentosAPrazo);

            return TiposDocumentoOutPut
                    .OrderBy(x => x.Nome)
                    .Distinct()
                    .ToList();
        }

        private List<TipoDocumentoOutPut> _ObterTiposDocumentosAVista(EnterpriseDBContext dbContext)
        {
            // Obtém os tipos de documento da descendência (aplicáveis a todo tipo de pessoa)
            var origensDescendencia = _OidsDescendenciaTipoDocumento_AVista();

            // Keeps only non-deleted types with Oid above 7 whose CampoObrigatorio has '1' as its
            // third character, e.g. "0010" passes and "0100" does not; a type linked to two listed
            // parents yields two rows.
            var tiposDocumentoPorDescendencia =  
                (from t in dbContext.TiposDocumentos
                join d in dbContext.Descendencias on t.Oid equals d.OidCategoriaInferior
                where d.OidCategoriaInferior == t.Oid
                      && origensDescendencia.Contains(d.OidCategoriaSuperior)
                      && t.CampoObrigatorio != null
                      && t.CampoObrigatorio.Substring(2, 1) == "1"
                      && t.Excluido == false
                      && t.Oid > 7
                select new { t, d })
                .ToList();
            
            // Obtém os tipos de documento definidos na pessoa
            var origensClassificacao = _OidsClassificacaoPessoaFinanceira();
                
            // Include loads Classificacoes with each person, because the mapping below reads them
            // again after ToList has ended the query.
            var tiposDocumentoPorClassificacao =
                (from x in dbContext.Pessoas.Include(x => x.Classificacoes)
                    where x.Classificacoes.Any(c => origensClassificacao.Contains(c.CategoriaOid)) && x.Excluido == false
                    select x
                ).ToList();
            
            // Receives descendant rows first and then people, and that order is kept among equal
            // names after the sort.
            var TipoDocumentoOutPut = new List<TipoDocumentoOutPut>();

            // Materializa os tipos de docto vindos da descendência
            tiposDocumentoPorDescendencia.ForEach(TipoDocumentoReg => {
                TipoDocumentoOutPut.Add(new TipoDocumentoOutPut()
                {
                    Oid = TipoDocumentoReg.t.Oid,
                    CategoriaOid = TipoDocumentoReg.t.ClasseOid,
                    TipoOid = TipoDocumentoReg.d.OidCategoriaSuperior,
                    Nome = TipoDocumentoReg.t.Nome
                });
            });

            // Materializa os tipos de docto vindos da pessoa
            tiposDocumentoPorClassificacao.ForEach(TipoDocumentoReg => {
                // A person becomes an entry with its own Oid and Nome; TipoOid is the CategoriaOid
                // of its first matching classification, or 0 when that value is null.
                TipoDocumentoOutPut.Add(new TipoDocumentoOutPut()
                {
                    Oid = TipoDocumentoReg.Oid,
                    CategoriaOid = TipoDocumentoReg.ClasseOid,
                    TipoOid = TipoDocumentoReg.Classificacoes
                                .Where(c => origensClassificacao.Contains(c.CategoriaOid.GetValueOrDefault())) // Coletas apenas classificações corretas                               
                                .FirstOrDefault() // Coleta apenas a primera ocorrencia da coleção
                                .CategoriaOid ?? default(int), // Obtém o valor da propriedade Categoria se não for nulo, caso seja atribuí zero
                    Nome = TipoDocumentoReg.Nome
                });
            });

            // OrderBy is stable, so entries with the same Nome stay in insertion order, with
            // descendant rows before people.
            return TipoDocumentoOutPut.OrderBy(x => x.Nome).ToList();

        }

        /// <summary>
        /// Same two-source shape as the à vista loader, but descendant rows must have the single
        /// parent 10307, and people must be classified as card administrators and also have an
        /// additive with DadoAdicionalOid 19751 whose ValorNumerico is greater than 1, so a value
        /// of exactly 1 excludes the person.
        /// </summary>
        private List<TipoDocumentoOutPut> _ObterTiposDocumentosAPrazo(EnterpriseDBContext dbContext)
        {
            // Obtém os tipos de documento da descendência (aplicáveis a todo tipo de pessoa)
            var tiposDocumentoPorDescendencia =  
                (from t in dbContext.TiposDocumentos
                join d in dbContext.Descendencias on t.Oid equals d.OidCategoriaInferior
                where d.OidCategoriaInferior == t.Oid
                      && d.OidCategoriaSuperior == 10307
                      && t.CampoObrigatorio != null
                      && t.CampoObrigatorio.Substring(2, 1) == "1"
                      && t.Excluido == false
                      && t.Oid > 7
                select new { t, d })
                .ToList();
            
            // Obtém os tipos de documento definidos na pessoa
            var tiposDocumentoPorClassificacao =
                dbContext.Pessoas
                .Include(x => x.Classificacoes).Include(x => x.Aditivos)
                .Where(x => 
                    x.Classificacoes.Any(c => c.CategoriaOid == Oid.Categoria.ADMINISTRADORA_CARTOES) 
                    && 
                    (
                        x.Aditivos.Any(a => a.DadoAdicionalOid == 19751 && a.ValorNumerico > 1)
                    )
                    && x.Excluido == false
                )
                .ToList();

            var TipoDocumentoOutPut = new List<TipoDocumentoOutPut>();

            // Materializa os tipos de docto vindos da descendência
            tiposDocumentoPorDescendencia.ForEach(TipoDocumentoReg => {
                // Same mapping as the à vista loader: TipoOid records the parent category from the
                // descendant row.
                TipoDocumentoOutPut.Add(new TipoDocumentoOutPut()
                {
                    Oid = TipoDocumentoReg.t.Oid,
                    CategoriaOid = TipoDocumentoReg.t.ClasseOid,
                    TipoOid = TipoDocumentoReg.d.OidCategoriaSuperior,
                    Nome = TipoDocumentoReg.t.Nome
                });
            });

            // Materializa os tipos de docto vindos da pessoa
            tiposDocumentoPorClassificacao.ForEach(TipoDocumentoReg => {
                // The query guarantees each person has at least one ADMINISTRADORA_CARTOES
                // classification, so the first match is taken from those.
                TipoDocumentoOutPut.Add(new TipoDocumentoOutPut()
                {
                    Oid = TipoDocumentoReg.Oid,
                    CategoriaOid = TipoDocumentoReg.ClasseOid,
                    TipoOid = TipoDocumentoReg.Classificacoes
                                .Where(c => c.CategoriaOid == Oid.Categoria.ADMINISTRADORA_CARTOES) // Coletas apenas classificações de Administradoras de Cartões                               
                                .FirstOrDefault() // Coleta apenas a primera ocorrencia da coleção
                                .CategoriaOid ?? default(int), // Obtém o valor da propriedade Categoria se não for nulo, caso seja atribuí zero
                    Nome = TipoDocumentoReg.Nome
                });
            });

            // Sorted by Nome so _ObterTiposDocumentos can merge it with the à vista list.
            return TipoDocumentoOutPut.OrderBy(x => x.Nome).ToList();
        }

        /// <summary>
        /// The parent oids whose descendants form the à vista set; a new list is built on every
        /// call.
        /// </summary>
        private List<int> _OidsDescendenciaTipoDocumento_AVista()
        {
            return new List<int>()
            {
                11054,
                11055,
                11056,
                16550,
                8023
            };
        }

        /// <summary>
        /// Typed int? so that Contains can be compared directly with the nullable CategoriaOid
        /// inside the query.
        /// </summary>
        private List<int?> _OidsClassificacaoPessoaFinanceira()
        {
            return new List<int?>()
            {
                Oid.Classificacao.FINANCEIRA,
                Oid.Classificacao.ADMINISTRADORA_CARTOES
            };
        }
    }
}
