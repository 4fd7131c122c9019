/*
 * Class holding only an integer Id.
 */
namespace Enterprise.Models
{
    public class FonteReceita
    {
        public int Id { get; set; }
    }
}
