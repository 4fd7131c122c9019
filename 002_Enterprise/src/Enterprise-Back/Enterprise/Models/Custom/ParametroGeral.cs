/*
 * Holds only a nullable NumeroOrdem and extends no base table class.
 */
namespace Enterprise.Models
{
    public class ParametroGeral
    {
        public int? NumeroOrdem { get; set; }
    }
}
