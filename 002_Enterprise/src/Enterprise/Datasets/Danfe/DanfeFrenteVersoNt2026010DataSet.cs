using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Newtonsoft.Json.Linq;

namespace Enterprise.Datasets.Danfe
{
    /// <summary>
    /// Dataset dedicado da DANFE Frente Verso para manter o layout NT 2026.001
    /// de largura estendida isolado da DANFE pai. Reaproveita os dados
    /// transacionais, textos comerciais, fiscais e o bloco Anexo I do pai.
    /// Alem das propriedades herdadas, cada registro recebe as propriedades
    /// Folha, TipoLinha, TotalFolhas e UltimaFolha que permitem ao relatorio
    /// FastReport repetir o cabecalho da NF-e e separar o verso.
    /// </summary>
    [Relatorio("R0059")]
    public class DanfeFrenteVersoNt2026010DataSet : DanfeNt2026010DataSetBase
    {
        /// <summary>
        /// Linhas minimas reservadas para cada item no corpo da DANFE FrenteVerso.
        /// </summary>
        public const int LinhasMinimasDoItem = 4;

        /// <summary>
        /// Caracteres uteis de cada linha da coluna de descricao.
        /// </summary>
        public const int CaracteresPorLinhaDaDescricao = 36;

        /// <summary>
        /// Linhas disponiveis no espelho de cima da primeira folha.
        /// Parte do espaco e ocupado pelo cabecalho da NF-e e por isso a
        /// primeira folha comporta menos linhas que as demais.
        /// </summary>
        public const int CapacidadeDaPrimeiraFolha = 14;

        /// <summary>
        /// Linhas disponiveis nas demais folhas da frente.
        /// </summary>
        public const int CapacidadeDasDemaisFolhas = 52;

        private const string ChaveDoCusto = "__CustoDeLinhas";

        public DanfeFrenteVersoNt2026010DataSet(EnterpriseDBContext dbContext, int numeroOrdem, int filialOid, DanfeOpcoes opcoes)
            : base(dbContext, numeroOrdem, filialOid, opcoes)
        {
        }

        protected override bool DescontoPorItemAtivo => false;

        /// <summary>
        /// Calcula o custo em linhas de um item: as linhas ocupadas pelo
        /// codigo, descricao e informacao adicional, mais uma linha extra,
        /// respeitando o minimo de 4 linhas por item.
        /// </summary>
        /// <param name="xprod">Descricao do produto.</param>
        /// <param name="infadprod">Informacao adicional do item.</param>
        /// <param name="cprod">Codigo do produto.</param>
        /// <returns>Quantidade de linhas ocupadas pelo item, no minimo 4.</returns>
        public static int CustoDoItem(string? xprod, string? infadprod, string? cprod = "")
        {
            var codigo = (cprod ?? string.Empty).Trim();
            var descricao = (xprod ?? string.Empty).Trim();
            var informacao = (infadprod ?? string.Empty).Trim();

            // The code adds its length plus three characters when present. The space before the
            // additional info is counted only when info is present.
            var totalDoItem = (codigo.Length > 0 ? codigo.Length + 3 : 0)
                            + descricao.Length
                            + (informacao.Length > 0 ? 1 : 0) + informacao.Length;

            // This is integer ceiling division by 36: 72 characters give 2 lines, 73 give 3, and 0
            // give 0.
            var linhasNecessarias = (totalDoItem + CaracteresPorLinhaDaDescricao - 1) / CaracteresPorLinhaDaDescricao;

            // One line is added on top of the text lines, and the result never drops below 4.
            // Example: a code of 5 characters counts as 8, plus a description of 60 gives 68,
            // which is 2 lines, plus 1 makes 3, so the item costs 4. A total of 120 characters
            // gives 4 + 1 = 5. With this minimum, at most 3 items fit on the first sheet (12 of
            // 14).
            return Math.Max(LinhasMinimasDoItem, linhasNecessarias + 1);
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

                // An item larger than the sheet capacity still goes alone on an empty sheet, so no
                // item is split and no empty sheet is created. Example: 12 lines used on sheet 1
                // plus 4 gives 16 > 14, so the item starts sheet 2.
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
            itemDoJson[ChaveDoCusto] = CustoDoItem(linhaSql["xProd"] as string, InformacaoAdicionalDoItem(linhaSql), linhaSql["CProd"] as string);
        }

        /// <summary>
        /// Descobre em qual folha cada item cai e marca todas as linhas com os
        /// dados da folha.
        /// </summary>
        /// <param name="itens">Itens extraidos do banco de dados.</param>
        /// <returns>Os itens ja marcados com Folha, TipoLinha, TotalFolhas e UltimaFolha.</returns>
        protected override List<Dictionary<string, object>> OrganizarItens(List<Dictionary<string, object>> itens)
        {
            if (itens.Count == 0)
            {
                return itens;
            }

            // This relies on CompletarItem having stored an int cost on every item.
            var folhasPorItem = DistribuirEmFolhas(itens.Select(i => (int)i[ChaveDoCusto]).ToList());
            // Sheet numbers never decrease, so the last entry is the total. The empty check above
            // keeps the index valid.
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
        /// DANFE tradicional, mas inserindo linhas vazias para o
        /// FastReport saber onde comeca e onde termina cada lado da folha.
        /// </summary>
        /// <returns>Texto em JSON.</returns>
        public override string ToJson()
        {
            var resultado = JObject.Parse(base.ToJson());
            var itens = (JArray)resultado["dados"]!;
            var dados = new JArray();

            for (var posicao = 0; posicao < itens.Count; posicao++)
            {
                var item = (JObject)itens[posicao]!;
                dados.Add(item);

                // Items are in ascending sheet order, so a change of Folha closes the sheet, and
                // the final item always closes the last one.
                var ehOUltimoDaFolha = posicao == itens.Count - 1 || (string)itens[posicao + 1]!["Folha"]! != (string)item["Folha"]!;

                if (ehOUltimoDaFolha)
                {
                    var linhaVazia = new JObject();

                    // Every key of the item is blanked so the empty row has the same columns. The
                    // sheet fields are copied back below.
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
            linha["UltimaFolha"] = SimNao(folha == total);
        }
    }
}
