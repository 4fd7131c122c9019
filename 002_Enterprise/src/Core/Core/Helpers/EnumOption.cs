/*
 * Carries one enum member's number, name, description and string value.
 */
namespace GalraRo.Core
{
    public class EnumOption
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Value { get; set; }
    }
}
