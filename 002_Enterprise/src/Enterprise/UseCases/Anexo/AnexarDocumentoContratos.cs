using System;

namespace Enterprise.UseCases.Anexo
{
    /// <summary>
    /// Arquivo em disco a ser gravado como anexo (ITEMEXTERNO + ANEXO) da entidade informada.
    /// </summary>
    public class AnexarDocumentoInput
    {
        public int EntidadeOid { get; set; }

        public string NomeAnexo { get; set; }

        /// <summary>
        /// Caminho completo do arquivo no disco.
        /// </summary>
        public string NomeArquivoDisco { get; set; }

        public DateTime Data { get; set; }

        public int UsuarioOid { get; set; }
    }

    public class AnexarDocumentoOutput
    {
        public int OidAnexo { get; set; }

        public int OidItemExterno { get; set; }
    }
}
