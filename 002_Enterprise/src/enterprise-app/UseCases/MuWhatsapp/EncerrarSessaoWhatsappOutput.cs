/*
 * Result of closing one session, with the resolved name and any error text.
 */
namespace Enterprise.UseCases.MuWhatsapp;

public class EncerrarSessaoWhatsappOutput
{
    public bool encerrada { get; set; }
    public string sessao { get; set; }
    public string erro { get; set; }
}
