/*
 * Carries one extracted amount: a category, a department and its decimal value.
 */
namespace Performance.DtoModels
{
    public class ExtractDto
    {
        public string Category { get; set; }
        public string Department { get; set; }
        public decimal Value { get; set; }
    }
}
