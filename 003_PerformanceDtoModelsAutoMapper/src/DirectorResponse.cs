namespace Performance.DtoModels
{
    public class DirectorResponse
    {
    }
}
