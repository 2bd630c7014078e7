namespace Performance.DtoModels
{
    public class SecondTempResponse
    {
        public int Id { get; set; }
        public bool IsSelected { get; set; }
    }
}
