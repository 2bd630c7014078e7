namespace Performance.DtoModels
{
    public class IncomeResponse
    {
    }
}
