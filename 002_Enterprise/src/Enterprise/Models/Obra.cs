/*
 * Obra record on BaseTabela linking a client, delivery address, property type and seller codes to
 * areas, cost forecast and status text. Related data such as phases, statuses, technicians and
 * lost-sale reasons hang off it as IList relationship rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Enterprise.Models
{
    public class Obra : BaseTabela
    {
        /// <summary>
        /// The [Key] is an int?, so an Obra can exist with a null Id until one is assigned.
        /// </summary>
        [Key]
        public int? Id { get; set; }
        public string Apelido { get; set; }
        public string CodigoVendedor { get; set; }
        public DateTime DataCriacao { get; set; }
        /// <summary>
        /// Each nullable oid has a navigation property beside it (Cliente, EnderecoEntregaCliente,
        /// TipoImovel); nothing in this class keeps each pair consistent.
        /// </summary>
        public int? ClienteOid { get; set; }
        public Pessoa Cliente { get; set; }
        public int? EnderecoEntregaClienteOid { get; set; }
        public Endereco EnderecoEntregaCliente { get; set; }
        public string CodigoRoteiro { get; set; }
        public int? TipoImovelId { get; set; }
        public TipoImovel TipoImovel { get; set; }
        public decimal AreaTerreno { get; set; }
        public decimal AreaConstruida { get; set; }
        public decimal AreaReformada { get; set; }
        public string Observacao { get; set; }
        public decimal PrevisaoCusto { get; set; }
        public string StatusCadastro { get; set; }
        public string DescricaoStatusCadastro { get; set; }
        public string CodigoVendedorVinculado { get; set; }
        /// <summary>
        /// These lists are not initialised here and stay null until something assigns them.
        /// </summary>
        public IList<RelacionaObraDestinoImovel> RelacionamentoObrasDestinoImoveis { get; set; }
        public IList<RelacionaObraIndicador> RelacionamentoObrasIndicadores { get; set; }
        public IList<RelacionaObraLojaCompra> RelacionamentoObrasLojasCompra { get; set; }
        public IList<RelacionaObraPerdaVenda> RelacionamentoObrasMotivosPerdaVenda { get; set; }
        public IList<RelacionaObraTecnico> RelacionamentoObrasTecnicos { get; set; }
        public IList<RelacionaObraStatus> RelacionamentoObrasStatus { get; set; }
        public IList<RelacionaObraFase> RelacionamentoObrasFases { get; set; }
    }
}
