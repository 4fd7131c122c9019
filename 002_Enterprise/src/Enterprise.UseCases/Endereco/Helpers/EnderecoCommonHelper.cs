using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.Endereco.Contratos;

namespace Enterprise.UseCases.Endereco.Helpers
{
    /// <summary>
    /// Operações comuns ao cadastro e à edição de endereços de pessoa
    /// (entidade, aditivos de latitude/longitude e classificações).
    /// </summary>
    public static class EnderecoCommonHelper
    {
        /// <summary>
        /// Cria a entidade Endereco de uma pessoa a partir dos dados do cadastro.
        /// </summary>
        public static Models.Endereco CriarEnderecoEntity(CadastrarEnderecoPessoaInput dados, int oidPessoa, EnterpriseDBContext dbContext)
        {
            var dataHora = new ObterDataHoraBD().Executar(dbContext);

            var endereco = new Models.Endereco
            {
                Oid = new GerarOid().Executar<Models.Endereco>(dbContext),
                EscopoOid = 7,
                PessoaOid = oidPessoa,
                Bairro = dados.Bairro,
                CriadoPorOid = dados.UsuarioOid,
                AtualizadoPorOid = dados.UsuarioOid,
                CriadoEm = dataHora,
                AtualizadoEm = dataHora,
                Complemento = dados.Complemento,
                Referencia = dados.Referencia,
                Cep = dados.Cep,
                Rua = dados.Rua,
                Numero = dados.Numero,
                CidadeOid = dados.CidadeOid
            };
            endereco.PreservarCamposDeAuditoriaPreenchidos();

            return endereco;
        }

        /// <summary>
        /// Cria ou obtém o aditivo de latitude do endereço, com o valor informado.
        /// </summary>
        public static Aditivo CriarOuObterAditivoLatitude(CadastrarEnderecoPessoaInput dados, int oidEndereco, EnterpriseDBContext dbContext)
            => _CriarOuObterAditivo(Oid.DadoAdicional.Endereco.LATITUDE, dados.Latitude, oidEndereco, dbContext);

        /// <summary>
        /// Cria ou obtém o aditivo de longitude do endereço, com o valor informado.
        /// </summary>
        public static Aditivo CriarOuObterAditivoLongitude(CadastrarEnderecoPessoaInput dados, int oidEndereco, EnterpriseDBContext dbContext)
            => _CriarOuObterAditivo(Oid.DadoAdicional.Endereco.LONGITUDE, dados.Longitude, oidEndereco, dbContext);

        private static Aditivo _CriarOuObterAditivo(int oidDadoAdicional, string valor, int oidEndereco, EnterpriseDBContext dbContext)
        {
            var aditivo = dbContext.Aditivos
                .Where(a => a.DadoAdicionalOid == oidDadoAdicional && a.ItemOid == oidEndereco)
                .FirstOrDefault() ?? new Aditivo
                {
                    Oid = new GerarOid().Executar<Aditivo>(dbContext),
                    ItemOid = oidEndereco,
                    DadoAdicionalOid = oidDadoAdicional
                };

            aditivo.ValorTexto = valor;

            return aditivo;
        }

        /// <summary>
        /// Classifica o endereço na categoria informada.
        /// </summary>
        public static void CriarClassificacao(int oidEndereco, int categoriaOid, EnterpriseDBContext dbContext)
        {
            dbContext.Add(new Classificacao
            {
                Oid = new GerarOid().Executar<Classificacao>(dbContext),
                CategoriaOid = categoriaOid,
                ItemOid = oidEndereco
            });

            dbContext.SaveChanges();
        }

        /// <summary>
        /// Remove a classificação do endereço na categoria informada, se existir.
        /// </summary>
        public static void ExcluirClassificacao(int oidEndereco, int categoriaOid, EnterpriseDBContext dbContext)
        {
            var classificacao = dbContext.Classificacoes
                .Where(cl => cl.CategoriaOid == categoriaOid && cl.ItemOid == oidEndereco)
                .FirstOrDefault();

            if (classificacao != null)
            {
                dbContext.Remove(classificacao);
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Deixa o endereço classificado exatamente nas categorias informadas (inclui as novas, exclui as que saíram).
        /// </summary>
        public static void SincronizarCategorias(IEnumerable<int> categoriasOids, int oidEndereco, EnterpriseDBContext dbContext)
        {
            var categoriasInformadas = (categoriasOids ?? Enumerable.Empty<int>()).Distinct().ToList();

            var categoriasAtuais = dbContext.Classificacoes
                .Where(cl => cl.ItemOid == oidEndereco && cl.CategoriaOid != null)
                .Select(cl => (int)cl.CategoriaOid)
                .ToList();

            categoriasInformadas.Except(categoriasAtuais).ToList()
                .ForEach(categoriaOid => CriarClassificacao(oidEndereco, categoriaOid, dbContext));

            categoriasAtuais.Except(categoriasInformadas).ToList()
                .ForEach(categoriaOid => ExcluirClassificacao(oidEndereco, categoriaOid, dbContext));

            dbContext.SaveChanges();
        }
    }
}
