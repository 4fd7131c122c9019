/*
 * Maps one obra entity to an ObraOutput, querying the context for the owner by ClienteOid and for
 * the seller name by code, and copying or projecting the rest from the entity. Each relationship
 * list is null, not empty, when its navigation collection is null; loaded items must have their
 * referenced entity set, as DestinoImovel, ProfissionalIndicador, Tecnico and Status are read
 * without null checks.
 */
using System;
using System.Linq;
using Enterprise.Models;
using Enterprise.UseCases.Obra.Contratos;
using Enterprise.DB;

namespace Enterprise.UseCases.Obra.Conversores;

public static class ConversorObraOutput
{
    public static ObraOutput ConverterObjetoObraEmObraOutput(Models.Obra obra, EnterpriseDBContext dbContext)
    {
        // SingleOrDefault gives null when no person matches and throws if more than one does; a
        // null owner leaves the name and document null.
        var cliente = dbContext.Pessoas
            .Where(x => x.Oid == obra.ClienteOid)
            .SingleOrDefault();

        return new ObraOutput
        {
            Id = Convert.ToInt32(obra.Id),
            Apelido = obra.Apelido,
            CodigoVendedor = obra.CodigoVendedor,
            NomeVendedor = dbContext.Vendedores.Where(x => x.Codigo == obra.CodigoVendedor).SingleOrDefault()?.Nome,
            DataCriacao = obra.DataCriacao,
            OidProprietario = cliente?.Oid ?? default,
            NomeProprietario = cliente?.Nome,
            CpfCnpjProprietario = cliente?.Identificador,
            OidEnderecoEntregaProprietario = obra.EnderecoEntregaClienteOid,
            Rota = obra.CodigoRoteiro,
            IdTipoImovel = obra.TipoImovelId,
            CodigoVendedorVinculado = obra.CodigoVendedorVinculado,
            PrevisaoCusto = obra.PrevisaoCusto,
            AreaTerreno = obra.AreaTerreno,
            AreaConstruida = obra.AreaConstruida,
            AreaReformada = obra.AreaReformada,
            Observacao = obra.Observacao,
            StatusCadastro = obra.StatusCadastro,
            DescricaoStatusCadastro = obra.DescricaoStatusCadastro,
            IdsDestinosImovel = obra.RelacionamentoObrasDestinoImoveis?.Select(x => x.DestinoImovel.Id).ToList(),
            OidsProfissionaisIndicadores = obra.RelacionamentoObrasIndicadores?.Select(x => x.ProfissionalIndicador.Oid).ToList(),
            LojasComprasFasesObra = obra.RelacionamentoObrasLojasCompra
                ?.GroupBy(x => x.LojaCompraOid, x => x.FaseObraId)
                .Select(x => new LojaCompraFasesObra { idLojaCompra = x.Key, idsFaseObra = x.ToList() })
                .ToList(),
            MotivosPerdaVenda = obra.RelacionamentoObrasMotivosPerdaVenda
                ?.GroupBy(x => x.CodigoMotivoPerdaVenda, x => x.IdFase)
                .Select(x => new MotivoPerdaVendaObra { codigoMotivoPerdaVenda = x.Key, idsFaseObra = x.ToList() })
                .ToList(),
            OidsProfissionaisTecnicos = obra.RelacionamentoObrasTecnicos?.Select(x => x.Tecnico.Oid).ToList(),
            IdsListaStatusObra = obra.RelacionamentoObrasStatus?.Select(x => x.Status.Id).ToList(),
            FasesObra = obra.RelacionamentoObrasFases?.Select(x => new FaseObraObra { idFase = x.FaseObraId, dataReferencia = x.DataReferencia?.ToString("yyyy-MM-dd") }).ToList(),
        };
    }
}
