using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Newtonsoft.Json.Linq;

namespace Enterprise.Datasets.Danfe
{
    /// <summary>
    /// Monta o JSON da DANFE de duas colunas em frente e verso.
    ///
    /// A subclasse extrai os mesmos itens da DANFE tradicional e, apos obter a
    /// lista organizada de linhas, realiza a distribuicao das paginas seguindo
    /// as regras da DanfeFrenteVerso:
    /// - primeira folha: ate 19 linhas
    /// - demais folhas: ate 50 linhas
    /// - itens com descricao curta ocupam 1 linha, descricoes longas ocupam 2
    /// - nenhum item e quebrado entre folhas
    ///
    /// Alem das propriedades herdadas da DANFE, cada registro recebe as
    /// propriedades Folha, TipoLinha, TotalFolhas e UltimaFolha que permitem
    /// ao relatorio FastReport repetir o cabecalho e separar o verso do
    /// frente.
    /// </summary>
    [Relatorio("R0055")]
    public class DanfeFrenteVersoDataSet : DanfeDataSetBase
    {
        /// <summary>
        /// Linhas disponiveis na primeira folha. Parte do espaco e usado pelo
        /// cabecalho da NF-e e por isso a primeira folha comporta menos linhas
        /// que as demais.
        /// </summary>
        public const int CapacidadeDaPrimeiraFolha = 19;

        /// <summary>
        /// Linhas disponiveis nas demais folhas da frente.
        /// </summary>
        public const int LinhasAdicionaisDasDemaisFolhas = 31;

        /// <summary>
        /// Capacidade usada nas demais folhas da DANFE frente verso.
        /// </summary>
        public const int CapacidadeDasDemaisFolhas = CapacidadeDaPrimeiraFolha + LinhasAdicionaisDasDemaisFolhas;

        /// <summary>
        /// Itens com soma de descricao e informacao adicional abaixo
        /// deste limite ja cabem em somente 1 linha no layout. Acima dele
        /// usam 2 linhas.
        /// </summary>
        public const int LimiteDeCaracteresDaLinhaSimples = 39;

        private const string ChaveDoCusto = "__CustoDeLinhas";

        /// <summary>
        /// Parametros sao: dbContext (conexao com o banco), numeroOrdem (NF-e
        /// que sera impressa), filialOid (filial da operacao), opcoes (opcoes
        /// do relatorio).
        /// </summary>
        /// <param name="dbContext">Conexao com o banco de dados da empresa.</param>
        /// <param name="numeroOrdem">Numero da NF-e que sera impressa.</param>
        /// <param name="filialOid">Identificador da filial emissora.</param>
        /// <param name="opcoes">Formato do relatorio e opcoes auxiliares.</param>
        public DanfeFrenteVersoDataSet(EnterpriseDBContext dbContext, int numeroOrdem, int filialOid, DanfeOpcoes opcoes)
            : base(dbContext, numeroOrdem, filialOid, opcoes)
        {
        }

        /// <summary>
        /// A DANFE FrenteVerso nao participa do calculo de desconto por item.
        /// </summary>
        protected override bool DescontoPorItemAtivo => false;

        /// <summary>
        /// Calcula o custo em linhas de um item. Quem tem descricao curta
        /// cabe em uma linha so, descricoes maiores ocupam duas linhas. E
        /// util que essa regra fique visivel e testavel, por isso esta
        /// exposta como metodo publico.
        /// </summary>
        /// <param name="xprod">Descricao do produto.</param>
        /// <param name="infadprod">Informacao adicional do item.</param>
        /// <returns>1 para linha simples e 2 para linha dupla.</returns>
        public static int CustoDoItem(string? xprod, string? infadprod)
        {
            var descricao = (xprod ?? string.Empty).Trim();
            var informacao = (infadprod ?? string.Empty).Trim();
            // The single space between description and additional info is counted only when info
            // is present. Example: 30 + 1 + 8 = 39 is not below 39, so the item takes 2 lines.
            // With 7 characters of info the total is 38 and it takes 1 line.
            var totalDoItem = descricao.Length + (informacao.Length > 0 ? 1 : 0) + informacao.Length;

            return totalDoItem < LimiteDeCaracteresDaLinhaSimples ? 1 : 2;
        }

