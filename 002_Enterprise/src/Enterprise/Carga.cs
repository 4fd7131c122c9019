/*
 * Load row holding carrier code, list number, plate, driver name and whether its load map was
 * printed.
 */
namespace Enterprise.Models
{
    public class Carga : BaseTabela
    {
        public string CodigoTransportadora { get; set; }
        public int NumeroLista { get; set; }
        public string Placa { get; set; }
        public bool ImprimiuMapaCarga { get; set; }
        public string NomeMotorista { get; set; }
    }
}
