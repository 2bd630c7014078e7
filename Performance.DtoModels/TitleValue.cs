/*
 * Holds a title, a value and an integer state; the parameterless constructor leaves both strings
 * null and State at zero until properties are set.
 */
namespace Performance.DtoModels
{
    public class TitleValue
    {
        public TitleValue()
        {
        }

        public TitleValue(string title, string value, int state)
        {
            Title = title;
            Value = value;
            State = state;
        }

        public string Title { get; set; }
        public string Value { get; set; }
        public int State { get; set; }
    }
}
