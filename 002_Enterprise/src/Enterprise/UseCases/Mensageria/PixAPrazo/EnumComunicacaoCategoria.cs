namespace Enterprise.UseCases.Mensageria.PixAPrazo
{
	/// <summary>
	/// Categorias (CATEGORIA.OID) de comunicação usadas para achar o telefone de envio (ver Oid.Comunicacao).
	/// </summary>
	public enum EnumComunicacaoCategoria
	{
		TELEFONE = Enterprise.Oids.Oid.Comunicacao.TELEFONE,
		CELULAR = Enterprise.Oids.Oid.Comunicacao.CELULAR,
		WHATSAPP = Enterprise.Oids.Oid.Comunicacao.WHATSAPP
	}
}
