
namespace Enterprise
{
    /// <summary>
    /// Codes are independent ids; Integrador_de_Terceiros sits between Roteirizador and WmsGalrizo
    /// numerically.
    /// </summary>
    public enum TipoIntegracaoSistema
    {
        WMS = 38604,
        VTEX = 38729,
        CiaShop = 38730,
        SkyHub = 38731,
        Tray_Corp = 39215,
        Tray_Varejo = 39338,
        Ideris = 39598,
        REST_GalraRo = 39664,
        Roteirizador = 39733,
        /// <summary>
        /// - Sistema de terceiros pelo qual é realizada a integração de venda para conveniencias do cliente.
        /// </summary>
        Integrador_de_Terceiros = 39779,
        WmsGalrizo = 40037,
        App_Conferencia_MU = 40600
    }
}
