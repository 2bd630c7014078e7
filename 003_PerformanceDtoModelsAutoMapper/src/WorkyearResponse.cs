namespace Performance.DtoModels
{
    public class WorkyearResponse
    {
    }
}