        /// <summary>
        /// Descobre em qual folha cada item cai, respeitando o limite de
        /// linhas de cada folha e sem jamais separar as linhas de um
        /// item entre folhas. Quando um item nao cabe na folha atual, ele
        /// vai inteiro para a proxima.
        /// </summary>
        /// <param name="custos">
        /// Custo em linhas de cada item, na ordem em que os itens foram
        /// extraidos.
        /// </param>
        /// <returns>
        /// Numero da folha de cada item, na mesma ordem dos custos de
        /// entrada.
        /// </returns>
        public static List<int> DistribuirEmFolhas(IReadOnlyList<int> custos)
        {
            var folhasPorItem = new List<int>(custos.Count);
            var folhaAtual = 1;
            var linhasUsadasNaFolha = 0;

            foreach (var custo in custos)
            {
                var capacidadeDaFolha = folhaAtual == 1 ? CapacidadeDaPrimeiraFolha : CapacidadeDasDemaisFolhas;

                // The used > 0 guard keeps an item on an empty sheet even when it exceeds the
                // capacity, so no item is split and no empty sheet is created. Example: 18 lines
                // used on sheet 1 plus an item of 2 gives 20 > 19, so the item starts sheet 2.
                if (linhasUsadasNaFolha > 0 && linhasUsadasNaFolha + custo > capacidadeDaFolha)
                {
                    folhaAtual++;
                    linhasUsadasNaFolha = 0;
                }

                linhasUsadasNaFolha += custo;
                folhasPorItem.Add(folhaAtual);
            }

            return folhasPorItem;
        }

        /// <summary>
        /// Apenas guarda o custo em linhas de cada item durante a extracao.
        /// A distribuicao fica para depois, com a lista inteira em maos.
        /// </summary>
        /// <param name="itemDoJson">Item que esta sendo montado.</param>
        /// <param name="linhaSql">Linha original vinda do banco de dados.</param>
        protected override void CompletarItem(Dictionary<string, object> itemDoJson, Dictionary<string, object> linhaSql)
        {
            // Non-string values become null and count as empty text in the cost.
            itemDoJson[ChaveDoCusto] = CustoDoItem(linhaSql["xProd"] as string, InformacaoAdicionalDoItem(linhaSql));
        }

        /// <summary>
        /// Descobre em qual folha cada item cai e marca todas as linhas com os
        /// dados da folha.
        /// </summary>
        /// <param name="itens">Itens extraidos do banco de dados.</param>
        /// <returns>Os itens ja marcados com Folha, TipoLinha, TotalFolhas e UltimaFolha.</returns>
        protected override List<Dictionary<string, object>> OrganizarItens(List<Dictionary<string, object>> itens)
        {
            // An empty list is returned without any sheet marks.
            if (itens.Count == 0)
            {
                return itens;
            }

            // Every item must carry the int cost stored by CompletarItem, or the lookup or the
            // unboxing fails.
            var folhasPorItem = DistribuirEmFolhas(itens.Select(i => (int)i[ChaveDoCusto]).ToList());
            // Sheet numbers never decrease, so the last entry is the total sheet count. The empty
            // check above keeps this index valid.
            var totalDeFolhas = folhasPorItem[^1];

            for (var posicao = 0; posicao < itens.Count; posicao++)
            {
                // The helper key is dropped so it never reaches the JSON.
                itens[posicao].Remove(ChaveDoCusto);
                Marcar(itens[posicao], folhasPorItem[posicao], "I", totalDeFolhas);
            }

            return itens;
        }

        /// <summary>
        /// Monta o JSON da DANFE frente e verso seguindo a mesma estrutura da
        /// DANFE tradicional, mas inserindo linhas vazias do tipo 'V' para o
        /// FastReport saber onde comeca e onde termina cada lado da folha.
        /// </summary>
        /// <returns>Texto em JSON.</returns>
        public override string ToJson()
        {
            // This reparses the base output and requires it to hold a "dados" array, or the cast
            // fails.
            var resultado = JObject.Parse(base.ToJson());
            var itens = (JArray)resultado["dados"]!;
            var dados = new JArray();

            for (var posicao = 0; posicao < itens.Count; posicao++)
            {
                var item = (JObject)itens[posicao]!;
                dados.Add(item);

                // Items arrive grouped by sheet in ascending order, so a change of Folha marks the
                // last item of a sheet, and the final item always closes its sheet. Folha is
                // compared as the string written by Marcar.
                var ehOUltimoDaFolha = posicao == itens.Count - 1 || (string)itens[posicao + 1]!["Folha"]! != (string)item["Folha"]!;

                if (ehOUltimoDaFolha)
                {
                    var linhaVazia = new JObject();

                    // The blank row starts with every key of the item set to an empty string, so
                    // it has the same columns as an item row. The sheet fields are then copied
                    // back.
                    foreach (var propriedade in item.Properties())
                    {
                        linhaVazia[propriedade.Name] = string.Empty;
                    }

                    linhaVazia["Folha"] = item["Folha"];
                    linhaVazia["TipoLinha"] = "V";
                    linhaVazia["TotalFolhas"] = item["TotalFolhas"];
                    linhaVazia["UltimaFolha"] = item["UltimaFolha"];
                    dados.Add(linhaVazia);
                }
            }

            resultado["dados"] = dados;

            return resultado.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static void Marcar(Dictionary<string, object> linha, int folha, string tipo, int total)
        {
            linha["Folha"] = folha.ToString();
            linha["TipoLinha"] = tipo;
            linha["TotalFolhas"] = total.ToString();
            // Only rows on the last sheet, where folha equals total, are flagged.
            linha["UltimaFolha"] = SimNao(folha == total);
        }
    }
}
